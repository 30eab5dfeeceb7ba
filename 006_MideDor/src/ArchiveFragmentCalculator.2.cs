/*
 * Builds a list of fixed-length archive fragments laid out on a regular grid of start times for a
 * requested UTC range. The fragment period and length and the archive depth have defaults, and a
 * query string may override them. The range is clipped to the archive depth and to the present,
 * and AlignToRecordStart snaps the start to the grid. Fragments are then stepped forward one
 * period at a time until the end of the range.
 */
using Gardalor.IpDevices.Storage.Archive;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;

class ArchiveFragmentCalculator
{
    /// <summary>
    /// Метод для формирования архивных фрагментов
    /// </summary>
    public static List<ArchiveFragment> BuildArchiveFragments(DateTime beginTimeUtc, DateTime endTimeUtc, string additionalParams = null)
    {
        int recordStartPeriodMinutes = 2;
        int recordDurationMinutes = 2;
        int archiveDepthInHours = 720;  //  количество часов архива, отображаемого в таймлайне. Если запись в некоторый момент времени старше (раньше), чем (NOW - archiveDepthInHours), заведено считать отсутствующей.

        // The string is parsed as a URL query, for example
        // recordStartPeriodMinutes=5&recordDurationMinutes=3. A key that is missing or not an
        // integer keeps its default, because int.TryParse fails on null.
        if (!string.IsNullOrEmpty(additionalParams))
        {
            NameValueCollection addParamNv = HttpUtility.ParseQueryString(additionalParams);
            string startPeriodText = addParamNv["recordStartPeriodMinutes"];
            string durationText = addParamNv["recordDurationMinutes"];
            string depthText = addParamNv["archiveDepthInHours"];
            int parsedValue;
            if (int.TryParse(startPeriodText, out parsedValue))
            {
                recordStartPeriodMinutes = parsedValue;
            }
            if (int.TryParse(durationText, out parsedValue))
            {
                recordDurationMinutes = parsedValue;
            }
            if (int.TryParse(depthText, out parsedValue))
            {
                archiveDepthInHours = parsedValue;
            }
        }
        // The start is raised to no earlier than now minus the depth, and the end is lowered below
        // to no later than now, so no fragment is produced beyond either bound.
        DateTime archiveBottomBorder = DateTime.UtcNow.AddHours(-archiveDepthInHours);
        beginTimeUtc = beginTimeUtc > archiveBottomBorder ? beginTimeUtc : archiveBottomBorder;
        DateTime currFragmentStart = AlignToRecordStart(beginTimeUtc, recordStartPeriodMinutes, recordDurationMinutes);
        List<ArchiveFragment> result = new List<ArchiveFragment>();
        if (endTimeUtc > DateTime.UtcNow)
        {
            endTimeUtc = DateTime.UtcNow;
        }
        // With the defaults of 2 and 2, a begin of 10:07:30 and an end of 10:12:00, the start
        // snaps to 10:06. The list is then 10:06–10:08, 10:08–10:10 and 10:10–10:12, and a
        // fragment is kept only if it ends after the begin time.
        while (currFragmentStart < endTimeUtc)
        {
            DateTime currFragmentEnd = currFragmentStart.AddMinutes(recordDurationMinutes);
            ArchiveFragment fragment = new ArchiveFragment(currFragmentStart, currFragmentEnd);
            if (currFragmentEnd > beginTimeUtc && currFragmentStart < endTimeUtc)
            {
                result.Add(fragment);
            }
            currFragmentStart = currFragmentStart.AddMinutes(recordStartPeriodMinutes);
        }

        return result;
    }

    /// <summary>
    /// Rounds the minute down to a multiple of frequencyMinutes and drops the seconds, then moves
    /// up one period when the remainder exceeds durationMinutes. With 5 and 2, 10:07 has remainder
    /// 2 and gives 10:05, while 10:08 has remainder 3 and gives 10:10. A sum of 60 minutes rolls
    /// into the next hour through TimeSpan, and a zero frequency throws DivideByZeroException.
    /// </summary>
    private static DateTime AlignToRecordStart(DateTime dateTime, int frequencyMinutes, int durationMinutes)
    {
        int idleMinutes = dateTime.Minute % frequencyMinutes;
        int dividedMinutes = dateTime.Minute / frequencyMinutes * frequencyMinutes;
        int plusMinutes = idleMinutes <= durationMinutes ? 0 : frequencyMinutes;
        dividedMinutes += plusMinutes;
        TimeSpan tsMinutes = new TimeSpan(dateTime.Hour, dividedMinutes, 0);
        DateTime result = dateTime.Date + tsMinutes;
        return result;
    }
}
