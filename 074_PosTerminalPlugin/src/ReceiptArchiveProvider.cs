/*
 * Feeds a scrollable receipt list from the event archive, in pages in either time direction. The
 * list view calls one of the two explicit interface methods with a boundary time and a count. Each
 * method folds the optional date filter into a time window and passes it to FetchItemsAsync. That
 * loop queries the archive, keeps only finished-receipt events whose channel is known, raises
 * NewItemsFromArchive once per page, and ends with a single EndOfItems status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PosTerminalPlugin.EventsReceiving.Events;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using GUISDK;

internal class ReceiptArchiveProvider : IDisposable, IScrollableListViewArchiveProvider
{
    /// <summary>
    /// Fixed limits that the list view reads through MaxBatchSize and MinBatchSize; nothing here
    /// applies them to the count it is given.
    /// </summary>
    private readonly int maxBatchSize = 200;
    private readonly int minBatchSize = 25;
    private readonly IPluginClientToolSet pluginToolSet;
    private readonly ReceiptsFilterOptions filterOptions;

    public ReceiptArchiveProvider(IPluginClientToolSet pluginToolSet, ReceiptsFilterOptions filterOptions)
    {
        this.pluginToolSet = pluginToolSet;
        this.filterOptions = filterOptions;
    }

    public event Action<List<IScrollableListViewItem>> NewItemsFromArchive;
    public event Action<StatusOfArchiveRequest> EndOfItems;

    public int MaxBatchSize => maxBatchSize;

    public int MinBatchSize => minBatchSize;

    /// <summary>
    /// Dropping all subscribers means a fetch still running after disposal raises its events to no
    /// one.
    /// </summary>
    public void Dispose()
    {
        NewItemsFromArchive = null;
        EndOfItems = null;
    }

    /// <summary>
    /// Both request methods are async void, so every exception is caught here and turned into an
    /// end-of-archive signal rather than escaping to the caller's context.
    /// </summary>
    async void IScrollableListViewArchiveProvider.GetArchiveItemsSortByDesc(DateTime? maxTime, int count)
    {
        try
        {
            var utcMaxTime = maxTime?.ToUniversalTime();
            // The window's upper bound is the earlier of maxTime and the filter end. A comparison
            // with a null maxTime is false, so the filter end is used. For example, maxTime 10:00
            // UTC with EndDate 12:00 gives 10:00.
            var toTime = filterOptions.IsDateFilterEnabled ? filterOptions.EndDate : utcMaxTime;
            var fromTime = utcMaxTime < toTime ? utcMaxTime : toTime;

            var fromTimeMinusMonth = filterOptions.IsDateFilterEnabled ? (DateTime?) filterOptions.StartDate : null;

            await FetchItemsAsync(count, fromTimeMinusMonth, fromTime, false);
        }
        catch (OperationCanceledException)
        {
            EndOfItems?.Invoke(StatusOfArchiveRequest.BeginOrEndOfArchive);
        }
        catch (Exception ex)
        {
            PosTerminalLogger.LogInfoException(ex, "Failed to receive POS events descending");
            EndOfItems?.Invoke(StatusOfArchiveRequest.BeginOrEndOfArchive);
        }
    }

    async void IScrollableListViewArchiveProvider.GetArchiveItemsSortByAsc(DateTime? minTime, int count)
    {
        try
        {
            var utcMinTime= minTime?.ToUniversalTime();
            // The lower bound is the later of minTime and the filter start, with a null minTime
            // giving the filter start.
            var toTime = filterOptions.IsDateFilterEnabled ? filterOptions.StartDate : utcMinTime;
            var fromTime = utcMinTime > toTime ? utcMinTime : toTime;

            var fromTimeMinusMonth = filterOptions.IsDateFilterEnabled ? (DateTime?) filterOptions.EndDate : null;

            await FetchItemsAsync(count, fromTime, fromTimeMinusMonth, true);
        }
        catch (OperationCanceledException)
        {
            EndOfItems?.Invoke(StatusOfArchiveRequest.BeginOrEndOfArchive);
        }
        catch (Exception ex)
        {
            PosTerminalLogger.LogInfoException(ex, "Failed to receive POS events ascending");
            EndOfItems?.Invoke(StatusOfArchiveRequest.BeginOrEndOfArchive);
        }
    }

    private async Task FetchItemsAsync(int count, DateTime? fromTime, DateTime? toTime, bool isEventsListOrderAscending)
    {
        var readItemsCount = 0;
        var currentFromTime = fromTime;
        var currentToTime = toTime;

        // readItemsCount counts converted items, not raw events. A full page of events that are
        // mostly dropped during conversion therefore leads to another query.
        while (readItemsCount < count)
        {
            var posEvents = await GetPosEventsAsync(filterOptions.ChannelIds, count, currentFromTime, currentToTime, isEventsListOrderAscending);
            var resItems = ConvertToReceiptListItems(posEvents);
            readItemsCount += resItems.Count;
            NewItemsFromArchive?.Invoke(resItems);

            // A short page means the archive has no more events in the window. A null result
            // arrives here as an empty array and also stops the loop.
            if (posEvents.Length < count)
                break;

            // The next page's window is narrowed to a boundary event's time so that it continues
            // past the events already read.
            if (isEventsListOrderAscending)
                currentFromTime = posEvents.Last().RawEvent.EventTime;
            else
                currentToTime = posEvents.First().RawEvent.EventTime;
        }

        // Fewer items than requested reports the archive edge. With count 0 the loop never runs
        // and availability is reported.
        var status = readItemsCount < count ? StatusOfArchiveRequest.BeginOrEndOfArchive : StatusOfArchiveRequest.RequestedObjectsAvailable;
        EndOfItems?.Invoke(status);
    }

    private List<IScrollableListViewItem> ConvertToReceiptListItems(IArchiveEvent[] posEvents)
    {
        var inScrollableListViewItems = new List<IScrollableListViewItem>();

        foreach (var posEvent in posEvents)
        {
            // Events of other types, and events whose channel is no longer in the configuration,
            // are skipped, so the result can be shorter than the input.
            if (posEvent.RawEvent is PosTerminalFinishedReceiptEvent posTerminalFinishedReceiptEvent)
            {
                var channelDescription = pluginToolSet.ConfigReader.FindChannel(posEvent.ChannelId);
                if (channelDescription == null)
                    continue;

                var newScrollableListViewItem = new ReceiptListItem(channelDescription.Name, posEvent.ChannelId, posTerminalFinishedReceiptEvent);
                inScrollableListViewItems.Add(newScrollableListViewItem);
            }
        }

        return inScrollableListViewItems;
    }

    private async Task<IArchiveEvent[]> GetPosEventsAsync(IEnumerable<Guid> cameraIds, int eventsCount, DateTime? fromTime, DateTime? toTime, bool isEventsListOrderAscending)
    {
        var selectedEventTypeId = new Guid("0A91386D-FB63-4574-BDE5-4F5030F63A8C");
        var cameras = SelectedItemsStrict<Guid>.CreateStrictSelective(cameraIds.ToList());
        var selectedEventSubTypes = SelectedItems<EventCategories>.CreateAll();
        var archiveDbFilterOptions = CreateArchiveDbFilterOptions();
        // Offset 0 with a limit of eventsCount. Paging comes from moving the time bounds, not the
        // offset.
        var findSpecialEventsParams = new SpecialEventsSearchParams(cameras, selectedEventTypeId, selectedEventSubTypes, fromTime, toTime,
            isEventsListOrderAscending,
            0,
            eventsCount,
            queryOptions: archiveDbFilterOptions);

        var posEvents = await pluginToolSet.ArchiveEventsReader.FindSpecialEventsAsync(findSpecialEventsParams);
        return posEvents?.Events ?? Array.Empty<IArchiveEvent>();
    }

    private RawQueryOptions CreateArchiveDbFilterOptions()
    {
        var options = new RawQueryOptions();

        // With the secondary filter off, an empty options object leaves the query unrestricted.
        if (!filterOptions.IsSecondaryFilterEnabled)
            return options;

        foreach (var deviceId in filterOptions.Keywords)
            options.AddComparison(1,
                Gardalor.Archiving.ArchiveDbDataComparisonTypes.DmpEventsInlcudesItems, deviceId);

        return options;
    }
}
