/*
 * Reduces archive intervals to a list of non-overlapping intervals whose bounds are cut to
 * midnight dates. The two-list overload unions both inputs, sorts them by start and passes them to
 * the single-list overload. The single-list overload makes one forward pass and does not sort, so
 * its input must already be ordered by start. Each later interval is either folded into the last
 * result entry when IsOverlapping reports overlap, or truncated and appended.
 */
using System.Collections.Generic;
using System.Linq;
using Gardalor.Archiving;

static class ArchiveIntervalMerger
{
    public static List<ArchiveDateTimeInterval> MergeIntervals(List<ArchiveDateTimeInterval> firstIntervalsToMerge, List<ArchiveDateTimeInterval> secondIntervalsToMerge)
    {
        // Union drops duplicates; the combined list is then sorted by start, as the merge below
        // requires.
        return MergeIntervals(firstIntervalsToMerge.Union(secondIntervalsToMerge).OrderBy(interval => interval.StartArchiveDateTime).ToList());
    }

    public static List<ArchiveDateTimeInterval> MergeIntervals(List<ArchiveDateTimeInterval> rawIntervals)
    {
        List<ArchiveDateTimeInterval> mergedIntervals = new List<ArchiveDateTimeInterval>();

        // Empty input yields an empty list, and the loop below then has nothing to skip to, so
        // Last() is never called on an empty result.
        if (rawIntervals.Any())
        {
            ArchiveDateTimeInterval firstIntervalWithTryandedDateTimeParts = TryandIntarvalDateTimeToDateOnly(rawIntervals.First());
            mergedIntervals.Add(firstIntervalWithTryandedDateTimeParts);
        }

        foreach (var currentRawInterval in rawIntervals.Skip(1))
        {
            var lastMergedInterval = mergedIntervals.Last();

            // Overlap is tested between the already truncated last entry and the raw current
            // interval, which still has its time of day.
            if (lastMergedInterval.IsOverlapping(currentRawInterval))
            {
                var mergedIntervalFromOverlaps = MergeTwoOverlappingIntervals(lastMergedInterval, currentRawInterval);
                // The last entry is replaced in place. For example, a last entry of 1–3 March and
                // a current interval of 2 March 10:00 to 5 March 09:00 become 1–5 March.
                mergedIntervals[mergedIntervals.Count - 1] = mergedIntervalFromOverlaps;
            }
            else
            {
                var simpleIntervalWithTryandedDateTimeParts = TryandIntarvalDateTimeToDateOnly(currentRawInterval);
                mergedIntervals.Add(simpleIntervalWithTryandedDateTimeParts);
            }
        } 

        return mergedIntervals;
    }

    private static ArchiveDateTimeInterval MergeTwoOverlappingIntervals(ArchiveDateTimeInterval firstInterval, ArchiveDateTimeInterval secondInterval)
    {
        var startDateTime = firstInterval.StartArchiveDateTime < secondInterval.StartArchiveDateTime ?
            firstInterval.StartArchiveDateTime : secondInterval.StartArchiveDateTime;

        var endDateTime = firstInterval.EndArchiveDateTime > secondInterval.EndArchiveDateTime ?
            firstInterval.EndArchiveDateTime : secondInterval.EndArchiveDateTime;

        // The channel id comes from the first argument, which is the last merged entry, so the
        // second interval's channel id is not kept.
        return new ArchiveDateTimeInterval(startDateTime.Date, endDateTime.Date, firstInterval.ChannelId);
    }

    private static ArchiveDateTimeInterval TryandIntarvalDateTimeToDateOnly(ArchiveDateTimeInterval firstInterval)
    {
        return new ArchiveDateTimeInterval(firstInterval.StartArchiveDateTime.Date,
            firstInterval.EndArchiveDateTime.Date, firstInterval.ChannelId);
    }
}
