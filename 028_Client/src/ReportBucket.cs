using System;
using System.Collections.Generic;

/// <summary>
/// One step of a shelf zone's report: the share of the step the shelf was empty, the step's time,
/// the empty time, the longest empty intervals, and whether the step had no readings at all.
/// </summary>
internal sealed class ReportBucket
{
    public ReportBucket(float value, DateTime timestamp, TimeSpan emptyTime, List<EmptyInterval> samples, bool noData)
    {
        Value = value;
        Timestamp = timestamp;
        EmptyTime = emptyTime;
        Samples = samples;
        NoData = noData;
    }

    public float Value { get; }

    public DateTime Timestamp { get; }

    public TimeSpan EmptyTime { get; }

    public List<EmptyInterval> Samples { get; }

    public bool NoData { get; }
}

/// <summary>The buckets of one zone, in time order.</summary>
internal sealed class ReportResult
{
    public List<ReportBucket> Items { get; } = new List<ReportBucket>();
}

/// <summary>A stretch of time a shelf stood empty; intervals sort by their length, shortest first.</summary>
internal sealed class EmptyInterval : IComparable<EmptyInterval>
{
    private readonly DateTime _start;
    private readonly DateTime _end;

    public EmptyInterval(DateTime start, DateTime end)
    {
        _start = start;
        _end = end;
    }

    public DateTime GetStartTime()
    {
        return _start;
    }

    public DateTime GetEndTime()
    {
        return _end;
    }

    public int CompareTo(EmptyInterval other)
    {
        return (_end - _start).CompareTo(other._end - other._start);
    }
}
