/*
 * Keeps one authenticated WebSocket session to a server, trying the local address first and
 * falling back to the external one, and turns request/response commands into awaitable calls.
 * ConnectAsync, DisconnectAsync and the reconnect loop take turns through a connection lock. Each
 * socket built in ConnectToUrlAsync passes incoming bytes to OnMessageReceived and closure to
 * OnWebSocketClosed, which retries with growing delays until it reconnects, is disposed or is told
 * to stay down. SendCommandAsync parks a TaskCompletionSource under the command's RequestId, and
 * OnMessageReceived completes it when a reply with that id arrives.
 */
using System;
using System.Collections.Concurrent;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Network.WebSockets;
using Gardalor.Network.WebSockets.Dto;
using Gardalor.Util.TaskUtility;
using Newtonsoft.Json;

public class WebSocketConnection : IDisposable
{
	#region Private fields
	
	private const int DefaultRequestTimeoutMs = 30000;
	private const int InitialReconnectDelayMs = 10000;
	private const int MaxReconnectDelayMs = 120000;
	private const int KeepAliveIntervalMs = 30000;
	private readonly WebSocketConnectionInfo _connectionInfo;
	private readonly IClientHost _clientHost;
	private readonly IMcLogger _logger = LoggerFactory.GetLogger("WebSocketConnection");
	private readonly SemaphoreSlim _connectionLock = new SemaphoreSlim(1, 1);
	private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
	/// <summary>
	/// Callers waiting for a reply, keyed by request id. Entries are added by SendRequestAsync and
	/// removed on reply, timeout or send error.
	/// </summary>
	private readonly ConcurrentDictionary<Guid, TaskCompletionSource<CommandResponse>> _pendingRequests = new ConcurrentDictionary<Guid, TaskCompletionSource<CommandResponse>>();
	private WebSocketSignalClient _webSocketClient;
	/// <summary>
	/// The handler is attached on each successful connect and detached in CloseConnectionAsync.
	/// </summary>
	private readonly System.Timers.Timer _keepAliveTimer = new System.Timers.Timer(KeepAliveIntervalMs);
	/// <summary>
	/// Records whether the connection should be up. DisconnectAsync and Dispose clear it, and the
	/// reconnect loop checks it under the lock, so an explicit disconnect stops further attempts.
	/// </summary>
	private bool _isConnectedPreviously = true;
	private int _waitMilisecondsToReconnect = 5000;
	private bool _disposed;
	private bool _isConnected;
	#endregion
	#region Public fields
	
	public bool IsConnected
	{
		get => _isConnected;
		private set => _isConnected = value;
	}

	public ServerUrls Urls => _connectionInfo.WebSocketUrls;
	#endregion
	#region Consructors
	
	public WebSocketConnection(WebSocketConnectionInfo connectionInfo, IClientHost clientHost)
	{
		_connectionInfo = connectionInfo;
		_clientHost = clientHost;
	}
	#endregion
	#region Events
	
	public event Action Connected;
	public event Action Disconnected;
	public event Action<CommandResponse> MessageReceived;
	public event Action Reconnecting;
	#endregion
	#region IDisposable

	public void Dispose()
	{
		// The flag is set first so that a pending reconnect loop exits after its current delay or
		// failure.
		if (_disposed)
			return;
		_disposed = true;
		_isConnectedPreviously = false;

		if (_webSocketClient != null)
			DisposeWebSocket();

		_clientHost.UnregisterLocalUrlChangedAction(OnLocalUrlChanged);

        _sendLock.Dispose();
		_keepAliveTimer.Dispose();
		_connectionLock.Dispose();
	}
	#endregion
	#region Public methods
	public async Task ConnectAsync()
	{
		try
		{
			// The lock is held for the whole connect, so it cannot interleave with DisconnectAsync
			// or a reconnect attempt.
			await _connectionLock.WaitAsync();
			try
			{
				_isConnectedPreviously = true;
				await ConnectWithFallbackAsync();
			}
			finally
			{
				_connectionLock.Release();
			}
		}
		catch (Exception e)
		{
			_logger.LogException(
				e,
				"Ошибка при попытке запустить веб-сокет соединение. " +
				$"Url = {_connectionInfo.WebSocketUrls}");
			// A failed connect is passed to the reconnect loop instead of being thrown, so callers
			// learn of success only through Connected.
			OnWebSocketClosed(WebSocketCloseStatusExtension.InternalServerError);
		}
	}

	public async Task DisconnectAsync()
	{
		await _connectionLock.WaitAsync();
		try
		{
			_isConnectedPreviously = false;
			await CloseConnectionAsync();
		}
		finally
		{
			_connectionLock.Release();
		}
	}

