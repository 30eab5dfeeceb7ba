/*
 * Keeps a SignalR connection to a hub at the configured host and port, subscribes to it, and
 * passes pushed events and alarms on to EventReceived and AlarmReceived subscribers. The
 * constructor builds the connection and proxy and wires every handler before anything starts.
 * ConnectAsync then starts the connection and invokes subscribe. When the connection closes, the
 * Closed handler waits with a doubling delay and calls ConnectAsync again; reaching Connected
 * resets the delay, and a refused subscribe forces the longest wait. Dispose sets a flag that ends
 * this loop.
 */
using System;
using System.Threading.Tasks;
using TelreVan.ProWatchDataObjects;
using TelreVan.Settings;
using TelreVan.Settings.GeneralSettings;
using Microsoft.AspNet.SignalR.Client;

internal class HubEventClient : IDisposable
{
    private const int MaxReconnectDelayMs = 60_000;
    private const int ConnectionDelayMs = 2_000;

    private readonly HubConnection _hubConnection;
    private readonly IHubProxy _eventHubProxy;

    /// <summary>
    /// Retry wait in milliseconds, shared by the state, close and connect callbacks. Starting from
    /// 2000, each close doubles it to 4000, 8000, 16000, 32000 and then 64000, after which it stops
    /// growing because it is no longer below the max.
    /// </summary>
    private volatile int _reconnectDelayMs = ConnectionDelayMs;
    private volatile bool _isDisposing;

    public event Action<PwEvent> EventReceived;
    public event Action<PwEvent> AlarmReceived;

    public HubEventClient(ProWatchGeneralSettings settings)
    {
        _hubConnection = GetHubConnection(settings);
        _eventHubProxy = GetHubProxy(settings, _hubConnection);
    }
    
    public async  Task ConnectAsync()
    {
        try
        {
            // Exceptions from starting or subscribing are logged here, not rethrown; a further
            // attempt comes from the Closed handler if the connection closes.
            var connectionStatus = await InitiateNewConection();
            if (connectionStatus.TransStatus != PwTransStatus.Success)
            {
                // A refused subscribe sets the longest wait. The Closed handler will not double
                // it, since 60000 is not below the max.
                _reconnectDelayMs = MaxReconnectDelayMs;
                _hubConnection.Stop();
            }
        }
        catch (Exception exc)
        {
            ProWatchLog.LogException(exc, "Error while reconnecting to prowatch events");
        }
    }

    public void Dispose()
    {
        if (_isDisposing)
        {
            return;
        }

        // Set before the connection is disposed, so a Closed callback raised meanwhile returns
        // early instead of scheduling a reconnect.
        _isDisposing = true;
        _hubConnection.Dispose();
        _hubConnection.Error -= HubConnectionOnError;
        _hubConnection.Closed -= HubConnectionOnClosed;
        _hubConnection.StateChanged -= HubConnectionOnStateChanged;
    }

    public async Task<PwStatus> InitiateNewConection()
    {
        // Start must finish before the hub method is invoked. The proxy and its On handlers were
        // registered in the constructor, ahead of Start.
        await _hubConnection.Start();
        var prowatchStatus = await _eventHubProxy.Invoke<PwStatus>("subscribe");
        ProWatchLog.LogInfo($"SignalR connection established: {prowatchStatus.TransStatus} - {prowatchStatus.TransStatusText}");
        return prowatchStatus;
    }

    private HubConnection GetHubConnection(ProWatchGeneralSettings settings)
    {
        var url = $"http://{settings.Ip}:{settings.SignalRPort}/pwevents";
        var connection = new HubConnection(url);
        connection.Error += HubConnectionOnError;
        connection.Closed += HubConnectionOnClosed;
        connection.StateChanged += HubConnectionOnStateChanged;
        return connection;
    }

    private IHubProxy GetHubProxy(ProWatchGeneralSettings settings, HubConnection connection)
    {
        var proxy = connection.CreateHubProxy("PWEventService");
        proxy["userName"] = settings.UserName;
        proxy["wrkstName"] = "dtuservice";
        proxy.On<PwEvent>("onProwatchEvent", HandleProwatchEvent);
        proxy.On<PwEvent>("onProwatchAlarm", HandleProwatchAlarm);
        return proxy;
    }

    private void HubConnectionOnError(Exception obj)
    {
        ProWatchLog.LogException(obj, "SignalR connection error");
    }

    private void HubConnectionOnStateChanged(StateChange obj)
    {
        if (obj.NewState == ConnectionState.Connected)
        {
            _reconnectDelayMs = ConnectionDelayMs;
        }
        ProWatchLog.LogInfo($"SignalR connection state changed from {obj.OldState} to {obj.NewState}");
    }

    /// <summary>
    /// This is async void because it is an event handler, so the awaits sit inside the try to keep
    /// exceptions from escaping.
    /// </summary>
    private async void HubConnectionOnClosed()
    {
        if (_isDisposing)
        {
            return;
        }

        if (_reconnectDelayMs < MaxReconnectDelayMs)
        {
            _reconnectDelayMs *= 2;
        }

        try
        {
            await Task.Delay(_reconnectDelayMs);
            // Dispose may have run during the wait.
            if (_isDisposing)
            {
                return;
            }
            await ConnectAsync();
        }
        catch (Exception exc)
        {
            ProWatchLog.LogException(exc, "Error while reconnecting to prowatch events");
        }
    }

    private void HandleProwatchEvent(PwEvent pwEvent)
    {
        // Events flagged as alarms are logged but not raised through EventReceived. Alarms reach
        // subscribers through onProwatchAlarm and AlarmReceived instead.
        var message = pwEvent.IsAlarm ? "Event as alarm, skipping" : "Event";
        ProWatchLog.LogProWatchEvent(pwEvent, message);
        if (pwEvent.IsAlarm)
        {
            return;
        }

        EventReceived?.Invoke(pwEvent);
    }

    private void HandleProwatchAlarm(PwEvent pwEvent)
    {
        ProWatchLog.LogProWatchEvent(pwEvent, "Alarm");
        AlarmReceived?.Invoke(pwEvent);
    }
}
