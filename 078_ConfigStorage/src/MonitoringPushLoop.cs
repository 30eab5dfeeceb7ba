/*
 * Starts a background loop that repeatedly pushes monitoring information built from the current
 * server config, unless the paths provider reports server-dependent applications. Each pass checks
 * storage availability first and fetches config and attempts a push only when storage is
 * available. It then waits one minute, or two seconds after a failed push, so failures retry
 * quickly.
 */
using System;
using System.Threading.Tasks;
using Gardalor.Config;
using Gardalor.Util;
using Gardalor.Util.TaskUtility;

internal class MonitoringPushLoop
{
    private readonly IStorageService _storageService;
    private readonly IMonitoringInfoPusher _monitoringInfoPusher;
    private readonly ConnectionSettings _connectionSettings;
    private readonly IServerConfigProvider _serverConfigProvider;
    private const int TimerWaitingTimeDelayMs = 60000;
    private const int TimerWaitingTimeDelayOnErrorMs = 2000;

    internal MonitoringPushLoop(ConnectionSettings connectionSettings,
                                IStorageService storageService,
                                IMonitoringInfoPusher monitoringInfoPusher,
                                IServerConfigProvider serverConfigProvider)
    {
        _connectionSettings = connectionSettings;
        _storageService = storageService;
        _monitoringInfoPusher = monitoringInfoPusher;
        _serverConfigProvider = serverConfigProvider;
    }

    public void Start()
    {
        if (_connectionSettings.GetCommonPathesProvider().IsServerDependentApplications())
        {
            return;
        }

        TaskLauncher.LaunchTask(ContinuousSendMonitoringInfo, "Exception during task execution");
    }

    private async Task ContinuousSendMonitoringInfo()
    {
        // There is no exit condition; every pass ends in a delay.
        while (true)
        {
            var success = _storageService.IsStorageAvailable();
            // Unavailable storage keeps this one-minute default, so only a failed push, not
            // missing storage, triggers the short retry.
            var waitingTimeDelayMs = TimerWaitingTimeDelayMs;
            if (success)
            {
                var commonConfig = _serverConfigProvider.GetConfig();
                success = await _monitoringInfoPusher.TryPushMonitoringInfoAsync(commonConfig);
                waitingTimeDelayMs = success ? TimerWaitingTimeDelayMs : TimerWaitingTimeDelayOnErrorMs;
            }
            await Task.Delay(waitingTimeDelayMs).ConfigureAwait(false);
        }
    }
}
