/*
 * Builds the list of archive fragments that cover a requested time range, assuming the device
 * records on a regular grid of fixed-length clips. GetArchiveFragments takes period, duration and
 * depth from defaults or from an optional query string. It then clamps the range to the archive
 * depth and to the current UTC time. CalcAppropriateFragmentBegin picks the first grid start, and
 * the loop steps by the period, keeping only fragments that overlap the range.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;

using Gardalor.IpDevices.Storage.Archive;

internal class ArchiveFragmentCalculator
{
    public static List<ArchiveFragment> GetArchiveFragments(DateTime requestedBegin, DateTime requestedEnd, string additionalParams = null)
    {

        //По умолчанию принимается, что временлая шкала архива состоит из фрагментов длительностью 2 минуты,
        //которые начинаются каждые 2 минуты начиная с момента времени 00:00 текущих суток.
        int recordStartPeriodMinutes = 2;
        int recordDurationMinutes = 2;

        //По умолчанию принимается, что глубина архива устройства 30 суток = 720 часов
        int archiveDepthInHours = 720;

        //Обработка дополнительных параметров, доступных в описании подпотока
        if (!string.IsNullOrEmpty(additionalParams))
        {
            // A missing key yields null, and int.TryParse fails on null or on non-numeric text, so
            // each default survives unless its key parses.
            NameValueCollection additionalParamsDictionary = HttpUtility.ParseQueryString(additionalParams);

            string additionalParamRecordStart = additionalParamsDictionary["recordStartPeriodMinutes"];
            string additionalParamRecordDuration = additionalParamsDictionary["recordDurationMinutes"];
            string additionalParamArchiveDepthInHours = additionalParamsDictionary["archiveDepthInHours"];

            int tempVal;
            if (int.TryParse(additionalParamRecordStart, out tempVal))
            {
                recordStartPeriodMinutes = tempVal;
            }

            if (int.TryParse(additionalParamRecordDuration, out tempVal))
            {
                recordDurationMinutes = tempVal;
            }

            if (int.TryParse(additionalParamArchiveDepthInHours, out tempVal))
            {
                archiveDepthInHours = tempVal;
            }
        }

        // Any begin older than now minus the depth is moved up to that limit, so a 720-hour depth
        // never reaches more than 30 days back.
        DateTime minPossibleArchiveTime = DateTime.UtcNow.AddHours(-archiveDepthInHours);

        requestedBegin = (requestedBegin > minPossibleArchiveTime) ? 
            requestedBegin : minPossibleArchiveTime;

        //Начало первого фрагмента временной шкалы
        DateTime fragmentBegin = CalcAppropriateFragmentBegin(requestedBegin, recordStartPeriodMinutes, recordDurationMinutes);

        List<ArchiveFragment> availableArchiveIntervals = new List<ArchiveFragment>();

        // With the end clamped to now, an end at or before the fragment start leaves the loop
        // unentered and the list empty.
        if (requestedEnd > DateTime.UtcNow)
            requestedEnd = DateTime.UtcNow;

        while (fragmentBegin < requestedEnd)
        {
            DateTime fragmentEnd = fragmentBegin.AddMinutes(recordDurationMinutes);

            ArchiveFragment newArchiveFragment = new ArchiveFragment(fragmentBegin, fragmentEnd);

            //Отбираются только те фрагменты, которые пересекаются с запрошенным интервалом архива
            if (fragmentEnd > requestedBegin && fragmentBegin < requestedEnd)
            {
                availableArchiveIntervals.Add(newArchiveFragment);
            }

            fragmentBegin = fragmentBegin.AddMinutes(recordStartPeriodMinutes);
        }

        return availableArchiveIntervals;
    }

    /// <summary>
    /// Only minute-of-hour is used and seconds are dropped, so the grid restarts every hour. With
    /// period 5 and duration 2, 10:07:30 has 2 minutes into its period, not more than 2, so it
    /// gives 10:05. 10:08 has 3 minutes into its period, so it is shifted to 10:10. With the
    /// defaults of 2 and 2, the remainder is at most 1, so the time always floors to an even
    /// minute. A zero period makes the modulo throw DivideByZeroException.
    /// </summary>
    private static DateTime CalcAppropriateFragmentBegin(DateTime time, int periodMinutes, int durationMinutes)
    {
        int minutesIntoPeriod = time.Minute % periodMinutes;
        int minutes = time.Minute / periodMinutes * periodMinutes;
        int shift = minutesIntoPeriod <= durationMinutes ? 0 : periodMinutes;
        minutes += shift;

        // The minutes can reach 60 after the shift; TimeSpan carries that into the next hour, and
        // adding it to the date rolls past midnight when needed.
        TimeSpan timeOfDay = new TimeSpan(time.Hour, minutes, 0);
        DateTime fragmentBegin = time.Date + timeOfDay;
        return fragmentBegin;
    }
}
