/*
 * Keeps one report bucket per send-report action id, each holding generation services and pending
 * report settings, and runs a background worker that generates and sends those reports. AddActions
 * initializes actions, queues their ids and attaches generators whose type GUID matches a report's
 * analyst id. It then starts the worker if none is running and a bucket exists. GenerateReport
 * adds report settings, with channels limited to this server's, to the action's bucket. The worker
 * rotates through the queued ids, taking one pending report per visit, running the matching
 * services and sending the result by email or file. ClearState cancels the worker and replaces the
 * shared collections.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Action_;
using Gardalor.Config;
using Gardalor.Schedule;
using Gardalor.ScheduledReports;

public sealed class ScheduledReportEngine
{
    private readonly IMcLogger _logger = LoggerFactory.GetLogger("ScheduledReports");

    /// <summary>
    /// A ConcurrentBag has no key lookup, so every access finds a bucket by scanning for its
    /// GroupId.
    /// </summary>
    private ConcurrentBag<ScheduledReportBucket> _generatedReports;
    /// <summary>
    /// Action ids visited by the worker; each dequeued id is enqueued again, so the queue works as
    /// a rotating list rather than a one-shot work list.
    /// </summary>
    private ConcurrentQueue<Guid> _scheduledReportActionsQueue;
    /// <summary>
    /// Records the analyst id each generation service was created for; it is used to avoid a second
    /// service per analyst in a bucket and to pair reports with services.
    /// </summary>
    private readonly ConcurrentDictionary<ScheduledReportGenerationService, Guid> _entryAnalysts =
        new ConcurrentDictionary<ScheduledReportGenerationService, Guid>();

    private readonly IScheduledReportSender<MailScheduledReportSettingsForSend> _emailSender;
    private readonly IScheduledReportSender<FileScheduledReportSettingsForSend> _fileSender;
    private readonly ICommonConfigReader _commonConfigReader;
    private readonly Guid _serverId;

    /// <summary>
    /// Non-null and not cancelled means the worker is running; AddActions checks this before
    /// starting another one.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;

    public ScheduledReportEngine(EmailServicesProvider emailServicesProvider,
        ICommonConfigReader commonConfigReader, Guid serverId)
    {
        _commonConfigReader = commonConfigReader;
        _serverId = serverId;
        _scheduledReportActionsQueue = new ConcurrentQueue<Guid>();
        _generatedReports = new ConcurrentBag<ScheduledReportBucket>();
        _emailSender = new MailScheduledReportSender(emailServicesProvider);
        _fileSender = new FileScheduledReportSender();

        _logger.LogInfo("Report engine created");
    }

    public void GenerateReport(ISendScheduledReportAction sendScheduledReportAction)
    {
        try
        {
            var actionId = sendScheduledReportAction.ActionId;

            _logger.LogInfo($"Report action {actionId} started");

            // Buckets are only created once AddActions has matched a generator, so without one the
            // settings are dropped and logged.
            if (!_generatedReports.Any())
            {
                _logger.LogInfo(
                    $"Report generators list is empty (no analysts enabled), skipping report generation for action {actionId}...");
                return;
            }

            // The action is injected and initialized before its report settings are created from
            // it.
            InitSendReportAction(sendScheduledReportAction);

            var mode = _generatedReports.Any(q => q.GroupId == actionId) ? "replaced" : "added";

            _logger.LogInfo($"Report settings is {mode}");

            var reportData = _generatedReports.FirstOrDefault(q => q.GroupId == actionId);

            if (reportData == null)
            {
                reportData = new ScheduledReportBucket(actionId);
                _generatedReports.Add(reportData);
            }

            var reports = sendScheduledReportAction.CreateReportSettingsForSend();

            var commonConfig = _commonConfigReader.GetCommonConfig();
            var serverChannelsId = commonConfig.GetServerChannels(_serverId).Select(ch => ch.Id);

            foreach (var report in reports)
            {
                // Keeps only channels this server owns, e.g. report channels {A,B,C} with server
                // channels {B,C,D} leaves {B,C}; an empty result still queues the report.
                report.ReportSettings.ChannelIds = report.ReportSettings.ChannelIds.Intersect(serverChannelsId).ToList();
            }

            foreach (var report in reports)
            {
                // The worker takes these one at a time with TryTake.
                reportData.Reports.Add(report);
            }

            _generatedReports.Add(reportData);
        }
        catch (Exception ex)
        {
            _logger.LogException(ex, "Failed to generate a scheduled report");
        }
    }

    public void AddActions(List<AnalyticScheduledTask> tasks,
        IReadOnlyList<IScheduledReportGenerator> generators)
    {
        // The action list is materialized first; each action is handled in its own try, so one
        // failing action does not stop the rest.
        foreach (var action in tasks.SelectMany(task => task.Actions.OfType<ISendScheduledReportAction>()).ToList())
        {
            try
            {
                InitSendReportAction(action);

                var reports = action.CreateReportSettingsForSend();

                // The id is queued before generators are attached, even if no generator ends up
                // matching.
                _scheduledReportActionsQueue.Enqueue(action.ActionId);

                foreach (var report in reports)
                {
                    AddReportGenerators(action.ActionId, report.AnalystId, generators);
                }
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, $"Failed to create report generator for action {action.ActionId}");
            }
        }

        // Starts the worker only when none is running and at least one bucket exists.
        if ((_cancellationTokenSource == null || _cancellationTokenSource.IsCancellationRequested) && !_generatedReports.IsEmpty)
            StartEngine();
    }

    public void ClearState()
    {
        // The worker is cancelled before the collections are swapped; the cancelled token source
        // lets the next AddActions start a fresh worker.
        StopEngine();
        _generatedReports = new ConcurrentBag<ScheduledReportBucket>();
        _scheduledReportActionsQueue = new ConcurrentQueue<Guid>();
        _entryAnalysts.Clear();
    }

    private void AddReportGenerators(Guid actionId, Guid analystId, IEnumerable<IScheduledReportGenerator> generators)
    {
        foreach (var gen in generators)
        {
            // A generator is used only when the GUID of its runtime type equals analystId; null
            // entries are skipped.
            if (gen == null || !analystId.Equals(gen.GetType().GUID))
                continue;

            var rd = _generatedReports.FirstOrDefault(q => q.GroupId == actionId);

            // A bucket is created for the action if none exists yet, and one generator is attached
            // per analyst.
            if (rd == null)
            {
                rd = new ScheduledReportBucket(actionId);
                _generatedReports.Add(rd);
            }

            // Skips a bucket that already has a service for this analyst, so repeated AddActions
            // calls do not add duplicates.
            if (rd.Entries.Any(e => _entryAnalysts.TryGetValue(e, out var id) && id == analystId))
                continue;

            var entry = new ScheduledReportGenerationService(gen);
            _entryAnalysts[entry] = analystId;
            rd.Entries.Add(entry);
        }
    }

    #region Reports

    private void StartEngine()
    {
        // This call is outside AddActions' per-action try, so a load failure throws out of
        // AddActions.
        Assembly.Load("EPPlus, Version=4.5.1.0");

        _cancellationTokenSource = new CancellationTokenSource();

        var thread = new Task(RunReports, TaskCreationOptions.LongRunning);
        thread.Start();

        _logger.LogInfo("Report engine started");
    }

    private void StopEngine()
    {
        // Returns without logging when already stopped, so repeated calls are harmless.
        if (_cancellationTokenSource == null || _cancellationTokenSource.IsCancellationRequested)
            return;

        _cancellationTokenSource.Cancel();

        _logger.LogInfo("Report engine stopped");
    }

    /// <summary>
    /// Handles at most one pending report of the action per call, running it through every service
    /// registered for the report's analyst.
    /// </summary>
    private async Task RunSendReportActionAsync(Guid actionId, CancellationToken quitSignal)
    {
        var reportData = _generatedReports.FirstOrDefault(q => q.GroupId == actionId);

        if (reportData == null)
        {
            _logger.LogInfo($"Report by actionId {actionId} was not found!");
            return;
        }

        // An empty bag means nothing is due for this action on this visit; the rotation comes back
        // to it later.
        if (!reportData.Reports.TryTake(out var report) || report == null) return;

        foreach (var generator in reportData.Entries.Where(e =>
                     _entryAnalysts.TryGetValue(e, out var id) && id == report.AnalystId))
        {
            var analystId = report.AnalystId;

            _logger.LogInfo($"Generating a report with analystId {analystId}");

            // Cancellation is checked before generating and before sending, so a stop request does
            // not begin a new step.
            quitSignal.ThrowIfCancellationRequested();

            var reportResult = await generator.GenerateReportAsync(report, quitSignal);

            _logger.LogInfo($"Sending a report for channel with analystId {analystId}");

            quitSignal.ThrowIfCancellationRequested();

            // The sender is chosen by SenderType and the settings are cast to that sender's
            // settings class; any other sender type is generated but not sent.
            if (report.SenderType == ScheduledReportSenderType.Email)
            {
                await _emailSender.SendAsync(reportResult, (MailScheduledReportSettingsForSend)report,
                    quitSignal);
            }

            if (report.SenderType == ScheduledReportSenderType.File)
            {
                await _fileSender.SendAsync(reportResult, (FileScheduledReportSettingsForSend)report,
                    quitSignal);
            }

            _logger.LogInfo($"Sent a report for channel with analystId {analystId}");
        }
    }

    /// <summary>
    /// The outer loop logs any non-cancellation exception and restarts the inner loop, so one
    /// failing report does not end the worker; cancellation breaks out.
    /// </summary>
    private async Task RunReports(CancellationToken quitSignal)
    {
        while (!quitSignal.IsCancellationRequested)
        {
            try
            {
                while (!quitSignal.IsCancellationRequested)
                {
                    if (!_scheduledReportActionsQueue.TryDequeue(out var reportSettingsActionId))
                    {
                        // Polls every 100 ms while the queue is empty; the token makes Delay throw
                        // on cancellation, which is caught below.
                        await Task.Delay(100, quitSignal);
                        continue;
                    }

                    // Re-enqueued before processing to give a round robin: with A and B queued,
                    // the worker serves A, B, A, B, one report per visit.
                    _scheduledReportActionsQueue.Enqueue(reportSettingsActionId);
                    await RunSendReportActionAsync(reportSettingsActionId, quitSignal);
                }
            }
            catch (TaskCanceledException)
            {
                break;
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, "Exception in scheduled report engine");
            }
        }
    }

    /// <summary>
    /// Injects field dependencies into the action and initializes it with a newly created host; the
    /// action must also be an IAction for the cast to succeed.
    /// </summary>
    private static void InitSendReportAction(ISendScheduledReportAction scheduledReportAction)
    {
        var host = ActionHostFactory.Create(Guid.Empty);
        var injecter = FieldDependenciesInjectorProvider.GetDependenciesInjector();
        IAction action = (IAction)scheduledReportAction;

        injecter.InjectDependencies(action);

        action.Initialize(host);
    }

    private async void RunReports()
    {
        try
        {
            // Reads the token source when it runs, which is why StartEngine assigns it before
            // starting the task.
            await RunReports(_cancellationTokenSource.Token);
        }
        catch (Exception ex)
        {
            _logger.LogException(ex, "Error in scheduled report engine");
        }
    }

    #endregion
}
