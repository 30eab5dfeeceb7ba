using System;

namespace Gardalor.Util
{
    /// <summary>The archive's time helpers: the "no time" value, the earlier/later of two optional times (a missing one
    /// yields the other).</summary>
    public static class DateTimeUtils
    {
        public static readonly DateTime MinDate = DateTime.MinValue;

        public static DateTime? Min(DateTime? a, DateTime? b)
        {
            if (!a.HasValue) return b;
            if (!b.HasValue) return a;
            return a.Value < b.Value ? a : b;
        }

        public static DateTime? Max(DateTime? a, DateTime? b)
        {
            if (!a.HasValue) return b;
            if (!b.HasValue) return a;
            return a.Value > b.Value ? a : b;
        }
    }
}
