/*
 * Shows a paged table of recognized plate events that mixes results from the archive with recent
 * records from a cache, and moves a video viewer to the event the user selects. The filter is
 * loaded from the plugin configuration, edited in a deep copy, and put in force by the apply
 * handler. Each refresh goes through Update, which runs UpdateLvRecords inside a wait dialog.
 * UpdateLvRecords works out time bounds, builds query options, reads one page plus one extra
 * event, merges cached records into that array, then fills the bound collection and restores the
 * selection on the dispatcher. The state these steps share lives in _curParams, and the order of
 * steps matters because several of them write the same time fields.
 */
#region Usings

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Database;
using static AutoVPRSPlugin.PluginConfig;
using GUISDK;
using MacroscopSDK;
using DbClient = PlateRecognition.Common.Database.DbClient;
using PlateRecognition.Client.Common;
using PlateRecognition.Client.FileWindow;
using PlateRecognition.Client.FileWindow.Export;
using PlateRecognition.Common;

#endregion

namespace PlateRecognition.Client.FileWindow
{
    /// <summary>
    /// Interaction logic for Archive.xaml
    /// </summary>
    public partial class Archive : IUpdateable
    {
        /// <summary>
        /// Wraps a cached plate event so it can be placed in the archive result array next to
        /// events returned by the reader, and orders events by their raw event time.
        /// </summary>
        class ArchiveEvent : IArchiveEvent, IComparer, IComparable
        {
            public Guid ChannelId { get; private set; }
            public EventCategories EventCategory { get; private set; }
            public RawEvent RawEvent { get; private set; }


            /// <summary>
            /// Any nonzero alarm level gives Alarm; only 0 gives NonAlarm, so a bool turned into 1
            /// or 0 maps straight onto the two categories.
            /// </summary>
            public ArchiveEvent(RawEvent rawEvent, Guid channelId, int alarmLevel)
            {
                ChannelId = channelId;
                EventCategory = (alarmLevel == 0) ? EventCategories.NonAlarm : EventCategories.Alarm;
                RawEvent = rawEvent;
            }


            /// <summary>
            /// Both arguments are cast to IArchiveEvent, so any other type throws. An event with no
            /// RawEvent sorts before one that has a RawEvent; two such events compare equal.
            /// </summary>
            public int Compare(object x, object y)
            {
                IArchiveEvent archiveEvent = (IArchiveEvent) x;
                IArchiveEvent archiveEvent2 = (IArchiveEvent) y;

                if ((archiveEvent.RawEvent == null) && (archiveEvent2.RawEvent == null))
                {
                    return 0;
                }

                if (archiveEvent.RawEvent == null)
                {
                    return -1;
                }

                if (archiveEvent2.RawEvent == null)
                {
                    return 1;
                }

                return archiveEvent.RawEvent.EventTime.CompareTo(archiveEvent2.RawEvent.EventTime);
            }

            /// <summary>
            /// Delegates to Compare with this instance as the left side, so sorting by IComparable
            /// and by IComparer gives the same order.
            /// </summary>
            public int CompareTo(object obj)
            {
                ArchiveEvent archiveEvent = this;
                IArchiveEvent ied = (IArchiveEvent) obj;

                return Compare(archiveEvent, ied);
            }
        }

        /// <summary>
        /// Holds the state one refresh leaves for the next, and for the later steps of the same
        /// refresh: paging position, time bounds, the raw archive result and the selection to
        /// restore.
        /// </summary>
        private class CurrentArchiveTabsParams
        {
            public FindSpecialEventsResult ResultDetected { get; set; }
            
            public int CountRecords { get; set; }
          
            public bool EventsRecordsCanBeExtended { get; set; }
            
            public DateTime? EndTime { get; set; }
            
            public DateTime? StartTime { get; set; }
            
            public DateTime EndTimeForCacheFilter { get; set; }
          
            public LvMetaInfoEventRecord SelectedElement { get; set; }
            
            public bool NeedUpdateSelectedItemWhenPlateCame { get; set; }
                       
            /// <summary>
            /// Time of the last refresh of page 0 without a time filter; later pages reuse it as
            /// the archive end time, so events arriving meanwhile do not shift the page boundaries.
            /// </summary>
            public DateTime LastDTpage0 { get; set; }
               
            /// <summary>
            /// Count of records to skip in the archive query; it moves in steps of RecordsPerPage
            /// and is reset to 0 when the filter is applied or the tab gets focus.
            /// </summary>
            public int PageOffset { get; set; }
            
            public List<LvMetaInfoEventRecord> OldRecords { get; set; }
                      
            public Guid CurrentId { get; set; }
         
            public bool UserChangedSelection { get; set; }
        }

        #region  Fields

        /// <summary>
        /// The direction codes in the order they are tried when building the archive direction
        /// comparisons.
        /// </summary>
        private readonly List<int> _allDirections = new List<int> {-1, 0, 1};

