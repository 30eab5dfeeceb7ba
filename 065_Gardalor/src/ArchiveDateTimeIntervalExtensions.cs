using Gardalor.Archiving;

/// <summary>
/// Checks of archive intervals at day granularity, as ArchiveIntervalMerger joins whole-day intervals.
/// </summary>
static class ArchiveDateTimeIntervalExtensions
{
    /// <summary>
    /// True when the two intervals share at least one day.
    /// </summary>
    public static bool IsOverlapping(this ArchiveDateTimeInterval interval, ArchiveDateTimeInterval other)
    {
        return interval.StartArchiveDateTime.Date <= other.EndArchiveDateTime.Date
            && other.StartArchiveDateTime.Date <= interval.EndArchiveDateTime.Date;
    }

    /// <summary>
    /// The interval with its times in the local time zone (a server gives them in UTC).
    /// </summary>
    public static ArchiveDateTimeInterval ToLocalDateTime(this ArchiveDateTimeInterval interval)
    {
        return new ArchiveDateTimeInterval(interval.StartArchiveDateTime.ToLocalTime(), interval.EndArchiveDateTime.ToLocalTime(), interval.ChannelId);
    }
}
