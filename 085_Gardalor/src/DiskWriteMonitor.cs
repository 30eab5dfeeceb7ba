/*
 * Collects per-disk statistics from drive events under one lock: a counter per disk, gigabytes
 * written and the latest reported minimum time. The counter and gigabyte events first check
 * whether 10 seconds have passed. When they have, all three tables are written to the work log and
 * cleared, so each log line covers one interval.
 */
using System;
using System.Collections.Generic;
using Gardalor.Tasks;

internal class DiskWriteMonitor : IDriveEventSink
{
    private const int LogIntervalMs = 10000;

    public void OnDriveRemoved(Guid diskId)
    {
        lock (_syncRoot)
        {
            // The check runs before this event is counted, so an event that triggers a log entry
            // is counted in the next interval.
            LogStatisticsIfDue();

            int count;
            if (!_lowPriorityCounts.TryGetValue(diskId, out count))
            {
                count = 0;
            }

            // A disk with no entry starts at zero. A disk that gets three calls within an interval
            // is logged with the value 3.
            _lowPriorityCounts[diskId] = count + 1;
        }
    }

    public void OnDriveSizeChanged(Guid diskId, long writtenBytes)
    {
        lock (_syncRoot)
        {
            LogStatisticsIfDue();

            double gigabytes;
            if (!_writtenGigabytes.TryGetValue(diskId, out gigabytes))
            {
                gigabytes = 0.0;
            }

            // Bytes are divided by 1024 three times. For example, 536870912 bytes adds 0.5 and
            // 1073741824 bytes adds 1.0. Repeated events for the same disk accumulate.
            _writtenGigabytes[diskId] = gigabytes + writtenBytes / 1024d / 1024d / 1024d;
        }
    }

    /// <summary>
    /// Overwrites the value instead of accumulating it. This event never triggers logging itself,
    /// so its values appear only when another event triggers the log.
    /// </summary>
    public void OnDriveTimeChanged(Guid diskId, DateTime oldestTime)
    {
        lock (_syncRoot)
        {
            _oldestTimes[diskId] = oldestTime;
        }
    }

    private void LogStatisticsIfDue()
    {
        // The check gets _lastLogTick by reference along with the 10000 ms interval. Re-entering
        // _syncRoot here is allowed because the callers already hold that lock.
        if (TimeoutChecks.RestartIfElapsed(ref _lastLogTick, LogIntervalMs))
        {
            lock (_syncRoot)
            {
                // The message has three sections, one per table, each listing a disk Guid and its
                // value. SortedDictionary lists the disks in Guid order.
                string message = "Id диска - количество раз в низком приоритете:" + Environment.NewLine;

                foreach (KeyValuePair<Guid, int> entry in _lowPriorityCounts)
                {
                    message += string.Format("{0} - {1}", entry.Key, entry.Value) +
                               Environment.NewLine;
                }

                message += Environment.NewLine;

                message += "Id диска - количества Гб записано" + Environment.NewLine;

                foreach (KeyValuePair<Guid, double> entry in _writtenGigabytes)
                {
                    message += string.Format("{0} - {1:0.00000}", entry.Key, entry.Value) +
                               Environment.NewLine;
                }

                message += Environment.NewLine;

                message += "Id диска - минимальное время на диске UTC" + Environment.NewLine;

                foreach (KeyValuePair<Guid, DateTime> entry in _oldestTimes)
                {
                    message += string.Format("{0} - {1}", entry.Key, entry.Value) +
                               Environment.NewLine;
                }

                message += Environment.NewLine;

                ArchiveLogs.WorkLogger.LogInfo(message);

                // Clearing after the log resets every table, so totals and counts describe only
                // the interval just logged.
                _lowPriorityCounts.Clear();
                _writtenGigabytes.Clear();
                _oldestTimes.Clear();
            }
        }
    }

    private readonly SortedDictionary<Guid, int> _lowPriorityCounts = new SortedDictionary<Guid, int>();
    private readonly SortedDictionary<Guid, double> _writtenGigabytes = new SortedDictionary<Guid, double>();
    private readonly SortedDictionary<Guid, DateTime> _oldestTimes = new SortedDictionary<Guid, DateTime>();
    private readonly object _syncRoot = new object();
    private int _lastLogTick = Environment.TickCount;
}