        /// <summary>
        /// Maps channel id to channel name for each channel with plate recognition; when the
        /// channel filter is empty, its keys stand for all channels.
        /// </summary>
        private readonly Dictionary<System.Guid, string> _channelsMap = new Dictionary<System.Guid, string>();

        private readonly ObservableCollection<LvMetaInfoEventRecord> _lvEvents = new ObservableCollection<LvMetaInfoEventRecord>();

        /// <summary>
        /// Shared between the background refresh and the dispatcher callbacks; Update must finish
        /// filling it before UpdateLvRecordsTable reads it.
        /// </summary>
        private readonly CurrentArchiveTabsParams _curParams = new CurrentArchiveTabsParams();

        private readonly ExportViewModel _exportVm = new ExportViewModel();

        /// <summary>
        /// The filter in force; it changes only in the apply handler, so edits in FilterControl
        /// have no effect until they are applied.
        /// </summary>
        private DbFilter _currFilter;

        private IArchiveEventsReader _eventsReader;

        private ICacheProvider _iCacheProvider;

        private List<Guid> _chIds;

        #endregion

        #region Constructors

        public Archive()
        {
            try
            {
                InitializeComponent();
                SetFilterState();
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, String.Empty);
            }
        }

        #endregion

        #region Functions 

       #region Init

        /// <summary>
        /// Инициализирует первоначальное фильтрации данных в соответствии с сохраненными значениями в конфигурации плагина
        /// </summary>
        private void SetFilterState()
        {
            DbFilter filterFromConfig = null;

            if (PluginConfig.Config.ArchiveConfig.Filter != null)
            {
                // A deep copy keeps later edits to the working filter from changing the stored
                // configuration object until the next apply saves a copy again.
                filterFromConfig = (DbFilter) FaceVACSPlugin.Common.GetObjectDeepCopy(PluginConfig.Config.ArchiveConfig.Filter);
            }

            this._currFilter = filterFromConfig ?? new DbFilter();
            
            // A stored value of 0 means nothing was set yet; the default of 50 is then written
            // back to the configuration so paging math never divides the archive into zero-sized
            // pages.
            if (PluginConfig.Config.ArchiveConfig.RecordsPerPage == 0)
            {
                PageSelector.RecordsPerPage = 50;
                PluginConfig.Config.ArchiveConfig.RecordsPerPage = this.PageSelector.RecordsPerPage;
            }
            else
            {
                PageSelector.RecordsPerPage = PluginConfig.Config.ArchiveConfig.RecordsPerPage;
            }

            // Fills both the id-to-name map and the channel list of the filter control from the
            // same source, so the two stay in step.
            foreach (var channel in PlateRecognitionCommon.ChannelsWithPlateRecognition)
            {
                _channelsMap.Add(channel.Id, channel.Name);
                FilterControl.Channels.Add(new ChannelItem(channel.Id, channel.Name));
            }

            LvRecords.ItemsSource = _lvEvents;
            // The control edits its own deep copy, which ApplyFilterHandler copies back into
            // _currFilter.
            FilterControl.DataContext = FaceVACSPlugin.Common.GetObjectDeepCopy(this._currFilter);
            FilterControl.ApplyHandler += ApplyFilterHandler;
            _exportVm.EndExport += ExportStatusOnEndExport;
            ExportStatus.DataContext = _exportVm;

            PageSelector.RecordsPerPageChanged += PageSelector_RecordsPerPageChanged;
            PageSelector.NextPageClicked += PageSelector_NextPageClicked;
            PageSelector.PrevPageClicked += PageSelector_PrevPageClicked;
        }

        /// <summary>
        /// The cache provider must be set before the first Update, because UpdateLvRecords calls it
        /// without a null check.
        /// </summary>
        public void Initialize(ICacheProvider iCacheProvider)
        {
            this._iCacheProvider = iCacheProvider;

            _curParams.UserChangedSelection = true;
        }

        /// <summary>
        /// Returns to the first page; the next Update then takes a fresh page-0 timestamp.
        /// </summary>
        public void OnSetFocus()
        {
            PageSelector.PrevPageEnabled = false;

            _curParams.PageOffset = 0;
        }

        private void ExportStatusOnEndExport(object sender, EventArgs eventArgs)
        {
            Update();
        }
        
        #endregion

        #region Filter

