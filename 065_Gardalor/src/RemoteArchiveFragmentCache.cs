/*
 * Caches the fragment groups of one channel, which an IFragmentsGrouper fetches on a background
 * task, and decides from the reported playback position when to fetch again. UpdateSources stores
 * the handlers and playback parameters, starts a merge and waits for it. OnTimeReported compares
 * the position against a window derived from the last result: inside the inner bounds nothing
 * happens. Outside them, a merge may start, at most once per period, and the call waits only when
 * the position has left the outer bounds. Only one merge task exists at a time, and all shared
 * fields are guarded by m_criticalSection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Gardalor.NewArchive;

internal class RemoteArchiveFragmentCache
{
    /// <summary>
    /// Period passed to TimeHelper.PeriodSwitched to limit how often OnTimeReported restarts a
    /// merge.
    /// </summary>
    private const double k_SwitchingToLessDetailPeriodMilliseconds = 60000d;
    /// <summary>
    /// Fractions of the distance from the current position to the nearest fragment edge: 0.5 gives
    /// the inner "ArchiveRequest" bounds, 0.75 the outer "MergeFragment" bounds.
    /// </summary>
    private const double k_LateLoadTimeStretchingMax = 0.75;
    private const double k_LateLoadTimeStretchingMiddle = 0.5;

    private readonly object m_criticalSection = new object();

    private readonly IFragmentsGrouper m_remoteArchivesFragmentsReceiver;
    private readonly List<ArchiveStorageInfo> m_pendingArchiveHandlers;
    private readonly List<ArchiveFragmentGroup> m_lastStorageResponseList;

    /// <summary>
    /// Non-null while a merge is running. StartMergeFragmentTask refuses to start another while it
    /// is set.
    /// </summary>
    private Task m_mergeFragmentTask;

    /// <summary>
    /// The "start" bounds lie after the position the window was computed for, and the "stop" bounds
    /// lie before it. All four are null until a merge yields a non-empty result.
    /// </summary>
    private DateTime? m_startArchiveRequestPositionTime;
    private DateTime? m_startMergeFragmentPositionTime;
    private DateTime? m_stopArchiveRequestPositionTime;
    private DateTime? m_stopMergeFragmentPositionTime;

    private DateTime m_lastPeriodSwitchToLessDetailTime;
    private PlaybackParams m_lastPlaybackParams;

    public RemoteArchiveFragmentCache(IFragmentsGrouper remoteArchivesFragmentsReceiver)
    {
        if (remoteArchivesFragmentsReceiver == null)
            throw new ArgumentNullException("remoteArchivesFragmentsReceiver");

        m_remoteArchivesFragmentsReceiver = remoteArchivesFragmentsReceiver;

        m_pendingArchiveHandlers = new List<ArchiveStorageInfo>();

        m_lastStorageResponseList = new List<ArchiveFragmentGroup>();
    }

    // ===========================================================
    // Получение списка фрагментов
    // ===========================================================

    public List<ArchiveFragmentGroup> GetFragmentBatches()
    {
        lock (m_criticalSection)
        {
            // Returns a copy, so callers can iterate it without holding the lock while a merge
            // replaces the contents.
            return new List<ArchiveFragmentGroup>(m_lastStorageResponseList);
        }
    }

    public void ClearFragmentBatches()
    {
        lock (m_criticalSection)
        {
            m_lastStorageResponseList.Clear();
        }
    }

    // ===========================================================

    public void UpdateSources(PlaybackParams playbackParams, List<ArchiveStorageInfo> pendingArchiveHandlers)
    {
        lock (m_criticalSection)
        {
            m_pendingArchiveHandlers.Clear();
            m_pendingArchiveHandlers.AddRange(pendingArchiveHandlers);

            // Copies the fields, so later changes to the caller's object do not reach merges.
            m_lastPlaybackParams = new PlaybackParams(playbackParams.ChannelId, playbackParams.Time, playbackParams.AuthInfo);

            // If a merge is already running, no new one starts, and the running merge keeps its
            // earlier query.
            StartMergeFragmentTask(m_lastPlaybackParams.Time);
        }

        // The wait happens outside the lock because the merge thread must take the lock to finish;
        // waiting inside it would hold that thread up until the timeout.
        WaitForCompletedMergeFragmentTask();
    }

    public void OnTimeReported(DateTime startTime)
    {
        bool isNeedToMergeFragments;

        lock (m_criticalSection)
        {
            // Returns early when no window exists yet or the position is still inside the inner
            // bounds.
            if (!CalcIfArchiveRangeChanged(startTime, out isNeedToMergeFragments))
                return;

            // PeriodSwitched gets the last switch time by reference together with the 60000
            // period, and a merge starts only when it reports a switch.
            if (TimeHelper.PeriodSwitched(DateTime.Now, ref m_lastPeriodSwitchToLessDetailTime, k_SwitchingToLessDetailPeriodMilliseconds))
            {
                //Стартуем очередное объединение
                StartMergeFragmentTask(startTime);
            }
        }

        //Не выходим из метода, пока не просчитаем данные с текущими значениями времени
        if (isNeedToMergeFragments)
        {
            // If no new task was started, this waits for the merge already running, or returns at
            // once if there is none.
            WaitForCompletedMergeFragmentTask();
        }
    }

    private void StartMergeFragmentTask(DateTime startTime)
    {
        RefreshWorker worker = new RefreshWorker();
        worker.owner = this;

        if (m_mergeFragmentTask != null)
            return;

        worker.query = new PlaybackParams(m_lastPlaybackParams.ChannelId, startTime, m_lastPlaybackParams.AuthInfo);

        // LongRunning hints that the task should get a dedicated thread. An exception rethrown by
        // the merge faults the task, and Wait then throws it, wrapped in an AggregateException, to
        // UpdateSources or OnTimeReported.
        m_mergeFragmentTask = new Task(worker.RunRefresh, TaskCreationOptions.LongRunning);
        m_mergeFragmentTask.Start();
    }

    private void WaitForCompletedMergeFragmentTask()
    {
        Task mergeFragmentTask;

        lock (m_criticalSection)
        {
            mergeFragmentTask = m_mergeFragmentTask;
        }

        if (mergeFragmentTask != null && !mergeFragmentTask.IsCompleted)
        {
            // After 60000 ms the wait gives up and the task keeps running. The cached list then
            // still holds the previous result.
            mergeFragmentTask.Wait(60000);
        }
    }

    private void MergeFragmentThreadMethod(PlaybackParams query, List<ArchiveStorageInfo> pendingArchiveHandlers)
    {
        List<ArchiveFragmentGroup> resultResponse;
        try
        {
            // The grouper runs outside the lock, so GetFragmentBatches and ClearFragmentBatches
            // are not blocked while it works.
            resultResponse = m_remoteArchivesFragmentsReceiver.GroupFragments(query, pendingArchiveHandlers);
        }
        catch
        {
            // Clearing the task on failure lets the next start go ahead; the old window and cached
            // list stay as they were.
            lock (m_criticalSection)
            {
                m_mergeFragmentTask = null;
            }
            throw;
        }

        lock (m_criticalSection)
        {
            // The window is cleared first, so a result without usable fragments leaves it null,
            // and OnTimeReported then does nothing until the next merge.
            ClearTimeIntervals();

            UpdateTimeIntervals(resultResponse, query.Time);

            m_lastStorageResponseList.Clear();
            m_lastStorageResponseList.AddRange(resultResponse);

            m_mergeFragmentTask = null;
        }
    }

    //=========================================================

    private bool CalcIfArchiveRangeChanged(DateTime startTime, out bool needToMergeFragments)
    {
        needToMergeFragments = false;

        if (!m_startArchiveRequestPositionTime.HasValue || !m_startMergeFragmentPositionTime.HasValue 
            || !m_stopMergeFragmentPositionTime.HasValue || !m_stopArchiveRequestPositionTime.HasValue)
            return false;

        // Inside the inner bounds: reports that the range did not change.
        if (startTime >= m_stopArchiveRequestPositionTime.Value && startTime <= m_startArchiveRequestPositionTime.Value)
            return false;

        // Outside the inner bounds but within the outer ones, a merge may start without being
        // waited for. Beyond the outer bounds, the caller must wait.
        if (startTime < m_stopMergeFragmentPositionTime.Value || startTime > m_startMergeFragmentPositionTime.Value)
            needToMergeFragments = true;

        return true;
    }

    private void UpdateTimeIntervals(IEnumerable<ArchiveFragmentGroup> responses, DateTime currentTime)
    {
        // Only groups that are no longer pending and hold at least one fragment shape the window.
        var archiveResponsesByDetalisation = (from response in responses where !response.IsPending && response.Fragments.Any() select response).ToList();
        if (!archiveResponsesByDetalisation.Any())
            return;

        var nearestTimeIntervalEndTime = archiveResponsesByDetalisation.Max(response => response.Fragments.Max(fragment => fragment.ToTimeUtc));
        var nearestTimeIntervalBeginTime = archiveResponsesByDetalisation.Min(response => response.Fragments.Min(fragment => fragment.FromTimeUtc));

        // Example: position 12:00 and fragments spanning 11:00 to 12:40 give distances of 40 and
        // 60 minutes. That makes the forward bounds 12:20 (inner) and 12:30 (outer), and the
        // backward bounds 11:30 (inner) and 11:15 (outer). Duration makes each distance
        // non-negative even when the position lies outside the fragment span.
        var nearestIntervalToEnd = (nearestTimeIntervalEndTime - currentTime).Duration();
        var nearestIntervalToStart = (nearestTimeIntervalBeginTime - currentTime).Duration();

        m_startArchiveRequestPositionTime = currentTime +
                                            TimeSpan.FromTicks((long) (nearestIntervalToEnd.Ticks*k_LateLoadTimeStretchingMiddle));
        m_startMergeFragmentPositionTime = currentTime +
                                           TimeSpan.FromTicks((long) (nearestIntervalToEnd.Ticks*k_LateLoadTimeStretchingMax));

        m_stopArchiveRequestPositionTime = currentTime -
                                          TimeSpan.FromTicks((long) (nearestIntervalToStart.Ticks*k_LateLoadTimeStretchingMiddle));
        m_stopMergeFragmentPositionTime = currentTime -
                                         TimeSpan.FromTicks((long) (nearestIntervalToStart.Ticks*k_LateLoadTimeStretchingMax));
    }

    private void ClearTimeIntervals()
    {
        m_startArchiveRequestPositionTime = null;
        m_startMergeFragmentPositionTime = null;
        m_stopMergeFragmentPositionTime = null;
        m_stopArchiveRequestPositionTime = null;
    }

    //=========================================================

    private sealed class RefreshWorker
    {
        public PlaybackParams query;
        public RemoteArchiveFragmentCache owner;

        /// <summary>
        /// Copies the handler list under the lock, then merges outside it with that snapshot.
        /// </summary>
        internal void RunRefresh()
        {
            List<ArchiveStorageInfo> handlers;
            lock (owner.m_criticalSection)
            {
                handlers = owner.m_pendingArchiveHandlers.ToList();
            }
            owner.MergeFragmentThreadMethod(query, handlers);
        }
    }
}
