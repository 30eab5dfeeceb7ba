/*
 * Collects archive frame-part search results, groups them with FrameGrouper and passes the
 * selected results to the base buffer's data queue. Callers feed results through
 * AddNewArchiveFramePartResult; a result marked as finished sets ThatsAllObjects. EnqueueNext then
 * sorts the frame parts by time, groups them, numbers members, splits the groups and assigns group
 * ids. It replaces the input list with the matching results and enqueues them. Every path of
 * EnqueueNext ends by enqueuing a finish marker, a result with a null frame part.
 */
using System;
using System.Collections.Generic;
using Gardalor.Archiving;
using System.Linq;
using System.Windows;

namespace Gardalor.Analysis.CrossCameraTracking
{
    public class CrossCameraTrackingSearchWorker : Gardalor.BufferHelper<ArchiveFramePartResult>, IDisposable
    {
        private const int KeepCount = 10;
        protected List<ArchiveFramePartResult> _inputArchiveFramePartResults;
        private bool _thatsAllObjects;

        // По умолчанию FALSE
        public bool ThatsAllObjects
        {
            get { return _thatsAllObjects; }
        }

        public CrossCameraTrackingSearchWorker() : base(Guid.Empty, KeepCount, 8192)
        {
            _inputArchiveFramePartResults = new List<ArchiveFramePartResult>();
        }

        /// <summary>
        /// A result with a null FramePart only updates the finished flag and is not stored, so
        /// finish markers do not enter grouping.
        /// </summary>
        public void AddNewArchiveFramePartResult(ArchiveFramePartResult newArchiveFramePartResult)
        {
            if (newArchiveFramePartResult.SearchState.SearchFinished)
            {
                _thatsAllObjects = true;
            }

            if (newArchiveFramePartResult.FramePart != null)
            {
                _inputArchiveFramePartResults.Add(newArchiveFramePartResult);
            }
        }

        /// <summary>
        /// Every path returns -1 after enqueuing exactly one finish marker. When Terminated is set,
        /// the collected results are not processed at all.
        /// </summary>
        protected override int EnqueueNext()
        {
            try
            {
                if (Terminated)
                {
                    EnqueueFinishResult();
                    return -1;
                }

                // Results are enqueued only when processing succeeded; on failure, only the finish
                // marker follows.
                if (ProcessInputObjects())
                {
                    if (_inputArchiveFramePartResults != null)
                    {
                        for (int i = _inputArchiveFramePartResults.Count, ci = 0; ci < i; ci++)
                        {
                            dataQueue.Enqueue(_inputArchiveFramePartResults[ci]);
                        }
                    } //else нет результатов
                }

                EnqueueFinishResult();
                return -1;
            }
            catch (Exception pex)
            {
                EnqueueFinishResult();
                ErrorLogger.LogException(pex, "Ошибка при группировке объектов межкамерного трекинга");
                return -1;
            }
        }

        private void EnqueueFinishResult()
        {
            // The marker uses the current UTC time and a null frame part, matching the null check
            // in AddNewArchiveFramePartResult.
            dataQueue.Enqueue(new ArchiveFramePartResult(null, DateTime.UtcNow, true));
        }

        protected virtual bool ProcessInputObjects()
        {
            if (_inputArchiveFramePartResults == null || _inputArchiveFramePartResults.Count == 0)
            {
                return false;
            }

            // The frame parts are sorted by time in a copy; the input result list keeps its
            // arrival order.
            List<FramePartLink> fs = _inputArchiveFramePartResults.Select(x => x.FramePart).ToList();
            fs.Sort((l1, l2) => l1.timestmp.CompareTo(l2.timestmp));
            FrameGrouper objectGrouper = new FrameGrouper();
            List<List<FramePartLink>> groups;
            if (objectGrouper.TryGroupObjects(fs, out groups))
            {
                // The second duplicate check below is logged only if this first one found none, so
                // one bad input is reported once.
                bool groupingErrors = FrameGrouper.CountDuplicates(groups) > 0;
                if (groupingErrors)
                {
                    ErrorLogger.LogError("Ошибка в группировке объектов");
                }

                // Member counts and numbers are assigned to the groups as they are before
                // TrySplitGroups, so they describe those groups, not the split ones.
                AssignGroupData(groups);
                if (objectGrouper.TrySplitGroups(ref groups))
                {
                    if (!groupingErrors && FrameGrouper.CountDuplicates(groups) > 0)
                    {
                        ErrorLogger.LogError("Ошибка в выборе репрезентативных объектов");
                    }

                    AssignGroupIDs(groups);
                    // The input list is replaced by the selection, so a later call works on the
                    // reduced set.
                    _inputArchiveFramePartResults = SelectResults(groups);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Numbers members from 1 within each non-null group; in a group of 3, each gets count 3
        /// and numbers 1, 2 and 3.
        /// </summary>
        private static void AssignGroupData(List<List<FramePartLink>> groups)
        {
            for (int i = groups.Count, ci = 0; ci < i; ci++)
            {
                List<FramePartLink> fs = groups[ci];
                if (fs != null)
                {
                    for (int fi = 0, c = fs.Count; fi < c; fi++)
                    {
                        fs[fi].GroupMemberCount = c;
                        fs[fi].GroupMemberNumber = fi + 1; // нумеруем с 1
                    }
                }
            }
        }

        /// <summary>
        /// Uses the id of each non-empty group's first member as the group value; empty groups add
        /// no entry.
        /// </summary>
        private static void AssignGroupIDs(List<List<FramePartLink>> groups)
        {
            int c = groups.Count;
            List<Guid> gids = new List<Guid>(c);
            for (int ci = 0; ci < c; ci++)
            {
                List<FramePartLink> g = groups[ci];
                if (g.Count == 0)
                {
                    continue;
                }
                gids.Add(g[0].id);
            }
            TrackGroupingHelpers.AssignGroupValues(groups, gids, (x, y) => x.GroupId = y);
        }

        /// <summary>
        /// Gathers results group by group, in group order, keeping input order within each group; a
        /// result whose frame part is in several groups is added once per group.
        /// </summary>
        private List<ArchiveFramePartResult> SelectResults(List<List<FramePartLink>> groups)
        {
            if (groups == null)
            {
                return null;
            }

            if (_inputArchiveFramePartResults == null)
            {
                return null;
            }

            List<ArchiveFramePartResult> result = new List<ArchiveFramePartResult>();
            for (int i = groups.Count, ci = 0; ci < i; ci++)
            {
                List<FramePartLink> g = groups[ci];
                if (g != null && g.Count > 0)
                {
                    List<ArchiveFramePartResult> rs = _inputArchiveFramePartResults.Where(r => g.Contains(r.FramePart)).ToList();
                    if (rs != null)
                    {
                        result.AddRange(rs);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Disposes the base class's data queue.
        /// </summary>
        public void Dispose()
        {
            dataQueue.Dispose();
        }
    }
}
