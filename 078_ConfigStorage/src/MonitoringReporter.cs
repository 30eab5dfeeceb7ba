/*
 * Periodically pushes the current config to a monitoring publisher while the monitoring feature is
 * enabled. StartReporting loops without end. Each round runs one send on its own long-running
 * task, waits for it to finish, then waits 60000 ms. Sends therefore never overlap, and each
 * interval counts from the end of the previous send.
 */
using System;
using System.Threading.Tasks;


public class MonitoringReporter
{
    private readonly MonitoringInfoPublisher _monitoringInfoPublisher;
    private readonly DisabledFeaturesInfo _disabledFeaturesInfo;
    private readonly IConfigStorageReader _configStorageReader;
    private readonly IStorageService _storageService;

    private const int ReportIntervalMs = 60000;

    internal MonitoringReporter(
        MonitoringInfoPublisher monitoringInfoPublisher,
        DisabledFeaturesInfo disabledFeaturesInfo,
        IConfigStorageReader configStorageReader,
        IStorageService storageService)
    {
        _monitoringInfoPublisher = monitoringInfoPublisher;
        _disabledFeaturesInfo = disabledFeaturesInfo;
        _configStorageReader = configStorageReader;
        _storageService = storageService;
    }

    public async Task StartReporting()
    {
        // When monitoring is disabled, the returned task completes at once and no send happens.
        if (_disabledFeaturesInfo.IsMonitoringDisabled())
        {
            return;
        }

        while (true)
        {
            await SendMonitoringInfoAsync().ConfigureAwait(false);

            await Task.Delay(ReportIntervalMs).ConfigureAwait(false);
        }
    }

    private Task SendMonitoringInfoAsync()
    {
        Task t = new Task(SendMonitoringInfo, TaskCreationOptions.LongRunning);
        t.Start();

        return t;
    }

    private void SendMonitoringInfo()
    {
        try
        {
            // An unavailable storage just skips this round; the loop tries again after the next
            // delay.
            if (!_storageService.IsStorageAvailable())
            {
                return;
            }

            Gardalor.Config.CommonConfig config = _configStorageReader.GetConfig();

            _monitoringInfoPublisher.PushMonitoringInfo(config);
        }
        catch (Exception e)
        {
            LoggerHub.LogExceptionWithMessage(e, "Непредвиденная ошибка при отправке данных в мониторинг.");
        }
    }
}
