/*
 * Holds the parameters of one heat-map query and turns its hour and day filters into archive query
 * comparisons. The copy constructor duplicates both lists, so a copy and its source never share a
 * list, and a null list stays null. ToRawQueryOptions adds nothing for unset hours or a null day
 * list.
 */
using System;
using System.Collections.Generic;
using Gardalor.Archiving;

public class HeatMapSearchCriteria
{
    public Guid ChannelId;
    public DateTime FromTime;
    public DateTime ToTime;
    public int? StartHour;
    public int? EndHour;
    public List<object> DaysOfWeek;
    public List<Guid> ChannelIds;

    public HeatMapSearchCriteria(HeatMapSearchCriteria source)
    {
        ChannelId = source.ChannelId;
        FromTime = source.FromTime;
        ToTime = source.ToTime;
        StartHour = source.StartHour;
        EndHour = source.EndHour;
        if (source.DaysOfWeek != null)
            DaysOfWeek = new List<object>(source.DaysOfWeek);
        if (source.ChannelIds != null)
            ChannelIds = new List<Guid>(source.ChannelIds);
    }

    public HeatMapSearchCriteria()
    {
    }

    public RawQueryOptions ToRawQueryOptions()
    {
        var options = new RawQueryOptions();
        if (StartHour.HasValue && EndHour.HasValue)
        {
            // The hour window is half-open: StartHour 8 and EndHour 17 keep values 8 through 16 in
            // column 3.
            options.AddComparison(3, ArchiveDbDataComparisonTypes.GreaterOrEqual, StartHour);
            options.AddComparison(3, ArchiveDbDataComparisonTypes.Less, EndHour);
        }

        var columns = new List<int>();
        var comparisons = new List<ArchiveDbDataComparisonTypes>();
        if (DaysOfWeek == null)
            return options;

        // An empty list, unlike null, does not leave days unfiltered; it adds one fixed equality
        // on column 4.
        if (DaysOfWeek.Count == 0)
        {
            options.AddComparison(4, ArchiveDbDataComparisonTypes.Equal, 146);
            return options;
        }

        // One column and one comparison are added per day, so both lists line up index by index
        // with DaysOfWeek; two days give columns [4, 4] and comparisons [Equal, Equal].
        foreach (var day in DaysOfWeek)
        {
            columns.Add(4);
            comparisons.Add(ArchiveDbDataComparisonTypes.Equal);
        }
        options.AddComparison(columns, comparisons, DaysOfWeek);
        return options;
    }
}
