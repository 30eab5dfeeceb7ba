using System;
using System.Collections.Generic;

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
