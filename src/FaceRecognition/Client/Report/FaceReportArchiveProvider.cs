/*
 * Feeds a scrollable report list with face-detection events from the archive, one page at a time,
 * in either time direction. A caller first stores search options through SetParams. The list view
 * then calls GetArchiveItemsSortByDesc or GetArchiveItemsSortByAsc with a boundary time, and both
 * route into SendResults. SendResults either sends a face-index search command to the channels or
 * reads stored events of type EventId, and repeats the query until the page is filled or the
 * source has nothing more. Each hit is matched to a cached face record, wrapped in a
 * FaceReportRecordVm and published through NewItemsFromArchive, and the final paging state goes
 * out through EndOfItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using FaceRecognition.Client.Common;
using FaceRecognition.Commands;
using FaceRecognition.Common;
using FaceRecognition.Events;
using GUISDK;
using GUISDK.Reports;

namespace FaceRecognition.Client.Report
{
    class FaceReportArchiveProvider : IDisposable, IScrollableListViewArchiveProvider
    {
        /// <summary>
        /// Event type id used both to query the archive for stored events and to look up the
        /// display name of each record.
        /// </summary>
        public static readonly Guid EventId = new Guid("427F1CC3-2C2F-4F50-8865-56AE99C3610D");

        /// <summary>
        /// Receives the whole list gathered for the current request each time a batch is added, not
        /// just the new batch.
        /// </summary>
        public event Action<List<IScrollableListViewItem>> NewItemsFromArchive;
        /// <summary>
        /// Raised once per request: InProcess when more items may follow, EndOfRequest when the
        /// range is exhausted or after cancellation or a general exception.
        /// </summary>
        public event Action<StatusOfArchiveRequest> EndOfItems;
        public event Action RequestOngoing;
        /// <summary>
        /// Percent of the requested time range already searched, reported only in index search
        /// mode.
        /// </summary>
        public event Action<double> ProgressChanged;
        public event Action FullScreenShown;
        public event Action<FaceReportRecordVm> FaceForArchiveChosen;
        public event Action<FaceReportRecordVm> AddingToFaceDataBase;
        public event Action<FaceReportRecordVm> AddingFaceToRecord;
        public event Action LicenseErrorDetected;

        public int MaxItemsCountInLogic { get { return 200; } }
        public int ArchiveRequestCount { get { return 25; } }

        private readonly IFaceContext _faceContext;
        private readonly FaceDatabaseClientCacheManager _databaseCacheManager;
        private readonly FaceDatabaseDescriptionProvider _databaseDescriptionProvider;
        private bool _isArchiveSearchAvailable =  false;
        private bool _isFaceRecognitionAvailable = false;
        private bool _needDownloadPhoto;
        private UnifiedLogEventsSearchParams _options;
        private RawQueryOptions _queryOptions;
        private FaceReportSearchOptions _faceReportSearchOptions;
        private IReportBuildingContext _reportContext;
        /// <summary>
        /// When true, every channel reads records from the single cache held by the face context
        /// instead of a per-channel cache.
        /// </summary>
        private readonly bool _needUseOneDatabaseCache;

        /// <summary>
        /// Initializes all caches of the shared cache manager for this analyst before any lookup in
        /// GetCachedRecords or GetFaceListViewItem.
        /// </summary>
        public FaceReportArchiveProvider(IFaceContext faceContext, IPluginClientToolSet pluginToolSet, bool needUseOneDatabaseCache)
        {
            _faceContext = faceContext;
            _needUseOneDatabaseCache = needUseOneDatabaseCache;
            _databaseCacheManager = FaceDatabaseClientCacheManager.Instance;
            _databaseCacheManager.InitializeAllCachesByPlugin(pluginToolSet, faceContext.AnalystId);
            _databaseDescriptionProvider = new FaceDatabaseDescriptionProvider(pluginToolSet);
        }

        /// <summary>
        /// Clears the subscribers of the list-facing events so that a disposed provider stops
        /// calling back into the view.
        /// </summary>
        public void Dispose()
        {
            NewItemsFromArchive = null;
            EndOfItems = null;
            FullScreenShown = null;
            LicenseErrorDetected = null;
        }

        /// <summary>
        /// Must run before either Get method, because SendResults and the query helpers dereference
        /// the stored options without null checks.
        /// </summary>
        public void SetParams(FaceReportSearchOptions searchOptions, IReportBuildingContext context,
            bool isArchiveSearchAvailable = false, bool isFaceRecognitionAvailable = false,
            bool needDownloadPhoto = true)
        {
            _options = searchOptions.UnifiedLogEventsSearchParams;
            _queryOptions = searchOptions.RawQueryOptions;
            _faceReportSearchOptions = searchOptions;
            _reportContext = context;
            _isArchiveSearchAvailable = isArchiveSearchAvailable;
            _isFaceRecognitionAvailable = isFaceRecognitionAvailable;
            _needDownloadPhoto = needDownloadPhoto;
        }

        /// <summary>
        /// Loads the page older than maxTime. The upper bound is the earlier of maxTime (in UTC)
        /// and the filter's FinishTime, and a null FinishTime falls back to maxTime. Example:
        /// maxTime 12:00 and FinishTime 10:00 give a stop time of 10:00. The method is async void,
        /// so results reach the caller only through the events.
        /// </summary>
        public async void GetArchiveItemsSortByDesc(DateTime? maxTime, int count)
        {
            var maxDate = maxTime?.ToUniversalTime();
            var minDate = _options.FinishTime ?? maxDate;
            var searchStopTime = maxDate < minDate ? maxDate : minDate;
            await SendResults(count, _options.StartTime, searchStopTime, true);
        }

        /// <summary>
        /// Mirrors the descending case. The lower bound is the later of minTime (in UTC) and the
        /// filter's StartTime, and the search runs up to FinishTime in ascending order. Example:
        /// minTime 09:00 and StartTime 08:00 give a start of 09:00.
        /// </summary>
        public async void GetArchiveItemsSortByAsc(DateTime? minTime, int count)
        {
            var minDate = minTime?.ToUniversalTime();
            var maxDate = _options.StartTime ?? minDate;
            var searchStopTime = minDate > maxDate ? minDate : maxDate;
            await SendResults(count, searchStopTime, _options.FinishTime, false);
        }

        /// <summary>
        /// Gathers filtered items into resList over repeated queries until count items are
        /// collected or the source reports nothing more, and narrows the time window after each
        /// batch. Each batch raises NewItemsFromArchive again with the full list. A license failure
        /// raises LicenseErrorDetected and sends no end status, while cancellation and other
        /// exceptions end the request.
        /// </summary>
        private async Task SendResults(int count, DateTime? fromTime, DateTime? toTime, bool sortByDesc)
        {
            var resList = new List<IScrollableListViewItem>();
            var eventsList = new List<IArchiveEvent>();

            // A face index in the filter switches from reading stored events to a similarity
            // search across the channels.
            var isIndexSearch = _faceReportSearchOptions.FilterParameters.IndexForArchiveSearch != null;
            try
            {

                // Empty GUIDs are removed from the channel selection before any query.
                var channels = _options.SelectedChannels.Items.Where(selectedChannel => selectedChannel != Guid.Empty).ToList();
                if (isIndexSearch)
                {
                    RequestOngoing?.Invoke();
                    // Progress is reset to 0 unless the lower bound is exactly DateTime.MinValue.
                    if (fromTime != DateTime.MinValue)
                    {
                        ProgressChanged?.Invoke(0);
                    }

                   // Total span in seconds, used as the 100 % reference. It is NaN when either
                   // bound is open, and then every computed percentage is NaN as well.
                   var allInterval = fromTime.HasValue && toTime.HasValue ? (toTime - fromTime).Value.TotalSeconds : double.NaN;
                    FaceReportArchiveEvents archiveEvents;
                    do
                    {
                        archiveEvents =
                            await GetEventsFromDbByIndex(channels, count, fromTime, toTime, sortByDesc);
                        var eventsWithFilteredFaceRecords = archiveEvents.EventsFilteredList;
                        AddElemsToListView(resList, eventsWithFilteredFaceRecords, sortByDesc, true);
                        // The next command uses the window boundaries returned by
                        // GetEventsFromDbByIndex.
                        fromTime = archiveEvents.LastIntervalStartUtc;
                        toTime = archiveEvents.LastIntervalEndUtc;

                        // A null bound gives a remaining span of 0. Example: a full span of 3600 s
                        // and a remaining window of 900 s give (3600 - 900) * 100 / 3600 = 75 %.
                        var diff = ((toTime - fromTime) ?? TimeSpan.Zero).TotalSeconds;
                        var persentWasSearched = (allInterval - diff) * 100 / allInterval;
                        if (archiveEvents.AreIndexSearchEventsLeft && fromTime != null && fromTime != DateTime.MinValue)
                        {
                            ProgressChanged?.Invoke(persentWasSearched);
                        }
                    }
                    while (archiveEvents.AreIndexSearchEventsLeft && resList.Count < count);

                    // Index mode reports InProcess while any channel still has events left. The
                    // events list is not read in this mode.
                    NotifyScrollView(true, archiveEvents.AreIndexSearchEventsLeft, eventsList, count);
                }
                else
                {
                    // non-archive search
                    do
                    {
                        // Another query runs only when a full batch of count raw events came back,
                        // so more may exist, and filtering still left the page short.
                        var archiveEvents = await GetEventsFromDb(channels, count, fromTime, toTime, sortByDesc);
                        eventsList = archiveEvents.EventsList;
                        AddElemsToListView(resList, archiveEvents.EventsFilteredList, sortByDesc, false);

                        // An empty batch ends the loop before the window moves, because there is
                        // no event time to move it to.
                        if (!eventsList.Any()) break;

                        // The window shrinks from the side being paged: ascending moves the start
                        // to the last event's time, and descending moves the end to the first
                        // event's time.
                        if (!sortByDesc)
                        {
                            fromTime = eventsList.Last().RawEvent.EventTime;
                        }
                        else
                        {
                            toTime = eventsList.First().RawEvent.EventTime;
                        }
                    } while (eventsList.Count == count && resList.Count < count);

                    // Ordinary mode ends the request when the last batch held fewer than count raw
                    // events.
                    NotifyScrollView(false, false, eventsList, count);
                }
            }
            catch (FaceCommandLicenseException ex)
            {
                LogManager.LogException(ex, "FaceReportArchiveProvider");
                LicenseErrorDetected?.Invoke();
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends the request with EndOfRequest, and the list parameter is null
                // because index mode does not read it.
                NotifyScrollView(true, false, null, 0);
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, "FaceReportArchiveProvider");
                NotifyScrollView(true, false, null, 0);
            }
            LogManager.LogInfo($"REPORT: SendResults: filtered {resList.Count} events");
        }

        /// <summary>
        /// Turns each event and record pair into a view model and appends it to the list gathered
        /// so far. It then sorts the whole list with the items' own comparison, reverses it for
        /// ascending paging and publishes it. In index search, HasInCatalog shows whether a
        /// database record matched. Cancellation is checked before any work.
        /// </summary>
        private void AddElemsToListView(List<IScrollableListViewItem> resList,
            List<Tuple<IArchiveEvent, FaceRecord>> eventsFilteredList, bool sortByDesc, bool isSearch)
        {
            _reportContext?.ThrowIfCancellationRequested();
            foreach (var archiveEventWithInitiator in eventsFilteredList)
            {
                var faceReportRecordVm = GetFaceListViewItem(archiveEventWithInitiator.Item1,
                    archiveEventWithInitiator.Item2);
                if (isSearch)
                {
                    faceReportRecordVm.HasInCatalog = archiveEventWithInitiator.Item2 != null;
                }
                resList.Add(faceReportRecordVm);
            }
            resList.Sort();
            if (!sortByDesc)
                resList.Reverse();
            NewItemsFromArchive?.Invoke(resList);
        }

        /// <summary>
        /// eventsList is null only in index mode, where this method does not read it.
        /// </summary>
        private void NotifyScrollView(bool isIndexArchiveSearch, bool areIndexSearchEventsLeft, List<IArchiveEvent> eventsList, int count)
        {
            StatusOfArchiveRequest status;
            if (isIndexArchiveSearch)
            {
                status = areIndexSearchEventsLeft ? StatusOfArchiveRequest.InProcess : StatusOfArchiveRequest.EndOfRequest;
            }
            else
            {
                status = eventsList.Count < count ?
                StatusOfArchiveRequest.EndOfRequest : StatusOfArchiveRequest.InProcess;
            }

            EndOfItems?.Invoke(status);
        }

        /// <summary>
        /// Chooses the record source: either the single cache from the face context, or the cache
        /// matched to the database description for this analyst and camera. Records are keyed by
        /// face id.
        /// </summary>
        private async Task<Dictionary<Guid, FaceRecord>> GetCachedRecords(Guid cameraId)
        {
            if (_needUseOneDatabaseCache)
            {
                return await _faceContext.DatabaseCache.GetRecordsAsync();
            }
            var dataBaseDescription = _databaseDescriptionProvider.GetDescription(_faceContext.AnalystId, cameraId);
            var presentCache = _databaseCacheManager.FindFaceDatabaseClientCache(dataBaseDescription);
            return await presentCache.GetRecordsAsync();
        }

        /// <summary>
        /// Sends one FindFaceCommand to all channels and collects every returned face together with
        /// its database record. The record stays null when the face id is not in the cache or the
        /// event is not a face-detection event. Open bounds become DateTime.MinValue and
        /// DateTime.MaxValue. The first list in the result stays empty.
        /// </summary>
        private async Task<FaceReportArchiveEvents> GetEventsFromDbByIndex(List<Guid> channels, int count, DateTime? fromTime, DateTime? toTime, bool sortByDesc)
        {
            var eventsList = new List<IArchiveEvent>();
            var eventsFilteredList = new List<Tuple<IArchiveEvent, FaceRecord>>();
            var areIndexSearchEventsLeft = false;

            _reportContext?.ThrowIfCancellationRequested();
            var indexForArchiveSearch = _faceReportSearchOptions.FilterParameters.IndexForArchiveSearch;
            var count1 = count;
            var command = new FindFaceCommand(indexForArchiveSearch, count1, fromTime ?? DateTime.MinValue,
                toTime ?? DateTime.MaxValue, sortByDesc, channels,
                _faceReportSearchOptions.FilterParameters.ThresholdForArchiveSearch);
            var commandSender = new AsyncCommandSender(_faceContext.PluginToolSet, _faceContext.AnalystId, channels, command);
            var results = await commandSender.GetFindFaceCommandResultAsync(_reportContext);

            var lastFromTimeUtc = DateTime.MinValue;
            // Starting value one day past the current time, which the earliest reported channel
            // end time replaces. With no channel results, this value is returned unchanged.
            var lastToTimeUtc = DateTime.UtcNow + TimeSpan.FromDays(1);
            foreach (var channelId in results.Keys)
            {
                _reportContext?.ThrowIfCancellationRequested();
                var chRes = (FindFaceCommandResult)results[channelId];

                // Events remain if any single channel reports that it has more.
                areIndexSearchEventsLeft |= chRes.AreEventsLeft;

                foreach (var foundIndexAndHashCode in chRes.Faces)
                {
                    var faceRecognizedEvent = foundIndexAndHashCode.RawEvent as FaceDetectedNotifyEvent;
                    FaceRecord faceRecord = null;
                    if (faceRecognizedEvent != null)
                    {
                        var records = await GetCachedRecords(foundIndexAndHashCode.ChannelId);
                        records.TryGetValue(faceRecognizedEvent.FaceId, out faceRecord);
                    }

                    eventsFilteredList.Add(new Tuple<IArchiveEvent, FaceRecord>(foundIndexAndHashCode, faceRecord));

                }

                // необходимо для правильного смещения границ поиска
                if (sortByDesc)
                {
                    // Descending paging keeps the original lower bound and takes the earliest end
                    // time reported by any channel.
                    lastFromTimeUtc = fromTime ?? DateTime.MinValue;
                    lastToTimeUtc = chRes.LastIntervalEndUtc < lastToTimeUtc ? chRes.LastIntervalEndUtc : lastToTimeUtc;
                }
                else
                {
                    // Ascending paging keeps the original upper bound and takes the latest start
                    // time reported by any channel.
                    lastFromTimeUtc = chRes.LastIntervalStartUtc > lastFromTimeUtc ? chRes.LastIntervalStartUtc : lastFromTimeUtc;
                    lastToTimeUtc = toTime ?? DateTime.MaxValue;
                }
            }

            return new FaceReportArchiveEvents(eventsList, eventsFilteredList, areIndexSearchEventsLeft, lastFromTimeUtc, lastToTimeUtc);
        }

        /// <summary>
        /// Reads up to count stored events of type EventId from the selected channels, then applies
        /// the temperature and group filters. The raw list is returned with the filtered pairs, so
        /// SendResults can tell a source that ran out from a batch that filtering shrank.
        /// </summary>
        private async Task<FaceReportArchiveEvents> GetEventsFromDb(List<Guid> channels, int count, DateTime? fromTime, DateTime? toTime, bool sortByDesc)
        {
            var eventsList = new List<IArchiveEvent>();
            var eventsFilteredList = new List<Tuple<IArchiveEvent, FaceRecord>>();

            var archiveEventsReader = _faceContext.PluginToolSet.ArchiveEventsReader;
            var selectedChannels = SelectedItemsStrict<Guid>.CreateStrictSelective(channels);

            _reportContext?.ThrowIfCancellationRequested();
            // The order flag passed to the reader is the inverse of sortByDesc.
            var foundArchiveEvents = await archiveEventsReader.FindSpecialEventsAsync(new SpecialEventsSearchParams(selectedChannels, EventId,
                SelectedItems<EventCategories>.CreateAll(), fromTime, toTime, !sortByDesc, 0, count,
                null, _queryOptions, true, null));

            if (foundArchiveEvents?.Events != null)
            {
                eventsList.AddRange(foundArchiveEvents.Events);
            }
            _reportContext?.ThrowIfCancellationRequested();
            LogManager.LogInfo($"REPORT: GetEventsFromDb: read {eventsList.Count} events");

            foreach (var archiveEventWithInitiator in eventsList)
            {
                _reportContext?.ThrowIfCancellationRequested();
                try
                {
                    var faceRecognizedEvent = archiveEventWithInitiator.RawEvent as FaceDetectedNotifyEvent;                   

                    // Temperature filtering is active only when the threshold is above 0.01, so a
                    // threshold of 0 turns it off. Only events at or above the threshold then
                    // pass, so with a threshold of 37.5 an event at 37.2 is skipped.
                    var filterByTemperatureOn = _faceReportSearchOptions.FilterParameters.AlarmTemperatureDegreesCelsius > 0.01;
                    var isAlarm = faceRecognizedEvent.TemperatureDegreesCelsius >=
                                  _faceReportSearchOptions.FilterParameters.AlarmTemperatureDegreesCelsius;
                    if (filterByTemperatureOn && !isAlarm)
                        continue;

                    // A non-empty group selection turns group filtering on.
                    var filterByGroupsOn = _faceReportSearchOptions.FilterParameters.SelectedGroups != null &&
                                           _faceReportSearchOptions.FilterParameters.SelectedGroups.Count > 0;

                    FaceRecord face = null;
                    if (faceRecognizedEvent != null)
                    {
                        var records = await GetCachedRecords(archiveEventWithInitiator.ChannelId);
                        records.TryGetValue(faceRecognizedEvent.FaceId, out face);
                    }

                    // Any non-null group selection, even an empty one, drops events whose face has
                    // no database record.
                    if (_faceReportSearchOptions.FilterParameters.SelectedGroups != null &&  face == null)
                        continue;

                    var isInSelectedGroup = false;
                    // The face passes if any one of its groups is in the selection.
                    if (filterByGroupsOn && (face != null))
                    {
                        foreach (var faceRecordGroup in face.Groups)
                        {
                            if (_faceReportSearchOptions.FilterParameters.SelectedGroups.Contains(faceRecordGroup))
                            {
                                isInSelectedGroup = true;
                            }
                        }

                        if (!isInSelectedGroup)
                            continue;
                    }

                    eventsFilteredList.Add(new Tuple<IArchiveEvent, FaceRecord>(archiveEventWithInitiator, face));
                }
                catch (Exception ex)
                {
                    // A failure on one event is logged and only that event is dropped, and the
                    // loop goes on.
                    LogManager.LogException(ex,
                        "Битые данные из архива поступили в Журнал событий: " + archiveEventWithInitiator.RawEvent.GetType().Name);
                }
            }

            return new FaceReportArchiveEvents(eventsList, eventsFilteredList);
        }

        /// <summary>
        /// Builds the view model for one event and throws FaceException for non-face events, which
        /// the general handler in SendResults turns into an end of request. The alarm flag comes
        /// from the stored event category, and the view model's four events are forwarded through
        /// this provider's events.
        /// </summary>
        private FaceReportRecordVm GetFaceListViewItem(IArchiveEvent ev, FaceRecord faceRecord)
        {
            var faceRecognizedEvent = ev.RawEvent as FaceDetectedNotifyEvent;
            if (faceRecognizedEvent == null)
                throw new FaceException("Allert event null");

            string eventName;
            string channelName;
            _faceContext.PluginToolSet.ToStringConverter.TryConvertToEventName(EventId, out eventName);
            _faceContext.PluginToolSet.ToStringConverter.TryConvertToChannelName(ev.ChannelId, out channelName);

            var isAlarm = ev.EventCategory == EventCategories.Alarm;

            var dataBaseDescription = _databaseDescriptionProvider.GetDescription(_faceContext.AnalystId, ev.ChannelId);
            // This lookup always uses the per-channel database description, whatever the value of
            // _needUseOneDatabaseCache.
            var cache = _databaseCacheManager.FindFaceDatabaseClientCache(dataBaseDescription);
            var faceReportRecord = new FaceReportRecordVm(faceRecognizedEvent, channelName,
                faceRecord, ev.ChannelId, _faceContext, _needDownloadPhoto, cache)
            {
                IsAlarm = isAlarm,
                IsArchiveSearchAvailable = _isArchiveSearchAvailable,
                IsFaceRecognitionAvailable = _isFaceRecognitionAvailable
            };

            faceReportRecord.DoubleClickExecuted += RaiseFullScreenShown;
            faceReportRecord.SettingFaceForArchive += RaiseSettingFaceForArchive;
            faceReportRecord.AddingToFaceDatabase += RaiseAddingToFaceDatabase;
            faceReportRecord.AddingFaceToRecord += RaiseAddingFaceToRecord;

            return faceReportRecord;
        }

        private void RaiseAddingFaceToRecord(FaceReportRecordVm faceReportRecordVm)
        {
            AddingFaceToRecord?.Invoke(faceReportRecordVm);
        }

        private void RaiseAddingToFaceDatabase(FaceReportRecordVm faceReportRecordVm)
        {
            AddingToFaceDataBase?.Invoke(faceReportRecordVm);
        }

        private void RaiseSettingFaceForArchive(FaceReportRecordVm faceReportRecordVm)
        {
            FaceForArchiveChosen?.Invoke(faceReportRecordVm);
        }

        /// <summary>
        /// Relays a double-click on any record as FullScreenShown.
        /// </summary>
        private void RaiseFullScreenShown()
        {
            FullScreenShown?.Invoke();
        }

    }
}
