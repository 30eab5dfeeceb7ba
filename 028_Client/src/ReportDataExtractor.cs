/*
 * Turns archived shelf-state events into per-zone buckets of empty time. GetReportDataHandler
 * collects the distinct requested Ids, pages each one's ShelfStateEvents from the archive into a
 * fresh ShelfEventLog, then steps through each zone's period by Interval. GetShelfFullnessPercents
 * measures below-threshold time for each step, and that becomes one ReportBucket in the returned
 * ShelfReadingStore. EventStore keeps the log from the latest call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using GUISDK.Reports;
using ShelfFullness.Common;
using ShelfFullness.Common.Events;

internal sealed class ReportDataExtractor
{
    public ReportDataExtractor()
    {
    }

    /// <summary>
    /// Null until the first GetReportDataHandler call, and replaced by each later call.
    /// </summary>
    private ShelfEventLog _eventStore;

    public ShelfEventLog EventStore
    {
        get { return _eventStore; }
    }

    /// <summary>
    /// The log must be filled for every channel before ConstructReport reads it. Ids are
    /// deduplicated so that a channel shared by several zones is fetched once.
    /// </summary>
    public ShelfReadingStore GetReportDataHandler(PluginReportState reportState, IArchiveEventsReader archiveEventsReader, IReportBuildingContext reportBuildingContext)
    {
        DateTime startTime = reportState.Start;
        DateTime endTime = reportState.End;
        List<Guid> channelsIds = GetChannelsIdFromDetectionZones(reportState.Shelves);

        _eventStore = new ShelfEventLog(startTime, endTime);
        foreach (var channelId in channelsIds)
        {
            FillRawDataForOneChannel(channelId, startTime, endTime, reportBuildingContext, archiveEventsReader);
        }

        return ConstructReport(reportState, _eventStore);
    }

    /// <summary>
    /// With Start 10:00, End 12:00 and a one-hour Interval, this yields buckets 10:00–11:00 and
    /// 11:00–12:00, then stops once next is no longer before End. The body runs at least once, even
    /// if Start is not before End.
    /// </summary>
    private static ShelfReadingStore ConstructReport(PluginReportState t, ShelfEventLog x)
    {
        ShelfReadingStore shelfReportData = new ShelfReadingStore();
        foreach (ZoneDescription ab in t.Shelves)
        {
            ShelfFullnessZone shelfFullnessZone = ab.Zone;
            Guid channelId = shelfFullnessZone.Id;
            List<ShelfStateEvent> channelEvents = x.GetEventsFor(channelId);

            DateTime current = t.Start;
            DateTime next = current;
            do
            {
                current = next;
                DateTime proposedNext = next + t.Interval;
                bool doesProposedNextFitPeriod = proposedNext <= t.End;
                // Steps under 24 hours are never clamped, so an hourly last bucket may pass End.
                // Longer steps are cut at End.
                bool isPerDay = t.Interval.TotalHours < 24;
                if (doesProposedNextFitPeriod || isPerDay)
                    next = proposedNext;
                else
                    next = t.End;
                EmptyPeriodResult shelfFullnessPercents = GetShelfFullnessPercents(channelEvents, shelfFullnessZone, current, next);
                List<EmptyInterval> interruptions = shelfFullnessPercents.Intervals;
                TimeSpan fullTime = shelfFullnessPercents.TotalEmptyTime;
                // Keeps only the last three intervals in EmptyInterval's sort order.
                RemoveRandomInterruptions(interruptions, 3);
                // Divides by the full step, even for a clamped last bucket: 900 empty seconds in a
                // one-hour step gives 900 / 3600 = 0.25.
                float value = (float) (fullTime.TotalSeconds/t.Interval.TotalSeconds);
                // Counted back from next, so a clamped last bucket is stamped one Interval before
                // End rather than at current.
                DateTime reportItemEventTime = next - t.Interval;
                ReportBucket reportDataItem = new ReportBucket(value, reportItemEventTime, fullTime, interruptions, shelfFullnessPercents.NoData);
                shelfReportData.AddReportItem(channelId, reportDataItem);
            } while (next < t.End);
        }

        return shelfReportData;
    }

    /// <summary>
    /// Relies on events being in EventTime order: scanning stops at the first one at or after
    /// endDate and skips those before beginDate. A below-threshold reading opens or continues an
    /// empty run, and the next reading at or above the threshold closes the run into an interval
    /// and the total. A window with no event gives a NoData result with zero time.
    /// </summary>
    private static EmptyPeriodResult GetShelfFullnessPercents(
        IReadOnlyList<ShelfStateEvent> shelfStateEvents, ShelfFullnessZone zone, DateTime beginDate, DateTime endDate)
    {
        TimeSpan fullTime = new TimeSpan();
        List<EmptyInterval> interruptions = new List<EmptyInterval>();
        DateTime begin = DateTime.MinValue;
        bool isInsideFullness = false;
        int idx = 0;

        int count = shelfStateEvents.Count;
        int eventsCount = 0;
        while ((idx != count) && (shelfStateEvents[idx].EventTime < endDate))
        {
            if (shelfStateEvents[idx].EventTime < beginDate)
            {
                idx++;
                continue;
            }
            eventsCount++;
            if (shelfStateEvents[idx].FullnessPercent < ZoneSettingsConverter.ThresholdToPercent(zone.EmptynessThreshold))
            {
                if ((begin == DateTime.MinValue) || (!isInsideFullness))
                    begin = shelfStateEvents[idx].EventTime;
                isInsideFullness = true;
            }
            else
            {
                if (isInsideFullness)
                {
                    AddInterruption(begin, shelfStateEvents[idx].EventTime, interruptions);
                    fullTime += shelfStateEvents[idx].EventTime - begin;
                }
                isInsideFullness = false;
            }
            idx++;
        }

        if (eventsCount == 0)
            return new EmptyPeriodResult(TimeSpan.Zero, new List<EmptyInterval>(), true);

        if (!isInsideFullness)
        {
            return new EmptyPeriodResult(fullTime, interruptions);
        }
        

        // An open run is extended from the last reading by one check interval, at least 60 s, and
        // clamped to endDate. Example: a run from 10:17:42, last reading 10:58:30 and a 30 s
        // interval give 10:17:00 to 10:59:30, or 42.5 minutes.
        begin = RoundTo1Minute(begin);
        TimeSpan checkInterval = TimeSpan.FromSeconds(Math.Max(60, ZoneSettingsConverter.CheckIntervalToSeconds(zone.CheckInterval)));
        // idx stopped at the first event at or after endDate, or at the end of the list, so idx -
        // 1 is the last event before endDate.
        int correction = (idx == 0) ? 0 : idx - 1;
        DateTime prolongation = shelfStateEvents[correction].EventTime + checkInterval;
        if (prolongation > endDate)
        {
            prolongation = endDate;
        }
        AddInterruption(begin, prolongation, interruptions);
        fullTime += prolongation - begin;

        return new EmptyPeriodResult(fullTime, interruptions);
    }

    private static DateTime RoundTo1Minute(DateTime begin)
    {
        TimeSpan oneMinuteRoundValue = TimeSpan.FromMinutes(1);
        // Integer division on ticks drops seconds and anything smaller. The result has Kind
        // Unspecified.
        return new DateTime(((begin.Ticks)/oneMinuteRoundValue.Ticks)*oneMinuteRoundValue.Ticks);
    }


    private static void AddInterruption(DateTime begin, DateTime end, List<EmptyInterval> interruptions)
    {
        if (begin != end)
        {
            EmptyInterval interruption = new EmptyInterval(begin, end);
            interruptions.Add(interruption);
        }
    }


    private static void RemoveRandomInterruptions(List<EmptyInterval> interruptions, int takeCount)
    {
        interruptions.Sort();
        if (interruptions.Count > takeCount)
        {
            interruptions.RemoveRange(0, interruptions.Count - takeCount);
        }
    }

    private static List<Guid> GetChannelsIdFromDetectionZones(List<ZoneDescription> desc)
    {
        List<Guid> channelsIds = new List<Guid>();

        foreach (ZoneDescription shelfFullnessZoneContentDescription in desc)
        {
            if (!channelsIds.Contains(shelfFullnessZoneContentDescription.Id))
                channelsIds.Add(shelfFullnessZoneContentDescription.Id);
        }

        return channelsIds;
    }

    /// <summary>
    /// Requests pages of up to 1000 events and moves the search start to the last returned event's
    /// time. A page shorter than 1000, even an empty one, ends the loop. Cancellation is checked
    /// before each request.
    /// </summary>
    private void FillRawDataForOneChannel(Guid channelId, DateTime searchBegin, DateTime searchEnd, IReportBuildingContext reportBuildingContext, IArchiveEventsReader archiveEventsReader)
    {
        List<Guid> channelIds = new List<Guid>() { channelId };

        int maxEvents = 1000;
        int outputEventsCount;
        do
        {
            SpecialEventsSearchParams searchParams = new SpecialEventsSearchParams(
                channelIds.ToSelectedItemsStrict(),
                typeof(ShelfStateEvent).GUID,
                SelectedItems<EventCategories>.CreateAll(), // Select all categories
                searchBegin,
                searchEnd,
                /*forward*/true,
                /*offset*/0,
                maxEvents,
                /*language*/null,
                /*rawQueryOptions*/null,
                true,
                null);
            reportBuildingContext.ThrowIfCancellationRequested();

            FindSpecialEventsResult rawEvents = archiveEventsReader.FindSpecialEvents(searchParams);

            IArchiveEvent[] events = rawEvents.Events;
            foreach (IArchiveEvent archiveEvent in events)
            {
                ShelfStateEvent shelfStateEvent = (ShelfStateEvent) archiveEvent.RawEvent;
                EventStore.Add(shelfStateEvent);
            }

            outputEventsCount = events.Length;
            if (outputEventsCount != 0)
            {
                searchBegin = events[outputEventsCount - 1].RawEvent.EventTime;
            }

        } while (outputEventsCount == maxEvents); // If the events can't be fetched in one request then we use "sliding window" method to get all of them
    }

    /// <summary>
    /// NoData is set only when the window held no event. Readings with no empty run give zero time
    /// with NoData false.
    /// </summary>
    private sealed class EmptyPeriodResult
    {
        public readonly List<EmptyInterval> Intervals;
        public readonly TimeSpan TotalEmptyTime;
        private readonly bool _noData;

        public EmptyPeriodResult(TimeSpan fullTime, List<EmptyInterval> interruptions, bool noData = false)
        {
            TotalEmptyTime = fullTime;
            Intervals = interruptions;
            _noData = noData;
        }

        public bool NoData
        {
            get { return _noData; }
        }
    }
}
