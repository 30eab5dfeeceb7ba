/*
 * Holds one channel's data for a scheduled people-counting report: a list of usage records and a
 * list of count intervals, with methods that total the in and out counts of either list. Both
 * lists are created empty in the constructor and handed out by reference, so callers fill them in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class PeopleCountingUsageData
{
    public DateTime PeriodStart { get; }
    public DateTime PeriodEnd { get; }
    public long InCount { get; }
    public long OutCount { get; }

    /// <summary>
    /// Builds an empty record: the start is DateTime.MinValue, the end is the given value and both
    /// counts are zero.
    /// </summary>
    public PeopleCountingUsageData(DateTime actualDefaultMinValue)
    {
        PeriodStart = DateTime.MinValue;
        PeriodEnd = actualDefaultMinValue;
        InCount = 0;
        OutCount = 0;
    }

    public PeopleCountingUsageData(DateTime dateTimeFrom, DateTime dateTimeTo, long totalInCount, long totalOutCount)
    {
        PeriodStart = dateTimeFrom;
        PeriodEnd = dateTimeTo;
        InCount = totalInCount;
        OutCount = totalOutCount;
    }
}

internal sealed class PeopleCountingScheduledReportData
{
    /// <summary>
    /// Records and Intervals have no setters and return the readonly lists themselves, so their
    /// contents can change but the lists are never replaced.
    /// </summary>
    public List<PeopleCountingUsageData> Records => _triggerData;
    private readonly List<PeopleCountingUsageData> _triggerData;

    public List<CountBucket> Intervals => _reportData;
    private readonly List<CountBucket> _reportData;

    public Guid ChannelId { get; set; }

    public PeopleCountingScheduledReportData()
    {
        _triggerData = new List<PeopleCountingUsageData>();
        _reportData = new List<CountBucket>();
    }

    /// <summary>
    /// Adds InCount over every interval in a plain loop; an empty list yields 0.
    /// </summary>
    public long SumIntervalInCount()
    {
        long totalIn = 0;
        if (Intervals != null)
        {
            for (var i = 0; i < Intervals.Count; i++)
            {
                totalIn += Intervals[i].InCount;
            }
        }

        return totalIn;
    }

    public long SumIntervalOutCount()
    {
        long totalOut = 0;
        if (Intervals != null)
        {
            for (var i = 0; i < Intervals.Count; i++)
            {
                totalOut += Intervals[i].OutCount;
            }
        }

        return totalOut;
    }

    /// <summary>
    /// LINQ Sum over long values throws OverflowException if the total overflows; an empty list
    /// yields 0.
    /// </summary>
    public long SumRecordInCount()
    {
        return Records?.Sum(t => t.InCount) ?? 0;
    }

    public long SumRecordOutCount()
    {
        return Records?.Sum(t => t.OutCount) ?? 0;
    }
}
