/*
 * Clamps a requested start time to the first fragment listed from that time up to now, and throws
 * EndOfArchiveException when there is none.
 */
using System;
using System.Linq;
using Basic.Exceptions;

internal static class ArchiveTimeResolver
{
  public static DateTime ResolveStartTime(DateTime b, SdCardArchiveReader c)
  {
    ArchiveRecord e1 = c.ListFragments(b, DateTime.UtcNow, 1).FirstOrDefault();
    if (e1 == null)
      throw new EndOfArchiveException(string.Format("No fragments from time {0}.", (object) b));
    if (b < e1.GetStartTime())
      return e1.GetStartTime();
    // A time past the fragment's end gives one minute before its end: 10:00–10:05 with 10:07 gives
    // 10:04.
    if (b > e1.GetEndTime())
      return ((e1.GetEndTime() - e1.GetStartTime()).TotalMinutes > 1.0 ? e1.GetEndTime().AddMinutes(-1.0) : e1.GetStartTime());
    return b;
  }
}