	public async Task SendBytesAsync(byte[] data)
	{
		if (!IsConnected)
			throw new WebSocketClosedException(WebSocketCloseStatus.Empty);

		// Shares the send lock with SendTextAsync, so frames from concurrent callers are not
		// interleaved.
		await _sendLock.WaitAsync();
		try
		{
			await _webSocketClient.SendAsync(data);
		}
		finally
		{
			_sendLock.Release();
		}
	}

	public async Task<CommandResponse> SendCommandAsync(BaseClientCommand command)
	{
		if (!IsConnected)
			throw new WebSocketClosedException(WebSocketCloseStatus.Empty);

		try
		{
			return await SendRequestAsync(command);
		}
		catch (InvalidOperationException)
		{
			// An InvalidOperationException raised while sending or waiting is reported like the
			// not-connected case.
			throw new WebSocketClosedException(WebSocketCloseStatus.Empty);
		}
	}

	#endregion
	#region Private methods
	private async Task ConnectWithFallbackAsync()
	{
		try
		{
			var localUrl = _connectionInfo.HttpServerUrls.LocalUrl;
			var webSocketLocalUrl = _connectionInfo.WebSocketUrls.LocalUrl;
			// When the host already knows the local HTTP address is unreachable, the local socket
			// address is skipped if an external address exists.
			if (_clientHost.IsLocalUrlUnavailable(localUrl) &&
				!string.IsNullOrEmpty(_connectionInfo.WebSocketUrls.ExternalUrl))
			{
				await ConnectExternalAsync();
				return;
			}

			// Only a WebSocketException from here leads to the external address, and only when one
			// is set; other errors propagate.
			await ConnectToUrlAsync(webSocketLocalUrl);
		}
		catch (WebSocketException ex)
		{
			if (string.IsNullOrEmpty(_connectionInfo.WebSocketUrls.ExternalUrl))
			{
				throw;
			}

			_logger.LogException(ex,
				$"Ошибка при попытке запустить веб-сокет соединение по локальному адерсу. " +
				$"Пробуем по внешнему. Urls = {_connectionInfo.WebSocketUrls}");

			await ConnectExternalAsync();
		}
	}

	private async Task ConnectExternalAsync()
	{
		var externalUrl = _connectionInfo.WebSocketUrls.ExternalUrl;
		if (string.IsNullOrEmpty(externalUrl))
			return;

		await ConnectToUrlAsync(externalUrl);
		// Once connected externally, the host watches the local HTTP address, and
		// OnLocalUrlChanged reconnects to give the local address another try.
		_clientHost.RegisterLocalUrlChangedAction(OnLocalUrlChanged);
		_clientHost.StartLocalUrlMonitoring(_connectionInfo.HttpServerUrls.LocalUrl);
	}

	/// <summary>
	/// Also serves as the socket's close handler, hence async void. Errors inside the loop are
	/// logged and the loop waits again.
	/// </summary>
	private async void OnWebSocketClosed(WebSocketCloseStatusExtension closeStatus)
	{
		SetConnection(false);
		while (true)
		{
			try
			{
				// Doubles before the first wait, so the initial 5000 ms field gives waits of
				// 10000, 20000, 40000, 80000, then 120000 ms capped; the field is reset after a
				// successful reconnect, so later drops start again from 10000 ms.
				_waitMilisecondsToReconnect = System.Math.Min(_waitMilisecondsToReconnect * 2, MaxReconnectDelayMs);
				// Reconnecting fires only at the 120000 ms cap, which is the fifth wait of a drop
				// and every wait after it.
				if (_waitMilisecondsToReconnect >= MaxReconnectDelayMs)
					Reconnecting?.Invoke();

				await Task.Delay(_waitMilisecondsToReconnect);
				// Checked before taking the lock because Dispose disposes that lock.
				if (_disposed)
					return;
				await _connectionLock.WaitAsync();
				try
				{
					if (!_isConnectedPreviously)
						return;

					// The old socket is torn down, with its handlers cleared, before a new one is
					// built.
					await CloseConnectionAsync();
					await ConnectWithFallbackAsync();
				}
				finally
				{
					_connectionLock.Release();
				}
				_waitMilisecondsToReconnect = 5000;
				break;
			}
			catch (Exception exception)
			{
				if (_disposed)
					return;
				_logger.LogException(exception, "Ошибка при попытке переподключится по веб-сокету " +
					$"(Urls={Urls}. (036989C8-3FB3-48C5-BC2E-BB07EA57DCD4) Пробуем снова");
			}
		}
	}

