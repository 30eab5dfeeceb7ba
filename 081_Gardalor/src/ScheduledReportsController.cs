/*
 * Runs scheduled analytic reports. RebuildSchedule collects tasks from the common config and one
 * report generator per analyst type, then loads both into a ScheduledReportEngine and a fresh
 * SchedulePool. It also wires the pool's ReportGenerationDue event to the engine. A timer, idle
 * until the first rebuild, then polls the pool every 200 ms. _lo serializes rebuilds, ticks and
 * disposal, so a tick never sees a half-replaced pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gardalor.Schedule;
using Gardalor.Analysis;
using Gardalor.Config;
using Gardalor.ScheduledReports;
using Gardalor.Action_;

public class ScheduledReportsController : IDisposable
{
    private readonly ICommonConfigReader _commonConfigController;
    private readonly object _lo = new object();
    private SchedulePool _analyticTasksSchedulePool;
    private readonly ScheduledReportEngine _scheduledReportGenerator;

    private Timer _timer;

    public ScheduledReportsController(ICommonConfigReader commonConfigReader, EmailServicesProvider emailServicesProvider, Guid serverId)
    {
        _commonConfigController = commonConfigReader;
        _scheduledReportGenerator = new ScheduledReportEngine(emailServicesProvider, _commonConfigController, serverId);
        // Created stopped, so no tick runs before RebuildSchedule has built a pool.
        _timer = new Timer(TimerTickCallback, null, Timeout.Infinite, Timeout.Infinite);
    }

    public void RebuildSchedule(IChannelAnalysersProvider channelAnalysersProvider)
    {
        lock (_lo)
        {
            // Detaching the old pool first keeps it from raising events into the engine after its
            // state is cleared.
            if (_analyticTasksSchedulePool != null)
                _analyticTasksSchedulePool.ReportGenerationDue -= _scheduledReportGenerator.GenerateReport;

            var schedulePool = GetAnalyticTasks();
            var scheduledReportSenders = GetScheduleReportSenders(channelAnalysersProvider);

            _scheduledReportGenerator.ClearState();
            _scheduledReportGenerator.AddActions(schedulePool, scheduledReportSenders);
            CreateAnalyticTasksSchedulePool(schedulePool);

            _analyticTasksSchedulePool.ReportGenerationDue += _scheduledReportGenerator.GenerateReport;
        }
        // Runs outside the lock and fires at once, then every 200 ms; a later rebuild restarts the
        // same schedule.
        _timer.Change(0, 200);
    }

    private List<IScheduledReportGenerator> GetScheduleReportSenders(IChannelAnalysersProvider channelAnalysersProvider)
    {
        var senders = new List<IScheduledReportGenerator>();

        var channelAnalysers = channelAnalysersProvider.GetAllChannelAnalysers();

        foreach (var channel in channelAnalysers)
        {
            var analysts = channel.GetAllAnalysts().Where(analyst => analyst is IScheduledReportGenerator);
            foreach (var analyst in analysts)
            {
                // Only the first analyst of each concrete type is kept, so two channels with the
                // same analyst type yield one generator.
                if (!senders.Any(v => v.GetType() == analyst.GetType()))
                {
                    var sender = analyst as IScheduledReportGenerator;
                    senders.Add(sender);
                }
            }
        }
        return senders;
    }

    private void CreateAnalyticTasksSchedulePool(IEnumerable<AnalyticScheduledTask> analyticTasks)
    {
        var scheduleTasks = analyticTasks.Cast<ScheduledTask>().ToList();

        _analyticTasksSchedulePool?.Terminate();
        _analyticTasksSchedulePool = new SchedulePool(Guid.Empty, scheduleTasks, "Schedule_AnalyticReports", "Load all analytic scheduled tasks", "Load list of last ran analytic scheduled tasks");
    }

    private List<AnalyticScheduledTask> GetAnalyticTasks()
    {
        var commonConfig = _commonConfigController.GetCommonConfig();
        var providerTasks = new AnalyticScheduledTasksProvider(commonConfig).GetTasks().Where(t => t.ReportAction != null);
        var channels = commonConfig.ChannelsConfig.SecChannels;

        // Tasks pass only if they have a report action and at least one channel has their analytic
        // enabled. Passing tasks are marked WasScheduled as a side effect while ToList runs, and a
        // task already marked is dropped.
        var tasks = providerTasks.Where(t => channels.Any(ch => ch.IsAnalyticEnabled(t.AnalyticId))).Where(task =>
        {
            if (task.WasScheduled)
            {
                return false;
            }
            task.WasScheduled = true;
            return true;
        }).ToList();
        return tasks;
    }

    private void TimerTickCallback(object _)
    {
        lock (_lo)
        {
            try
            {
                // Exceptions are logged and swallowed, so one failing tick does not stop later
                // ticks.
                _analyticTasksSchedulePool.StartTasksFromPoolIfNeed();
            }
            catch (Exception e)
            {
                LoggerFactory.LogErrorWithMessage(e, "Ошибка при запуске планировщика автоотчетов");
            }
        }
    }

    public void Dispose()
    {
        // The timer is disposed first, then the pool is detached and terminated under the lock, so
        // a tick already holding the lock finishes before termination.
        _timer?.Dispose();
        lock (_lo)
        {
            if (_analyticTasksSchedulePool != null)
            {
                _analyticTasksSchedulePool.ReportGenerationDue -= _scheduledReportGenerator.GenerateReport;
                _analyticTasksSchedulePool.Terminate();
            }
        }
    }
}
