/*
 * Reports connection-loss diagnostics issues to the messenger bot service as outage events. Open
 * reads the system token from the single-server config and then subscribes a handler to issue
 * additions. Close, which Dispose also calls, unsubscribes that handler. Each matching issue
 * becomes a SystemMonitoringEvent, which is sent only while the connector reports a connection.
 */
using System;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ConfigProviding;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using Gardalor.SelfDiagnostics.Issues;

internal class MessengerChannelsMonitor : IService, IDisposable, ISessionControl
{
    private readonly IMessengerBotConnector _botServiceConnection;

    private readonly SelfDiagnostics _selfDiagnostics;

    private readonly ISingleServerConfigReader _singleServerConfigReader;

    /// <summary>
    /// Set in Open before the handler is subscribed, and copied into every event sent afterwards.
    /// </summary>
    private Guid _systemToken;

    private readonly IMcLogger _logger = LoggerFactory.GetLogger("MessengerChannelsMonitoring");

    public MessengerChannelsMonitor(IMessengerBotConnector botServiceConnection,
        SelfDiagnostics selfDiagnostics,
        ISingleServerConfigReader singleServerConfigReader)
    {
        _botServiceConnection = botServiceConnection;
        _selfDiagnostics = selfDiagnostics;
        _singleServerConfigReader = singleServerConfigReader;
    }

    public void Open()
    {
        var config = _singleServerConfigReader.TryGetSingleServerConfig().Config;
        _systemToken = config.BotServiceSettings.SystemToken;
        _selfDiagnostics.OnIssueAdd(new ScheduledAction(OnServicesAdd));
    }

    public void Close()
    {
        _selfDiagnostics.OnIssueRemove(new ScheduledAction(OnServicesAdd));
    }

    public void Dispose()
    {
        Close();
    }

    /// <summary>
    /// This is async void so it fits the issue callback. Issues with any code other than
    /// ConnectionLost are ignored.
    /// </summary>
    private async void OnServicesAdd(Issue issue)
    {
        if (issue.GetCode() != IssueCode.ConnectionLost) return;
        await AnnounceService(issue, _systemToken);
    }

    private async Task AnnounceService(Issue issue, Guid systemToken)
    {
        var eventData = new SystemMonitoringEvent
        {
            EventSourceId = issue.GetSourceId(),
            EventSourceName = issue.GetSourceName(),
            EventType = SystemMonitoringEventTypes.Outage,
            LocalTime = DateTime.Now,
            SystemToken = systemToken
        };
        try
        {
            // While the connector is disconnected the event is dropped, not queued or retried.
            if (_botServiceConnection.IsConnected)
            {
                await _botServiceConnection.SendMonitoringEventAsync(eventData);
            }
        }
        catch (Exception ex)
        {
            // Send failures are only logged, so they never reach the async void caller.
            _logger.LogException(ex, ex.Message);
        }
    }
}