        /// <summary>
        /// Predicate handed to the cache provider for each cached record. Each text filter is a
        /// case-sensitive substring test that runs only when the filter field is non-empty. The
        /// record must belong to at least one selected group, to one allowed channel and to one
        /// selected direction. Its plate time must lie in [startTime, endTime) when startTime is
        /// given.
        /// </summary>
        private bool FilterCheck(LvMetaInfoEventRecord currentRecord, DateTime? startTime, DateTime? endTime)
        {
            //доп условия на номер
            if (!String.IsNullOrEmpty(this._currFilter.PlateString) && currentRecord.CarPlateText.Contains(this._currFilter.PlateString) == false)
            {
                return false;
            }

            //доп условия автомобиль
            if (!String.IsNullOrEmpty(this._currFilter.CarBrand) && currentRecord.Model.Contains(this._currFilter.CarBrand) == false)
            {
                return false;
            }

            //доп условия владелец
            if (!String.IsNullOrEmpty(this._currFilter.LastName) && currentRecord.LastName.Contains(this._currFilter.LastName) == false)
            {
                return false;
            }

            //доп условия владелец
            if (!String.IsNullOrEmpty(this._currFilter.FirstName) && currentRecord.FirstName.Contains(this._currFilter.FirstName) == false)
            {
                return false;
            }

            //доп условия владелец
            if (!String.IsNullOrEmpty(this._currFilter.Patronymic) && currentRecord.Patronymic.Contains(this._currFilter.Patronymic) == false)
            {
                return false;
            }


            //доп условия примечание
            if (!String.IsNullOrEmpty(this._currFilter.AdditionalInfo) && currentRecord.AdditionalInfo.Contains(this._currFilter.AdditionalInfo) == false)
            {
                return false;
            }

            //доп условия цвет
            if (!String.IsNullOrEmpty(this._currFilter.CarColor) && currentRecord.CarColor.Contains(this._currFilter.CarColor) == false)
            {
                return false;
            }

            //доп условия vin код
            if (!String.IsNullOrEmpty(this._currFilter.CarVinCode) && currentRecord.CarMetaData.CarVinCode.Contains(this._currFilter.CarVinCode) == false)
            {
                return false;
            }

            //доп условия Группа
            if (this._currFilter.Groups.Count > 0)
            {
                // check stays true unless one of the selected group ids resolves to a group whose
                // name is in the record's group list; so the record passes if it shares any one
                // group with the filter.
                var check = true;
                foreach (var groupId in this._currFilter.Groups)
                {
                    if (currentRecord.Groups != null && DbClient.GetGroup(groupId) != null &&
                        (currentRecord.Groups.Contains(DbClient.GetGroup(groupId).Name)))
                    {
                        check = false;
                    }
                }
                if (check)
                {
                    return false;
                }
            }

            //доп условия канал
            var check2 = true;
            // An empty channel filter means every mapped channel, the same rule
            // GetParametrsBeforeUpdateLvRecords uses for the archive query.
            foreach (var channel in (this._currFilter.Channels.Count == 0) ? 
                new List<Guid>(this._channelsMap.Keys.ToArray()) : this._currFilter.Channels)
            {
                if (currentRecord.RawChannel.Id == channel)
                {
                    check2 = false;
                }
            }
            if (check2)
            {
                return false;
            }


            //доп условия направление
            check2 = true;
            // Unlike channels, an empty direction list skips this test, so records of every
            // direction pass.
            if (this._currFilter.Directions.Count > 0)
            {
                foreach (int dir in this._currFilter.Directions)
                {
                    if (currentRecord.Direction == dir)
                    {
                        check2 = false;
                    }
                }
                if (check2)
                {
                    return false;
                }
            }

            // Both bounds are compared in UTC; the end is exclusive, so a record stamped exactly
            // at endTime is left to the next range.
            if (startTime != null)
            {
                if ((currentRecord.LocalPlateTime.ToUniversalTime() < startTime.Value.ToUniversalTime()) ||
                    (currentRecord.LocalPlateTime.ToUniversalTime() >= endTime.Value.ToUniversalTime()))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Saves a separate copy of the new filter to the configuration and goes back to the first
        /// page, because offsets from the old filter have no meaning for the new result set.
        /// </summary>
        private void ApplyFilterHandler(Object sender, EventArgs e)
        {
            this._currFilter = (DbFilter) FaceVACSPlugin.Common.GetObjectDeepCopy(FilterControl.DataContext);
            PluginConfig.Config.ArchiveConfig.Filter = (DbFilter) FaceVACSPlugin.Common.GetObjectDeepCopy(_currFilter);
            _curParams.PageOffset = 0;
            Update();
        }

        #endregion

        #region Export

        private void ExportClick(object sender, EventArgs e)
        {
            var archiveFilterOptions = GetArchiveFiltersOptions();
            // Export gets a snapshot, so a later refresh that clears _lvEvents does not change the
            // records being exported.
            var lvEventsCopy = _lvEvents.ToList();
            _exportVm.OpenExport(new List<UIElement> { MainGrid, ExportButton }, archiveFilterOptions, _channelsMap, _currFilter, lvEventsCopy);
        }

        #endregion

        #region Update LvRecords

        /// <summary>
        /// Group and filter controls are refreshed before the wait dialog runs the reload, so the
        /// filter shows current groups during it.
        /// </summary>
        public void Update()
        {
            try
            {
                var wd = new WaitDialog(true);
                this.FilterControl.GroupReinit();
                this.FilterControl.Update();
                wd.Initialize(UpdateLvRecords);
                wd.ShowDialog();
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, String.Empty);
            }
        }

        /// <summary>
        /// The time bounds are computed first, then the controls are read and cleared on the
        /// dispatcher, then the archive and cache are queried, and finally the table is refilled on
        /// the dispatcher.
        /// </summary>
        private void UpdateLvRecords()
        {
            //вычисляем время, по которому будут отсекаться данных в кэше
            _curParams.EndTimeForCacheFilter = GetEndTimeForChacheFilterAndSetDbFilterTime();

            //Единственный метод, работающий с элементами управления и предварительно выполняющий подготовку до получения данных
            Application.Current.Dispatcher.Invoke(() =>
            {
                GetParametrsBeforeUpdateLvRecords();
                _lvEvents.Clear();
            }, Gardalor.SDKCommon.DefaultPluginDispatcherPriority);
            
            #region Получаем записи из архива

            var archiveFiltersOptions = GetArchiveFiltersOptions();
            
            // The page size plus one record is requested; the extra record only tells whether a
            // next page exists.
            _curParams.ResultDetected = _eventsReader.FindSpecialEvents(new SpecialEventsSearchParams(
                this._chIds.ToSelectedItemsStrict(),
                typeof(PlateRecognizedEvent).GUID,
                SelectedItems<EventCategories>.CreateAll(),
                _curParams.StartTime,
                _curParams.EndTime,
                false,
                _curParams.PageOffset,
                PluginConfig.Config.ArchiveConfig.RecordsPerPage + 1,
                null,
                archiveFiltersOptions));

            // With 50 per page, 51 returned events enable the next-page button and 50 or fewer
            // disable it.
            _curParams.EventsRecordsCanBeExtended = _curParams.ResultDetected.Events.Length > PluginConfig.Config.ArchiveConfig.RecordsPerPage;

            #endregion

            #region Получаем записи из кэша

            // Cached records are filtered in memory by FilterCheck, bounded by the same start time
            // and by the end time computed for the cache.
            var resultFromCache = _iCacheProvider.GetLastCacheMembers(this.FilterCheck, _curParams.StartTime, _curParams.EndTimeForCacheFilter);
            
            InsertResultFromCacheInArchiveResult(resultFromCache);

            #endregion
            

            // Index of the last event to show: with 50 per page, 51 events give min(50, 49) = 49,
            // 30 events give 29, and an empty result gives -1, so no rows are added.
            _curParams.CountRecords = Math.Min(_curParams.ResultDetected.Events.Length - 1, PluginConfig.Config.ArchiveConfig.RecordsPerPage - 1);
            
            Application.Current.Dispatcher.Invoke(() => UpdateLvRecordsTable(), Gardalor.SDKCommon.DefaultPluginDispatcherPriority);
        }

        /// <summary>
        /// Must run on the dispatcher, because it reads LvRecords.SelectedIndex before the list is
        /// cleared.
        /// </summary>
        private void GetParametrsBeforeUpdateLvRecords()
        {
            _curParams.NeedUpdateSelectedItemWhenPlateCame = NeedUpdatingSelectedItemWhenPlateCame();
            _curParams.SelectedElement = GetSelectedElement();

            #region Переинициализация
            var db = new WaitDialog(true);
            db.Initialize(() => DbClient.GroupsReInitialize());
            db.ShowDialog();
            #endregion

            // A new reader is fetched on every refresh; Archive_OnUnloaded disposes only the last
            // one.
            this._eventsReader = PlateRecognitionCommon.HostToolSet.GetArchiveReader();

            // Same empty-means-all rule as FilterCheck uses for channels.
            this._chIds = (this._currFilter.Channels.Count == 0) ? 
                        new List<Guid>(this._channelsMap.Keys.ToArray()) : this._currFilter.Channels;
        }

        /// <summary>
        /// Index 0 or no selection means the top row should stay selected as new records arrive.
        /// </summary>
        private bool NeedUpdatingSelectedItemWhenPlateCame()
        {
            int index = LvRecords.SelectedIndex;
            if (index == 0 || index == -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Indexes 0 and -1 give null, which matches the case where
        /// NeedUpdatingSelectedItemWhenPlateCame asks for the top row anyway.
        /// </summary>
        private LvMetaInfoEventRecord GetSelectedElement()
        {
            int index = LvRecords.SelectedIndex;
            LvMetaInfoEventRecord selectedElement = null;
            if (index > 0 && index <= _lvEvents.Count)
            {
                selectedElement = _lvEvents[index];
            }
            return selectedElement;
        }
                
        /// <summary>
        /// Returns the cache end bound and also sets StartTime and, on page 0 without a time
        /// filter, LastDTpage0. GetArchiveFiltersOptions later writes these again, so this must be
        /// called first.
        /// </summary>
        private DateTime GetEndTimeForChacheFilterAndSetDbFilterTime()
        {
            DateTime endTimeForCacheFilter;

            // On later pages the cache is cut at the plate time of the last row of the page shown
            // before, so cached records already shown are not merged again.
            if (_lvEvents.Count > 0 && _curParams.PageOffset > 0)
            {
                endTimeForCacheFilter = _lvEvents[_lvEvents.Count - 1].LocalPlateTime;
            }
            else
            {
                endTimeForCacheFilter = DateTime.UtcNow;
            }

            // A valid time filter on page 0 caps the cache end at the filter end, but never later
            // than the client's current UTC time.
            if (_currFilter.UseTimeFilter)
            {
                if (_currFilter.StartTime <= _currFilter.EndTime)
                {
                    _curParams.StartTime = _currFilter.StartTime.ToUniversalTime();

                    if (_curParams.PageOffset == 0)
                    {
                        endTimeForCacheFilter = (_currFilter.EndTime.ToUniversalTime() <= DateTime.UtcNow)
                            ? _currFilter.EndTime.ToUniversalTime()
                            : DateTime.UtcNow; //на случай, если часы не синхронизированы на сервере и клиенте
                    }
                }
                else
                {
                    // When start is after end, both bounds become MinValue, which gives an empty
                    // range for the cache.
                    endTimeForCacheFilter = DateTime.MinValue;
                    _curParams.StartTime = DateTime.MinValue;
                    //смысла продолжать обработку нет => более поздней записи нет ни в кэше, ни в архиве
                }
            }
            else
            {
                // Without a time filter only page 0 takes a new snapshot of the current time;
                // later pages keep the page-0 value.
                if (_curParams.PageOffset == 0)
                {
                    _curParams.LastDTpage0 = DateTime.UtcNow;
                }
            }
            return endTimeForCacheFilter;
        }

        /// <summary>
        /// Turns the filter into archive comparisons and also sets StartTime and EndTime for the
        /// query that follows. Text fields are wrapped as %value% so the Like comparison matches
        /// substrings.
        /// </summary>
        private RawQueryOptions GetArchiveFiltersOptions()
        {
            var archiveFiltersOptions = new RawQueryOptions();

            //автомобильные фильтры
            if (!String.IsNullOrEmpty(_currFilter.CarBrand))
            {
                archiveFiltersOptions.AddComparison((int)PlateRecordFields.CarBrand, ArchiveDbDataComparisonTypes.Like, 
                    String.Format("%{0}%", _currFilter.CarBrand));
            }
            if (!String.IsNullOrEmpty(_currFilter.LastName))
            {
                archiveFiltersOptions.AddComparison((int)PlateRecordFields.CarOwnerLastName, ArchiveDbDataComparisonTypes.Like,
                 String.Format("%{0}%", _currFilter.LastName));
            }
            if (!String.IsNullOrEmpty(_currFilter.FirstName))
            {
                archiveFiltersOptions.AddComparison((int)PlateRecordFields.CarOwnerFirstName, ArchiveDbDataComparisonTypes.Like,
                 String.Format("%{0}%", _currFilter.FirstName));
            }
            if (!String.IsNullOrEmpty(_currFilter.Patronymic))
            {
                archiveFiltersOptions.AddComparison((int)PlateRecordFields.CarOwnerPatronymic, ArchiveDbDataComparisonTypes.Like,
                 String.Format("%{0}%", _currFilter.Patronymic));
            }
            if (!String.IsNullOrEmpty(_currFilter.AdditionalInfo))
            {
                archiveFiltersOptions.AddComparison((int)PlateRecordFields.CarAdditional, ArchiveDbDataComparisonTypes.Like,
                 String.Format("%{0}%", _currFilter.AdditionalInfo));
            }
            if (!String.IsNullOrEmpty(_currFilter.CarColor))
            {
                archiveFiltersOptions.AddComparison((int)PlateRecordFields.CarColor, ArchiveDbDataComparisonTypes.Like,
                 String.Format("%{0}%", _currFilter.CarColor));
            }
            // Only directions in _allDirections are used, in that order: a filter of {1, -1} gives
            // the values [-1, 1] with one Equal comparison on Direction for each.
            if (_currFilter.Directions.Count > 0)
            {
                var vobjects = new List<object>();
                foreach (var dir in _allDirections)
                {
                    vobjects.AddRange((from d in _currFilter.Directions where d == dir select d).Cast<object>());
                }

                var Indexes = new List<int>();
                var cTypes = new List<ArchiveDbDataComparisonTypes>();
                for (var i = 0; i < vobjects.Count; i++)
                {
                    Indexes.Add((int)PlateRecordFields.Direction);
                    cTypes.Add(ArchiveDbDataComparisonTypes.Equal);
                }
                archiveFiltersOptions.AddComparison(Indexes, cTypes, vobjects);
            }
            // Groups are not a field of archive records, so they are turned into the exact plate
            // strings of cars that belong to any selected group.
            if (_currFilter.Groups.Count > 0)
            {
                //инициальзация кэша машин
                Application.Current.Dispatcher.Invoke(() =>
                {
                    //инициализация машин что бы точно были учтены последние изменения
                    var wCars = new WaitDialog(true);
                    wCars.Initialize(() => DbClient.CarsReInitialize());
                    wCars.ShowDialog();
                }, Gardalor.SDKCommon.DefaultPluginDispatcherPriority);

                // The car list is reloaded first on the dispatcher so recent group changes are
                // included; each plate string is added once even when its car is in several
                // selected groups.
                var cars = DbClient.GetCars();
                var plateNumbesr = new List<object>();
                foreach (var tmpCar in cars)
                {
                    foreach (var tmpGroup in tmpCar.GetGroups())
                    {
                        if (this._currFilter.Groups.Contains(tmpGroup.Id) && (!plateNumbesr.Contains(tmpCar.SourcePlateString)))
                        {
                            plateNumbesr.Add(tmpCar.SourcePlateString);
                        }
                    }
                }

                var Indexes = new List<int>();
                var cTypes = new List<ArchiveDbDataComparisonTypes>();
                for (var i = 0; i < plateNumbesr.Count; i++)
                {
                    Indexes.Add((int) PlateRecordFields.PlateString);
                    cTypes.Add(ArchiveDbDataComparisonTypes.Equal);
                }

                archiveFiltersOptions.AddComparison(Indexes, cTypes, plateNumbesr);
            }
            if (!String.IsNullOrEmpty(_currFilter.PlateString))
            {
                archiveFiltersOptions.AddComparison((int)PlateRecordFields.PlateString, ArchiveDbDataComparisonTypes.Like,
                    String.Format("%{0}%", _currFilter.PlateString));
            }

            // Both bounds are cleared first so a refresh without a time filter does not keep the
            // bounds from an earlier one.
            _curParams.StartTime = null;
            _curParams.EndTime = null;

            if (_currFilter.UseTimeFilter)
            {
                if (_currFilter.StartTime <= _currFilter.EndTime)
                {
                    _curParams.StartTime = _currFilter.StartTime.ToUniversalTime();
                    _curParams.EndTime = (_currFilter.EndTime.ToUniversalTime() <= DateTime.UtcNow)
                            ? _currFilter.EndTime.ToUniversalTime()
                            : DateTime.UtcNow; //на случай, если часы не синхронизированы на сервере и клиенте
                }
                else
                {
                    _curParams.EndTime = DateTime.MinValue;
                    _curParams.StartTime = DateTime.MinValue;
                }
            }
            else
            {
                if (_curParams.PageOffset == 0)
                {
                    _curParams.LastDTpage0 = DateTime.UtcNow;
                }
                // On pages after the first, the end stays at the page-0 snapshot, so the offsets
                // count from a fixed point in time.
                _curParams.EndTime = _curParams.LastDTpage0;
            }
            return archiveFiltersOptions;
        }
        
        /// <summary>
        /// For each cached record, finds where it fits in the archive array by plate time and puts
        /// it there without changing the array length.
        /// </summary>
        private void InsertResultFromCacheInArchiveResult(IEnumerable<LvMetaInfoEventRecord> resultFromCache)
        {
            foreach (var recordFromCache in resultFromCache)
            {
                //ищем место для вставки записи
                var indForInsert = -1;
                // indForInsert ends at the last archive index whose plate time is earlier than the
                // cached time; a later event with an equal time resets it to -1 so a duplicate is
                // skipped.
                foreach (var arhivRecord in _curParams.ResultDetected.Events.ToList())
                {
                    LvMetaInfoEventRecord currentCarRecord = null;
                    foreach (var channelInfo in PlateRecognitionCommon.ChannelsWithPlateRecognition)
                    {
                        if (channelInfo.Id == arhivRecord.ChannelId)
                        {
                            currentCarRecord = new LvMetaInfoEventRecord(channelInfo, arhivRecord.RawEvent as PlateRecognizedEvent, recordFromCache.IsAlarm);
                        }
                    }

                    // The event is read as a PlateRecognizedEvent; events whose channel has no
                    // plate recognition yield no record and are ignored in the comparison.
                    if (currentCarRecord != null && recordFromCache.PlateTime.ToUniversalTime() > currentCarRecord.PlateTime.ToUniversalTime())
                    {
                        //индекс последней записи, которую нужно вставить
                        indForInsert = _curParams.ResultDetected.Events.ToList().IndexOf(arhivRecord);
                        continue;
                    }
                    if (currentCarRecord != null && recordFromCache.PlateTime.ToUniversalTime() == currentCarRecord.PlateTime.ToUniversalTime())
                    {
                        //совпадающая запись уже есть
                        indForInsert = -1;
                    }
                }

                // Example: with cached time later than indexes 0 to 3 and earlier than 4,
                // indForInsert is 3; events 1 to 3 move to 0 to 2 and the cached event fills 3.
                if (indForInsert >= 0)
                {
                    var inserted = new ArchiveEvent(recordFromCache.PlateEvent, recordFromCache.ChannelId, Convert.ToInt32(recordFromCache.IsAlarm));
                    // Making room shifts the events before indForInsert one slot toward the start
                    // of the array, so the event at index 0 drops out and the array keeps its
                    // length. The cached event then overwrites the slot at indForInsert.
                    for (var i = 0; i < indForInsert; i++)
                    {
                        _curParams.ResultDetected.Events[i] = _curParams.ResultDetected.Events[i + 1];
                    }
                    _curParams.ResultDetected.Events[indForInsert] = inserted;
                }
            }
        }

        /// <summary>
        /// The list is filled from the highest index down to the lowest, so the event with the
        /// highest array index appears first in the table.
        /// </summary>
        private void UpdateLvRecordsTable(bool getLvRecordsFromArchive = true)
        {
            if (getLvRecordsFromArchive)
            {
                // On page 0 with more than CountRecords + 1 events, which happens when the extra
                // event came back, the range moves up by one: with 51 events and 50 per page,
                // indexes 50 down to 1 are shown and index 0 is left out.
                if (_curParams.PageOffset == 0 
                    && _curParams.ResultDetected.Events.Count() > _curParams.CountRecords + 1)
                {
                    for (var i = _curParams.CountRecords + 1; i > 0; i--)
                    {
                        AddCurrentCarRecordInLvRecords(i);
                    }
                }
                else
                {
                    // In every other case indexes CountRecords down to 0 are shown: for example 29
                    // down to 0 when 30 events came back.
                    for (var i = _curParams.CountRecords; i >= 0; i--)
                    {
                        AddCurrentCarRecordInLvRecords(i);
                    }
                }
            }
            else
            {
                // This branch reads rows from OldRecords in forward order instead of the archive
                // result.
                for (var i = 0; i < _curParams.CountRecords; i++)
                {
                    AddCurrentCarRecordInLvRecords(i, false);
                }
            }
            SetParametrsAfterUpdateLvRecords();
        }

        /// <summary>
        /// Builds a row for archive event i only if its channel is one with plate recognition, then
        /// fills in car data from the database; events from other channels add no row.
        /// </summary>
        private void AddCurrentCarRecordInLvRecords(int i, bool getLvRecordsFromArchive = true)
        {
            LvMetaInfoEventRecord currentRecord = null;
            if (getLvRecordsFromArchive)
            {
                var evnt = _curParams.ResultDetected.Events[i];

                var rawPlateData = evnt.RawEvent as PlateRecognizedEvent;
                foreach (var channelInfo in PlateRecognitionCommon.ChannelsWithPlateRecognition)
                {
                    if (channelInfo.Id == evnt.ChannelId)
                    {
                        currentRecord = new LvMetaInfoEventRecord(channelInfo, rawPlateData, false);
                    }
                }
                if (currentRecord != null)
                {
                    AddDbCar(ref currentRecord);
                }
            }
            else
            {
                currentRecord = _curParams.OldRecords[i];
            }

            if (currentRecord != null)
            {
                _lvEvents.Add(currentRecord);
            }
        }

        /// <summary>
        /// Reloads the database car cache filtered by this plate, then attaches a car whose
        /// SourcePlateString equals the plate exactly; if several match, the last one wins. A plate
        /// with no match keeps its record unchanged.
        /// </summary>
        private void AddDbCar(ref LvMetaInfoEventRecord currentCarRecord)
        {
            var currentFilter = new DbFilter { PlateString = currentCarRecord.CarPlateText };

            //инициально заполняем машины по текущему фильтру (только номер машины)
            var wDialog = new WaitDialog(false);
            wDialog.Initialize(() => DbClient.CarsReInitialize(currentFilter));
            wDialog.ShowDialog();

            var cars = DbClient.GetCars();

            if (cars.Count > 0)
            {
                foreach (var tmpCar in cars)
                {
                    if (currentCarRecord.CarPlateText == tmpCar.SourcePlateString)
                    {
                        currentCarRecord.CarMetaData = tmpCar;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on the dispatcher after the list is filled. It sets the paging buttons, then either
        /// keeps the top row selected or finds the row selected before the refresh.
        /// </summary>
        private void SetParametrsAfterUpdateLvRecords()
        {
            PageSelector.RecordsPerPage = PluginConfig.Config.ArchiveConfig.RecordsPerPage;
            PageSelector.NextPageEnabled = _curParams.EventsRecordsCanBeExtended;
            PageSelector.PrevPageEnabled = _curParams.PageOffset != 0;

            // A row selected before the refresh is found again by plate time in UTC; if several
            // rows share that time, the last one is selected.
            var needUpdateSelectedItem = _curParams.NeedUpdateSelectedItemWhenPlateCame;

            if (!needUpdateSelectedItem)
            {
                int index = -1;

                foreach (LvMetaInfoEventRecord record in _lvEvents)
                {
                    if (_curParams.SelectedElement != null)
                    {
                        if (record.LocalPlateTime.ToUniversalTime() == _curParams.SelectedElement.LocalPlateTime.ToUniversalTime())
                        {
                            index = _lvEvents.IndexOf(record);
                        }
                    }
                }
                // If the row is no longer on the page, selection falls back to the top row and
                // follows new records from then on; an empty list clears the video frame instead.
                if (index == -1)
                {
                    _curParams.NeedUpdateSelectedItemWhenPlateCame = true;
                    if (_lvEvents.Count > 0)
                    {
                        SetLvRecord(0);
                    }
                    else
                    {
                        NoFrame();
                    }
                }
                else
                {
                    SetLvRecord(index);
                }
            }
            else
            {
                if (_lvEvents.Count > 0)
                {
                    SetLvRecord(0);                    
                }
                else
                {
                    NoFrame();
                }
            }
        }

        #endregion

        #region Models View

        /// <summary>
        /// Saving the new size to the configuration before Update matters, because the query and
        /// the paging math read the size from there.
        /// </summary>
        private void PageSelector_RecordsPerPageChanged(object sender, EventArgs args)
        {
            PluginConfig.Config.ArchiveConfig.RecordsPerPage = PageSelector.RecordsPerPage;
            Update();
        }

        /// <summary>
        /// Moves the offset forward by one page; the button is enabled only when the last query
        /// returned the extra record.
        /// </summary>
        private void PageSelector_NextPageClicked(object sender, EventArgs args)
        {
            _curParams.PageOffset += PluginConfig.Config.ArchiveConfig.RecordsPerPage;

            Update();
        }

        /// <summary>
        /// Clamped at 0, so going back from a partial offset lands on the first page.
        /// </summary>
        private void PageSelector_PrevPageClicked(object sender, EventArgs args)
        {
            _curParams.PageOffset -= PluginConfig.Config.ArchiveConfig.RecordsPerPage;
            if (_curParams.PageOffset < 0)
            {
                _curParams.PageOffset = 0;
            }

            Update();
        }

        #endregion        

        #region MetaInfoControl functions

        /// <summary>
        /// Shows the no-frame state in the meta-info control when the table is empty.
        /// </summary>
        private void NoFrame()
        {
            this.MetaInfoControl.NoFrame = true;
        }

        /// <summary>
        /// Changing the selected index drives the video viewer through its data-context change
        /// handler.
        /// </summary>
        private void SetLvRecord(int index)
        {
            LvRecords.SelectedIndex = index;
            this.MetaInfoControl.NoFrame = false;
        }

        #endregion

        #endregion

        /// <summary>
        /// Moves the video to the selected record's plate time. If the channel is the one already
        /// shown, it only seeks; otherwise it switches channel and remembers the new channel id.
        /// </summary>
        private void ArchiveVideoViewer_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_lvEvents.Count > 0 && LvRecords.SelectedIndex >= 0)
            {
                var index = LvRecords.SelectedIndex;
                // Only a valid SelectedIndex reaches this point.
                var tmpRecord = _lvEvents[index];

                if (_curParams.UserChangedSelection || _curParams.NeedUpdateSelectedItemWhenPlateCame)
                {
                    // CurrentId starts as an empty Guid, so the first selection always takes the
                    // channel-switch path.
                    if (_curParams.CurrentId == tmpRecord.ChannelId)
                    {
                        ArchiveVideoViewer.MoveToNearestVideoFrame(tmpRecord.LocalPlateTime.ToUniversalTime());
                    }
                    else
                    {
                        _curParams.CurrentId = tmpRecord.ChannelId;
                        ArchiveVideoViewer.SwitchToChannel(tmpRecord.ChannelId, tmpRecord.LocalPlateTime.ToUniversalTime());
                    }
                }
            }
        }

        /// <summary>
        /// Releases the lists and maps and disposes the last archive reader when the view is
        /// unloaded.
        /// </summary>
        public void Archive_OnUnloaded()
        {
            _lvEvents.Clear();
            _allDirections.Clear();
            _chIds?.Clear();
            _channelsMap.Clear();

            _eventsReader?.Dispose();
        }
    }
}
