/*
 * Bundles a start date, an end date and a record list, and derives the record Ids with duplicates
 * removed.
 */
using System;
using System.Collections.Generic;

public class DateRangeSnapshot
{
    public readonly DateTime StartDate;
    public readonly DateTime EndDate;
    public readonly List<TrackedRecord> Items;
    public readonly List<Guid> DistinctIds;
    public DateRangeSnapshot(DateTime startDate, DateTime endDate, List<TrackedRecord> items)
    {
        StartDate = startDate;
        EndDate = endDate;
        Items = items;
        DistinctIds = new List<Guid>();
        // Ids keep first-seen order; each Contains call scans the list, so n records cost up to
        // about n squared comparisons.
        foreach (var record in Items)
        {
            if (!DistinctIds.Contains(record.Id)) DistinctIds.Add(record.Id);
        }
    }
}
