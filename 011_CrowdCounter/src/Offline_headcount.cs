/*
 * Keeps a date range together with its items and, when constructed, lists each distinct item id in
 * the order first seen. HitHistory holds dated integer samples, starting empty, with a name and
 * total. PluginRegistry offers one static app-info slot, null until assigned.
 */
using Gardalor;
using System;
using System.Collections.Generic;
using System.Diagnostics;

public class DateRangeFilter
{
    public readonly DateTime FromDate;
    public readonly DateTime ToDate;
    public readonly List<TrackedItem> Items;

    public readonly List<Guid> UniqueIds;

    public DateRangeFilter(DateTime fromDate, DateTime toDate, List<TrackedItem> items)
    {
        FromDate = fromDate;
        ToDate = toDate;
        this.Items = items;

        UniqueIds = new List<Guid>();
        // UniqueIds is built only here, so later changes to Items are not reflected in it.
        foreach (TrackedItem item in Items)
        {
            // Duplicates are skipped, so ids A, B, A give [A, B].
            if (!UniqueIds.Contains(item.Id))
                UniqueIds.Add(item.Id);
        }
    }
}

class HitHistory
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<KeyValuePair<DateTime, int>> _samples;


    public HitHistory()
    {
        Samples = new List<KeyValuePair<DateTime, int>>();
    }

    public List<KeyValuePair<DateTime, int>> Samples
    {
        get
        {
            return _samples;
        }
        set
        {
            _samples = value;
        }
    }

    public string Name;

    public int Total;
}

public static class PluginRegistry
{
    public static IPluginAppInfo AppInfo = null;

}
