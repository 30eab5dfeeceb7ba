using System;

/// <summary>Time-outs measured between two UTC times.</summary>
public static class DateExtension
{
    /// <summary>
    /// True when at least intervalMs have passed from start to now; with absolute set, a clock that went back counts
    /// the same way (the distance between the two times is taken).
    /// </summary>
    public static bool IsTimeExpired(this DateTime now, DateTime start, double intervalMs, bool absolute)
    {
        var elapsed = now - start;
        if (absolute)
            elapsed = elapsed.Duration();
        return elapsed.TotalMilliseconds >= intervalMs;
    }
}
