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

    /// <summary>
    /// True when at least timeoutMs milliseconds of Environment.TickCount have passed since enterTime (a TickCount
    /// taken earlier; the archive's RawFramesStream resets it after each frame read).
    /// </summary>
    public static bool HasTimedOut(ref int enterTime, int timeoutMs)
    {
        return unchecked(Environment.TickCount - enterTime) >= timeoutMs;
    }
}
