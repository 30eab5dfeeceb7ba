/*
 * Builds people-counting report data for scheduled reports from archived counter events.
 * ReadDataAsync splits the report period into local calendar days and intersects them with the
 * normalized report intervals. For each channel and each resulting period, ReadDataInternalAsync
 * cuts the period into aggregation buckets. Each bucket is filled from limit-1 archive queries
 * through ReadFirstEventAsync. Archived events carry running In/Out totals, so GetAggrRec turns
 * two snapshots into per-bucket counts by subtraction.
 */
using System.Collections.Generic;
using Gardalor;
using Gardalor.Action_;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using Gardalor.ScheduledReports;
using PeopleCounting.Common;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

sealed class PeopleCountingChannelReader
{
    /// <summary>
    /// Category filter for every archive search here: the type GUID of PeopleCountingEvent.
    /// </summary>
    static readonly Guid EventCategory = typeof (PeopleCountingEvent).GUID;


    readonly IArchiveEventsReader _archiveEventsReader;
    readonly Guid _channelId;

    public PeopleCountingChannelReader(IArchiveEventsReader archiveEventsReader, Guid channelId)
    {
        _archiveEventsReader = archiveEventsReader;
        _channelId = channelId;
    }

    public IArchiveEventsReader ArchiveEventsReader
    {
        get { return _archiveEventsReader; }
    }

    public Guid ChannelId
    {
        get { return _channelId; }
    }

    /// <summary>
    /// Returns the first event of a search result cast to PeopleCountingEvent, or null when the
    /// result, its Events or the array is empty. Callers rely on null meaning "no event in range".
    /// </summary>
    public static PeopleCountingEvent GetCorrectResult(FindSpecialEventsResult raceR)
    {
        var pcEvent = ((raceR?.Events != null) && raceR.Events.Count() != 0) ? (PeopleCountingEvent)raceR.Events[0].RawEvent : null;
        return pcEvent;
    }

    public async Task<List<PeopleCountingScheduledReportData>> ReadDataAsync(IScheduledReportSettings settings, CancellationToken token)
    {
        // The direct cast throws InvalidCastException if settings are of another report type.
        var pcSettings = (PeopleCountingScheduledReportSettings) settings;
        var channels = pcSettings.ChannelIds.ToList();

        var normalizer = new TimeIntervalNormalizer(settings.Intervals);
        var intervals = normalizer.GetNormalizedIntervals();

        var allPeriodsIntervals = GetAllPeriodsIntervals(pcSettings);

        token.ThrowIfCancellationRequested();
        // Only these day-clipped intersections are queried; periods are converted to UTC just
        // before reading.
        var intersectedPeriods = IntersectPeriods(allPeriodsIntervals, intervals);
        token.ThrowIfCancellationRequested();

        List<PeopleCountingScheduledReportData> result = new List<PeopleCountingScheduledReportData>();
        foreach (var channelId in channels)
        {
            var pcChannelGraphData = new PeopleCountingScheduledReportData
            {
                ChannelId = channelId
           };
           foreach (var period in intersectedPeriods)
           {
                var intervalData = await  ReadDataInternalAsync(period.TimeFrom.ToUniversalTime(), period.TimeTo.ToUniversalTime(),  pcSettings.AgregatePeriod,  channelId, token);
                
                // Buckets of all periods for a channel are appended in period order into one data
                // object.
                pcChannelGraphData.Intervals.AddRange(intervalData.Intervals);
                pcChannelGraphData.Records.AddRange(intervalData.Records);
                token.ThrowIfCancellationRequested();
            }
           result.Add(pcChannelGraphData);
        }
        return result;
    }


    private static bool PcEventIsEmpty(PeopleCountingEvent ev)
    {
        // A null event or one with both counters at zero counts as empty. The zero placeholder
        // from ReadDataInternalAsync is treated the same way.
        return ev == null || (ev.InCount == 0 && ev.OutCount == 0);
    }