	private async Task ConnectToUrlAsync(string url)
	{
		if (IsConnected)
			await CloseConnectionAsync();

		// A new client is made for every connect, and its handlers are wired before the handshake.
		_webSocketClient = new WebSocketSignalClient(url, _connectionInfo.Login,
					 _connectionInfo.Password, 0u);
        _webSocketClient.SetOnReceivedHandler(OnMessageReceived);
        _webSocketClient.SetOnConnectionClosedHandler(OnWebSocketClosed);
        try
        {
            await _webSocketClient.ConnectAsync();
        }
        catch
        {
            // A failed handshake detaches and disposes the client before the exception reaches the
            // fallback logic.
            DisposeWebSocket();
            throw;
        }
        // Connected is raised only after the handshake succeeds, and keep-alives start only then.
        SetConnection(true);
        _keepAliveTimer.Elapsed += OnKeepAliveTimerElapsed;
        _keepAliveTimer.Start();

        _logger.LogInfo($"Успешно подключились по веб-сокету к {url}");
    }

    private async Task CloseConnectionAsync()
    {
        // Marks the connection as down first, raising Disconnected if it was up. The socket step
        // is skipped when no client exists.
        SetConnection(false);
        _keepAliveTimer.Elapsed -= OnKeepAliveTimerElapsed;
        _keepAliveTimer.Stop();
        if (_webSocketClient != null)
        {
            await _webSocketClient.CloseConnectionAsync();
            DisposeWebSocket();
        }
    }


    private async Task<CommandResponse> SendRequestAsync(BaseClientCommand command)
	{
		// Registered before sending so that a quick reply finds its entry.
		var source = CreatePendingRequest(command.RequestId);
		try
		{
			var json = JsonConvert.SerializeObject(command);
			await SendTextAsync(json);

			// A TaskCanceledException from this 30000 ms wait is treated below as a timeout.
			return await source.WaitAsync(DefaultRequestTimeoutMs);
		}
		catch (TaskCanceledException)
		{
			// With the entry gone, a reply that arrives later is raised through MessageReceived
			// instead.
			RemovePendingRequest(command.RequestId);
			throw new WebSocketRequestTimedOutException(command.RequestId, command.CommandType);
		}
		catch (Exception)
		{
			RemovePendingRequest(command.RequestId);
			_logger.LogError($"{nameof(WebSocketConnection)}: Exception while sending command {command.GetType()}");
			throw;
		}
	}

	private async Task SendTextAsync(string text)
	{
		await _sendLock.WaitAsync();
		try
		{
			await _webSocketClient.SendAsync(text);
		}
		finally
		{
			_sendLock.Release();
		}
	}

	private void DisposeWebSocket()
	{
		// The handlers are cleared before Dispose so the closing socket no longer calls into this
		// object.
		_webSocketClient.SetOnReceivedHandler(null);
		_webSocketClient.SetOnConnectionClosedHandler(null);
		_webSocketClient.Dispose();
		// Set to null because Dispose and CloseConnectionAsync test for null.
		_webSocketClient = null;
	}

	private TaskCompletionSource<CommandResponse> CreatePendingRequest(Guid requestId)
	{
		var taskCs = new TaskCompletionSource<CommandResponse>();
		// TryAdd leaves an existing entry for the same id in place, so a duplicate id's new source
		// is not registered and can end only by timeout.
		_pendingRequests.TryAdd(requestId, taskCs);
		return taskCs;
	}

	private void RemovePendingRequest(Guid requestId)
	{
		_pendingRequests.TryRemove(requestId, out _);
	}

	private void OnMessageReceived(byte[] bytes)
	{
		try
		{
			var command = WebSocketMessageSerializer.Deserialize(bytes);

			// A message whose request id matches a waiting caller completes that caller. Any other
			// message goes to MessageReceived, and bytes that fail to deserialize are dropped.
			if (_pendingRequests.TryRemove(command.GetRequestId(), out var completedTaskSource))
				completedTaskSource.TrySetResult(command);
			else
				MessageReceived?.Invoke(command);
		}
		catch (Exception)
		{
		}
	}

	private async void OnLocalUrlChanged(string url)
	{
		// Reacts only when the changed address is this connection's own local HTTP address.
		if (_connectionInfo.HttpServerUrls.LocalUrl != url)
			return;

		await DisconnectAsync();
		await ConnectAsync();
	}
	
	private async void OnKeepAliveTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
	{
		if (!IsConnected)
			return;

		try
		{
			// Sent through SendCommandAsync, so each keep-alive waits for a reply. Failures,
			// including timeouts, are ignored here.
			await SendCommandAsync(new KeepAliveCommand { CommandType = CommandType.KeepAlive, RequestId = Guid.NewGuid() });
		}
		catch (Exception)
		{
		}
	}

	private void SetConnection(bool isConnected)
	{
		var connectionState = IsConnected;
		IsConnected = isConnected;

		// Events fire only on an actual change, so repeated SetConnection(false) calls raise
		// Disconnected once.
		if (connectionState != isConnected)
		{
			if (isConnected)
				Connected?.Invoke();
			else
				Disconnected?.Invoke();
		}
	}
 	#endregion
}
