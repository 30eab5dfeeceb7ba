/*
 * Builds the activity report data by reading each selected channel's activity events from the
 * archive page by page and feeding them to the per-zone data contexts. Each zone's merged activity
 * periods are then turned into chart points. BuildReportData queries one channel at a time, keeps
 * only events whose zone is in ZoneActivities, and calls UpdateSegments after each added event.
 * FillDataContexts runs once all channels are read. Cancellation is checked before every archive
 * query.
 */
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Analysis.ActivityMonitoring;
using ActivityMonitoring.Common;
using Gardalor;

internal class ActivityReportBuilder
{
    public static ActivityReportData BuildReportData(
        ActivityReportState pluginReportState,
        IArchiveEventsReader archiveEventsReader,
        GUISDK.Reports.IReportBuildingContext reportBuildingContext)
    {
        DateTime reportIntervalBeginLocal = pluginReportState.ReportIntervalBegin;
        DateTime reportIntervalEndLocal = pluginReportState.ReportIntervalEnd;
        List<ActivityZoneDescription> channelContentDescriptions = pluginReportState.ChannelContentDescriptions;
        List<Guid> allChannels = pluginReportState.AllChannels;

        ActivityReportData reportState = new ActivityReportData(
            channelContentDescriptions,
            reportIntervalBeginLocal,
            reportIntervalEndLocal);

        foreach (Guid channelId in allChannels)
        {
            // Each archive query covers only this channel.
            List<Guid> selectedItemsGuids = new List<Guid> { channelId };

            int eventsCount;

            DateTime tfrom = reportIntervalBeginLocal;
            DateTime tto = reportIntervalEndLocal;
            // Number of events at tfrom that earlier pages already handled.
            int seenAtFrom = 0;

            // Loops while a page comes back full with 1000 events. Each new page starts at the
            // time of the last event handled, and seenAtFrom tells it how many events at that time
            // to skip. Example: if a page ends with three events at 12:00:05, the next query
            // starts at 12:00:05 with seenAtFrom 3, so the first three events found at that time
            // are dropped as repeats.
            do
            {
                SpecialEventsSearchParams searchparams = new SpecialEventsSearchParams(
                    selectedItemsGuids.ToSelectedItemsStrict(),
                    typeof(ActivityMonitoringReportEvent).GUID,
                    SelectedItems<EventCategories>.CreateAll(),
                    tfrom,
                    tto,
                    true, 0, 1000, null, null);

                reportBuildingContext.ThrowIfCancellationRequested();
                var archiveSearchResult = archiveEventsReader.FindSpecialEvents(searchparams);
                var events = archiveSearchResult.Events;
                DateTime pageFrom = tfrom;
                int skipAtFrom = seenAtFrom;

                foreach (var eventItem in events)
                {
                    var reportEvent = (ActivityMonitoringReportEvent)eventItem.RawEvent;
                    if (skipAtFrom > 0 && reportEvent.EventTime == pageFrom)
                    {
                        skipAtFrom--;
                        continue;
                    }
                    // Events for zones that were not chosen are ignored, but they still move the
                    // paging position below.
                    if (reportState.ZoneActivities.ContainsKey(reportEvent.ZoneId))
                    {
                        // Event times are converted to local time before segmenting, while the
                        // query itself uses the interval bounds as given.
                        ActivityEvent evt = new ActivityEvent
                        {
                            EventTime = reportEvent.EventTime.ToLocalTime(),
                            ActMonActivity = (Activity)reportEvent.ZoneActivity
                        };
                        reportState.ZoneActivities[reportEvent.ZoneId].Events.Add(evt);
                        reportState.ZoneActivities[reportEvent.ZoneId].UpdateSegments();
                    }

                    // The next page begins at the last event's time, so events sharing that
                    // timestamp come back again; those already handled are skipped.
                    if (reportEvent.EventTime == tfrom)
                    {
                        seenAtFrom++;
                    }
                    else
                    {
                        tfrom = reportEvent.EventTime;
                        seenAtFrom = 1;
                    }
                }

                eventsCount = events.Count();
                // A full page whose events all sit at pageFrom would return the same page forever,
                // so the start moves one tick past that time.
                if (eventsCount == 1000 && tfrom == pageFrom)
                {
                    tfrom = pageFrom.AddTicks(1);
                    seenAtFrom = 0;
                }
            } while (eventsCount == 1000);
        }
        FillDataContexts(reportState);
        return reportState;
    }

