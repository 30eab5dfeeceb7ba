/*
 * Builds a people-counting report over a time range for a set of channels, treating each event's
 * in and out counts as running totals whose differences give the traffic in a period. BuildReport
 * first checks the whole range: it looks up each channel's earliest and latest event, sums them
 * and throws if the totals show no one or a negative count. It then walks the range slot by slot.
 * ProcessUpdateChartByMultipleSelect finds the boundary events for each slot and
 * UpdateOneTimeStepForAllChannels turns them into per-channel and summed series. The view model is
 * cleared at the start, refreshed at most every few seconds while slots are added, and given the
 * final data at the end.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Server.Tracker;
using GUISDK.Reports;
using Localization;
using Strings = Localization.Strings;

/// <summary>
/// Класс отвечает за построение отчёта для графика по времени с разбивкой по каналам
/// </summary>
internal sealed class PeopleCountReportBuilder
{
    private readonly IArchiveEventsReader _myReader;
    private readonly PeopleCountingPluginReportViewModel _viewModel;
    private readonly System.Globalization.CultureInfo _culture = LocalizationManager.Instance.CurrentLanguage;
    private readonly string _labelDateFormat;
    private DateTime _lastInvokeAt;
    /// <summary>
    /// Used only to widen the archive search windows by one second on their outer edge, so an event
    /// at exactly the range start or end is still found.
    /// </summary>
    private readonly TimeSpan _minInvokeTimeout = TimeSpan.FromSeconds(1);
    /// <summary>
    /// Minimum gap between intermediate pushes of partial data to the view. Because _lastInvokeAt
    /// starts at DateTime.MinValue, the first slot always triggers a push.
    /// </summary>
    private readonly TimeSpan _longReportTimeout = TimeSpan.FromSeconds(3);
    private readonly Guid _evType = PeopleCountingHelpers.PeopleCountingEventGuid;

    private const string Slash = "\\";
    private const string DateFormatTime = "HH:mm";
    private const string DateFormatDay = "d MMM";

    public PeopleCountReportBuilder(IArchiveEventsReader reader, PeopleCountingPluginReportViewModel viewModel)
    {
        _myReader = reader;
        _viewModel = viewModel;
        // A lone backslash in a .NET custom format string makes the next character literal, so for
        // en-US the first character of the hour label is printed as text rather than read as a
        // format specifier.
        _labelDateFormat = _culture.Name == "en-US" ? "H" + Slash + Strings.GUI.Tracker.MainWindowPC.HourLabel + " d MMM" : "H" + Strings.GUI.Tracker.MainWindowPC.HourLabel + " d MMM";
    }

    /// <summary>
    /// Формирование данных для графика
    /// </summary>
    public PeopleCountingReportData BuildReport(PeopleCounting.Client.GUI.Report.ReportRequest pluginReportState, IReportBuildingContext reportBuildingContext)
    {
        // The variant decides which zero count counts as "no data" in the check further down.
        PeopleCountingVariant pcVariantTotal = pluginReportState.PcVariantForAllChannels;

        // The view is emptied before any archive query, so an old chart is not left showing if the
        // build throws or is cancelled.
        reportBuildingContext.InvokeUiSync(
            () => _viewModel.ClearDataContext()
        );

        DateTime begin = pluginReportState.Start;
        DateTime end = pluginReportState.RealEnd;
        List<Guid> channelIds = pluginReportState.ChannelIds;
        int channelsNum = channelIds.Count;

        long periodInCount = 0;
        long periodOutCount = 0;

        PeopleCountingEvent evBeginAtTotal = null;
        PeopleCountingEvent evEndAtTotal = null;

        // Each channel is queried on its own so that every channel gets its own first and last
        // event in the range, not one event across all of them.
        foreach (Guid selectedChannel in channelIds)
        {
            List<Guid> oneSelectedChannelList = new List<Guid> { selectedChannel };

            // Searching forward from one second before begin with limit 1 gives the earliest event
            // in the range.
            SpecialEventsSearchParams paramsBeginAt = new SpecialEventsSearchParams(
                oneSelectedChannelList.ToSelectedItemsStrict(),
                _evType,
                SelectedItems<EventCategories>.CreateAll(),
                startTime: begin - _minInvokeTimeout,
                finishTime: end,
                isSearchFromBegin: true,
                offset: 0,
                limit: 1,
                comment: null,
                queryOptions: null);

            // Cancellation is checked before every archive query, so a cancelled build stops
            // between queries rather than in the middle of one.
            reportBuildingContext.ThrowIfCancellationRequested();

            FindSpecialEventsResult res = _myReader.FindSpecialEvents(paramsBeginAt);
            var evBeginAt = PeopleCountingHelpers.GetCorrectResult(res);

            // Searching backward from one second after end with limit 1 gives the latest event in
            // the range.
            SpecialEventsSearchParams paramsEndAt = new SpecialEventsSearchParams(
                oneSelectedChannelList.ToSelectedItemsStrict(),
                _evType,
                SelectedItems<EventCategories>.CreateAll(),
                startTime: begin,
                finishTime: end + _minInvokeTimeout,
                isSearchFromBegin: false,
                offset: 0,
                limit: 1,
                comment: null,
                queryOptions: null);

            reportBuildingContext.ThrowIfCancellationRequested();

            res = _myReader.FindSpecialEvents(paramsEndAt);
            var evEndAt = PeopleCountingHelpers.GetCorrectResult(res);

            // Accumulate adds into the first non-null event it receives, so the begin total
            // overwrites that channel's own event object. The sum only exists to be compared
            // against the end total. A channel with no event in the period adds to neither total.
            if (evEndAt != null)
                evBeginAtTotal = Accumulate(evBeginAt, evBeginAtTotal);
            evEndAtTotal = Accumulate(evEndAt, evEndAtTotal);
        }

        // If neither total was ever set, both period counts stay zero and the no-persons check
        // below throws.
        if (evBeginAtTotal != null && evEndAtTotal != null)
        {
            periodOutCount = evEndAtTotal.OutCount - evBeginAtTotal.OutCount;
            periodInCount = evEndAtTotal.InCount - evBeginAtTotal.InCount;
        }

        //Не выводим данные если события нет, или в сервере неисправность
        if (
            (periodOutCount == 0 && pcVariantTotal == PeopleCountingVariant.OnlyOut) ||
            (periodInCount == 0 && pcVariantTotal == PeopleCountingVariant.OnlyIn) ||
            (periodOutCount == 0 && periodInCount == 0)
            )
            throw new ReportBuildingException(Strings.GUI.Tracker.MainWindowPC.ShowMessageNoPersons);

        // Negative differences mean a later running total is below an earlier one, so the report
        // is refused instead of being drawn with negative bars.
        if (periodOutCount < 0 || periodInCount < 0)
            throw new ReportBuildingException(Strings.GUI.Tracker.MainWindowPC.ShowMessageNegativePersons);

        var reportData = new PeopleCountingReportData(channelsNum);

        // Fills reportData slot by slot. It may push partial data to the view along the way and
        // may throw on a negative slot.
        ProcessUpdateChartByMultipleSelect(pluginReportState, reportBuildingContext, reportData);

        reportBuildingContext.InvokeUiSync(
            () => _viewModel.SetDataContext(reportData.Primary)
        );

        reportBuildingContext.InvokeUiSync(
            () => _viewModel.SetPcVariant(pcVariantTotal)
        );

        return reportData;
    }

    /// <summary>
    /// Steps through the range one period at a time. For each channel it keeps the event that opens
    /// the current slot and the event that closes it.
    /// </summary>
    private void ProcessUpdateChartByMultipleSelect(
        PeopleCounting.Client.GUI.Report.ReportRequest buildGraphState,
        IReportBuildingContext reportBuildingContext,
        PeopleCountingReportData reportData)
    {
        DateTime beginDateUTC = buildGraphState.Start;
        DateTime endDateUTC = buildGraphState.RealEnd;
        int dataDivisionType = buildGraphState.TimeModeIndex;
        List<Guid> selectedChannels = buildGraphState.ChannelIds;
        int channelsNum = selectedChannels.Count;

        // Index i in both arrays matches selectedChannels[i] and reportData.Records[i].
        PeopleCountingEvent[] evBeginAt = new PeopleCountingEvent[channelsNum];
        PeopleCountingEvent[] evEndAt = new PeopleCountingEvent[channelsNum];

        DateTime oneTimeStartUtc = beginDateUTC;
        DateTime oneTimeEndUtc = IncreaseDateByGraphPeriodType(oneTimeStartUtc, dataDivisionType);

        do
        {
            for (int org = 0; org < channelsNum; org++)
            {
                List<Guid> oneChannelList = new List<Guid> { selectedChannels[org] };

                // The begin event is looked up only when no earlier slot supplied one. After the
                // first slot it is normally the previous slot's end event, so each slot's count is
                // measured from the last event already seen.
                if (evBeginAt[org] == null)
                {
                    SpecialEventsSearchParams paramsBeginAt = new SpecialEventsSearchParams(
                        oneChannelList.ToSelectedItemsStrict(),
                        _evType,
                        SelectedItems<EventCategories>.CreateAll(),
                        startTime: oneTimeStartUtc - _minInvokeTimeout,
                        finishTime: oneTimeEndUtc,
                        isSearchFromBegin: true,
                        offset: 0,
                        limit: 1,
                        comment: null,
                        queryOptions: null);

                    reportBuildingContext.ThrowIfCancellationRequested();

                    FindSpecialEventsResult beginResult = _myReader.FindSpecialEvents(paramsBeginAt);
                    evBeginAt[org] = PeopleCountingHelpers.GetCorrectResult(beginResult);
                }

                // Cleared first so that a channel with no event in this slot keeps null rather
                // than the previous slot's value.
                evEndAt[org] = null;

                SpecialEventsSearchParams paramsEndAt = new SpecialEventsSearchParams(
                    oneChannelList.ToSelectedItemsStrict(),
                    _evType,
                    SelectedItems<EventCategories>.CreateAll(),
                    startTime: oneTimeStartUtc,
                    finishTime: oneTimeEndUtc + _minInvokeTimeout,
                    isSearchFromBegin: false,
                    offset: 0,
                    limit: 1,
                    comment: null,
                    queryOptions: null);

                reportBuildingContext.ThrowIfCancellationRequested();

                var res = _myReader.FindSpecialEvents(paramsEndAt);
                evEndAt[org] = PeopleCountingHelpers.GetCorrectResult(res);
            }

            UpdateOneTimeStepForAllChannels(reportBuildingContext, reportData, channelsNum, dataDivisionType, oneTimeStartUtc, evBeginAt, evEndAt);
            oneTimeStartUtc = oneTimeEndUtc;
            // The loop runs at least once and stops when the next slot would end after the range
            // end. For hourly steps from 10:00 to 12:00 it emits 10:00 and 11:00, then stops when
            // the next end is 13:00. A trailing part shorter than one step is never emitted.
            oneTimeEndUtc = IncreaseDateByGraphPeriodType(oneTimeEndUtc, dataDivisionType);

            // A channel with no event in this slot keeps its old begin event, so its next nonempty
            // slot counts from the last known totals.
            for (int it = 0; it < channelsNum; it++)
            {
                if (evEndAt[it] != null)
                    evBeginAt[it] = evEndAt[it];
            }
        } while (oneTimeEndUtc <= endDateUTC);
    }

    /// <summary>
    /// Adds one point for every channel and one summed point, all keyed by the slot start in local
    /// time. ev1 and ev2 hold each channel's opening and closing events.
    /// </summary>
    private void UpdateOneTimeStepForAllChannels(IReportBuildingContext reportBuildingContext,
        PeopleCountingReportData reportData, int channelsNum, int timeIndex, DateTime startTimeUtc, PeopleCountingEvent[] ev1, PeopleCountingEvent[] ev2)
    {
        var startTimeLocal = startTimeUtc.ToLocalTime();
        var keyAxis = GetLabel(startTimeLocal, timeIndex);

        //Проверяем не обрабатывали ли мы это время до этого, если да return;
        foreach (var timeSlot in reportData.Primary.InSeries)
        {
            if (timeSlot.Key == keyAxis)
                return;
        }

        int totalPersons = 0;
        int totalExitCount = 0;
        int totalTransitCount = 0;

        int[] personsForOneTimeProcess = new int[channelsNum];
        int[] exitPersonsForOneTimeProcess = new int[channelsNum];
        int[] transitPersonsForOneTimeProcess = new int[channelsNum];

        for (int org = 0; org < channelsNum; org++)
        {
            // If either event is missing, the channel's counts stay at zero for this slot.
            if (ev1[org] != null && ev2[org] != null)
            {
                personsForOneTimeProcess[org] = (int)(ev2[org].InCount - ev1[org].InCount);
                exitPersonsForOneTimeProcess[org] = (int)(ev2[org].OutCount - ev1[org].OutCount);
            }

            // Any negative channel delta ends the whole build with an exception rather than
            // skipping the channel.
            if (personsForOneTimeProcess[org] < 0 || exitPersonsForOneTimeProcess[org] < 0)
            {
                personsForOneTimeProcess[org] = 0;
                exitPersonsForOneTimeProcess[org] = 0;
                throw new ReportBuildingException(Strings.GUI.Tracker.MainWindowPC.ShowMessageNegativePersons);
            }

            // The inside count is entries minus exits for this slot only, so it can be negative
            // when more people leave than enter.
            transitPersonsForOneTimeProcess[org] = personsForOneTimeProcess[org] - exitPersonsForOneTimeProcess[org];

            reportData.Records[org].InSeriesTimestamps.Add(startTimeLocal);
            reportData.Records[org].InSeries.Add(new KeyValuePair<string, int>(keyAxis, personsForOneTimeProcess[org]));
            reportData.Records[org].OutSeries.Add(new KeyValuePair<string, int>(keyAxis, exitPersonsForOneTimeProcess[org]));
            reportData.Records[org].InsideSeries.Add(new KeyValuePair<string, int>(keyAxis, transitPersonsForOneTimeProcess[org]));
            reportData.Records[org].InSeriesDT.Add(new KeyValuePair<DateTime, int>(startTimeLocal, personsForOneTimeProcess[org]));
            reportData.Records[org].OutSeriesDT.Add(new KeyValuePair<DateTime, int>(startTimeLocal, exitPersonsForOneTimeProcess[org]));
            reportData.Records[org].InsideSeriesDT.Add(new KeyValuePair<DateTime, int>(startTimeLocal, transitPersonsForOneTimeProcess[org]));

            totalPersons += personsForOneTimeProcess[org];
            totalExitCount += exitPersonsForOneTimeProcess[org];
            totalTransitCount += transitPersonsForOneTimeProcess[org];
        }

        reportData.Primary.InSeriesTimestamps.Add(startTimeLocal);
        reportData.Primary.InSeries.Add(new KeyValuePair<string, int>(keyAxis, totalPersons));
        reportData.Primary.OutSeries.Add(new KeyValuePair<string, int>(keyAxis, totalExitCount));
        reportData.Primary.InsideSeries.Add(new KeyValuePair<string, int>(keyAxis, totalTransitCount));
        reportData.Primary.InsideSeriesDT.Add(new KeyValuePair<DateTime, int>(startTimeLocal, totalTransitCount));
        reportData.Primary.InSeriesDT.Add(new KeyValuePair<DateTime, int>(startTimeLocal, totalPersons));
        reportData.Primary.OutSeriesDT.Add(new KeyValuePair<DateTime, int>(startTimeLocal, totalExitCount));

        // Partial data is pushed to the view at most once per _longReportTimeout. Pushes in
        // between are skipped, and BuildReport pushes the final data anyway.
        bool ableToInvokeLongReport = _lastInvokeAt + _longReportTimeout < DateTime.Now;

        if (!ableToInvokeLongReport)
            return;

        reportBuildingContext.InvokeUiSync(
            () => _viewModel.SetDataContext(reportData.Primary)
        );

        _lastInvokeAt = DateTime.Now;
    }

    /// <summary>
    /// Функция, инкрементирующая дату 
    /// </summary>
    /// <param name="time"> та самая дата </param>
    /// <param name="timeIndex"> шаг инкремента, например минута/час/день </param>
    private static DateTime IncreaseDateByGraphPeriodType(DateTime time, int timeIndex)
    {
        // timeIndex holds a PcTimePeriod value as an int. Minute, hour, day and week add a fixed
        // span in UTC.
        switch (timeIndex)
        {
            case (int)PcTimePeriod.Min:
                return time + TimeSpan.FromMinutes(1);

            case (int)PcTimePeriod.Hour:
                return time + TimeSpan.FromHours(1);

            case (int)PcTimePeriod.Day:
                return time + TimeSpan.FromDays(1);

            case (int)PcTimePeriod.Week:
                return time + TimeSpan.FromDays(7);

            case (int)PcTimePeriod.Month:
            // Month and any unknown index move to midnight on the first day of the next local
            // month. For example, 15 Mar 10:00 local becomes 1 Apr 00:00 local and December moves
            // to 1 Jan of the next year. The new DateTime has Kind Unspecified, which
            // ToUniversalTime treats as local.
            default:
                var localDate = time.ToLocalTime();

                localDate = localDate.Month + 1 < 13 ?
                    new DateTime(year: localDate.Year, month: localDate.Month + 1, day: 1, hour: 0, minute: 0, second: 0) :
                    new DateTime(year: localDate.Year + 1, month: 1, day: 1, hour: 0, minute: 0, second: 0);

                return localDate.ToUniversalTime();
        }
    }

    /// <summary>
    /// Builds the axis key for a slot start. The key also decides whether
    /// UpdateOneTimeStepForAllChannels treats a slot as a duplicate.
    /// </summary>
    private string GetLabel(DateTime date, int timeIndex)
    {
        switch (timeIndex)
        {
            case (int)PcTimePeriod.Min:
                return date.ToString(DateFormatTime + " " + DateFormatDay, _culture);

            case (int)PcTimePeriod.Hour:
                return date.ToString(_labelDateFormat, _culture);

            case (int)PcTimePeriod.Day:
                return date.ToString(DateFormatDay, _culture);

            case (int)PcTimePeriod.Week:
            case (int)PcTimePeriod.Month:
                // Week and month labels use ToShortDateString, which follows the current thread
                // culture, not _culture.
                return date.Date.ToShortDateString();

            default:
                return date.Date.ToShortDateString();
        }
    }

    /// <summary>
    /// Суммирует данные параметра (src) с данными параметра (dst). Если (dst) равен (null), возвращается (src)
    /// </summary>
    /// <returns> Результат суммирования </returns>
    private static PeopleCountingEvent Accumulate(PeopleCountingEvent src, PeopleCountingEvent dst)
    {
        // When dst is null the src object itself becomes the total, so later calls change src's
        // counts in place.
        if (src == null)
            return dst;

        if (dst == null)
        {
            dst = src;
        }
        else
        {
            dst.InCount += src.InCount;
            dst.OutCount += src.OutCount;
        }

        return dst;
    }
}
