/*
 * Data holders for report calculations, none of which have behaviour of their own. A group carries
 * the report period, the step and the shelves. A result collects buckets. Each bucket carries a
 * value, a timestamp, a duration, its empty-interval samples and a no-data flag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls.DataVisualization.Charting;

/// <summary>
/// Класс-группа, содержит элементы 
/// </summary>
sealed class ShelfStateEventReportIntervalGroup
{
    private readonly DateTime _startTime;
    private readonly DateTime _endTime;
    private readonly TimeSpan _interval;
    private readonly List<ZoneDescription> _shelves;

    internal ShelfStateEventReportIntervalGroup(DateTime startTime, DateTime endTime, TimeSpan interval, List<ZoneDescription> shelves)
    {
        // The shelves list is kept by reference, so later changes made by the caller show up
        // through Shelves.
        _shelves = shelves;
        _startTime = startTime;
        _endTime = endTime;
        _interval = interval;
    }

    public DateTime Start
    {
        get { return _startTime; }
    }

    public DateTime End
    {
        get { return _endTime; }
    }

    public TimeSpan Interval
    {
        get { return _interval; }
    }

    public List<ZoneDescription> Shelves
    {
        get { return _shelves; }
    }
}

/// <summary>
/// Класс-группа, содержит элементы по точкам в
/// конкретный момент времени
/// </summary>
sealed class ReportResult
{
    readonly List<ReportBucket> _items;

    public ReportResult()
    {
        // The list starts empty, and buckets are added through Items; readonly only stops the
        // field itself from being replaced.
        _items =new List<ReportBucket>();
    }

    public List<ReportBucket> Items
    {
        get { return _items; }
    }
}

/// <summary>
/// Класс-группа, содержит промежуток времени
/// </summary>
sealed class ReportBucket
{
    private readonly bool _noData;
    private readonly float _value;
    private readonly DateTime _time;
    private readonly TimeSpan _duration;
    private readonly List<EmptyInterval> _samples;

    /// <summary>
    /// The noData flag is stored separately from the value, so a bucket can carry a value and still
    /// be marked as having no data.
    /// </summary>
    public ReportBucket(float value, DateTime time, TimeSpan duration, List<EmptyInterval> samples, bool noData)
    {
        _noData = noData;
        _value = value;
        _time = time;
        _duration = duration;
        _samples = samples;
    }

    public bool NoData
    {
        get { return _noData; }
    }

    public float Value
    {
        get { return _value; }
    }

    public DateTime Timestamp
    {
        get { return _time; }
    }

    public TimeSpan Duration
    {
        get { return _duration; }
    }

    public List<EmptyInterval> Samples
    {
        get { return _samples; }
    }
}
