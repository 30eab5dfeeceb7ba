using System;
using System.Collections.Generic;

/// <summary>
/// What the shelf report's settings give its build: the period (UTC), the step of its buckets and
/// the selected shelf zones.
/// </summary>
internal sealed class PluginReportState
{
    public PluginReportState(DateTime start, DateTime end, TimeSpan interval, List<ZoneDescription> shelves)
    {
        Start = start;
        End = end;
        Interval = interval;
        Shelves = shelves;
    }

    public DateTime Start { get; }

    public DateTime End { get; }

    public TimeSpan Interval { get; }

    public List<ZoneDescription> Shelves { get; }
}
