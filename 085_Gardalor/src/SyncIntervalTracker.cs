/*
 * Keeps a lock-protected list of SyncInterval ranges that record when activity was seen and which
 * parts are still unsynced. SetLastDate extends the last range or starts a new one as activity
 * times arrive. AddInterval(IArchiveTimeRange) trims a synced range off the first entry. GetDates
 * returns a snapshot list whose elements are the live interval objects, so later changes show
 * through them. ReadState and WriteState move the whole list to and from XML bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Gardalor.Archiving.ExternalSync;

/// <summary>
/// Менеджер синхронизации с архивом
/// </summary>
internal class SyncIntervalTracker
    : IArchiveSyncIntervalManager
{
    private readonly List<SyncInterval> _intervals;
    private readonly TimeSpan _maxTimeInterval;
    private readonly object _intervalsLocker = new object();

    public SyncIntervalTracker(double deltaTimeIntervalMs)
    {
        // The maximum gap used to decide whether a new time extends the last interval or starts a
        // new one.
        _maxTimeInterval = TimeSpan.FromMilliseconds(deltaTimeIntervalMs);
        _intervals = new List<SyncInterval>();
    }

    public void SetLastDate(DateTime utcNow)
    {
        lock (_intervalsLocker)
        {
            if (_intervals.Count != 0)
            {
                var last = _intervals.Last();
                // Example with a 5 s gap and last [10:00:00, 10:00:10]: 10:00:13 extends End to
                // 10:00:13, 10:00:20 adds [10:00:20, 10:00:20], and 10:00:05 or 09:59:57 change
                // nothing.
                var isPassedFirst = utcNow < last.Start - _maxTimeInterval;
                var isOutOfInterval = utcNow > last.End + _maxTimeInterval;
                var isInRange = utcNow > last.End && utcNow <= last.End + _maxTimeInterval;

                if (isPassedFirst || isOutOfInterval)
                {
                    AddInterval(utcNow);
                    return;
                }
                if (isInRange)
                {
                    SetInterval(last, last.Start, utcNow);
                    return;
                }
            }
            else
            {
                AddInterval(utcNow);
            }
            return;
        }
    }

    public List<IArchiveTimeRange> GetDates()
    {
        lock (_intervalsLocker)
        {
            // A new list each call, but its elements are the same SyncInterval objects that
            // SetLastDate and AddInterval mutate.
            return _intervals.Cast<IArchiveTimeRange>().ToList();
        }

    }

    /// <summary>
    /// Only the first stored interval is compared; a range matching neither its Start nor its End,
    /// or an empty list, changes nothing.
    /// </summary>
    public void AddInterval(IArchiveTimeRange interval)
    {
        lock (_intervalsLocker)
        {
            if (_intervals.Count != 0)
            {
                var intervalAsSyncInternal = _intervals.First();

                var needRemoveOnFirst = intervalAsSyncInternal.Start == interval.EndTime;
                var needRemoveOnLast = intervalAsSyncInternal.End == interval.FinishTime;

                if (needRemoveOnFirst)
                {
                    // The synced range sits at the front of the first interval, so the interval's
                    // start moves up to the range's FinishTime.
                    SetInterval(intervalAsSyncInternal, interval.FinishTime, intervalAsSyncInternal.End);
                    return;
                }
                if (needRemoveOnLast)
                {
                    // The synced range sits at the back, so the first interval now ends at the
                    // range's EndTime.
                    SetInterval(intervalAsSyncInternal, intervalAsSyncInternal.Start, interval.EndTime);

                    if (_intervals.Count > 1)
                    {
                        // The first interval is always at index 0, so this reads _intervals[1].
                        var secondInterval = _intervals[_intervals.FindIndex(i => ReferenceEquals(i, intervalAsSyncInternal)) + 1];
                        if (secondInterval.Start == interval.EndTime)
                        {
                            // The first interval now ends where the second starts, so the two
                            // merge into the second and the first is removed.
                            SetInterval(secondInterval, intervalAsSyncInternal.Start, secondInterval.End);
                            _intervals.Remove(intervalAsSyncInternal);
                        }
                    }
                }
            }
        }
    }

    public byte[] ReadState()
    {
        byte[] data = null;
        try
        {
            using (var ms = new MemoryStream())
            {
                var serializer = new XmlSerializer(typeof(List<SyncInterval>));
                lock (_intervalsLocker)
                    serializer.Serialize(ms, _intervals);
                data = ms.ToArray();
            }
        }
        catch (Exception e)
        {
            // On any serialization error, null is returned.
            LoggerFactory.LogException(e, "usdhduihsudhsu");
        }
        return data;
    }

    public void WriteState(byte[] data)
    {
        if (data == null) throw new ArgumentNullException("data");
        try
        {
            using (var ms = new MemoryStream(data))
            {
                var serializer = new XmlSerializer(typeof(List<SyncInterval>));
                // Deserializing happens outside the lock; a failure is logged and leaves the
                // current list unchanged.
                var dataAsArray = (List<SyncInterval>)serializer.Deserialize(ms);
                lock (_intervalsLocker)
                    if (dataAsArray != null) ReplaceIntervals(dataAsArray);
            }
        }
        catch (Exception e)
        {
            LoggerFactory.LogException(e, "kwddkwkdlwkdlk");
        }
    }

    /// <summary>
    /// Метод для устанвоки всех интервалов
    /// </summary>
    /// <param name="intervals"></param>
    protected void ReplaceIntervals(List<SyncInterval> intervals)
    {
        if (intervals == null) throw new ArgumentNullException("intervals");

        // The lock is re-entrant, so taking it again when called from WriteState, which already
        // holds it, does not block.
        lock (_intervalsLocker)
        {
            _intervals.Clear();
            _intervals.AddRange(intervals);
        }
    }

    /// <summary>
    /// These helpers do not lock; their only caller, SetLastDate, already holds _intervalsLocker.
    /// </summary>
    private void AddInterval(DateTime dateTime)
    {
        AddInterval(dateTime, dateTime);
    }
    private void AddInterval(DateTime start, DateTime end)
    {
        _intervals.Add(new SyncInterval(start, end));
    }
    private static void SetInterval(SyncInterval interval, DateTime start, DateTime end)
    {
        // Changes the interval in place, so copies already handed out by GetDates see the new
        // bounds.
        interval.Set(start, end);
    }
}
