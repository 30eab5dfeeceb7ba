using System;

namespace Gardalor.Util
{
    /// <summary>A UTC time as the seconds since 1970-01-01 (the Dortevik archive ranges' "from"/"to").</summary>
    public static class UnixTimeExtensions
    {
        public static long ToUnixTimeSeconds(this DateTime utcTime)
        {
            return new DateTimeOffset(DateTime.SpecifyKind(utcTime, DateTimeKind.Utc)).ToUnixTimeSeconds();
        }
    }
}
