/*
 * Supplies a scrolling list view with plate-recognition events read from the archive, one page at
 * a time. SetParams stores the search options and the list of database/server query pairs.
 * GetArchiveItemsSortByDesc and GetArchiveItemsSortByAsc clamp the requested bound to the stored
 * time range and call SendResultsAsync. That method queries every pair and turns each event into a
 * CarReportRecordVm, matched against the cached car records for the event's camera. It then merges
 * the pages and cuts them at a common time bound. Results and the end-of-data status reach the
 * caller only through the NewItemsFromArchive and EndOfItems events, never as return values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using AutoVPRSPlugin;
using GUISDK;
using GUISDK.Controls;
using PlateRecognition.Client.Common;
using PlateRecognition.Client.Visualizing;
using PlateRecognition.Common;
using PlateRecognition.Events;

namespace PlateRecognition.Client.Report
{
    internal class CarReportArchiveProvider : IDisposable, IScrollableListViewArchiveProvider
    {
        /// <summary>
        /// Event type id that every archive search here filters on; the report's search options
        /// request the same value.
        /// </summary>
        public static Guid EventId = new Guid("C9D6D086-C965-4CF8-AEF6-85B3894E3A4A");

        /// <summary>
        /// Search range and channels, set by SetParams. SetParams must run before either Get
        /// method; otherwise reading _options throws, and the Get method only logs the error.
        /// </summary>
        private UnifiedLogEventsSearchParams _options;
        /// <summary>
        /// One RawQueryOptions per database/server pair; SendResultsAsync sends a separate archive
        /// query for each.
        /// </summary>
        private List<RawQueryOptions> _queryOptions;
        private readonly ICarContext _carContext;
        private readonly PlateDatabaseClientCacheManager _databaseCacheManager;
        private readonly PlateDatabaseDescriptionProvider _databaseDescriptionProvider;


        /// <summary>
        /// Initializes all plate database caches for the plugin through the shared cache manager
        /// instance, so that GetCachedRecords can later find them by database description.
        /// </summary>
        public CarReportArchiveProvider(ICarContext carContext, IPluginClientToolSet pluginToolSet)
        {
            _carContext = carContext;
            _databaseCacheManager = PlateDatabaseClientCacheManager.Instance;
            _databaseCacheManager.InitializeAllCachesByPlugin(pluginToolSet);
            _databaseDescriptionProvider = new PlateDatabaseDescriptionProvider(pluginToolSet);
        }
        
        public event Action<List<IScrollableListViewItem>> NewItemsFromArchive;
        public event Action<StatusOfArchiveRequest> EndOfItems;
        public event Action NeedShowFullScreen;
        public event Action LicenseErrorDetected;

        public int MaxItemsCountInLogic => 300;
        public int ArchiveRequestCount => 50;

        /// <summary>
        /// Removes all event subscribers, so the list view no longer gets callbacks, including from
        /// a request that is still running.
        /// </summary>
        public void Dispose()
        {
            NewItemsFromArchive = null;
            EndOfItems = null;
            NeedShowFullScreen = null;
            LicenseErrorDetected = null;
        }

        public void SetParams(UnifiedLogEventsSearchParams options, List<RawQueryOptions> queryOptions)
        {
            _options = options;
            _queryOptions = queryOptions;
        }


        /// <summary>
        /// This is async void, so callers cannot await it: all failures are caught and logged here,
        /// and results arrive through the events. The upper bound is the earlier of maxTime
        /// (converted to UTC) and the options' FinishTime, where null on either side means no
        /// limit. For example, maxTime 12:00 UTC with FinishTime 18:00 gives 12:00, and a null
        /// maxTime gives FinishTime.
        /// </summary>
        public async void GetArchiveItemsSortByDesc(DateTime? maxTime, int count)
        {
            try
            {
                var utcMaxTime = maxTime?.ToUniversalTime();
                var nextMaxTime = ((utcMaxTime ?? DateTime.MaxValue) < (_options.FinishTime ?? DateTime.MaxValue))
                    ? utcMaxTime
                    : _options.FinishTime;

                await SendResultsAsync(count, _options.StartTime, nextMaxTime, true);
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, "error receiving sorted by desc archived items {C2839E08-93B5-4705-BBAE-B0AE94E5BCFE}");
            }
        }

        /// <summary>
        /// Mirrors the descending case: the lower bound is the later of minTime in UTC and the
        /// options' StartTime. With a null minTime the lifted comparison is false, so StartTime is
        /// used; with a null StartTime, minTime is used as it is.
        /// </summary>
        public async void GetArchiveItemsSortByAsc(DateTime? minTime, int count)
        {
            try
            {
                var utcMimTime = minTime?.ToUniversalTime();
                var nMinTime = _options.StartTime ?? utcMimTime;
                var nextMinTime = utcMimTime > nMinTime
                    ? utcMimTime
                    : nMinTime;

                await SendResultsAsync(count, nextMinTime, _options.FinishTime, false);
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, "error receiving sorted by asc archived items {C2739E08-93B5-4705-BBAE-B0AE94E5BCFE}");
            }
        }

        // получить результаты запроса
        // sortByDesc - сортировка по возрастанию или убыванию (true - сортировка от новых к старым)
        private async Task SendResultsAsync(int count, DateTime? fromTime, DateTime? toTime, bool sortByDesc)
        {
            // Each source is asked for one more item than the page needs. For a page of 50, a
            // source that returns all 51 is known to hold more data beyond this page.
            count = count + 1; // Для решения вопроса о hasMoreItems
            var rawList = new List<IScrollableListViewItem>(); // результат от всех серверов и баз
            var resList = new List<IScrollableListViewItem>(); // результат от всех серверов и баз отфильтрованный по значению extractedTime 
            var eventsList = new List<IArchiveEvent>();
            // Cut-off time for the merge. It starts at the extreme that keeps every item and moves
            // only when some source returns a full page.
            var extrTime = sortByDesc ? DateTime.MinValue : DateTime.MaxValue;
            var hasMoreItems = false;

            try
            {
                var archiveReader = _carContext.PluginToolSet.ArchiveEventsReader;

                // Empty Guids are removed from the selected channels before the strict selection
                // is built.
                var channels = _options
                    .SelectedChannels
                    .Items
                    .Where(selectedChannel => selectedChannel != Guid.Empty)
                    .ToList();

                var channelSelection = Gardalor.SelectedItemsStrict<Guid>.CreateStrictSelective(channels);
                
                // ищем по всем парам (разные БД и серверы)
                foreach (var pair in _queryOptions)
                {

                    // Every pair gets the same channels, event id, time range and limit. The
                    // ascending flag is the inverse of sortByDesc and the offset is 0, so each
                    // source returns its first count events from the end of the range nearest the
                    // requested bound.
                    var searchOptions = new SpecialEventsSearchParams(
                        channelSelection,
                        EventId,
                        Gardalor.SelectedItems<EventCategories>.CreateAll(),
                        fromTime,
                        toTime,
                        !sortByDesc, 0, count, null, pair);
                    var eventsCollection = archiveReader.FindSpecialEvents(searchOptions);
                    // eventsList is reused for each pair, so it is cleared before this source's
                    // events are added; a null collection leaves it empty.
                    eventsList.Clear();

                    if (eventsCollection?.Events != null)
                        eventsList.AddRange(eventsCollection.Events);

                    var partList = new List<IScrollableListViewItem>();
                    foreach (var archiveEventWithInitiator in eventsList)
                    {
                        // Car records are looked up for each event by its channel, with one await
                        // per event.
                        var carCarRecords = await GetCachedRecords(archiveEventWithInitiator.ChannelId);
                        // A failed conversion drops only this event: it is logged and the loop
                        // continues.
                        try
                        {
                            var listViewItem = GetUnifiedLogAutoVprsListViewItem(archiveEventWithInitiator, carCarRecords);
                            partList.Add(listViewItem);
                        }
                        catch (Exception ex)
                        {
                            PlateRecognitionCommon.Logger.LogException(ex, "Битые данные из архива поступили в Журнал событий: " + archiveEventWithInitiator.RawEvent.GetType().Name);
                        }
                    }

                    // partList is sorted by the items' own comparison and reversed for descending,
                    // so its last element is the farthest point this source reached.
                    partList.Sort();
                    if (sortByDesc)
                        partList.Reverse();

                    // A full page means this source has more events past its last item. For
                    // descending, the cut-off becomes the latest of those last items across all
                    // full sources; for ascending, the earliest. Example, descending: source A
                    // returns a full page ending at 10:00 and source B a short page reaching
                    // 09:00. extrTime becomes 10:00, because A may hold events between 09:00 and
                    // 10:00 that were not fetched.
                    if (eventsList.Count == count)
                    {
                        hasMoreItems = true;
                        if (sortByDesc)
                        {
                            if (partList.Last().DateTimeLocal > extrTime)
                                extrTime = partList.Last().DateTimeLocal;
                        }
                        else
                        {
                            if (partList.Last().DateTimeLocal < extrTime)
                                extrTime = partList.Last().DateTimeLocal;
                        }
                    }

                    rawList.AddRange(partList);
                }
            }
            catch (CarCommandLicenseException ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, "CarReportProvider");
                LicenseErrorDetected?.Invoke();
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, "CarReportProvider");
            }
                
            // Получение записей отфильтрованных по дате: "последняя из тех, что есть у всех архивов" для top, "первая из тех, что есть у всех архивов" для bottom
            foreach (var listItem in rawList)
                if (sortByDesc)
                {
                    // Descending keeps items at or after the cut-off. In the example, B's items
                    // older than 10:00 are dropped, since A's unfetched events could fall among
                    // them.
                    if (listItem.DateTimeLocal >= extrTime)
                        resList.Add(listItem);
                }
                else
                {
                    // Ascending keeps items at or before the cut-off, which is the earliest last
                    // time among the full sources; when no source was full, every item passes.
                    if (listItem.DateTimeLocal <= extrTime)
                        resList.Add(listItem);
                }

            // The merged list from all sources is sorted again as a whole and reversed for
            // descending, just as each part was.
            resList.Sort();
            if (sortByDesc)
                resList.Reverse();

            // The list is sent even when it is empty, and always before EndOfItems.
            NewItemsFromArchive?.Invoke(resList);

            // More items remain if any source returned a full page.
            if (!hasMoreItems)
                EndOfItems?.Invoke(StatusOfArchiveRequest.NoItems);
            else
                EndOfItems?.Invoke(StatusOfArchiveRequest.HasItems);
        }

        /// <summary>
        /// Finds the database bound to the camera through its description and returns that cache's
        /// records, keyed by the normalized plate string. When no cache exists for it, an empty
        /// dictionary makes every plate lookup a miss.
        /// </summary>
        private async Task<Dictionary<string, CarRecord>> GetCachedRecords(Guid cameraId)
        {
            var databaseDescription = _databaseDescriptionProvider.GetDescription(cameraId);
            var databaseCache = _databaseCacheManager.FindFaceDatabaseClientCache(databaseDescription);
            if (databaseCache == null)
                return new Dictionary<string, CarRecord>();
            return await databaseCache.GetRecordsDictAsync();
        }

        /// <summary>
        /// Accepts only PlateRecognizedEvent raw events; any other type throws CarException, which
        /// SendResultsAsync logs before skipping the event.
        /// </summary>
        private CarReportRecordVm GetUnifiedLogAutoVprsListViewItem(IArchiveEvent ev, Dictionary<string, CarRecord> carCatalogRecords)
        {
            var eventRec = ev.RawEvent as PlateRecognizedEvent;
            if (eventRec == null)
                throw new CarException("GetUnifiedLogAutoVprsListViewItem-> event null");

            // The plate is normalized for lookup by removing all whitespace and upper-casing it
            // with the invariant culture; for example, "ab 123 c" becomes "AB123C".
            string plainPlate = new string((eventRec.PlateText.ToCharArray().Where(c => !char.IsWhiteSpace(c)).ToArray())).ToUpperInvariant();

            // A plate that is not in the catalog leaves userCarRecord null, and the view model is
            // built without a matching record.
            carCatalogRecords.TryGetValue(plainPlate, out var userCarRecord);
            // The flag is true only for events whose category is BeginComposite.
            bool isMarchNeeded = ev.EventCategory == EventCategories.BeginComposite;
            // Double-clicking any row raises NeedShowFullScreen, with no argument saying which row
            // was clicked.
            return new CarReportRecordVm(eventRec, ev.ChannelId, userCarRecord, _carContext.PluginToolSet, isMarchNeeded)
            {
                DoubleClickCommand = new RelayCommand(a => NeedShowFullScreen?.Invoke())
            };
        }

    }
}