    /// <summary>
    /// Gives each zone its own lane on the chart. The i-th zone in ZoneActivities' enumeration
    /// order idles at 2*i and rises to 2*i+1 while active, so the lines do not overlap.
    /// </summary>
    private static void FillDataContexts(ActivityReportData reportState)
    {
        var actIntervalBegin = reportState.FromDate.ToLocalTime();
        var actIntervalEnd = reportState.ToDate.ToLocalTime();

        int contextsCount = 0;
        foreach (Guid id in reportState.ZoneActivities.Keys)
        {
            ActivityMonitoringDataContext dataContext = reportState.ZoneActivities[id];

            // Clearing first lets the method run again on the same contexts without duplicating
            // points.
            dataContext.ChartPoints.Clear();

            if (dataContext.Activities.Count > 0)
            {
                ActivityPeriod first = dataContext.Activities[0];
                // Draws a flat idle line from the interval start to the first period only when
                // that gap exceeds 30 seconds; otherwise the line starts at the period itself.
                if ((first.StartTime - actIntervalBegin).TotalSeconds > 30)
                {
                    dataContext.ChartPoints.Add(new KeyValuePair<DateTime, int>(
                        actIntervalBegin, contextsCount * 2));
                    dataContext.ChartPoints.Add(new KeyValuePair<DateTime, int>(
                        first.StartTime, contextsCount * 2));
                }
            }
            else // if sequence has 0 elements
            {
                // A zone with no periods is drawn as one flat idle line across the whole interval.
                dataContext.ChartPoints.Add(new KeyValuePair<DateTime, int>(
                    actIntervalBegin, contextsCount * 2));

                dataContext.ChartPoints.Add(new KeyValuePair<DateTime, int>(
                    actIntervalEnd, contextsCount * 2));
            }

            // Each period becomes a pulse, and the 1, 2 and 3 second offsets keep its four times
            // in increasing order even when start equals end. Example: for the second zone, a
            // period 10:00:00–10:05:00 gives (10:00:00,2), (10:00:01,3), (10:05:02,3) and
            // (10:05:03,2).
            foreach (ActivityPeriod element in dataContext.Activities)
            {
                // dot at start of activity segment
                dataContext.ChartPoints.Add(new KeyValuePair<DateTime, int>(
                    element.StartTime, contextsCount * 2));

                dataContext.ChartPoints.Add(new KeyValuePair<DateTime, int>(
                    element.StartTime + new TimeSpan(0, 0, 0, 1), 1 + contextsCount * 2));

                dataContext.ChartPoints.Add(new KeyValuePair<DateTime, int>(
                    element.EndTime + new TimeSpan(0, 0, 0, 2), 1 + contextsCount * 2));

                // dot at the end of a segment
                dataContext.ChartPoints.Add(new KeyValuePair<DateTime, int>(
                    element.EndTime + new TimeSpan(0, 0, 0, 3), contextsCount * 2));
            }

            if (dataContext.Activities.Count > 0)
            {
                ActivityPeriod last = dataContext.Activities.Last();
                if ((actIntervalEnd - last.EndTime).TotalSeconds > 30)
                {
                    // Added after the period steps and 4 seconds after the last period's end,
                    // after its 2s and 3s points that drop back to the baseline, so the times
                    // stay in order.
                    dataContext.ChartPoints.Add(new KeyValuePair<DateTime, int>(
                        last.EndTime + new TimeSpan(0, 0, 0, 4), contextsCount * 2));
                    dataContext.ChartPoints.Add(new KeyValuePair<DateTime, int>(
                        actIntervalEnd, contextsCount * 2));
                }
            }

            contextsCount++;
        }

    }
}
