/*
 * Runs a background thread that repeatedly replicates frames from an external archive into the
 * local archive through ArchiveReplicationWorker. The thread starts inside the constructor and
 * idles until IsEnabled is set. Each pass opens a time scope from the ITimeConverter's scope
 * factory, processes pending frames until the scope expires or sync cannot continue, and then
 * stops the download. Dispose only sets a volatile flag; the loop sees it at its next check, and
 * the finally block stops the download.
 */
using System;
using System.Threading;
using Gardalor.Util;

/// <summary>
/// Фоновая синхронизация с внешним архивом
/// </summary>
internal class ExternalArchiveSyncWorker : IDisposable
{
    /// <summary>
    /// Pause used when the replication worker asks for one, when the configured delay since the
    /// last sync has not passed, and as the first value passed to BeginScope.
    /// </summary>
    private const int SyncPauseMs = 500;

    private volatile bool _isDisposed;
    private readonly ArchiveReplicationWorker _replicationWorker;
    private readonly ITimeConverter _timeConverter;
    private readonly double _delayBetweenSyncsMs;
    private readonly double _timeOffset;
    /// <summary>
    /// Volatile so that changes made from other threads reach the worker loop; it defaults to
    /// false, so no sync runs until it is enabled.
    /// </summary>
    private volatile bool _isEnabled;
    private readonly double _syncDurationMs;

    public bool IsEnabled
    {
        get { return _isEnabled; }
        set { _isEnabled = value; }
    }

    public void Dispose()
    {
        _isDisposed = true;
    }

    public ExternalArchiveSyncWorker(Guid channelId, IDateQueue monitoring, FrameReceiver archiveInfo, FrameSourceInfo archiveWriter,
        IChannelReplicator externalArchiveFramesReceiver, ITimeConverter externalSyncMonitorProvider, double delayBetweenSyncsMs = 0d)
    {
        // channelId is a Guid and is passed on without validation.
        if (monitoring == null) throw new ArgumentNullException("monitoring");
        if (archiveInfo == null) throw new ArgumentNullException("archiveInfo");
        if (archiveWriter == null) throw new ArgumentNullException("archiveWriter");
        if (externalArchiveFramesReceiver == null) throw new ArgumentNullException("externalArchiveFramesReceiver");
        if (externalSyncMonitorProvider == null) throw new ArgumentNullException("externalSyncMonitorProvider");

        _timeConverter = externalSyncMonitorProvider;
        _delayBetweenSyncsMs = delayBetweenSyncsMs;
        _isDisposed = false;
        _replicationWorker = new ArchiveReplicationWorker(channelId, monitoring, archiveInfo, archiveWriter, externalArchiveFramesReceiver);
        _timeOffset = externalArchiveFramesReceiver.FrameIntervalSeconds();
        _syncDurationMs = externalArchiveFramesReceiver.ReplicationTimeoutMs();
        // The thread starts before the constructor returns, so every field it reads must already
        // be assigned above.
        ThreadWrapper.Run(new ThreadWorkFunc(WorkFunc), "External Arch Sync");
    }

    private void WorkFunc(ThreadArgs threadArgs)
    {
        try
        {
            int lastCheckTick = 0;
            int lastSyncTick = 0;
            // The factory is created once per thread run and disposed when the loop exits.
            using (IScopeFactory scopeFactory = _timeConverter.ToArchiveTime(_timeOffset))
            {
                while (threadArgs.IsNotCanceled && !_isDisposed)
                {
                    try
                    {
                        if (!IsEnabled)
                        {
                            Thread.Sleep(250);
                            continue;
                        }
                        // Limits attempts to one per 250 ms; RestartIfElapsed moves lastCheckTick
                        // forward when it succeeds.
                        if (!TimeoutChecks.RestartIfElapsed(ref lastCheckTick, 250d))
                        {
                            Thread.Sleep(250);
                            continue;
                        }
                        // lastSyncTick changes only after an interrupted pass, so the delay is
                        // applied after interruptions and measured from that point.
                        if (_delayBetweenSyncsMs > 0d && !TimeoutChecks.IsTimedOut(lastSyncTick, _delayBetweenSyncsMs))
                        {
                            Thread.Sleep(SyncPauseMs);
                            continue;
                        }
                        using (IScopedTimeRange scope = scopeFactory.BeginScope(SyncPauseMs, _syncDurationMs))
                        {
                            // A null scope skips the pass; the using block accepts null and
                            // disposes nothing.
                            if (scope == null)
                                continue;

                            if (_replicationWorker.StartDownload())
                            {
                                while (threadArgs.IsNotCanceled && !_isDisposed && _replicationWorker.CanContinueSync())
                                {
                                    // Disabling the worker or running out of scope time ends the
                                    // inner loop early, before the next frame.
                                    if (!IsEnabled || scope.Expired)
                                        break;

                                    bool needPause;
                                    _replicationWorker.ProcessPendingFrame(out needPause);
                                    // Moves the scope's end to the last synced frame so that the
                                    // scope tracks how far the sync has progressed.
                                    scope.SetEndTime(_replicationWorker.LastSyncedFrameTime);
                                    if (needPause)
                                        Thread.Sleep(SyncPauseMs);
                                }
                            }
                            if (_replicationWorker.Interrupted)
                                lastSyncTick = Environment.TickCount;

                            // Runs after every pass, whether StartDownload succeeded or not.
                            _replicationWorker.StopDownload();
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors within one pass are logged and the loop continues with the next
                        // pass.
                        LoggerFactory.LogException(e, "mdkwmdwkmk");
                    }
                }
            }
        }
        catch (Exception e)
        {
            // An error outside the loop ends the thread; the finally block still stops the
            // download.
            LoggerFactory.LogException(e, "cklwkwk");
        }
        finally
        {
            _replicationWorker.StopDownload();
        }
    }
}
