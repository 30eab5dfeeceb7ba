/*
 * Picks the next time range to sync from a list of activity periods, of which only the first two
 * are ever read. With two or more periods it returns the gap from the first period's EndTime to
 * the second's FinishTime. With exactly one period it returns a range only after enough time has
 * passed.
 */
using System;
using System.Collections.Generic;
using Gardalor.Archiving.ExternalSync;

internal class ArchiveSyncIntervalProcessor
    : IIntervalFinder
{
    public bool FindInterval(List<IArchiveTimeRange> itervalsWhenActivity, DateTime utcNow, double schemaSyncIntervalMs, out IArchiveTimeRange lastResult)
    {
        if (itervalsWhenActivity == null) throw new ArgumentNullException("itervalsWhenActivity");
        lastResult = null;

        if (itervalsWhenActivity.Count > 0)
        {
            var periodWhenActivity = itervalsWhenActivity[0];

            // True only when utcNow is more than two sync intervals past the first EndTime; e.g.
            // EndTime 10:00 and 60000 ms give a 10:02 threshold, and a utcNow of 10:03 yields the
            // range 10:00 to 10:02.
            var isMoreThatInterval = utcNow > periodWhenActivity.EndTime.AddMilliseconds(schemaSyncIntervalMs * 2);
            if (itervalsWhenActivity.Count == 1)
            {
                if (isMoreThatInterval)
                    lastResult = new SyncInterval(periodWhenActivity.EndTime,
                        // Не синхронизируем все полностью. Оставляем запас на последующую синхронизацию
                                                  utcNow.AddMilliseconds(-schemaSyncIntervalMs));
            }
            else
            {
                var periodSubseqent = itervalsWhenActivity[1];
                // This branch ignores the elapsed-time check, so two periods always produce a
                // range.
                lastResult = new SyncInterval(periodWhenActivity.EndTime, periodSubseqent.FinishTime); ;

            }
        }
        // False for an empty list, or for a single period still inside the two-interval threshold.
        return lastResult != null;

    }
}
