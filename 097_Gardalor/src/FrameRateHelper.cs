using System;

/// <summary>
/// Time spans on the system tick count (Environment.TickCount), by which the decoding client limits the rate of its
/// error notices and its waits.
/// </summary>
internal static class FrameRateHelper
{
    /// <summary>
    /// Whether more than timeoutMs milliseconds have passed since the tick count startTick (the count's wrap-around
    /// after 24.9 days included).
    /// </summary>
    public static bool CheckForchangeValueHasPassedTimeout(int startTick, double timeoutMs)
    {
        return unchecked(Environment.TickCount - startTick) > timeoutMs;
    }

    /// <summary>
    /// The milliseconds passed since the UTC time utcTime (negative for a time still to come).
    /// </summary>
    public static double GetElapsedMilliseconds(DateTime utcTime)
    {
        return (DateTime.UtcNow - utcTime).TotalMilliseconds;
    }
}
