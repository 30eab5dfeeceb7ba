/*
 * Runs a paged search for recognized-plate events in the archive on a background thread and passes
 * each hit to subscribers as an AutoSearchResult. BeginDownload stores the channels and search
 * parameters and starts the first page; the int overload reuses that stored state to fetch another
 * page. The worker turns the parameters into filter settings and then into raw query comparisons.
 * It fetches one event at a time by offset until the page is full or the archive runs out. It
 * always ends by reporting to StopSearchHandler.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Gardalor;
using Gardalor.Search;
using Gardalor.Archiving;
using AutoVPRSPlugin;
using GUISDK;
using System.Windows;
using static Localization.Strings.AutoVPRSPlugin;
using PlateRecognition.Client.Common;
using PlateRecognition.Client.FileWindow;
using PlateRecognition.Common;
using PlateRecognition.Common.Database;

namespace PlateRecognition.Client.UnifiedSearch
{
    public class AutoSearchLogic : ISearchLogic
    {
        /// <summary>
        /// Stack size in bytes for each worker thread.
        /// </summary>
        private const int SearchThreadStackSize = 102400;

        /// <summary>
        /// Column indexes in the archive's raw event data that the filter comparisons in
        /// GetArchiveFiltersOptions target.
        /// </summary>
        private const int PlateColumn = 1;
        private const int LastNameColumn = 9;
        private const int FirstNameColumn = 10;
        private const int PatronymicColumn = 11;
        private const int CarBrandColumn = 12;
        private const int CarColorColumn = 13;
        private const int CommentColumn = 14;
        private const int GroupColumn = 15;
        private const int DirectionColumn = 16;

        private readonly AutoSearchFilterBase _autoSearchFilterBase = new AutoSearchFilterBase();

        /// <summary>
        /// Receives each result that the worker builds; it is invoked on the worker thread.
        /// </summary>
        public Action<AutoSearchResult> FoundAutoSearchResults;
        public Action Clear;
        public StopSearchHandler StopSearchHandler { get; set; }
        public Action<ISearchResult> SearchResultFound { get; set; }
        public SearchParams SearchParams { get; private set; }

        private AutoSearchParams _searchParamsDefault;
        private List<Guid> _channels;
        private Thread _workFunc;
        private int _currentOffset;
        /// <summary>
        /// Zero-based page index. The offset of the first event on the page is this value times
        /// objectsNum.
        /// </summary>
        private int _currentPageNumber;
        /// <summary>
        /// Reset to false when a worker starts and set by StopSearch. It is passed to
        /// StopSearchHandler so a user stop can be told apart from a normal finish.
        /// </summary>
        private bool _stopByUser;
		
        /// <summary>
        /// searchParamsDefault must be an AutoSearchParams. Otherwise _searchParamsDefault is null
        /// and the worker throws on its first read of it. Clear is invoked before the thread
        /// starts, so earlier results can be removed first.
        /// </summary>
        public void BeginDownload(List<Guid> channels, SearchParams searchParamsDefault)
        {
            SearchParams = searchParamsDefault;
            _channels = channels;
            _searchParamsDefault = searchParamsDefault as AutoSearchParams;
            _currentOffset = 0;
            _currentPageNumber = 0;
            Action aClear = Clear;
            if (aClear != null) aClear();
            _workFunc = new Thread(GetArchiveResultsThread, SearchThreadStackSize)
            {
                IsBackground = true,
                Name = "AutoVPRSSearchThread",
                Priority = SDKCommon.DefaultPluginThreadPriority
            };
            _workFunc.Start();
        }

        public void ClearLogic()
        {
            // Routes found results to SearchResultFound. Action<ISearchResult> is assignable here
            // through delegate contravariance.
            FoundAutoSearchResults = SearchResultFound;
        }
	
        public void StopSearch()
        {
            _stopByUser = true;
			
            if (_workFunc != null)
                _workFunc.Abort();
        }

        public IEnumerable<SearchFilterType> GetFilterTypes()
        {
            return new List<SearchFilterType> { SearchFilterType.AutoPlate };
        }

        public SearchFilterSdkBase GetSearchFilter(SearchFilterType filterType)
        {
            return _autoSearchFilterBase;
        }
	
		
        /// <summary>
        /// Uses the channels and parameters stored by the other overload, so that overload must
        /// have run first. The offset is recomputed from the page number inside the worker.
        /// </summary>
        public void BeginDownload(int pageNumber)
        {
            _currentPageNumber = pageNumber;
            _workFunc = new Thread(GetArchiveResultsThread, SearchThreadStackSize)
            {
                IsBackground = true,
                Name = "AutoVPRSSearchThread",
                Priority = SDKCommon.DefaultPluginThreadPriority
            };
            _workFunc.Start();
        }



        /// <summary>
        /// Each non-empty text field adds a substring match by wrapping the value as %value% in a
        /// Like comparison. Empty or null fields add nothing.
        /// </summary>
        private RawQueryOptions GetArchiveFiltersOptions(SearchFilterSettingsBase userSettings)
        {
            var rqo = new RawQueryOptions();
            var ss = (AutoSearchFilterSettingsBase) userSettings;

            if (!string.IsNullOrEmpty(ss.PlateString))
                rqo.AddComparison(PlateColumn, ArchiveDbDataComparisonTypes.Like, string.Format("%{0}%", ss.PlateString));
            if (!string.IsNullOrEmpty(ss.CarBrand))
                rqo.AddComparison(CarBrandColumn, ArchiveDbDataComparisonTypes.Like, string.Format("%{0}%", ss.CarBrand));
            if (!string.IsNullOrEmpty(ss.LastName))
                rqo.AddComparison(LastNameColumn, ArchiveDbDataComparisonTypes.Like, string.Format("%{0}%", ss.LastName));
            if (!string.IsNullOrEmpty(ss.FirstName))
                rqo.AddComparison(FirstNameColumn, ArchiveDbDataComparisonTypes.Like, string.Format("%{0}%", ss.FirstName));
            if (!string.IsNullOrEmpty(ss.Patronymic))
                rqo.AddComparison(PatronymicColumn, ArchiveDbDataComparisonTypes.Like, string.Format("%{0}%", ss.Patronymic));
            if (!string.IsNullOrEmpty(ss.AdditionalInfo))
                rqo.AddComparison(CommentColumn, ArchiveDbDataComparisonTypes.Like, string.Format("%{0}%", ss.AdditionalInfo));
            if (!string.IsNullOrEmpty(ss.CarColor))
                rqo.AddComparison(CarColorColumn, ArchiveDbDataComparisonTypes.Like, string.Format("%{0}%", ss.CarColor));


            // The directions string is a comma list of selected titles. Each of the three known
            // directions whose title is not listed is excluded with NotLike. For example, "In"
            // alone adds exclusions for Out (-1) and Unknown (0).
            if (ss.Directions != "")
            {
                var directions = new ComboWithCheckBoxesItems<DirectionItem>
                {
                    new DirectionItem(1, Enums.In, false),
                    new DirectionItem(-1, Enums.Out, false),
                    new DirectionItem(0, Enums.Unknown, false)
                };
                
                string[] dirsSelected = ss.Directions.Split(',');
                foreach(DirectionItem dirItem in directions)
                {
                    bool selected = false;
                    foreach(string dirSelected in dirsSelected)
                    {
                        if (dirSelected == dirItem.Title)
                        {
                            selected = true;
                        }
                    }
                    if (!selected)
                    {
                        rqo.AddComparison(DirectionColumn, ArchiveDbDataComparisonTypes.NotLike, dirItem.Direction);
                    }
                }
            }

            // The split runs before the empty check, but its result is only used when Groups is
            // non-empty. Each listed group adds its own Like comparison.
            var groupsSelected = ss.Groups.Split(',');
            if (ss.Groups != "")
            {
                foreach(string grString in groupsSelected)
                    rqo.AddComparison(GroupColumn, ArchiveDbDataComparisonTypes.Like, string.Format("%{0}%", grString));
            }

            return rqo;
        }

        /// <summary>
        /// Fetches events one at a time: each query asks for a single event at _currentOffset. For
        /// objectsNum 20 and page 2, offsets 40 through 59 are read, giving at most 20 results.
        /// </summary>
        private void GetArchiveResultsThread()
        {
            _stopByUser = false;
            bool lastEventReached = false;

            try
            {
                AutoSearchFilterSettingsBase asPar = new AutoSearchFilterSettingsBase()
                {
                    AdditionalInfo = _searchParamsDefault.AdditionalInfo,
                    CarBrand = _searchParamsDefault.CarBrand,
                    CarColor = _searchParamsDefault.CarColor,
                    Directions = _searchParamsDefault.Directions.ToString(),
                    FirstName = _searchParamsDefault.FirstName,
                    Groups = _searchParamsDefault.Groups.ToString(),
                    LastName = _searchParamsDefault.LastName,
                    Patronymic = _searchParamsDefault.Patronymic,
                    PlateString = _searchParamsDefault.PlateString
                };

                var searchResultsPerPage = _searchParamsDefault.objectsNum;
                // Page numbering starts at zero, so page 0 begins at offset 0.
                _currentOffset = (_currentPageNumber) * searchResultsPerPage;
                var archiveReader = PlateRecognitionCommon.HostToolSet.GetArchiveReader();
                var rawQueryOptions = GetArchiveFiltersOptions(asPar);
                var events = archiveReader.FindSpecialEvents(
                    new SpecialEventsSearchParams(
                    _channels.ToSelectedItemsStrict(),
                    typeof(PlateRecognizedEvent).GUID,
                    SelectedItems<Gardalor.RealTimeFrameProviding.EventCategories>.CreateAll(),
                    _searchParamsDefault.fromTime, _searchParamsDefault.toTime,
                    true, _currentOffset, 1, null, rawQueryOptions));

                // An empty first query means no events remain at or after this offset. The finally
                // block still reports with lastEventReached set to true.
                if (events.Events == null || events.Events.Length == 0)
                {
                    lastEventReached = true;
                    return;
                }

                do{
                    // An exception inside one iteration is logged and the loop stops, so a
                    // failing event is not retried over and over.
                    try
                    {
                        var iarchiveEvent = events.Events[0];
                        var searchResult = new AutoSearchResult(iarchiveEvent.ChannelId, iarchiveEvent.RawEvent.EventTime, iarchiveEvent);
			
                        Action<AutoSearchResult> foundResults = FoundAutoSearchResults;
                        if (foundResults != null) foundResults(searchResult);

                        // The offset advances after each delivered result. The next query runs
                        // only while the offset stays below the page end, (page + 1) * objectsNum.
                        if (++_currentOffset < searchResultsPerPage * (_currentPageNumber + 1))
                        {
                            events = archiveReader.FindSpecialEvents(
                                new SpecialEventsSearchParams(
                                    _channels.ToSelectedItemsStrict(),
                                    typeof(PlateRecognizedEvent).GUID,
                                    SelectedItems<Gardalor.RealTimeFrameProviding.EventCategories>.CreateAll(),
                                    _searchParamsDefault.fromTime, _searchParamsDefault.toTime,
                                    true, _currentOffset, 1,
                                    null,
                                    rawQueryOptions));
                        }
                        else
                        {
                            // At the page end, events still holds the last delivered event. The
                            // loop exits here, and lastEventReached stays false so the caller can
                            // request another page.
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        PlateRecognitionCommon.Logger.LogException(ex, "Error in getting AutoSearchResult");
                        break;
                    }
                } while (events.Events != null && events.Events.Length != 0);

                // True only if the last query returned nothing. A stop at the page end or after a
                // logged exception leaves it false.
                lastEventReached = events.Events == null || events.Events.Length == 0;
            }
            finally
            {
                // This runs on every exit path, including the early return and exceptions, so the
                // caller always learns that the worker finished.
                if (StopSearchHandler != null)
                    StopSearchHandler(_stopByUser, lastEventReached, _currentPageNumber, 1);
            }
        }
    }
}
