/*
 * Millisecond timeout checks against Environment.TickCount.
 */
using System;

static class TickTimeout
{
    public static bool CheckIsElapsed( int time, double ms )
    {
        var delta = Environment.TickCount - time;
        // A negative delta, which means time is ahead of the current tick count, also counts as
        // elapsed.
        var result = delta > ms || delta < 0;
        return result;
    }
    
    /// <summary>
    /// On expiry, time is moved to now, so the next period starts from this call.
    /// </summary>
    public static bool ExpireAndReset(ref int time, double ms)
    {
        var curTime = Environment.TickCount;
        var delta = curTime - time;
        var result = delta > ms||delta<0;
        if ( result )
        {
            time = curTime;
        }
        return result;
    }
}
