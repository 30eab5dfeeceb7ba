/*
 * Fixes a start and end time and precomputes their midpoint; in a ten-minute window, middle falls
 * five minutes after start.
 */
using System;

internal class TimeWindow
{
    public readonly DateTime start;
    public readonly DateTime end;
    public readonly DateTime middle;
    public TimeWindow(DateTime startTime, DateTime endTime)
    {
        start = startTime;
        end = endTime;
        var timeSpan = end.Subtract(start);
        middle = start.AddMilliseconds(timeSpan.TotalMilliseconds / 2);
    }
}
