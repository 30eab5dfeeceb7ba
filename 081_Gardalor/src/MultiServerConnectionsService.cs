/*
 * Keeps one WebSocket connection to a storage server, found through the common config, and sends
 * client-connection commands over it. The connection exists only while at least one user group
 * enables the per-user client connection limit. The constructor and each config change start
 * ApplyServerConfigAsync on a background task. A semaphore runs these one at a time, and each run
 * rebuilds the connection when the server URLs or credentials change. On every successful connect,
 * the Connected handler sends all clients currently connected to this server as a force-add
 * command. Commands go through SendCommand: a missing connection, a null reply or a closed socket
 * surfaces as a ClientException, which callers ignore without logging, while other errors are
 * logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Config;
using Gardalor.Util;
using Gardalor.Util.TaskUtility;
using Gardalor.ClientServer;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Network.WebSockets.Dto;
using Newtonsoft.Json;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.Network;
using Gardalor.Network.WebSockets;
using Gardalor.ConfigProviding;

internal class MultiServerConnectionsService : IService, IRemoteClientRegistry2
{
	/// <summary>
	/// Subscribes to config changes first, then applies the current config once, so startup does
	/// not wait for the first change event.
	/// </summary>
	public MultiServerConnectionsService(ICommonConfigReader commonConfigReader,
		ISingleServerConfigReader singleServerConfigReader, ConnectedClientsInfoStorage singleServerConnectedClientsInfoStorage,
		IClientHost serversUrlAvailabilityMonitor)
	{
		_commonConfigReader = commonConfigReader;
		_singleServerConfigReader = singleServerConfigReader;
		_singleServerConnectedClientsInfoStorage = singleServerConnectedClientsInfoStorage;
		_serversUrlAvailabilityMonitor = serversUrlAvailabilityMonitor;
		_commonConfigReader.ConfigOnServerChanged += OnConfigChanged;
		OnConfigChanged();
	}

	/// <summary>
	/// Returns the server's answer only when the reply code is CommandResult. Any other code, no
	/// connection, or any exception ends at the final return, which yields true.
	/// </summary>
	public async Task<bool> TryAddClientConnectionAsync(Guid serverId,
		Guid clientId, User user)
	{
		TryAddClientConnectionCommand command = new TryAddClientConnectionCommand(serverId, clientId, user);
		try
		{
			CommandResponse socketMessage = await SendCommand(command);
			if (socketMessage.GetMessageCode() == MessageCode.CommandResult)
			{
				// The reply payload is UTF-8 JSON holding the response object.
				var response = JsonConvert.DeserializeObject<TryAddClientConnectionResponse>(Encoding.UTF8.GetString(socketMessage.GetData()));
				return response.IsAddedClientConnection;
			}
			_log.LogError("Не удалось запросить добавление клиентского подключения " +
					$"для клиента {clientId}. ");
		}
		catch (ClientException)
		{
		}
		catch (Exception ex)
		{
			_log.LogException(ex, "Не удалось запросить добавление клиентского подключения " +
				$"для клиента {clientId} " +
				"Неизвестная ошибка.");				
		}
		return true;
	}

	/// <summary>
	/// Sends the given connection list for removal. The outcome is only logged, and callers cannot
	/// tell whether it succeeded.
	/// </summary>
	public async Task SyncRemoteConnections(Guid serverId, List<RemoteConnectionInfo> remoteConnectionInfos)
	{
		RemoveClientsConnectionsCommand command = new RemoveClientsConnectionsCommand(serverId, remoteConnectionInfos);
		try
		{
			CommandResponse socketMessage = await SendCommand(command);
			MessageCode messageCode = socketMessage.GetMessageCode();
			if (messageCode != MessageCode.CommandProcessedSuccessfully)
			{
				_log.LogInfo("Не удалось запросить удаление клиентских подключений " +
					$"для клиентов {string.Join(", ", remoteConnectionInfos)}. " +
					$"ЕХК вернул ошибку: {messageCode.ToString()}");
			}
		}
		catch (ClientException)
		{
		}
		catch (Exception ex)
		{
			_log.LogException(ex, "Не удалось запросить удаление клиентских подключений " +
				$"для клиентов: {string.Join(", ", remoteConnectionInfos)} " +
				$"Неизвестная ошибка.");
		}
	}

	/// <summary>
	/// Runs after every (re)connect to replay this server's current clients. A failure is logged
	/// and is not retried here.
	/// </summary>
	private async Task ForceAddClientConnectionsAsync(Guid serverId, List<RemoteConnectionInfo> remoteConnectionInfos)
	{
		ForceAddClientConnectionsCommand command = new ForceAddClientConnectionsCommand(serverId, remoteConnectionInfos);
		try
		{
			CommandResponse socketMessage = await SendCommand(command);
			MessageCode messageCode = socketMessage.GetMessageCode();
			if (messageCode != MessageCode.CommandProcessedSuccessfully)
			{
				_log.LogInfo("Не удалось отправить на ЕХК текущие клиентские подключния сервера. " +
				$"ЕХК вернул ошибку: {messageCode.ToString()}");
			}
		}
		catch (ClientException)
		{
		}
		catch (Exception ex)
		{
			_log.LogException(ex, "Не удалось отправить на ЕХК текущие клиентские подключния сервера. " +
				$"Неизвестная ошибка.");
		}
	}

	/// <summary>
	/// Declared async void because it is an event handler. The caller of the Connected event cannot
	/// await it.
	/// </summary>
	private async void OnConnectionEstablished()
	{
		_log.LogInfo("WebSocketConnection successfully established, " +
			$"url = {_currentConnection?.Urls}. " +
			"(5489019B-2FD0-4FA2-A37E-93DB2274CA45)");
		Guid serverId = _singleServerConfigReader.TryGetServerId();
		var remoteConnectionInfos = _singleServerConnectedClientsInfoStorage
			.GetAllConnectedClients();
		await ForceAddClientConnectionsAsync(serverId, remoteConnectionInfos);
	}

	private void OnConfigChanged()
	{
		TaskLauncher.LaunchTask(OnConfigChangedAsync, "Exception during task execution");
	}

	private async Task OnConfigChangedAsync()
	{
		await ApplyServerConfigAsync();
	}

	private async Task ApplyServerConfigAsync()
	{
		try
		{
			await _configSemaphore.WaitAsync();
			{
				CommonConfig commonConfig = _commonConfigReader.GetCommonConfig();
				AuthInfo authInfo = AuthInfo.CreateFromStrings(commonConfig.SuperUser, commonConfig.SuperPass);
				ServerUrls serverUrls;
				// When no group uses the limit, the connection is closed and the URLs are cleared,
				// while _authInfo is kept. If the limit is later turned on again, the found URLs
				// differ from null, so a reconnect follows.
				if (!commonConfig.UserGroups.Any(group => group.IsLimitOfClientConnectionsPerUserEnabled))
				{
					_serverUrls = null;
					await DisposeConnectionAsync();
					return;
				}
				else
				{
					serverUrls = await TryGetServerUrlsAsync();
				}
				// Reconnects when a new, different URL set was found, or when the credentials are
				// new or changed. If the lookup fails (null) but the credentials changed,
				// _serverUrls becomes null and the old connection is dropped. ConnectAsync then
				// returns early, leaving no connection.
				if ((serverUrls != null && !serverUrls.Equals(_serverUrls)) ||
					_authInfo == null || !authInfo.Equals(_authInfo))
				{
					_authInfo = authInfo;
					_serverUrls = serverUrls;
					await DisposeConnectionAsync();
					await ConnectAsync();
				}
			}
		}
		catch (Exception ex)
		{
			_log.LogException(ex, "Не удалось применить конфигурацию сервера.");
		}
		finally
		{
			_configSemaphore.Release();
		}
	}

	/// <summary>
	/// Returns without a connection when _serverUrls is null. _currentConnection then stays null,
	/// so SendCommand throws ClientException.
	/// </summary>
	private async Task ConnectAsync()
	{
		if (_serverUrls == null)
		{
			return;
		}
		var connectionInfo = new WebSocketConnectionInfo(_serverUrls, _authInfo);
		_currentConnection = new WebSocketConnection(connectionInfo, _serversUrlAvailabilityMonitor);
		// Subscribes before connecting so the first Connected event is not missed.
		_currentConnection.Connected += OnConnectionEstablished;
		await _currentConnection.ConnectAsync();
	}

	/// <summary>
	/// Turns every case where sending cannot happen into ClientException. Unexpected errors are
	/// logged and rethrown to the caller.
	/// </summary>
	private async Task<CommandResponse> SendCommand(BaseClientCommand command)
	{
		if (_currentConnection == null)
		{
			throw new ClientException();
		}
		try
		{
			var socketMessage = await _currentConnection.SendCommandAsync(command);
			if (socketMessage == null)
			{
				throw new ClientException();
			}
			return socketMessage;
		}
		catch (Exception ex) when (ex is WebSocketClosedException || ex is TaskCanceledException)
		{
			//Соединение уже закрыто или закрылось, поэтому посылать не получится.
			throw new ClientException();
		}
		catch (Exception ex)
		{
			_log.LogException(ex, $"Error while sending command {command.CommandType.ToString()}");
			throw; 
		}
	}

	private async Task DisposeConnectionAsync()
	{			
		// Disconnects before disposing, then clears the field so SendCommand sees no connection.
		if (_currentConnection != null)
		{
			await _currentConnection.DisconnectAsync();
			_currentConnection.Dispose();
			_currentConnection = null;
		}
	}

	/// <summary>
	/// Finds this server in the common config by its id and asks it for the storage location. Any
	/// exception leads to null.
	/// </summary>
	private async Task<ServerUrls> TryGetServerUrlsAsync()
	{
		try
		{
			var commonConfig = _commonConfigReader.GetCommonConfig();
			var thisServerId = _singleServerConfigReader.TryGetServerId();
			var secServer = commonConfig.GetServer(thisServerId);
			var authInfo = AuthInfo.CreateFromStrings(commonConfig.SuperUser, commonConfig.SuperPass);
			var networkProtocol = NetworkProtocolFactory.Create();
			var storageServerConfigProvider = new ConfigProvider(
				secServer.GetServerUrls(networkProtocol), authInfo);
			var serverLocation = await TryGetStorageLocationAsync(storageServerConfigProvider);
			return new ServerUrls(serverLocation, networkProtocol);
		}
		catch (Exception)
		{
			
		}
		return null;
	}

	private static async Task<ServerLocation> TryGetStorageLocationAsync(ConfigProvider configProvider)
	{
		// Makes three attempts with a one-second pause after each failure, including the last.
		// After three failures it returns null after about 3 s.
		for (int attemptsCount = 3; attemptsCount > 0; attemptsCount--)
		{
			try
			{
				return configProvider.GetStorageLocation(true);
			}
			catch
			{
				await Task.Delay(1000);
			}
		}
		return null;
	}

	private readonly ICommonConfigReader _commonConfigReader;
	private readonly ISingleServerConfigReader _singleServerConfigReader;
	private readonly ConnectedClientsInfoStorage _singleServerConnectedClientsInfoStorage;
	private readonly IClientHost _serversUrlAvailabilityMonitor;
	private ServerUrls _serverUrls;
	private AuthInfo _authInfo;
	private WebSocketConnection _currentConnection;
	private readonly IMcLogger _log = LoggerFactory.Create("MultiServerClientConnectionsService");
	/// <summary>
	/// Holds one slot, so config applications never overlap.
	/// </summary>
	private readonly SemaphoreSlim _configSemaphore = new SemaphoreSlim(1, 1);
}
