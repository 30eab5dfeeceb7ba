/*
 * Reassembles multicast packets into frames by grouping them on the group id read from each packet
 * header, holding a bounded number of groups in arrival order. AddPacket either adds a packet to
 * the existing group with the same id or starts a new group, evicting and disposing the oldest
 * group when the queue is full. DequeueCompleteGroup hands out the oldest complete group and
 * discards the incomplete groups ahead of it. Both methods run under one lock. When debug logging
 * is on, each discarded or returned group feeds statistics, which are logged and reset once more
 * than a minute has passed.
 */
using Gardalor;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

//###########################################################################
public class PacketGroupQueue : ChannelBase
{
    public const int DefaultCapacity = 25;
    private const int StatsIntervalSeconds = 60;

    private readonly IMcLogger _logger;

    private readonly Queue<PacketGroup> _groups;
    private int _badGroupsCount = 0;
    private int _totalGroupsCount = 0;
    /// <summary>
    /// Sum of the lengths of every counted group, complete or not. Dividing it by _totalGroupsCount
    /// gives the average size in the log.
    /// </summary>
    private float _totalBytes = 0;

    private readonly object _syncRoot = new object();

    private readonly int _capacity = 1;
    private readonly Stopwatch _statsStopwatch = new Stopwatch();

    //###########################################################################
    public PacketGroupQueue(int capacity = DefaultCapacity)
    {
        lock (_syncRoot)
        {
            _logger = ErrorLogger.GetLogger("MulticastAnalytics");

            if (capacity < 1)
            {
                throw new ArgumentException("capatity must be equal or greater than 1.", "capacity");
            }

            _groups = new Queue<PacketGroup>(capacity);
            _capacity = capacity;

            ResetStatistics();
        }
    }

    //###########################################################################
    public void AddPacket(IReferencedBytes packet)
    {
        lock (_syncRoot)
        {
            GroupIdMatcher matcher = new GroupIdMatcher();

            // ParseHeader writes the group id straight into the matcher, so the matcher can serve
            // as the predicate below. Only the id and the expected count are used here.
            PacketHeaderParser.ParseHeader(packet, out matcher.GroupId, out int expectedCount, out int packetIndex, out int flags, out int reserved);

            PacketGroup group = _groups.SingleOrDefault(matcher.MatchesGroupId);

            // есть такой пакет в общем
            if (group != null)
            {
                group.AddPayload(matcher.GroupId, packet);
                return;
            }

            // новый пакет
            group = new PacketGroup(matcher.GroupId, expectedCount, packet);

            // Example with capacity 25: a packet with a new id arrives while 25 groups are held.
            // The oldest group is disposed, complete or not, before the new one is queued.
            if (_groups.Count >= _capacity)
            {
                _groups.Dequeue().Dispose();
            }

            _groups.Enqueue(group);
        }
    }

    //###########################################################################
    /// <summary>
    /// Возвращает первый полностью собранный видео кадр из приходивших пакетов.
    /// </summary>
    /// <returns>Собранный кадр или null.</returns>
    public PacketGroup DequeueCompleteGroup()
    {
        lock (_syncRoot)
        {
            int firstFullIndex = -1;

            for (int index = 0; index < _groups.Count; index++)
            {
                if (_groups.ElementAt(index).IsComplete)
                {
                    firstFullIndex = index;
                    break;
                }
            }

            if (firstFullIndex < 0)
            {
                return null;
            }

            // Example: for groups [A, B, C, D] where only C and D are complete, A and B are
            // disposed and counted as bad, C is returned and D stays queued.
            for (int dropIndex = 0; dropIndex < firstFullIndex; dropIndex++)
            {
                using (PacketGroup incomplete = _groups.Dequeue())
                {
                    CountGroup(incomplete);
                }
            }

            PacketGroup result = _groups.Dequeue();
            CountGroup(result);

            LogStatisticsIfDue();

            // The group is no longer in the queue, so disposing it is left to the caller.
            return result;
        }
    }

    //###########################################################################
    private void CountGroup(PacketGroup group)
    {
        if (ErrorLogger.IsDebugDisabled())
        {
            return;
        }

        if (!group.IsComplete)
        {
            _badGroupsCount++;
        }

        _totalGroupsCount++;
        _totalBytes += group.TotalLength;
    }

    //###########################################################################
    private void ResetStatistics()
    {
        if (ErrorLogger.IsDebugDisabled())
        {
            return;
        }

        _statsStopwatch.Restart();

        _badGroupsCount = 0;
        _totalGroupsCount = 0;
        _totalBytes = 0;
    }

    //###########################################################################
    private void LogStatisticsIfDue()
    {
        if (ErrorLogger.IsDebugDisabled())
        {
            return;
        }

        if (_statsStopwatch.Elapsed.TotalSeconds > StatsIntervalSeconds)
        {
            string str = string.Empty;

            if (_totalGroupsCount > 0)
            {
                // Example: 1500 groups with 300 bad gives Complete 80.0% and Fps (1500 - 300) / 60
                // = 20.0. Fps uses the fixed interval rather than the measured elapsed time.
                str += string.Format("Bad packets count: {0}, Avg. size(b): {1}, Complete: {2:0.0}%, ",
                    _badGroupsCount, _totalBytes / _totalGroupsCount,
                    (1 - (float)_badGroupsCount / _totalGroupsCount) * 100);
            }

            str += string.Format("Total packets count: {0}, Fps: {1:0.0}", _totalGroupsCount,
                (_totalGroupsCount - _badGroupsCount) / (float)StatsIntervalSeconds);

            _logger.LogDebug(str);
            ResetStatistics();
        }
    }

    public IMcLogger Logger => _logger;

    public string GetFormattedLogStr(string info)
    {
        return string.Format("[{0}] {1}", DateTime.Now, info);
    }

    //###########################################################################
    private sealed class GroupIdMatcher
    {
        public int GroupId;

        internal bool MatchesGroupId(PacketGroup group)
        {
            return group.GroupId == GroupId;
        }
    }
}