    /// <summary>
    /// ev1 is the last event before the bucket, ev2 the last event in it and evBeg the first event
    /// in it. With no event before or inside the bucket, the bucket keeps zero counts.
    /// </summary>
    static CountBucket GetAggrRec(DateTime startTime, DateTime endTime, PeopleCountingEvent ev1, PeopleCountingEvent ev2, PeopleCountingEvent evBeg)
    {
        CountBucket result = new CountBucket
            {
                StartTime = startTime,
                EndTime = endTime
            };

        if (ev1 == null || ev2 == null)
            return result;


        var inCount = ev2.InCount;
        var outCount = ev2.OutCount;

        //start period
        if (PcEventIsEmpty(ev1) && !PcEventIsEmpty(ev2))
        {
            // When nothing was counted before, ev1 is zero, so the result comes from the bucket
            // itself. For example, first {5,2} and last {9,4} give In 4, Out 2. A single event in
            // the bucket contributes at most 1 per direction.
            if (ev2.EventTime != evBeg.EventTime)
            {
                inCount = ev2.InCount - evBeg.InCount;
                outCount = ev2.OutCount - evBeg.OutCount;
            }
            else
            {
                inCount = (Math.Min(ev2.InCount, 1));
                outCount = (Math.Min(ev2.OutCount, 1));
            }
        }

        // Normal case: prev {9,4} and last {12,7} give In 3, Out 3, Occupancy 0. Math.Max turns a
        // drop in the running totals into 0 instead of a negative count.
        result.InCount = Math.Max(0, (int)(inCount - ev1.InCount));
        result.OutCount = Math.Max(0, (int)(outCount - ev1.OutCount));
        result.Occupancy = result.InCount - result.OutCount;

        return result;
    }

    List<TimeInterval> GetAllPeriodsIntervals(PeopleCountingScheduledReportSettings pcSettings)
    {
        var allPeriodsIntervals = new List<TimeInterval>();

        // Builds one interval per local calendar day, both end dates included, then clips the
        // first and last intervals. For example, day1 10:30 to day3 14:00 gives [day1 10:30,
        // day2), [day2, day3) and [day3, day3 14:00). An end exactly at midnight leaves a
        // zero-length last day.
        for (var dateFrom = pcSettings.Period.StartTimeUtc.ToLocalTime().Date; dateFrom <= pcSettings.Period.EndTimeUtc.ToLocalTime().Date; dateFrom = dateFrom.AddDays(1))
            allPeriodsIntervals.Add(new TimeInterval(dateFrom, dateFrom.AddDays(1)));

        var firstInterval = allPeriodsIntervals.FirstOrDefault();
        if (firstInterval != null)
            firstInterval.TimeFrom = pcSettings.Period.StartTimeUtc.ToLocalTime();

        var lastInterval = allPeriodsIntervals.LastOrDefault();
        if (lastInterval != null)
            lastInterval.TimeTo = pcSettings.Period.EndTimeUtc.ToLocalTime();

        return allPeriodsIntervals;
    }

    List<TimeInterval> IntersectPeriods(IEnumerable<TimeInterval> periods, List<TimeInterval> intervals)
    {
        var allPeriodsIntervals = new List<TimeInterval>();
        // Zero-length days, such as that midnight case, are dropped here. A day may produce
        // several periods when several intervals touch it.
        foreach (var period in periods.Where(p => p.TimeFrom != p.TimeTo))
            allPeriodsIntervals.AddRange(intervals.Where(timeInterval => period.GetNormalizedInterval().IsIntersected(timeInterval)).Select(timeInterval => period.GetIntersectedPeriod(timeInterval)));
        return allPeriodsIntervals;
    }

