/*
 * Converts a count of seconds since 1 January 1900, the NTP epoch, into a DateTime of the
 * requested kind.
 */
using System;

public static class NtpTime
{
  public static DateTime ToNtp(uint sec, DateTimeKind kind = DateTimeKind.Utc)
  {
    var sample = new DateTime(1900, 1, 1, 0, 0, 0, kind);
    return sample.AddSeconds(sec);
  }
}
