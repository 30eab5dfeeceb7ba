using System;

// The Unix-time members the 006 archive readers call on TimeConverter, some as extensions of the time (the rest of the
// class: 015 TimeConverter.cs).
static partial class TimeConverter
{
    static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>The camera's time stamp of a moment: whole seconds since 1970-01-01 UTC (a local time is turned to UTC first).</summary>
    public static uint ConvertToMacroscopUtcTime(DateTime time)
    {
        if (time.Kind == DateTimeKind.Local)
            time = time.ToUniversalTime();
        return (uint)(time - DateTime.SpecifyKind(UnixEpoch, time.Kind)).TotalSeconds;
    }

    /// <summary>The moment of a camera's time stamp (seconds since 1970-01-01 UTC), of the kind asked.</summary>
    public static DateTime ToDateTimeFromUnixUtcTime(long seconds, DateTimeKind kind)
    {
        DateTime utc = UnixEpoch.AddSeconds(seconds);
        return kind == DateTimeKind.Local ? utc.ToLocalTime() : DateTime.SpecifyKind(utc, kind);
    }

    /// <summary>ConvertToMacroscopUtcTime under the name the other archive readers call (time.ToUnixTimestamp()).</summary>
    public static uint ToUnixTimestamp(this DateTime time)
    {
        return ConvertToMacroscopUtcTime(time);
    }

    /// <summary>ToDateTimeFromUnixUtcTime under the name the other archive readers call (seconds.FromUnixTimestamp(kind)).</summary>
    public static DateTime FromUnixTimestamp(this long seconds, DateTimeKind kind)
    {
        return ToDateTimeFromUnixUtcTime(seconds, kind);
    }

    /// <summary>The milliseconds since 1970-01-01 UTC of a moment (CameraCgiSession's login key; a local time is turned to UTC first).</summary>
    public static long ToUnixMilliseconds(DateTime time)
    {
        if (time.Kind == DateTimeKind.Local)
            time = time.ToUniversalTime();
        return (long)(time - DateTime.SpecifyKind(UnixEpoch, time.Kind)).TotalMilliseconds;
    }
}