    private async Task<PeopleCountingScheduledReportData> ReadDataInternalAsync(DateTime startTime, DateTime endTime, TimeSpan aggrPeriod, Guid channelId, CancellationToken token)
    {
        var tsStart = startTime;
        var tsFinish = endTime;

        var result = new PeopleCountingScheduledReportData();

        PeopleCountingEvent prevEvent = null;
        var tempStart = tsStart;
        // The first bucket is clipped to the end when aggrPeriod is longer than the span, and that
        // single bucket is returned. Later buckets are never clipped. For 08:00–08:40 with 15
        // minutes, only 08:00–08:15 and 08:15–08:30 are produced.
        var tempFinish = tempStart.Add(aggrPeriod);
        if (tempFinish > tsFinish)
            tempFinish = tsFinish;
        do
        {
            token.ThrowIfCancellationRequested();

            var channels = new List<Guid> {channelId};
            if (prevEvent == null)
            {
                // The baseline is the last event before the first bucket, searched over all
                // history. If none exists, a zero event stands in, which sends GetAggrRec into its
                // start branch.
                var firstEventInPeriod = await ReadFirstEventAsync(DateTime.MinValue, tempStart, channels, false);
                prevEvent = firstEventInPeriod ?? new PeopleCountingEvent {InCount = 0, OutCount = 0};
            }

            // Two limit-1 searches with opposite directions fetch the first and the last event of
            // the bucket.
            var firstEventPeriod = await ReadFirstEventAsync(tempStart, tempFinish, channels, true);
            var lastEventPeriod = await ReadFirstEventAsync(tempStart, tempFinish, channels, false);

            var record = GetAggrRec(tempStart, tempFinish, prevEvent, lastEventPeriod, firstEventPeriod);
            result.Intervals.Add(record);

            // Buckets without events keep the previous snapshot, so the next bucket subtracts from
            // the last known totals.
            if (lastEventPeriod != null)
                prevEvent = lastEventPeriod;
            tempStart = tempFinish;
            tempFinish = tempFinish.Add(aggrPeriod);
        } while (tempFinish <= tsFinish);
        return result;
    }

    /// <summary>
    /// Queries a single event for the channels in [startTime, endTime). fromBeginning picks the
    /// search direction, so true yields the earliest event and false the latest.
    /// </summary>
    private async Task<PeopleCountingEvent> ReadFirstEventAsync(DateTime startTime, DateTime endTime, List<Guid> channels, bool fromBeginning)
    {
        var p = new SpecialEventsSearchParams(
            channels.ToSelectedItemsStrict(),
            EventCategory,
            Gardalor.SelectedItems<EventCategories>.CreateAll(),
            startTime,
            endTime,
            isSearchFromBegin: fromBeginning,
            offset: 0,
            limit: 1
            );
        var events = await ArchiveEventsReader.FindSpecialEventsAsync(p);
        var pcEvent = GetCorrectResult(events);
        return pcEvent;
    }

    private async Task<PeopleCountingScheduledReportData> ReadChannelAsync(DateTime startTime, DateTime endTime, Guid channelId, CancellationToken token)
    {
        var result = new PeopleCountingScheduledReportData();
        var channels = new List<Guid> { channelId };
        // The last totals before startTime serve as the baseline for the first delta.
        var lastRecord = await GetLastPcEventAsync(startTime, channelId);
        token.ThrowIfCancellationRequested();
        var p = new SpecialEventsSearchParams(
            channels.ToSelectedItemsStrict(),
            EventCategory,
            Gardalor.SelectedItems<EventCategories>.CreateAll(),
            startTime,
            endTime,
            isSearchFromBegin: true,
            offset: 0,
            limit: 10000
            );
        var events = await ArchiveEventsReader.FindSpecialEventsAsync(p);
        token.ThrowIfCancellationRequested();
        if (events?.Events == null || events.Events.Length == 0)
            return result;

        long lastIn = lastRecord.InCount;
        long lastOut = lastRecord.OutCount;
        foreach (var archiveEvent in events.Events)
        {
            var pc = (PeopleCountingEvent) archiveEvent.RawEvent;
            var inDelta = pc.InCount - lastIn;
            var outDelta = pc.OutCount - lastOut;
            // An event is skipped only when neither counter rose. When it is recorded, later
            // deltas are measured from its totals.
            if (inDelta <= 0 && outDelta <= 0)
                continue;
            result.Records.Add(new PeopleCountingUsageData(pc.EventTime, pc.EventTime, inDelta, outDelta));
            lastIn = pc.InCount;
            lastOut = pc.OutCount;
        }
        return result;

    }

    private async Task<PeopleCountingUsageData> GetLastPcEventAsync(DateTime endTime, Guid channelId)
    {
        // Without a reader, or when no earlier event exists, a record holding only endTime is
        // returned.
        if (ArchiveEventsReader == null)
            return new PeopleCountingUsageData(endTime);
        var evPCEvent = await ReadFirstEventAsync(DateTime.MinValue, endTime, new List<Guid>{channelId}, false);
        if (evPCEvent == null)
            return new PeopleCountingUsageData(endTime);

        // Holds the running totals of the latest event before endTime, spanning from
        // DateTime.MinValue.
        return new PeopleCountingUsageData(DateTime.MinValue, endTime, evPCEvent.InCount, evPCEvent.OutCount);
    }
}
