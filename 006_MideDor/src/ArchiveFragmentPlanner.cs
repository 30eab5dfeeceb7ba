/*
 * Plans the recording fragments an archive is assumed to hold for a time range, from a fixed
 * schedule: a fragment of a given duration starts at every multiple of a period within the hour.
 * The schedule and the retention depth come from an optional query string. The range is trimmed to
 * that retention window and to the present.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using Gardalor.IpDevices.Storage.Archive;

class ArchiveFragmentPlanner
{
    public static List<ArchiveFragment> BuildArchiveFragments(DateTime from, DateTime to, string additionalParams = null)
    {
        int recordPeriodMinutes = 2;
        int recordDurationMinutes = 2;
        int archiveDepthHours = 720;

        // Missing or non-integer values keep the defaults of 2, 2 and 720.
        if (!string.IsNullOrEmpty(additionalParams))
        {
            NameValueCollection query = HttpUtility.ParseQueryString(additionalParams);
            int value;
            if (int.TryParse(query["recordStartPeriodMinutes"], out value))
                recordPeriodMinutes = value;
            if (int.TryParse(query["recordDurationMinutes"], out value))
                recordDurationMinutes = value;
            if (int.TryParse(query["archiveDepthInHours"], out value))
                archiveDepthHours = value;
        }

        // Both ends are clamped against UTC now: from to no earlier than the retention window, and
        // to no later than the present.
        DateTime archiveStart = DateTime.UtcNow.AddHours(-archiveDepthHours);
        from = from > archiveStart ? from : archiveStart;
        DateTime fragmentStart = _AlignToPeriod(from, recordPeriodMinutes, recordDurationMinutes);

        var fragments = new List<ArchiveFragment>();
        if (to > DateTime.UtcNow)
            to = DateTime.UtcNow;

        while (fragmentStart < to)
        {
            DateTime fragmentEnd = fragmentStart.AddMinutes(recordDurationMinutes);
            var fragment = new ArchiveFragment(fragmentStart, fragmentEnd);
            // This drops an aligned fragment that ends before from. For example, from 10:07:30
            // with period 5 and duration 2 aligns to 10:05; that fragment ends at 10:07 and is
            // skipped, so the first kept fragment is 10:10 to 10:12.
            if (fragmentEnd > from && fragmentStart < to)
                fragments.Add(fragment);
            fragmentStart = fragmentStart.AddMinutes(recordPeriodMinutes);
        }
        return fragments;
    }

    private static DateTime _AlignToPeriod(DateTime time, int periodMinutes, int durationMinutes)
    {
        int offset = time.Minute % periodMinutes;
        int minutes = time.Minute / periodMinutes * periodMinutes;
        // Rounds down to the period unless the minute offset exceeds the duration, then rounds up;
        // seconds are dropped. With period 5 and duration 2, 10:58 has offset 3 and becomes 60
        // minutes, which TimeSpan carries over to 11:00.
        minutes += offset <= durationMinutes ? 0 : periodMinutes;
        return time.Date + new TimeSpan(time.Hour, minutes, 0);
    }
}
