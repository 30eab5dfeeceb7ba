/*
 * Keeps a SignalR hub connection open and forwards the arrays the server pushes as "liveEvents" to
 * LiveEventReceived subscribers. CreateAsync connects before handing out an instance, and Connect
 * retries with a doubling delay until it succeeds. Once connected, HandleClosed rebuilds the
 * connection after a close, and HandleStateChanged subscribes again after an automatic reconnect.
 * Dispose sets the shared disposed flag, which stops the retry loop. The retryDelay field is
 * shared between the retry loop and the state handler.
 */
using System;
using System.Net.Http;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using VelvoVik.EventReceiving;
using VelvoVik.EventReceiving.LiveEvent;
using VelvoVik.Settings;

class LiveEventHubClient : IDisposable
{
	private const int retryDelayMax = 60000;
	private const int retryDelayStart = 2000;

	private readonly ZallerenGeneralSettings settings;
	private HubConnection hubConnection;
	private IHubProxy hubProxy;
	private volatile bool disposed = false;
	private volatile int retryDelay = retryDelayStart;

	public event Action<LiveEventModel[]> LiveEventReceived;


	private LiveEventHubClient(ZallerenGeneralSettings settings)
	{
		this.settings = settings;
	}

	/// <summary>
	/// The constructor is private, so every instance comes from here already connected, or the call
	/// waits while Connect keeps retrying.
	/// </summary>
	public static async Task<LiveEventHubClient> CreateAsync(ZallerenGeneralSettings settings, CancellationToken token)
	{
		var result = new LiveEventHubClient(settings);

		await result.Connect(token);

		return result;
	}

	public void Dispose()
	{
		// Calling Dispose a second time does nothing.
		if (disposed) { return; }

		disposed = true;

		if (hubConnection != null)
		{
			// The handlers are detached before Stop so that the close it causes does not run
			// HandleClosed and reconnect.
			hubConnection.Closed -= HandleClosed;
			hubConnection.Error -= HandleError;
			hubConnection.StateChanged -= HandleStateChanged;
			hubConnection.Stop();
			hubConnection.Dispose();
		}
	}

	/// <summary>
	/// Connects once and then stops at once, so it only checks that a connection can start; any
	/// failure goes to the caller.
	/// </summary>
	internal static async Task ConnectOnceAsync(ZallerenGeneralSettings settings)
	{
		var token_value = await AuthTokenClient.GetAccessToken(settings);
		var server = $"{settings.PrefixedServerPath}:{settings.SignalRServerPort}";
		var connection = new HubConnection(server, $"token={token_value}");
		connection.CreateHubProxy("eventHubLocal");
		if (settings.IsSecureConnectionEnabled)
		{
			// The certificate callback accepts the server only when there are no SSL policy
			// errors.
			var httpClient = new CustomHttpClient((sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None);
			await connection.Start(httpClient);
		}
		else
		{
			await connection.Start();
		}
		connection.Stop();
		connection.Dispose();
	}

	private async Task Connect(CancellationToken token)
	{
		// Retries forever until disposed; cancellation is checked only after each failed attempt, so a
		// pending delay still runs to the end first.
		while (!disposed)
		{
			try
			{
				VelvoVik2.Logger.LogDebug("Connecting...");
				var token_value = await AuthTokenClient.GetAccessToken(settings);
				var server = $"{settings.PrefixedServerPath}:{settings.SignalRServerPort}";
				hubConnection = new HubConnection(server, $"token={token_value}");
				hubProxy = hubConnection.CreateHubProxy("eventHubLocal");
				if (settings.IsSecureConnectionEnabled)
				{
					var httpClient = new CustomHttpClient((sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None);
					await hubConnection.Start(httpClient);
				}
				else
				{
					await hubConnection.Start();
				}
				// Handlers are attached only after Start and the subscribe call have both
				// succeeded, so a failed attempt leaves no handlers behind.
				await SubscribeLiveEvents();

				hubConnection.Closed += HandleClosed;
				hubConnection.Error += HandleError;
				hubConnection.StateChanged += HandleStateChanged;
				hubProxy.On<LiveEventModel[]>("liveEvents", HandleLiveEvents);
				retryDelay = retryDelayStart;
				break;
			}
			catch (Exception e)
			{
				VelvoVik2.Logger.LogException(e, "An error occured while connecting to hub connection");

				hubConnection?.Dispose();
				hubConnection = null;

				// Each wait uses the current delay before doubling it: 2000, 4000 and so on up to
				// 32000, then 64000, which is not below 60000, so 64000 repeats.
				await Task.Delay(retryDelay);

				if (retryDelay < retryDelayMax)
				{
					retryDelay *= 2;
				}
			}
			finally
			{

				// On success hubConnection is set, so the token is checked only after a failed
				// attempt.
				if (hubConnection == null)
				{
					token.ThrowIfCancellationRequested();
				}
			}
		}
	}

	private async Task SubscribeLiveEvents()
	{
		await hubProxy.Invoke("subscribeToLiveEvents");
		VelvoVik2.Logger.LogDebug("Subscribed on live events");
	}

	private void HandleLiveEvents(LiveEventModel[] liveEvent)
	{
		LiveEventReceived?.Invoke(liveEvent);
	}

	private void HandleError(Exception e)
	{
		VelvoVik2.Logger.LogDebugException(e, "SignalR connection error");
	}

	private async void HandleStateChanged(StateChange state)
	{
		VelvoVik2.Logger.LogDebug($"SignalR connection state changed from {state.OldState} to {state.NewState}");
		// Any Connected state resets the backoff for the next outage.
		if (state.NewState == ConnectionState.Connected)
		{
			retryDelay = retryDelayStart;
		}
		if(state.OldState == ConnectionState.Reconnecting && state.NewState == ConnectionState.Connected)
		{
			try
			{
				await SubscribeLiveEvents();
			}
			catch (Exception e)
			{
				VelvoVik2.Logger.LogException(e, "SignalR subscribe error");
				// A failed resubscribe is handled like a close, so the connection is torn down and
				// rebuilt.
				await Task.Run(new Action(HandleClosed));
			}
		}
	}

	/// <summary>
	/// This handler is async void, so the catch is what stops its exceptions from escaping. The new
	/// Connect call gets no cancellation and ends only on success or Dispose.
	/// </summary>
	private async void HandleClosed()
	{
		try
		{
			hubConnection.Closed -= HandleClosed;
			hubConnection.Error -= HandleError;
			hubConnection.StateChanged -= HandleStateChanged;
			hubConnection.Dispose();

			await Connect(CancellationToken.None);
		}
		catch (Exception e)
		{
			VelvoVik2.Logger.LogException(e, "SignalR HandleClosed() error");
		}
	}
}
