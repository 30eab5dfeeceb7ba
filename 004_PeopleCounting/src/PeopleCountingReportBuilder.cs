/*
 * Builds a people-counting report from archived counter readings. For each channel it fetches the
 * cumulative in/out reading at the start and at the end of the requested period, and of every time
 * step, and turns the differences into per-channel and summary series. BuildReportData first
 * checks the whole-period totals summed over all channels and throws a ReportBuildingException
 * when nobody, or a negative number, was counted. CollectData then walks the period step by step
 * and calls UpdateOneTimeStepForAllChannels for each step. The chart is cleared at the start,
 * refreshed on the UI thread at most about every three seconds while data is collected, and bound
 * once more with the final summary. AddTime and ConvertToDictionaryLabel share one step index: 0
 * minute, 1 hour, 2 day, 3 week, any other value month.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Gardalor;
using Gardalor.Analysis.Advanced;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.GUI.Reports;
using Gardalor.RealTimeFrameProviding;
using Localization;

internal class PeopleCountingReportBuilder
{
    /// <summary>
    /// Format used for hourly step labels, built in the constructor from the localized hour label
    /// followed by the day and month.
    /// </summary>
    private readonly string _hourLabelFormat;

    private const string Backslash = @"\";
    private const string HourMinuteFormat = "HH:mm";
    private const string DayMonthFormat = "d MMM";

    private readonly CultureInfo _culture;
    private readonly IArchiveEventsReader _archiveEventsReader;
    private readonly PcChartBinder _chartBinder;
    /// <summary>
    /// Widens each search by one second on its outer side, so a reading stamped exactly on a period
    /// boundary is still found: start searches begin one second early and end searches finish one
    /// second late.
    /// </summary>
    private readonly TimeSpan _searchMargin;
    private readonly Guid _eventTypeId;
    /// <summary>
    /// Starts at the default DateTime value, so the first time step always passes the throttle
    /// check and refreshes the chart.
    /// </summary>
    private DateTime _lastChartUpdateTime;
    private readonly TimeSpan _chartUpdateInterval;

    public PeopleCountingReportBuilder(IArchiveEventsReader eventsReader, PcChartBinder chartBinder)
    {
        _culture = LocalizationManager.Instance.CurrentLanguage;
        _searchMargin = TimeSpan.FromSeconds(1);
        _eventTypeId = PeopleCountingResultHelper.PeopleCountingEventTypeId;
        _chartUpdateInterval = TimeSpan.FromSeconds(3);
        _archiveEventsReader = eventsReader;
        _chartBinder = chartBinder;
        // In the en-US branch a backslash comes before the localized label, so the custom format
        // string takes the label's first character literally instead of as a format specifier.
        // Both branches end with " d MMM", so hourly labels also carry the day and month.
        _hourLabelFormat = ((_culture.Name == "en-US") ? ("H\\" + Localization.Strings.GUI.Tracker.MainWindowPC.HourLabel) : ("H" + Localization.Strings.GUI.Tracker.MainWindowPC.HourLabel)) + " d MMM";
    }

    public PeopleCountingReportData BuildReportData(PeopleCountingReportParams reportParams, IReportBuildingContext context)
    {
        PeopleCountingVariant pcVariantTotal = reportParams.PcVariantForAllChannels;
        // Clearing first means a report that is rebuilt, or that fails with an exception below,
        // does not leave series from an earlier report on the chart.
        context.InvokeUiSync(() => _chartBinder.ClearSeriesData());

        DateTime startTime = reportParams.StartTimeUtc;
        DateTime endTime = reportParams.EndTimeUtc;

        List<Guid> channelIds = reportParams.ChannelIds;
        int channelsNum = channelIds.Count;

        long totalInCount = 0;
        long totalOutCount = 0;

        PeopleCountingEvent accEV_1 = null;
        PeopleCountingEvent accEV_2 = null;

        foreach (var channelId in channelIds)
        {
            var channelIdSingle = new List<Guid>() { channelId };
            // Start-reading search from one second before the period start to its end, with the
            // flag set to true. The end-reading search below uses false and the mirrored range.
            // The difference between the two readings gives the period's count.
            var e1 = new SpecialEventsSearchParams(channelIdSingle.ToSelectedItemsStrict(), _eventTypeId, SelectedItems<EventCategories>.CreateAll(), startTime - _searchMargin, endTime, true);

            // Cancellation is checked before every archive query, so a cancel takes effect between
            // queries rather than after the whole loop.
            context.ThrowIfCancellationRequested();
            FindSpecialEventsResult e_FindRes = _archiveEventsReader.FindSpecialEvents(e1);

            var ev1 = PeopleCountingResultHelper.GetCorrectResult(e_FindRes);

            var e2 = new SpecialEventsSearchParams(channelIdSingle.ToSelectedItemsStrict(), _eventTypeId, SelectedItems<EventCategories>.CreateAll(), startTime, endTime + _searchMargin, false);

            context.ThrowIfCancellationRequested();
            e_FindRes = _archiveEventsReader.FindSpecialEvents(e2);
            var ev2 = PeopleCountingResultHelper.GetCorrectResult(e_FindRes);
            // The first non-null result becomes the accumulator object itself, and later channels'
            // counts are added into it. A channel with no reading in the period adds to neither sum.
            if (ev2 != null)
                accEV_1 = Accumulate(ev1, accEV_1);
            accEV_2 = Accumulate(ev2, accEV_2);
        }

        // If no channel produced a usable pair of readings, both totals stay zero, and the
        // no-persons check below throws.
        if (accEV_1 != null && accEV_2 != null)
        {
            // Example: start readings summed over channels give In 100, end readings give In 140,
            // so totalInCount is 40.
            totalOutCount = accEV_2.OutCount - accEV_1.OutCount;
            totalInCount = accEV_2.InCount - accEV_1.InCount;
        }

        PeopleCountingReportData outReportData;
        // Throws when the direction chosen by the variant counted nobody, or when both directions
        // are zero. For example, variant In with in 0 and out 5 throws, while variant Out with the
        // same numbers does not.
        if ((totalOutCount == 0 && pcVariantTotal == PeopleCountingVariant.Out) || (totalInCount == 0 && pcVariantTotal == PeopleCountingVariant.In) || (totalOutCount == 0 && totalInCount == 0))
            throw new ReportBuildingException(Localization.Strings.GUI.Tracker.MainWindowPC.ShowMessageNoPersons);
        // A negative total means the summed end readings are lower than the summed start readings.
        if (totalOutCount < 0 || totalInCount < 0)
            throw new ReportBuildingException(Localization.Strings.GUI.Tracker.MainWindowPC.ShowMessageNegativePersons);
        // Records is indexed below by each channel's position in ChannelIds, so channel order must
        // match between the two.
        outReportData = new PeopleCountingReportData(channelsNum);
        CollectData(reportParams, context, outReportData);

        context.InvokeUiSync(() => _chartBinder.BindData(outReportData.SummaryRecord));
        context.InvokeUiSync(() => _chartBinder.SetPcVariant(pcVariantTotal));

        return outReportData;
    }

    /// <summary>
    /// Fills reportData one time step at a time. Each step's end reading per channel is carried
    /// forward as the next step's start reading, so most steps cost one archive query per channel.
    /// </summary>
    private void CollectData(PeopleCountingReportParams reportParams, IReportBuildingContext context, PeopleCountingReportData reportData)
    {
        var startTime = reportParams.StartTimeUtc;
        var endTime = reportParams.EndTimeUtc;
        var timeStepIndex = reportParams.TimeStepIndex;
        var channelIds = reportParams.ChannelIds;
        var channelsNum = channelIds.Count;

        // Per-channel start (ev1) and end (ev2) readings, indexed like channelIds.
        var ev1 = new PeopleCountingEvent[channelsNum];
        var ev2 = new PeopleCountingEvent[channelsNum];

        var begPeriodTimeUtc = startTime;
        var endPeriodTimeUtc = AddTime(begPeriodTimeUtc, timeStepIndex);
        // The loop body runs at least once. Example: for 10:00–12:00 with hourly steps, it
        // processes 10–11, then 11–12, and stops when the next end, 13:00, passes 12:00. For
        // 10:00–10:30 it processes only the 10–11 step.
        do
        {
            for (int i = 0; i < channelsNum; ++i)
            {
                List<Guid> channelIdSingle = new List<Guid> { channelIds[i] };
                // A start reading is queried only while a channel has none. After the first step
                // it normally comes from the previous step's end reading.
                if (ev1[i] == null)
                {
                    var e1 = new SpecialEventsSearchParams(channelIdSingle.ToSelectedItemsStrict(), _eventTypeId, SelectedItems<EventCategories>.CreateAll(), begPeriodTimeUtc - _searchMargin, endPeriodTimeUtc, true);

                    context.ThrowIfCancellationRequested();
                    FindSpecialEventsResult e1_FindRes = _archiveEventsReader.FindSpecialEvents(e1);

                    ev1[i] = PeopleCountingResultHelper.GetCorrectResult(e1_FindRes);
                }

                // Reset so that, if the lookup below yields nothing, no stale end reading from the
                // previous step is used.
                ev2[i] = null;

                var e2 = new SpecialEventsSearchParams(channelIdSingle.ToSelectedItemsStrict(), _eventTypeId, SelectedItems<EventCategories>.CreateAll(), begPeriodTimeUtc, endPeriodTimeUtc + _searchMargin, false);

                context.ThrowIfCancellationRequested();
                FindSpecialEventsResult e2_FindRes = _archiveEventsReader.FindSpecialEvents(e2);

                ev2[i] = PeopleCountingResultHelper.GetCorrectResult(e2_FindRes);
            }

            UpdateOneTimeStepForAllChannels(context, reportData, channelsNum, timeStepIndex, begPeriodTimeUtc, ev1, ev2);
            begPeriodTimeUtc = endPeriodTimeUtc;
            endPeriodTimeUtc = AddTime(endPeriodTimeUtc, timeStepIndex);

            // A channel with no end reading in this step keeps its older start reading, so its
            // next difference covers both steps.
            for (int i = 0; i < channelsNum; ++i)
            {
                if (ev2[i] != null)
                {
                    ev1[i] = ev2[i];
                }
            }
        } while (endPeriodTimeUtc <= endTime);
    }

    /// <summary>
    /// Appends one labelled point to every channel record and to the summary, using the difference
    /// between each channel's end and start readings. Throws on a negative difference, and rebinds
    /// the chart at most once per update interval.
    /// </summary>
    private void UpdateOneTimeStepForAllChannels(IReportBuildingContext reportBuildingContext, PeopleCountingReportData reportData, int channelsNum, int timeIndex, DateTime startTimeUtc, PeopleCountingEvent[] ev1, PeopleCountingEvent[] ev2)
    {
        // Labels and timestamps are in local time, while the period bounds stay in UTC.
        DateTime dateTime = startTimeUtc.ToLocalTime();
        string labelForDictionary = ConvertToDictionaryLabel(dateTime, timeIndex);
        // A step whose label is already in the summary is skipped for every channel, so labels
        // that repeat are not duplicated. Minute labels carry the day and month as well, so 10:00
        // on a second day does not match 10:00 on the first.
        foreach (var pair in reportData.SummaryRecord.InSeries)
        {
            if (pair.Key == labelForDictionary)
                return;
        }

        long totalInNumberInCurrPeriod = 0;
        long totalOutNumberInCurrPeriod = 0;
        long totalPersonsInside = 0;

        var inCounts = new int[channelsNum];
        var outCounts = new int[channelsNum];
        var insideCounts = new int[channelsNum];
        for (int indChannel = 0; indChannel < channelsNum; ++indChannel)
        {
            // If either reading is missing, that channel adds a zero point for this step instead
            // of being skipped.
            if (ev1[indChannel] != null && ev2[indChannel] != null)
            {
                inCounts[indChannel] = (int)(ev2[indChannel].InCount - ev1[indChannel].InCount);
                outCounts[indChannel] = (int)(ev2[indChannel].OutCount - ev1[indChannel].OutCount);
            }

            if (inCounts[indChannel] < 0 || outCounts[indChannel] < 0)
            {
                inCounts[indChannel] = 0;
                outCounts[indChannel] = 0;
                throw new ReportBuildingException(Localization.Strings.GUI.Tracker.MainWindowPC.ShowMessageNegativePersons);
            }

            // Inside can be negative, for example in 3 and out 5 gives -2.
            insideCounts[indChannel] = inCounts[indChannel] - outCounts[indChannel];

            reportData.Records[indChannel].TimeStamps.Add(dateTime);
            reportData.Records[indChannel].InSeries.Add(new KeyValuePair<string, int>(labelForDictionary, inCounts[indChannel]));
            reportData.Records[indChannel].OutSeries.Add(new KeyValuePair<string, int>(labelForDictionary, outCounts[indChannel]));
            reportData.Records[indChannel].InsideSeries.Add(new KeyValuePair<string, int>(labelForDictionary, insideCounts[indChannel]));

            reportData.Records[indChannel].InSeriesDT.Add(new KeyValuePair<DateTime, int>(dateTime, inCounts[indChannel]));
            reportData.Records[indChannel].OutSeriesDT.Add(new KeyValuePair<DateTime, int>(dateTime, outCounts[indChannel]));
            reportData.Records[indChannel].InsideSeriesDT.Add(new KeyValuePair<DateTime, int>(dateTime, insideCounts[indChannel]));

            // Summary values are sums over channels for this step only, not running totals.
            totalInNumberInCurrPeriod += inCounts[indChannel];
            totalOutNumberInCurrPeriod += outCounts[indChannel];
            totalPersonsInside += insideCounts[indChannel];
        }

        reportData.SummaryRecord.TimeStamps.Add(dateTime);
        reportData.SummaryRecord.InSeries.Add(new KeyValuePair<string, int>(labelForDictionary, (int)totalInNumberInCurrPeriod));
        reportData.SummaryRecord.OutSeries.Add(new KeyValuePair<string, int>(labelForDictionary, (int)totalOutNumberInCurrPeriod));
        reportData.SummaryRecord.InsideSeries.Add(new KeyValuePair<string, int>(labelForDictionary, (int)totalPersonsInside));

        reportData.SummaryRecord.InsideSeriesDT.Add(new KeyValuePair<DateTime, int>(dateTime, (int)totalPersonsInside));
        reportData.SummaryRecord.InSeriesDT.Add(new KeyValuePair<DateTime, int>(dateTime, (int)totalInNumberInCurrPeriod));
        reportData.SummaryRecord.OutSeriesDT.Add(new KeyValuePair<DateTime, int>(dateTime, (int)totalOutNumberInCurrPeriod));

        // Rebinds only when more than three seconds have passed since the last rebind, measured on
        // the local clock. This keeps UI calls infrequent during long reports.
        if (_lastChartUpdateTime + _chartUpdateInterval < DateTime.Now)
        {
            reportBuildingContext.InvokeUiSync(() => _chartBinder.BindData(reportData.SummaryRecord));
            _lastChartUpdateTime = DateTime.Now;
        }
    }

    /// <summary>
    /// Adds src's counts into dst and returns the accumulator. A null src leaves dst unchanged, and
    /// when both are null the result is null.
    /// </summary>
    private static PeopleCountingEvent Accumulate(PeopleCountingEvent src, PeopleCountingEvent dst)
    {
        if (src == null)
            return dst;

        if (dst == null)
        {
            dst = src;
            return dst;
        }

        dst.InCount += src.InCount;
        dst.OutCount += src.OutCount;
        return dst;
    }

    /// <summary>
    /// Advances a step boundary by the step size. Indexes 0 to 3 add a fixed span. Any other index
    /// jumps to local midnight on the first of the next month, ignoring the day, so any time in
    /// March gives 1 April 00:00 local and December rolls over to January of the next year. The
    /// result is converted back to UTC.
    /// </summary>
    private static DateTime AddTime(DateTime time, int timeStepIndex)
    {
        switch (timeStepIndex)
        {
            case 0:
                return time + TimeSpan.FromMinutes(1);
            case 1:
                return time + TimeSpan.FromHours(1);
            case 2:
                return time + TimeSpan.FromDays(1);
            case 3:
                return time + TimeSpan.FromDays(7);
            default:
                var new_e = time.ToLocalTime();
                new_e = (new_e.Month + 1) < 13 ? new DateTime(new_e.Year, new_e.Month + 1, 1, 0, 0, 0) : new DateTime(new_e.Year + 1, 1, 1, 0, 0, 0);
                return new_e.ToUniversalTime();
        }
    }

    /// <summary>
    /// Minute labels add the day and month, and hourly labels use the constructor-built format.
    /// Daily labels show only day and month. Weekly and other steps use the short date of the
    /// current thread culture, not _culture, and drop the time.
    /// </summary>
    private string ConvertToDictionaryLabel(DateTime dateTime, int timeStepIndex)
    {
        switch (timeStepIndex)
        {
            case 0:
                return dateTime.ToString(HourMinuteFormat + " " + DayMonthFormat, _culture);
            case 1:
                return dateTime.ToString(_hourLabelFormat, _culture);
            case 2:
                return dateTime.ToString(DayMonthFormat, _culture);
            case 3:
                return dateTime.Date.ToShortDateString();
            default:
                return dateTime.Date.ToShortDateString();
        }
    }
}
