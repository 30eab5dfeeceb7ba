/*
 * Keeps a SignalR hub connection open and passes each batch of live events to LiveEventReceived
 * subscribers. CreateAsync awaits a retry loop that gets an access token, starts the hub at the
 * server path and port, subscribes, and only then attaches the connection handlers. If the
 * connection closes, or resubscribing fails after a reconnect, HandleClosed discards it and runs
 * the same loop again. Each failure doubles the shared retry delay, and each transition to
 * Connected resets it.
 */
using System;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using VelvoVik.EventReceiving;
using VelvoVik.EventReceiving.LiveEvent;
using VelvoVik.Settings;

internal class LiveEventClient : IDisposable
{
    /// <summary>
    /// Doubling stops once the delay reaches this value, so the waits run 2000, 4000, 8000, 16000,
    /// 32000, then 64000 for every later failure.
    /// </summary>
    private const int MaxRetryDelayMs = 60000;
    private const int InitialRetryDelayMs = 2000;

    private readonly ZallerenGeneralSettings _settings;

    private HubConnection _connection;
    private IHubProxy _hubProxy;
    /// <summary>
    /// The retry loop reads these fields, while Dispose and connection callbacks write them,
    /// possibly from other threads.
    /// </summary>
    private volatile bool _disposed;
    private volatile int _retryDelayMs = InitialRetryDelayMs;

    private LiveEventClient(ZallerenGeneralSettings settings)
    {
        _settings = settings;
    }

    public event Action<LiveEventModel[]> LiveEventReceived;

    /// <summary>
    /// Callers can build an instance only here, so they get one only after a connection has started
    /// and subscribed; if the token is cancelled, the call ends with OperationCanceledException
    /// after a failed attempt.
    /// </summary>
    public static async Task<LiveEventClient> CreateAsync(
        ZallerenGeneralSettings settings,
        CancellationToken cancellationToken)
    {
        var client = new LiveEventClient(settings);
        await client.ConnectWithRetryAsync(cancellationToken).ConfigureAwait(false);

        return client;
    }

    public void Dispose()
    {
        // Later calls do nothing, and setting the flag before stopping makes a running retry loop
        // exit at its next check.
        if (_disposed) return;

        _disposed = true;
        if (_connection == null) return;

        // The handlers are removed before Stop, so closing the connection here does not run
        // HandleClosed and start a reconnect.
        _connection.Closed -= HandleClosed;
        _connection.Error -= OnError;
        _connection.StateChanged -= OnStateChanged;
        _connection.Stop();
        _connection.Dispose();
    }

