/*
 * Static predicates that compare requested date-time bounds with archive intervals.
 * IsRangeOutsideIntervals combines the two single-bound checks with a logical AND. The
 * single-bound checks compare calendar dates only. HasIntervalGap compares full date-time values
 * against neighbouring intervals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Archiving;

static class ArchiveIntervalChecks
{
    public static bool IsRangeOutsideIntervals(DateTime firstDateTime, DateTime secondDateTime,
        ArchiveDateTimeInterval firstArchiveDateTimeInterval, ArchiveDateTimeInterval secondArchiveDateTimeInterval)
    {
        // True only when the first date falls on a day before the first interval's start day, and
        // the second date falls on a day after the second interval's end day.
        bool isFirstInclude = IsBeforeIntervalStart(firstDateTime, firstArchiveDateTimeInterval);
        bool isSecondinclude = IsAfterIntervalEnd(secondDateTime, secondArchiveDateTimeInterval);

        return isFirstInclude && isSecondinclude;
    }

    public static bool HasIntervalGap(DateTime firstDateTime, DateTime secondDateTime,
        IReadOnlyCollection<ArchiveDateTimeInterval> archiveDateTimeIntervals)
    {
        bool isIntervalBreakFound = false;

        // The loop visits Count - 1 adjacent pairs in enumeration order, so zero or one interval
        // gives false. For collections that are not lists, each ElementAt call walks from the
        // start.
        for (int curentIndex = 0; curentIndex < archiveDateTimeIntervals.Count - 1; curentIndex++)
        {
            var currentArchiveInterval = archiveDateTimeIntervals.ElementAt(curentIndex);
            var nextArchiveInterval = archiveDateTimeIntervals.ElementAt(curentIndex + 1);

            // Both bounds must lie strictly between the current end and the next start. For
            // example, if the current interval ends at 10:00 and the next starts at 14:00, a range
            // of 11:00 to 12:00 is a gap.
            if (currentArchiveInterval.EndArchiveDateTime < firstDateTime &&
                nextArchiveInterval.StartArchiveDateTime > secondDateTime)
            {
                isIntervalBreakFound = true;
                break;
            }
        }

        return isIntervalBreakFound;
    }

    public static bool IsBeforeIntervalStart(DateTime dateTime, ArchiveDateTimeInterval archiveDateTimeIntervals)
    {
        var startPartOfThisInterval = archiveDateTimeIntervals.StartArchiveDateTime;

        // The time of day is dropped, so 5 March 23:00 is not before a start of 5 March 08:00.
        if (dateTime.Date < startPartOfThisInterval.Date)
        {
            return true;
        }

        return false;
    }

    public static bool IsAfterIntervalEnd(DateTime dateTime, ArchiveDateTimeInterval archiveDateTimeIntervals)
    {
        var endPartOfThisInterval = archiveDateTimeIntervals.EndArchiveDateTime;

        if (dateTime.Date > endPartOfThisInterval.Date)
        {
            return true;
        }

        return false;
    }
}
