using System;

namespace Gardalor.Util
{
    /// <summary>Intervals measured in Environment.TickCount milliseconds.</summary>
    public static class Chrono
    {
        /// <summary>True when at least intervalMs have passed since startTick (tick wrap-around taken into account).</summary>
        public static bool IsTimeExpired(int startTick, double intervalMs)
        {
            return unchecked((uint)(Environment.TickCount - startTick)) >= intervalMs;
        }
    }
}
