/*
 * Keeps one remote camera analyser per real-time channel, creating it when the channel provider
 * reports a started channel and stopping it when the channel is removed. Start subscribes to the
 * provider's events and launches a background loop. In service mode, started channels go through a
 * bounded queue that the loop drains one at a time; otherwise each start runs on its own task. The
 * analyser dictionary is shared by the handlers, the loop and Stop, and Stop and both handlers do
 * nothing while Image360 server usage is allowed.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Util.TaskUtility;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

internal class RemoteAnalyticsManager : IService, ICloudStartService
{
    private readonly IRtChannelsProvider _rtChannelsProvider;
    private readonly IChannelAnalysersProvider _channelAnalysersProvider;
    private readonly ICameraAnalyserFactory _remoteCameraAnalyserFactory;
    private readonly ICommonConfigReader _commonConfigReader;
    private readonly IVideoServerProvider _videoServerProvider;
    private CancellationTokenSource _taskCancellationTokenSource;

    private readonly ConcurrentDictionary<Guid, ICameraAnalyser> _cameraAnalysers = new ConcurrentDictionary<Guid, ICameraAnalyser>();
    /// <summary>
    /// Holds channel ids waiting for the queue loop, with a capacity of 1000; overload is detected
    /// by checking the Overload flag after each enqueue.
    /// </summary>
    private readonly AsyncDataQueue<Guid> _cameraStartedForRemoteAnalysisQueue = new AsyncDataQueue<Guid>(1000, false, false);

    public RemoteAnalyticsManager(
        IRtChannelsProvider rtChannelsProvider,
        IChannelAnalysersProvider channelAnalysersProvider,
        ICameraAnalyserFactory remoteCameraAnalyserFactory,
        ICommonConfigReader commonConfigReader,
        IVideoServerProvider videoServerProvider)
    {
        _rtChannelsProvider = rtChannelsProvider;
        _channelAnalysersProvider = channelAnalysersProvider;
        _remoteCameraAnalyserFactory = remoteCameraAnalyserFactory;
        _commonConfigReader = commonConfigReader;
        _videoServerProvider = videoServerProvider;
    }

    /// <summary>
    /// When true, Stop and both channel handlers return at once, so analysers are neither created
    /// nor stopped.
    /// </summary>
    private bool ShouldStopServices => _videoServerProvider.Image360ServerUsageAllowed();


    public void Start()
    {
        // A fresh token source per Start; the loop captures its token, so cancelling this source
        // in Stop is what ends that loop.
        _taskCancellationTokenSource = new CancellationTokenSource();
        _rtChannelsProvider.RtChannelStarted += RtChannelsProvider_ChannelStarted;
        _rtChannelsProvider.RtChannelRemoved += RtChannelsProvider_ChannelStopped;

        var cancellationToken = _taskCancellationTokenSource.Token;

        // регулярно опрашиваем очередь с камерами, ждем перемещения в нее камер и запускаем удаленную видеоаналитику
        TaskLauncher.LaunchTask(() => ProcessQueue(cancellationToken), "Exception during task execution");
    }

    public void Stop()
    {
        // Returning here skips the cancellation and unsubscription too, so the loop and event
        // handlers stay attached.
        if (ShouldStopServices)
            return;

        _taskCancellationTokenSource?.Cancel();

        _rtChannelsProvider.RtChannelStarted -= RtChannelsProvider_ChannelStarted;
        _rtChannelsProvider.RtChannelRemoved -= RtChannelsProvider_ChannelStopped;

        // Waits at most 30000 ms; if the analysers take longer, Stop continues and clears the
        // dictionary while they may still be stopping.
        Task.Run(StopRemoteAnalyzers).Wait(30000);

        _cameraAnalysers.Clear();
    }

    public bool TryGetCameraAnalyser(Guid cameraId, out ICameraAnalyser cameraAnalyser)
    {
        return _cameraAnalysers.TryGetValue(cameraId, out cameraAnalyser);
    }

    private void RtChannelsProvider_ChannelStarted(Guid rtChannelId)
    {
        if (ShouldStopServices)
            return;

        // In service mode, starts are serialized through the queue and the loop; otherwise every
        // start runs as its own task, so several can run concurrently.
        if (ArchiveFlags.IsServiceMode())
        {
            StartRemoteAnalyzer(rtChannelId);
            return;
        }

        TaskLauncher.LaunchTask(() => StartRemoteAnalyzerAsync(rtChannelId), "Exception during task execution");
    }

    /// <summary>
    /// Перемещаем камеру в очередь стартеров удаленной видеоаналитики
    /// </summary>
    private void StartRemoteAnalyzer(Guid rtChannelId)
    {
        _cameraStartedForRemoteAnalysisQueue.Enqueue(rtChannelId);

        // The overload is logged and the flag cleared, so a later overload is reported again
        // rather than only the first.
        if (_cameraStartedForRemoteAnalysisQueue.Overload)
        {
            LoggerFactory.NotifyAdministrator("Cloud start queue for remote analytics is overloaded. (0E5671A6-2805-4D7C-9339-3068B4896A9E)");
            AnalyticsLoggers.ArchiveServerLogger.LogError("Cloud start queue for remote analytics is overloaded. (0E5671A6-2805-4D7C-9339-3068B4896A9E)");
            _cameraStartedForRemoteAnalysisQueue.ClearOverloadFlag();
        }
    }

    /// <summary>
    /// Асинхронно запускаем удаленную видеоаналитику без перемещения в очередь для запуска
    /// </summary>
    private async Task StartRemoteAnalyzerAsync(Guid cameraId)
    {
        try
        {
            var channel = _rtChannelsProvider.GetRealTimeCameraChannel(cameraId)?.ChDef;
            if (channel == null)
                return;

            var cameraChannelAnalyzer = _channelAnalysersProvider.GetOrCreateCameraChannelAnalyser(cameraId, analyseRemote: true, analyseLocal: false, createIfNotExists: false);
            if (cameraChannelAnalyzer == null)
                return;

            // Continues only if the channel has at least one analyser or its motion detector is
            // enabled.
            if (!cameraChannelAnalyzer.GetAnalyzers().Any() && !channel.IsMotionDetectorEnabled)
                return;

            // An existing analyser is removed and stopped first. This happens before the
            // remote-server check, so if remote analytics is now off, the old analyser is stopped
            // and none replaces it.
            if (_cameraAnalysers.ContainsKey(cameraId))
                RtChannelsProvider_ChannelStopped(cameraId);

            var cameraConfig = _commonConfigReader.GetCommonConfig().TryGetBindings(cameraId);
            if (!cameraConfig.IsUseRemoteVideoAnalyticsServer())
                return;

            var cameraAnalyser = _remoteCameraAnalyserFactory.CreateCameraAnalyser(channel);
            // Stored before InitializeAsync, so TryGetCameraAnalyser can return an analyser that
            // is still initializing; if initialization throws, the exception is logged and the
            // entry remains.
            _cameraAnalysers[cameraId] = cameraAnalyser;
            await cameraAnalyser.InitializeAsync();
        }
        catch (Exception ex)
        {
            AnalyticsLoggers.ArchiveServerLogger.LogException(ex, $"[{cameraId}] Ошибка при запуске удаленной видеоаналитики по камере");
        }
    }

    private void RtChannelsProvider_ChannelStopped(Guid rtChannelId)
    {
        if (ShouldStopServices)
            return;

        _cameraAnalysers.TryRemove(rtChannelId, out var cameraAnalyser);
        if (cameraAnalyser != null)
        {
            // Stopping is launched as a separate task and not awaited, so the handler returns
            // before the analyser has stopped.
            TaskLauncher.LaunchTask(cameraAnalyser.StopAllAsync, "Exception during task execution");
        }
    }

    private async Task ProcessQueue(CancellationToken ctCustom)
    {
        while (!ctCustom.IsCancellationRequested)
        {
            var cameraId = await _cameraStartedForRemoteAnalysisQueue.DequeueAsync(ctCustom);
            await StartRemoteAnalyzerAsync(cameraId);
        }
    }

    private async Task StopRemoteAnalyzers()
    {
        // Analysers are stopped one after another, so the total time counts against the 30-second
        // wait in Stop.
        foreach (var analyser in _cameraAnalysers.Values)
        {
            await analyser.StopAllAsync();
        }
    }
}