    /// <summary>
    /// Runs the same token and start steps once, with no retry and no subscription, so the caller
    /// sees any failure as an exception; if the start succeeds, the connection is stopped and
    /// disposed at once.
    /// </summary>
    internal static async Task ConnectOnceAsync(
        ZallerenGeneralSettings
            settings)
    {
        var tokenResult = await TokenRequests.GetAccessTokenAsync(settings).ConfigureAwait(false);
        var token = tokenResult;

        var url =
            string.Format("{0}:{1}", settings.PrefixedServerPath, settings.SignalRServerPort);
        var queryString = string.Format("token={0}", token);
        var connection = new HubConnection(url, queryString);
        var hubProxy = connection.CreateHubProxy("eventHubLocal");

        if (settings.IsSecureConnectionEnabled)
        {
            // The callback returns true only when it is given SslPolicyErrors.None.
            var httpClient =
                new CustomHttpClient(
                    (_, __, ___, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None);
            await connection.Start(httpClient).ConfigureAwait(false);
        }
        else
        {
            await connection.Start().ConfigureAwait(false);
        }

        connection.Stop();
        connection.Dispose();
    }

    private async Task ConnectWithRetryAsync(
        CancellationToken
            cancellationToken)
    {
        while (!_disposed)
        {
            // This holds the current attempt's connection so the catch block can stop and dispose
            // it, and it clears _connection only if nothing has replaced it.
            HubConnection attemptConnection = null;
            var connected = false;
            try
            {
                PluginEntry.Log.LogDebug("Connecting...");
                var tokenResult = await TokenRequests.GetAccessTokenAsync(_settings)
                    .ConfigureAwait(false);
                var token = tokenResult;

                var url =
                    string.Format("{0}:{1}", _settings.PrefixedServerPath, _settings.SignalRServerPort);
                var queryString = string.Format("token={0}", token);

                _connection = new HubConnection(url, queryString);
                attemptConnection = _connection;
                _hubProxy = _connection.CreateHubProxy("eventHubLocal");

                if (_settings.IsSecureConnectionEnabled)
                {
                    var httpClient =
                        new CustomHttpClient(
                            (_, __, ___, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None);
                    await _connection.Start(httpClient).ConfigureAwait(false);
                }
                else
                {
                    await _connection.Start().ConfigureAwait(false);
                }

                // The handlers are attached only after start and subscribe succeed, so a failed
                // attempt leaves no handler on the connection that gets disposed.
                await SubscribeAsync().ConfigureAwait(false);

                _connection.Closed += HandleClosed;
                _connection.Error += OnError;
                _connection.StateChanged += OnStateChanged;

                _hubProxy.On<LiveEventModel[]>("liveEvents", OnLiveEvents);
                _retryDelayMs = InitialRetryDelayMs;
                // With this flag set, the finally block that runs on break does not check
                // cancellation.
                connected = true;
                break;
            }
            catch (Exception exc)
            {
                PluginEntry.Log.LogException(exc, "An error occured while connecting to hub connection");
                if (attemptConnection != null)
                {
                    if (_connection == attemptConnection) _connection = null;
                    attemptConnection.Stop();
                    attemptConnection.Dispose();
                }
                await Task.Delay(_retryDelayMs).ConfigureAwait(false);

                if (_retryDelayMs < MaxRetryDelayMs) _retryDelayMs *= 2;
            }
            finally
            {
                // Cancellation is checked only after each failed attempt. The
                // delay above takes no token, so a wait already started always runs to its end.
                if (!connected) cancellationToken.ThrowIfCancellationRequested();
            }
        }
    }

    private async Task SubscribeAsync()
    {
        await _hubProxy.Invoke("subscribeToLiveEvents").ConfigureAwait(false);
        PluginEntry.Log.LogDebug("Subscribed on live events");
    }

    private void OnLiveEvents(LiveEventModel[] liveEvents)
    {
        LiveEventReceived?.Invoke(liveEvents);
    }

    private void OnError(Exception exception)
    {
        PluginEntry.Log.LogDebugException(exception, "SignalR connection error");
    }

    private async void OnStateChanged(StateChange stateChange)
    {
        PluginEntry.Log.LogDebug(
            $"SignalR connection state changed from {stateChange.OldState} to {stateChange.NewState}");

        if (stateChange.NewState == ConnectionState.Connected) _retryDelayMs = InitialRetryDelayMs;

        // The retry loop already subscribes after the first start, so SubscribeAsync runs again
        // only on a return from Reconnecting.
        var shouldResubscribe = stateChange.OldState == ConnectionState.Reconnecting &&
                                stateChange.NewState == ConnectionState.Connected;
        if (!shouldResubscribe) return;

        try
        {
            await SubscribeAsync().ConfigureAwait(false);
        }
        catch (Exception exc)
        {
            PluginEntry.Log.LogException(exc, "SignalR subscribe error");
            // A failed resubscribe is treated like a closed connection and rebuilt from scratch on
            // a pool thread.
            await Task.Run(HandleClosed).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The loop gets no token here, so it retries until a connect succeeds or Dispose sets the
    /// flag; exceptions are logged because an async void method has no caller to receive them.
    /// </summary>
    private async void HandleClosed()
    {
        try
        {
            _connection.Closed -= HandleClosed;
            _connection.Error -= OnError;
            _connection.StateChanged -= OnStateChanged;
            _connection.Dispose();
            await ConnectWithRetryAsync(CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception exc)
        {
            PluginEntry.Log.LogException(exc, "SignalR HandleClosed() error");
        }
    }
}
