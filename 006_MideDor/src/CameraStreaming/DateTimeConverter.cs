using System;

namespace CameraStreaming
{
    /// <summary>
    /// Turns the devices' timestamps (seconds since 1970-01-01, as the record lists give them) into dates.
    /// </summary>
    internal static class DateTimeConverter
    {
        public static DateTime FromTimestamp(long seconds, DateTimeKind kind)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, kind).AddSeconds(seconds);
        }
    }
}
