/*
 * Reassembles packets into PacketGroups keyed by the group id read from each packet header, in a
 * bounded FIFO queue guarded by a single lock. AddPacket appends to the existing group or enqueues
 * a new one, evicting and disposing the oldest group when the queue is full. TakeFirstComplete
 * hands out the oldest complete group and disposes everything queued before it. Statistics are
 * collected and logged roughly every 60 seconds, but only while debug logging is enabled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Gardalor;

public class PacketBuffer : ComponentBase
{
    public const int DefaultCapacity = 25;
    /// <summary>
    /// Used as the fixed divisor for the logged frame rate, in place of the measured elapsed time.
    /// </summary>
    private const int Thsh = 60;

    readonly IMcLogger _log;

    readonly Queue<PacketGroup> _frameBufferQueue;

    int _lostCount;

    int _processedCount;

    float _frameSize;

    readonly object _queueLock = new object();

    readonly int _capacity = 1;

    readonly Stopwatch _watch = new Stopwatch();

    public PacketBuffer(int capacity = DefaultCapacity)
    {
        lock (_queueLock)
        {
            _log = ErrorReporter.GetLogger("MulticastAnalytics");
            if (capacity < 1)
            {
                throw new ArgumentException("capatity must be equal or greater than 1.", "capacity");
            }

            _frameBufferQueue = new Queue<PacketGroup>(capacity);
            _capacity = capacity;
            ResetStatistics();
        }
    }

    /// <summary>
    /// Group ids in the queue stay unique, because a new group is created only when no group with
    /// that id exists, so SingleOrDefault does not meet duplicates. Eviction happens only when a
    /// new group is created.
    /// </summary>
    public void AddPacket(IReferencedBytes buffer )
    {
        int groupId = 0, partsCount = 0, headerField3 = 0, headerField4 = 0, headerField5 = 0;
        lock (_queueLock)
        {
            FrameHeaderParser.ReadHeader(buffer, ref groupId, ref partsCount, ref headerField3, ref headerField4, ref headerField5);
            PacketGroup p = _frameBufferQueue.SingleOrDefault(x => x.GroupId == groupId);
            if (p != null)
            {
                p.AddPart(groupId, buffer);
                return;
            }

            p = new PacketGroup(groupId, partsCount, buffer);

            // если в очереди максимальное количество, то выкидываем первый элемент
            if (_frameBufferQueue.Count >= _capacity)
            {
                _frameBufferQueue.Dequeue().Dispose();
            }

            _frameBufferQueue.Enqueue(p);
        }
    }

    /// <summary>
    /// For example, with a queue of A incomplete, B complete and C, A is counted as lost and
    /// disposed, B is returned and C stays queued. The caller owns the returned group and must
    /// dispose it. If nothing is complete, it returns null and the queue is left unchanged.
    /// </summary>
    public PacketGroup TakeFirstComplete()
    {
        lock (_queueLock)
        {
            int completeIndex = -1;
            for (int i = 0; i < _frameBufferQueue.Count; i++)
            {
                if (_frameBufferQueue.ElementAt(i).IsComplete)
                {
                    completeIndex = i;
                    break;
                }
            }

            if (completeIndex < 0)
            {
                return null;
            }

            for (int i = 0; i < completeIndex; i++)
            {
                using (PacketGroup skipped = _frameBufferQueue.Dequeue())
                {
                    CountPacket(skipped);
                }
            }

            PacketGroup result = _frameBufferQueue.Dequeue();
            CountPacket(result);
            LogStatisticsIfDue();
            return result;
        }
    }

    /// <summary>
    /// Every group taken out is counted as processed, and incomplete ones are also counted as lost.
    /// </summary>
    private void CountPacket(PacketGroup part)
    {
        if (ErrorReporter.IsDebugLogDisabled())
        {
            return;
        }

        //statistic
        if (!part.IsComplete)
        {
            _lostCount++;
        }
        _processedCount++;
        _frameSize += part.TotalSize;
    }

    private void ResetStatistics()
    {
        if (ErrorReporter.IsDebugLogDisabled())
        {
            return;
        }

        _watch.Restart();
        _lostCount = 0;
        _processedCount = 0;
        _frameSize = 0f;
    }

    /// <summary>
    /// For example, 1500 processed and 30 lost give Complete 98.0% and Fps (1500 - 30) / 60 = 24.5.
    /// </summary>
    private void LogStatisticsIfDue()
    {
        if (ErrorReporter.IsDebugLogDisabled())
        {
            return;
        }

        if (_watch.Elapsed.TotalSeconds > 60d)
        {
            string info = string.Empty;
            if (_processedCount > 0)
            {
                info += string.Format("Bad packets count: {0}, Avg. size(b): {1}, Complete: {2:0.0}%, ",
                    _lostCount, _frameSize / _processedCount, (1d - (float)_lostCount / _processedCount) * 100d);
            }

            info += string.Format("Total packets count: {0}, Fps: {1:0.0}",
                _processedCount, (_processedCount - _lostCount) / (float)Thsh);
            _log.LogDebug(info);
            ResetStatistics();
        }
    }

    public IMcLogger Log
    {
        get { return _log; }
    }

    /// <summary>
    /// Prefixes the text with the current local time in brackets.
    /// </summary>
    public string GetFormattedLogStr(string info)
    {
        return string.Format("[{0}] {1}", DateTime.Now, info);
    }
}
