using System;

namespace MacroscopSDK
{
    /// <summary>
    /// Time-window checks of the two-factor tracker: a tick count (Environment.TickCount) or a time that lies at
    /// least the given milliseconds before another.
    /// </summary>
    internal static class OrionTimeExtensions
    {
        public static bool HasEnoughTimePassed(this int lastTickCount, int milliseconds)
        {
            return unchecked(Environment.TickCount - lastTickCount) >= milliseconds;
        }

        public static bool HasEnoughTimePassed(this DateTime time, DateTime since, uint milliseconds, bool absolute)
        {
            var passed = (time - since).TotalMilliseconds;
            return (absolute ? Math.Abs(passed) : passed) >= milliseconds;
        }
    }
}
