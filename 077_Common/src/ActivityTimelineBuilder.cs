/*
 * Builds activity timelines for the requested zones from archived activity report events, then
 * derives step-chart points from them. Build queries the archive once per distinct id, in pages of
 * up to 1000 events. It appends each event as an activity change on its zone and calls
 * RecordActivity right away, so the active ranges grow as events arrive. After all ids are read,
 * BuildChartPoints turns each zone's ranges into idle and active points on the same ActivityData.
 * If beforeQuery is given, it runs before every page query, not only once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Archiving;
using ActivityMonitoring.Common;

public class ActivityTimelineBuilder
{
    public static ActivityData Build(TimelineRequest request, IArchiveEventsReader reader, Action beforeQuery = null)
    {
        var from = request.From;
        
        var to = request.To;
        
        var zones = request.Zones;
        var ids = request.ZoneIds;
        var data = new ActivityData(zones, from, to);

        foreach (var id in ids)
        {
            var idList = new List<Guid> { id };
            int count;
            var pageFrom = from;
            var pageTo = to;
            // Events at pageFrom that earlier pages already handled.
            var seenAtFrom = 0;
            do
            {
                // Each page covers pageFrom to pageTo. A page holding exactly 1000 events means
                // more may remain, so the loop repeats from the advanced pageFrom.
                var searchParams = new SpecialEventsSearchParams(
                    idList.ToSelectedItemsStrict(), typeof(ActivityMonitoringReportEvent).GUID,
                    Gardalor.SelectedItems<Gardalor.RealTimeFrameProviding.EventCategories>.CreateAll(), pageFrom, pageTo, true, 0, 1000, null, null);

                if (beforeQuery != null) beforeQuery();
                var result = reader.FindSpecialEvents(searchParams);
                var events = result.Events;
                var queryFrom = pageFrom;
                // These hold this page's start and skip count fixed, because pageFrom and
                // seenAtFrom are rewritten while the page is read. Example: a page ending with
                // three events at 10:00:05 makes the next page start at 10:00:05 and skip its
                // first three events at that time.
                var skip = seenAtFrom;
                foreach (var archiveEvent in events)
                {
                    var reportEvent = (ActivityMonitoringReportEvent)archiveEvent.RawEvent;
                    if (skip > 0 && reportEvent.EventTime == queryFrom)
                    {
                        skip--;
                        continue;
                    }
                    // Events for a zone missing under this id are dropped, but they still count
                    // toward the paging below.
                    if (data.Cameras[id].ContainsKey(reportEvent.ZoneId))
                    {
                        var change = new ActivityChange
                                {
                                    Time =
                                        reportEvent.EventTime.ToLocalTime(),
                                    State =
                                        (Activity)reportEvent.ZoneActivity
                                };
                        
                        data.Cameras[id][reportEvent.ZoneId]
                          .ActivityChanges.Add(change);
                        // RecordActivity reads only the most recent change, so it must follow each
                        // Add.
                        data.Cameras[id][reportEvent.ZoneId]
                            .RecordActivity();
                    }

                    // The next page starts at the last event's own time, so the events at that
                    // time come back at the head of the next page; those already handled are skipped.
                    if (reportEvent.EventTime == pageFrom)
                    {
                        seenAtFrom++;
                    }
                    else
                    {
                        pageFrom = reportEvent.EventTime;
                        seenAtFrom = 1;
                    }
                }

                count = events.Count();
                // If every event in a full page shares queryFrom, pageFrom does not move. Stepping
                // one tick past it stops the loop from asking for the same page forever, and the
                // skip count no longer applies.
                if (count == 1000 && pageFrom == queryFrom)
                {
                    pageFrom = queryFrom.AddTicks(1);
                    seenAtFrom = 0;
                }
            }
            while (count == 1000);
        }
        
        BuildChartPoints(data);
        return data;
    }

    /// <summary>
    /// Gives each zone, counted across all data.Cameras entries in key order, its own pair of chart
    /// levels: index*2 for idle and index*2+1 for active. Example: the third zone (index 2) plots
    /// idle at 4 and active at 5.
    /// </summary>
    private static void BuildChartPoints(ActivityData data)
    {
        // The window bounds are converted to local time to match the change times that Build
        // stores.
        var start = data.StartDate.ToLocalTime();
        var end = data.EndDate.ToLocalTime();
        var index = 0;
        foreach (var outerKey in data.Cameras.Keys)
        {
            foreach (var innerKey in data.Cameras[outerKey].Keys)
            {
                var zone = data.Cameras[outerKey][innerKey];
                // Clearing first makes a repeat call rebuild the points rather than append to
                // them.
                zone.ChartPoints.Clear();
                if (zone.ActiveRanges.Count > 0)
                {
                    var firstRange = zone.ActiveRanges[0];
                    var gap = firstRange.StartTime - start;
                    // A leading idle segment is added only when the first range starts more than
                    // one second after the window start.
                    if (gap.TotalSeconds > 1)
                    {
                        zone.ChartPoints.Add(
                            new KeyValuePair<DateTime, int>(start, index * 2));
                        zone.ChartPoints.Add(
                            new KeyValuePair<DateTime, int>(firstRange.StartTime, index * 2));
                    }
                }
                else
                {
                    // A zone with no ranges becomes a flat idle line across the whole window.
                    zone.ChartPoints.Add(
                        new KeyValuePair<DateTime, int>(start, index * 2));
                    zone.ChartPoints.Add(new KeyValuePair<DateTime, int>(end, index * 2));
                }
                
                // Each range becomes four points: idle at its start, active 1 ms later, active one
                // second past its end, and idle 1 ms after that. This draws a near-vertical step
                // up and down; points after the window end are dropped.
                foreach (var range in zone.ActiveRanges)
                {
                    var point = range.StartTime;
                    if (point <= end)
                        zone.ChartPoints.Add(new KeyValuePair<DateTime, int>(point, index * 2));
                    point = range.StartTime + new TimeSpan(0, 0, 0, 0, 1);
                    if (point <= end)
                        zone.ChartPoints.Add(
                            new KeyValuePair<DateTime, int>(point, 1 + index * 2));
                    point = range.EndTime + new TimeSpan(0, 0, 0, 1);
                    if (point <= end)
                        zone.ChartPoints.Add(
                            new KeyValuePair<DateTime, int>(point, 1 + index * 2));
                    point = range.EndTime + new TimeSpan(0, 0, 0, 1, 1);
                    if (point <= end)
                        zone.ChartPoints.Add(new KeyValuePair<DateTime, int>(point, index * 2));
                }

                // The trailing idle segment comes after the range steps, so the points stay in
                // time order.
                if (zone.ActiveRanges.Count > 0)
                {
                    var lastRange = zone.ActiveRanges.Last();
                    var gap = end - lastRange.EndTime;
                    if (gap.TotalSeconds > 0)
                    {
                        zone.ChartPoints.Add(
                            new KeyValuePair<DateTime, int>(
                                lastRange.EndTime + gap, index * 2));
                        zone.ChartPoints.Add(new KeyValuePair<DateTime, int>(end, index * 2));
                    }
                }
                index++;
            }
        }
    }
}
