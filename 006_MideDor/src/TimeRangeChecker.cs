/*
 * Tests whether time ranges overlap, including a range against one local day in a time zone
 * resolved on first use.
 */
using System;

internal class TimeRangeChecker
{
  private readonly Lazy<TimeZoneInfo> _timeZone;

  public TimeRangeChecker(Lazy<TimeZoneInfo> timeZone)
  {
    this._timeZone = timeZone;
  }

  /// <summary>
  /// Both ranges are start-inclusive and end-exclusive, and a reversed first range never overlaps.
  /// </summary>
  public static bool Overlaps(DateTime start, DateTime end, DateTime otherStart, DateTime otherEnd)
  {
    if (start > end)
      return false;
    if (start <= otherStart && otherStart < end)
      return true;
    if (start < otherEnd && otherEnd <= end)
      return true;
    return otherStart <= start && start < otherEnd;
  }

  public bool OverlapsLocalDay(DateTime day, DateTime start, DateTime end)
  {
    // Midnight of the day in the given zone is converted to UTC and compared with start and end as
    // a 24-hour window.
    DateTime universalTime = TimeZoneInfo.ConvertTimeToUtc(day, this._timeZone.Value);
    DateTime dayEnd = universalTime.AddDays(1.0);
    return TimeRangeChecker.Overlaps(universalTime, dayEnd, start, end);
  }
}
