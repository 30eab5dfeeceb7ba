/*
 * Code-behind for a WPF settings panel that turns the user's report choices into face report
 * search options and starts data exports. Initialize must run before anything else: it stores the
 * face context, creates the filter panel view model, fills the age and group lists, builds the
 * channel tree and sets the time window, and later members read the stored context and tree
 * builder. GetSearchOptions turns the checked cameras and the time window into event-log search
 * parameters. GetFaceReportSearchOptions then adds attribute filters, a photo index, a temperature
 * threshold or database name and group filters. Checkbox handlers keep at least one age, gender
 * and emotion checked. StartExport blocks behind a wait dialog until the export task ends.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Gardalor.Archiving;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using FaceRecognition.Client.Common;
using FaceRecognition.Client.FaceDatabase;
using FaceRecognition.Client.Report.Export;
using FaceRecognition.Common;
using FaceRecognition.Events;
using GUISDK;
using FaceVACSPlugin.GUI;
using GUISDK.Controls;
using GUISDK.GuiEngine;
using GUISDK.Helpers;
using GUISDK.IconSets;
using GUISDK.Reports;
using Gardalor;
using WaitDialog = GUISDK.Controls.WaitDialog;

namespace FaceRecognition.Client.Report
{
    internal partial class FaceReportSettings
    {
        public static readonly DependencyProperty IsSearchEnabledProperty =
            DependencyProperty.Register("IsSearchEnabled", typeof(bool), typeof(FaceReportSettings),
                new PropertyMetadata(false));

        public static readonly DependencyProperty IsDbSearchEnabledProperty =
            DependencyProperty.Register("IsDbSearchEnabled", typeof(bool), typeof(FaceReportSettings),
                new PropertyMetadata(true));

        public static readonly DependencyProperty IsLicenseErrorProperty =
            DependencyProperty.Register("IsLicenseError", typeof(bool), typeof(FaceReportSettings),
                new PropertyMetadata(false));

        /// <summary>
        /// Local-time bounds of the search window; GetSearchOptions converts them to UTC only when
        /// IsUseTimeFilter is true.
        /// </summary>
        public static readonly DependencyProperty FilterDateTimeLocalStartProperty =
            DependencyProperty.Register("FilterDateTimeLocalStart", typeof(DateTime), typeof(FaceReportSettings),
                new PropertyMetadata(DateTime.Now));

        public static readonly DependencyProperty FilterDateTimeLocalEndProperty =
            DependencyProperty.Register("FilterDateTimeLocalEnd", typeof(DateTime), typeof(FaceReportSettings),
                new PropertyMetadata(DateTime.Now));

        /// <summary>
        /// Takes effect only together with IsUseTimeFilter, because GetSearchOptions passes the two
        /// flags joined with AND.
        /// </summary>
        public static readonly DependencyProperty IsUseBackwardOrderProperty =
            DependencyProperty.Register("IsUseBackwardOrder", typeof(bool), typeof(FaceReportSettings),
                new PropertyMetadata(false));

        public static readonly DependencyProperty ClearFacesFiltersCommandProperty =
            DependencyProperty.Register("ClearFacesFiltersCommand", typeof(ICommand), typeof(FaceReportSettings), new PropertyMetadata(null));

        public static readonly DependencyProperty ChangeDatabaseCommandProperty =
            DependencyProperty.Register("ChangeDatabaseCommand", typeof(ICommand), typeof(FaceReportSettings), new PropertyMetadata(null));

        public static readonly DependencyProperty ChangeOrderCommandProperty =
            DependencyProperty.Register("ChangeOrderCommand", typeof(ICommand), typeof(FaceReportSettings), new PropertyMetadata(null));

        /// <summary>
        /// Recomputed by GetFaceReportSearchOptions when it reaches the name and group checks, and
        /// reset to false by ClearFacesFilters.
        /// </summary>
        public static readonly DependencyProperty IsAnyFacesFilterAppliedProperty =
            DependencyProperty.Register("IsAnyFacesFilterApplied", typeof(bool), typeof(FaceReportSettings),
                new PropertyMetadata(false));

        public static readonly DependencyProperty IsTemperatureFilterActiveProperty =
            DependencyProperty.Register(nameof(IsTemperatureFilterActive), typeof(bool), typeof(FaceReportSettings),
                new PropertyMetadata(false));

        /// <summary>
        /// Kept as text with an invariant-culture default of "37.5" and parsed only at search time;
        /// text that fails to parse turns into a temperature of 0.
        /// </summary>
        public static readonly DependencyProperty AlarmTemperatureDegreesCelsiusProperty =
            DependencyProperty.Register(nameof(AlarmTemperatureDegreesCelsius), typeof(string), typeof(FaceReportSettings),
                new PropertyMetadata(37.5f.ToString(CultureInfo.InvariantCulture)));

        public static readonly DependencyProperty IsTemperatureFilterAvailableProperty =
            DependencyProperty.Register("IsTemperatureFilterAvailable", typeof(bool), typeof(FaceReportSettings),
                new PropertyMetadata(false));

        public static readonly DependencyProperty IsUseTimeFilterProperty =
            DependencyProperty.Register("IsUseTimeFilter", typeof(bool), typeof(FaceReportSettings),
                new PropertyMetadata(false));

        public static readonly DependencyProperty GroupsProperty =
            DependencyProperty.Register("Groups", typeof(ComboWithCheckBoxesItems<FaceGroupComboWithCheckBoxesVm>), typeof(FaceReportSettings), new PropertyMetadata(null));

        public static readonly DependencyProperty AgesProperty =
            DependencyProperty.Register("Ages", typeof(ComboWithCheckBoxesItems<ComboWithCheckBoxesItem>), typeof(FaceReportSettings), new PropertyMetadata(null));

        /// <summary>
        /// Set once in Initialize, true only for the analyst whose id matches the fixed GUID
        /// compared there.
        /// </summary>
        public static readonly DependencyProperty IsAdditionalFiltersEnabledProperty =
            DependencyProperty.Register("IsAdditionalFiltersEnabled", typeof(bool), typeof(FaceReportSettings),
                new PropertyMetadata(false));

        public static readonly DependencyProperty LastNameProperty =
            DependencyProperty.Register("LastName", typeof(string), typeof(FaceReportSettings),
                new PropertyMetadata(""));

        public static readonly DependencyProperty PatronymicProperty =
            DependencyProperty.Register("Patronymic", typeof(string), typeof(FaceReportSettings),
                new PropertyMetadata(""));

        public static readonly DependencyProperty FirstNameProperty =
            DependencyProperty.Register("FirstName", typeof(string), typeof(FaceReportSettings),
                new PropertyMetadata(""));

        /// <summary>
        /// Its change callback enables database filtering when the value becomes true and clears
        /// group and name filters when it becomes false.
        /// </summary>
        public static readonly DependencyProperty OnlyIdentifiedProperty =
            DependencyProperty.Register("OnlyIdentified", typeof(bool), typeof(FaceReportSettings),
                new PropertyMetadata(false, PropertyChangedCallback));

        /// <summary>
        /// Counts as a filter change by itself in GetFaceReportSearchOptions. While it is true, the
        /// database branch can run even when no group or name is entered.
        /// </summary>
        public static readonly DependencyProperty IsFilteringOnDatabaseEnabledProperty =
            DependencyProperty.Register("IsFilteringOnDatabaseEnabled", typeof(bool), typeof(FaceReportSettings),
                new PropertyMetadata(false));

        public static readonly DependencyProperty CanUseDatabaseProperty =
            DependencyProperty.Register("CanUseDatabase", typeof(bool), typeof(FaceReportSettings),
                new PropertyMetadata(false));

        public static readonly DependencyProperty CurrentDatabaseProperty =
            DependencyProperty.Register("CurrentDatabase", typeof(FaceDatabaseDescription), typeof(FaceReportSettings),
                new PropertyMetadata(null));

        public static readonly DependencyProperty DatabasesProperty =
            DependencyProperty.Register("Databases", typeof(IReadOnlyCollection<FaceDatabaseDescription>),
                typeof(FaceReportSettings),
                new PropertyMetadata(null));

        public static readonly DependencyProperty FaceFilterPanelVmProperty =
            DependencyProperty.Register("FaceFilterPanelVm", typeof(FaceFilterPanelVm), typeof(FaceReportSettings), new PropertyMetadata(null));

        /// <summary>
        /// True from the moment the save dialog is confirmed until the wait dialog closes. Volatile
        /// makes reads see the latest value written on any thread.
        /// </summary>
        private volatile bool _isExportStarted;
        /// <summary>
        /// Handed to ExportAsync; StartExport assigns a new token before each export.
        /// </summary>
        private CancellationToken _cancellationToken;
        private IFaceContext _faceContext;
        /// <summary>
        /// Built in InitializeChannelTree; GetCheckedChannelsList queries it, so searches and
        /// readiness checks need Initialize to have run.
        /// </summary>
        private CheckableChannelTreeBuilder _channelsTreeBuilder;

        public FaceReportSettings()
        {
            InitializeComponent();

            // Both lists are created here, before Initialize, so InitAges can loop over Ages and
            // InitGroups can clear Groups without a null check.
            Ages = new ComboWithCheckBoxesItems<ComboWithCheckBoxesItem>();
            Groups = new ComboWithCheckBoxesItems<FaceGroupComboWithCheckBoxesVm>();

            ClearFacesFiltersCommand = new RelayCommand(ClearFacesFilters);
            ChangeDatabaseCommand = new RelayCommand(ChangedDatabase);

            _isExportStarted = false;
        }

        /// <summary>
        /// Raised with no arguments whenever ChangeDatabaseCommand executes.
        /// </summary>
        public event Action ReportUpdating;

        #region Dependency properties

        public bool IsSearchEnabled
        {
            get { return (bool)GetValue(IsSearchEnabledProperty); }
            set { SetValue(IsSearchEnabledProperty, value); }
        }

        public bool IsDbSearchEnabled
        {
            get { return (bool) GetValue(IsDbSearchEnabledProperty); }
            set { SetValue(IsDbSearchEnabledProperty, value); }
        }
        
        public bool IsLicenseError
        {
            get { return (bool)GetValue(IsLicenseErrorProperty); }
            set { SetValue(IsLicenseErrorProperty, value); }
        }
        
        public DateTime FilterDateTimeLocalStart
        {
            get { return (DateTime)GetValue(FilterDateTimeLocalStartProperty); }
            set { SetValue(FilterDateTimeLocalStartProperty, value); }
        }

        public DateTime FilterDateTimeLocalEnd
        {
            get { return (DateTime)GetValue(FilterDateTimeLocalEndProperty); }
            set { SetValue(FilterDateTimeLocalEndProperty, value); }
        }

        public bool IsUseBackwardOrder
        {
            get { return (bool)GetValue(IsUseBackwardOrderProperty); }
            set { SetValue(IsUseBackwardOrderProperty, value); }
        }

        public ICommand ClearFacesFiltersCommand
        {
            get { return (ICommand)GetValue(ClearFacesFiltersCommandProperty); }
            set { SetValue(ClearFacesFiltersCommandProperty, value); }
        }

        public ICommand ChangeDatabaseCommand
        {
            get { return (ICommand)GetValue(ChangeDatabaseCommandProperty); }
            set { SetValue(ChangeDatabaseCommandProperty, value); }
        }

        public bool IsAnyFacesFilterApplied
        {
            get { return (bool)GetValue(IsAnyFacesFilterAppliedProperty); }
            set { SetValue(IsAnyFacesFilterAppliedProperty, value); }
        }

        public bool IsTemperatureFilterActive
        {
            get { return (bool)GetValue(IsTemperatureFilterActiveProperty); }
            set { SetValue(IsTemperatureFilterActiveProperty, value); }
        }

        public string AlarmTemperatureDegreesCelsius
        {
            get { return (string)GetValue(AlarmTemperatureDegreesCelsiusProperty); }
            set { SetValue(AlarmTemperatureDegreesCelsiusProperty, value); }
        }

        public bool IsTemperatureFilterAvailable
        {
            get { return (bool)GetValue(IsTemperatureFilterAvailableProperty); }
            set { SetValue(IsTemperatureFilterAvailableProperty, value); }
        }

        public bool IsUseTimeFilter
        {
            get { return (bool)GetValue(IsUseTimeFilterProperty); }
            set { SetValue(IsUseTimeFilterProperty, value); }
        }

        public ComboWithCheckBoxesItems<FaceGroupComboWithCheckBoxesVm> Groups
        {
            get { return (ComboWithCheckBoxesItems<FaceGroupComboWithCheckBoxesVm>) GetValue(GroupsProperty); }
            set { SetValue(GroupsProperty, value); }
        }

        public ComboWithCheckBoxesItems<ComboWithCheckBoxesItem> Ages
        {
            get { return (ComboWithCheckBoxesItems<ComboWithCheckBoxesItem>) GetValue(AgesProperty); }
            set { SetValue(AgesProperty, value); }
        }

        public bool IsAdditionalFiltersEnabled
        {
            get { return (bool)GetValue(IsAdditionalFiltersEnabledProperty); }
            set { SetValue(IsAdditionalFiltersEnabledProperty, value); }
        }
        
        public string LastName
        {
            get { return (string)GetValue(LastNameProperty); }
            set { SetValue(LastNameProperty, value); }
        }

        public string Patronymic
        {
            get { return (string)GetValue(PatronymicProperty); }
            set { SetValue(PatronymicProperty, value); }
        }

        public string FirstName
        {
            get { return (string)GetValue(FirstNameProperty); }
            set { SetValue(FirstNameProperty, value); }
        }
        
        /// <summary>
        /// Handles OnlyIdentified changes. Example: switching it to true sets
        /// IsFilteringOnDatabaseEnabled and leaves the group and name filters alone. Switching it
        /// to false clears the groups and names but leaves IsFilteringOnDatabaseEnabled as it was.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var reportSettings = d as FaceReportSettings;

            if (reportSettings == null)
            {
                return;
            }

            // The value arrives boxed, so the cast to bool? is null only when NewValue is not a
            // bool; in that case the filters are cleared.
            bool? IsOnlyIdentifiedChecked = e.NewValue as bool?;

            if (IsOnlyIdentifiedChecked.HasValue && IsOnlyIdentifiedChecked.Value)
            {
                reportSettings.IsFilteringOnDatabaseEnabled = true;
                return;
            }

            reportSettings.ClearFacesFilters(null);
        }

        public bool OnlyIdentified
        {
            get { return (bool)GetValue(OnlyIdentifiedProperty); }
            set { SetValue(OnlyIdentifiedProperty, value); }
        }

        public bool IsFilteringOnDatabaseEnabled
        {
            get { return (bool)GetValue(IsFilteringOnDatabaseEnabledProperty); }
            set { SetValue(IsFilteringOnDatabaseEnabledProperty, value); }
        }

        public bool CanUseDatabase
        {
            get { return (bool)GetValue(CanUseDatabaseProperty); }
            set { SetValue(CanUseDatabaseProperty, value); }
        }

        public FaceDatabaseDescription CurrentDatabase
        {
            get { return (FaceDatabaseDescription) GetValue(CurrentDatabaseProperty); }
            set { SetValue(CurrentDatabaseProperty, value); }
        }

        public IReadOnlyCollection<FaceDatabaseDescription> Databases
        {
            get { return (IReadOnlyCollection<FaceDatabaseDescription>)GetValue(DatabasesProperty); }
            set { SetValue(DatabasesProperty, value); }
        }

        #endregion
        
        /// <summary>
        /// A one-shot record id. GetFaceReportSearchOptions looks it up once in the database branch
        /// and then resets it to Guid.Empty.
        /// </summary>
        public Guid RequiredFaceId { get; set; }

        public bool ArchiveSearch { get; set; }

        /// <summary>
        /// Constant bounds of 70 and 99, exposed as read-only values.
        /// </summary>
        public int MinRecognitionSensitivityThreshold => 70;

        public int MaxRecognitionSensitivityThreshold => 99;

        public FaceFilterPanelVm FaceFilterPanelVm
        {
            get { return (FaceFilterPanelVm)GetValue(FaceFilterPanelVmProperty); }
            set { SetValue(FaceFilterPanelVmProperty, value); }
        }
        
        /// <summary>
        /// The steps below depend on _faceContext, so it is stored first. Databases and
        /// CurrentDatabase are read from the plugin tool set and the cache each time this method
        /// runs.
        /// </summary>
        public void Initialize(IFaceContext faceContext)
        {
            _faceContext = faceContext;
            var windowPresenter = new WindowPresenter();
            FaceFilterPanelVm = new FaceFilterPanelVm(_faceContext.DatabaseCache, windowPresenter);

            // Compares the current analyst id with one fixed GUID; only an exact match turns the
            // additional filters on.
            bool IsCurrentAnalystAdvancedJustice = _faceContext.AnalystId == new Guid("F5F3730A-715B-402D-A660-EAAE2832A613");
            IsAdditionalFiltersEnabled = IsCurrentAnalystAdvancedJustice;

            // AddFilterQueryOptions reads Ages[0] to Ages[3], so the four items must exist before
            // any search with filters.
            InitAges();
            // InitGroups is async void: it returns at its first await and fills Groups later. Its
            // errors are logged inside and are never seen here.
            InitGroups();
            // Each database close reloads the group list through OnFaceDatabaseClosed.
            faceContext.DatabasePresenter.FaceDatabaseClosed += OnFaceDatabaseClosed;

            InitializeChannelTree();
            InitDateTimeSelector();

            IsTemperatureFilterAvailable = _faceContext.IsTemperatureDetectionEnabled();

            CanUseDatabase = _faceContext.PluginToolSet.CanUseDatabase;

            var databaseDescriptionProvider = new FaceDatabaseDescriptionProvider(_faceContext.PluginToolSet);
            Databases = databaseDescriptionProvider.GetAllDescriptions(_faceContext.AnalystId);
            CurrentDatabase = _faceContext.DatabaseCache.FaceDatabaseDescription;
        }

        /// <summary>
        /// Runs three checks in order and reports only the first failure. Example: with no camera
        /// checked, the result is MessageNoChannels whatever the image state. With cameras checked
        /// and an unprocessed image, the result is ImageNotProcessed. On success the exception is
        /// null.
        /// </summary>
        public bool IsSearchReady(out ReportBuildingException exception)
        {
            // Only items of type Camera count here, so checked parent nodes without cameras still
            // fail.
            if (!(GetCheckedChannelsList().Count > 0))
            {
                exception = new ReportBuildingException(Localization.Strings.GUI.Report.MessageNoChannels);
                return false;
            }

            if (!FaceFilterPanelVm.IsImageProcessed)
            {
                exception =
                    new ReportBuildingException(Localization.Strings.FaceRecognitionPlugin.Reports.ImageNotProcessed);

                return false;
            }

            if (FaceFilterPanelVm.IsLandmarkError)
            {
                exception = new ReportBuildingException(FaceFilterPanelVm.LandmarksInfoText);

                return false;
            }

            exception = null;
            return true;
        }

        /// <summary>
        /// Collects the ids of channels whose attached analysts include the current analyst, then
        /// builds the tree from the root description. Only those channels start checked, and the
        /// whole tree is expanded.
        /// </summary>
        public void InitializeChannelTree()
        {
            var secObjectTreeRoot = _faceContext.PluginToolSet.ConfigReader.RootSecObjectDescription;
            List<IChannelDescription> channels = secObjectTreeRoot.GetAllChildrenChannelDescriptions();
            List<Guid> channelsAttached = new List<Guid>();
            foreach (var channelDescription in channels)
            {
                if (channelDescription.AttachedAnalysts.Contains(_faceContext.AnalystId))
                {
                    Guid channelId = channelDescription.Id;
                    channelsAttached.Add(channelId);
                }
            }

            _channelsTreeBuilder = new CheckableChannelTreeBuilder();
            _channelsTreeBuilder.BuildChannelsTree(ChannelsTree, secObjectTreeRoot, channelsAttached, true);
            _channelsTreeBuilder.SetCheckedChannelsByGuid(channelsAttached);
            ChannelsTree.ExpandAllTree(true);
        }

        public FaceReportSearchOptions GetSearchOptions()
        {
            var selectedChannelsStrict = GrubChannels();

            // Called before the time properties below are read.
            DateTimeIntervalSelector.UpdateTime();

            // No category filter; the event id list below is the only event selector.
            SelectedItems<EventCategories> eventCategories = Gardalor.SelectedItems<EventCategories>.CreateNothing();

            // Strict selection of the single face event id, so only face events are searched.
            SelectedItemsStrict<Guid> eventIds =
                Gardalor.SelectedItemsStrict<Guid>.CreateStrictSelective(new List<Guid> { FaceReportArchiveProvider.EventId });

            // Without the time filter, the window runs from DateTime.MinValue to the current UTC
            // time, in forward order. Example: IsUseTimeFilter false and IsUseBackwardOrder true
            // still gives forward order over the full range.
            var unifiedEventOptions = new UnifiedLogEventsSearchParams(
                selectedChannelsStrict,
                eventCategories,
                eventIds,
                IsUseTimeFilter ? (DateTime?) FilterDateTimeLocalStart.ToUniversalTime() : DateTime.MinValue,
                IsUseTimeFilter ? (DateTime?) FilterDateTimeLocalEnd.ToUniversalTime() : DateTime.UtcNow,
                SelectedItems<EventInitiatorTypes>.CreateNothing(),
                SelectedItems<Guid>.CreateNothing(),
                IsUseBackwardOrder && IsUseTimeFilter);

            return GetFaceReportSearchOptions(unifiedEventOptions);
        }

        /// <summary>
        /// There are three outcomes. A loaded photo with OnlyIdentified off gives a photo-index
        /// filter. OnlyIdentified off or no database filter entered gives event filters only, plus
        /// the temperature. Otherwise the result gives name and group filters. The attribute
        /// filters from CheckBoxFilters are added in every case.
        /// </summary>
        public FaceReportSearchOptions GetFaceReportSearchOptions(UnifiedLogEventsSearchParams unifiedLogEventsSearchOptions)
        {
            var queryOptions = new RawQueryOptions();
            FilterParameters filterparameters = FilterParameters.GetEmptyFilterParameters();

            // CheckBoxFilters.IsChecked is a nullable bool, so an indeterminate state counts as
            // unchecked.
            bool anyFilterApplied = CheckBoxFilters.IsChecked == true;

            if (anyFilterApplied)
            {
                queryOptions = AddFilterQueryOptions(queryOptions);
            }

            {
                byte[] binaryIndex = FaceFilterPanelVm.SearchIndex;

                // The parse uses a clone of the current culture whose currency decimal separator
                // is "."; the thread's own culture is not modified.
                var temperatureFormat = (CultureInfo) CultureInfo.CurrentCulture.Clone();
                temperatureFormat.NumberFormat.CurrencyDecimalSeparator = ".";
                float alarmTemperature;
                bool isParseWithoutError =
                    float.TryParse(AlarmTemperatureDegreesCelsius, NumberStyles.Any, temperatureFormat, out alarmTemperature);

                // Example: filter active and text "37.5" gives 37.5. Filter inactive gives 0
                // whatever the text. Filter active and text "abc" gives 0 because the parse fails.
                float alarmTemperatureLagacy = IsTemperatureFilterActive && isParseWithoutError ? alarmTemperature : 0f;
                filterparameters.AlarmTemperatureDegreesCelsius = alarmTemperatureLagacy;

                // The photo branch returns at once, so names, groups and IsAnyFacesFilterApplied
                // are left untouched for photo searches.
                if (FaceFilterPanelVm.IsFacePhotoLoaded && !OnlyIdentified)
                {
                    byte[] photoData = null;

                    if (FaceFilterPanelVm.IsFacePhotoLoaded)
                    {
                        photoData = binaryIndex;
                    }

                    filterparameters = new FilterParameters(photoData,
                        FaceFilterPanelVm.UnknownFaceThreshold, alarmTemperatureLagacy);

                    return new FaceReportSearchOptions(queryOptions, unifiedLogEventsSearchOptions,
                        filterparameters);
                }

                bool isGroupAdded = Groups.Count > 0 && Groups.Any(a => a.IsSelected);
                bool isLastNameEntered = !string.IsNullOrEmpty(LastName);
                bool isFirstNameEntered = !string.IsNullOrEmpty(FirstName);
                bool isPatronomicEntered = !string.IsNullOrEmpty(Patronymic);
                bool searchById = RequiredFaceId != Guid.Empty;

                // Temperature is left out here on purpose. It raises IsAnyFacesFilterApplied on
                // the next line but cannot trigger the database branch by itself.
                bool changes = isGroupAdded || isLastNameEntered || isFirstNameEntered || isPatronomicEntered || searchById || IsFilteringOnDatabaseEnabled;

                IsAnyFacesFilterApplied = changes || IsTemperatureFilterActive;

                // Example: OnlyIdentified true but no group, no names, no id and database
                // filtering off returns filter parameters that hold only the temperature. Because
                // setting OnlyIdentified true also turns database filtering on, this early return
                // usually happens when OnlyIdentified is false.
                if (!OnlyIdentified || !changes)
                {
                    return new FaceReportSearchOptions(queryOptions, unifiedLogEventsSearchOptions,
                        filterparameters);
                }

                Dictionary<Guid, FaceRecord> faceRecords = null;
                FaceRecord selectedFaceRecord = null;

                // Records are fetched only when a group is selected or an id was requested. A
                // name-only search goes straight to the name query.
                if (isGroupAdded || searchById)
                {
                    // The lookup runs on the thread pool and Wait blocks the caller until it ends.
                    // Any exception is logged and replaced by an empty dictionary, so the search
                    // continues without a selected record.
                    Task.Run(() =>
                    {
                        try
                        {
                            faceRecords = _faceContext.DatabaseCache.GetRecordsAsync().Result;

                            if (!searchById)
                            {
                                return;
                            }

                            // An id missing from the dictionary leaves selectedFaceRecord null,
                            // and the names already typed are then used unchanged.
                            faceRecords.TryGetValue(RequiredFaceId, out selectedFaceRecord);
                        }
                        catch (FaceCommandLicenseException ex)
                        {
                            LogManager.LogException(ex, "ReportSettings-GetQueryOptions");

                            faceRecords = new Dictionary<Guid, FaceRecord>();
                        }
                        catch (Exception ex)
                        {
                            LogManager.LogException(ex, "ReportSettings-GetQueryOptions");

                            faceRecords = new Dictionary<Guid, FaceRecord>();
                        }
                    }).Wait();
                }

                // A found record replaces the typed names, so the name query below searches for
                // that person's stored names.
                if (selectedFaceRecord != null)
                {
                    LastName = selectedFaceRecord.LastName;
                    FirstName = selectedFaceRecord.FirstName;
                    Patronymic = selectedFaceRecord.Patronymic;
                }

                List<FaceGroup> checkedGroups =
                    Groups.Where(@group => @group.IsSelected).Select(@group => @group.Group.Group).ToList();

                queryOptions = QueryOptionsHelper.AddQueryOptionsName(queryOptions, LastName, FirstName, Patronymic);

                // Replaces the earlier empty parameters with the selected groups, the unknown-face
                // threshold and the temperature.
                filterparameters = new FilterParameters(checkedGroups, FaceFilterPanelVm.UnknownFaceThreshold, alarmTemperatureLagacy);
                // Cleared so the next search does not repeat the id lookup unless the id is set
                // again.
                RequiredFaceId = Guid.Empty;
            }

            return new FaceReportSearchOptions(queryOptions, unifiedLogEventsSearchOptions, filterparameters);
        }

        /// <summary>
        /// Handlers are detached before Clear so a second call does not leave duplicate
        /// subscriptions. The four items are added in the fixed order that AddFilterQueryOptions
        /// reads by index.
        /// </summary>
        private void InitAges()
        {
            foreach (var item in Ages)
            {
                item.StateChanged -= OnAgeChanged;
            }

            Ages.Clear();

            Ages.Add(new ComboWithCheckBoxesItem(Localization.Strings.FaceRecognitionPlugin.Reports.Young));
            Ages.Add(new ComboWithCheckBoxesItem(Localization.Strings.FaceRecognitionPlugin.Reports.Adult));
            Ages.Add(new ComboWithCheckBoxesItem(Localization.Strings.FaceRecognitionPlugin.Reports.MiddleAge));
            Ages.Add(new ComboWithCheckBoxesItem(Localization.Strings.FaceRecognitionPlugin.Reports.Old));

            foreach (var item in Ages)
            {
                item.StateChanged += OnAgeChanged;
                // Selecting items after subscribing is harmless, because OnAgeChanged returns at
                // once for a selected item.
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// Prevents the last age from being unchecked. Example: with only Old selected, unchecking
        /// Old gives a count of 0, so Old is checked again.
        /// </summary>
        private void OnAgeChanged(ComboWithCheckBoxesItem s)
        {
            if (s.IsSelected)
            {
                return;
            }

            int count = Ages.Count(age => age.IsSelected);

            if (count < 1)
            {
                s.IsSelected = true;
            }
        }

        /// <summary>
        /// When the user unchecks the last gender, the other one is checked. Example: unchecking
        /// Male while Female is already unchecked checks Female.
        /// </summary>
        private void OnUncheckedAnyGender(object sender, RoutedEventArgs e)
        {
            if (CbMale.IsChecked == true || CbFemale.IsChecked == true)
            {
                return;
            }

            if (Equals(sender, CbMale))
            {
                CbFemale.IsChecked = true;
                return;
            }

            CbMale.IsChecked = true;
        }

        /// <summary>
        /// When all emotions become unchecked, Neutral is checked if Positive was the one cleared.
        /// Otherwise Positive is checked. Example: unchecking Negative last checks Positive.
        /// </summary>
        private void OnUncheckedAnyEmotion(object sender, RoutedEventArgs e)
        {
            if (CbPositive.IsChecked == true || CbNeutral.IsChecked == true || CbNegative.IsChecked == true)
            {
                return;
            }

            if (Equals(sender, CbPositive))
            {
                CbNeutral.IsChecked = true;
                return;
            }

            CbPositive.IsChecked = true;
        }

        private RawQueryOptions AddFilterQueryOptions(RawQueryOptions queryOptions)
        {
            bool male = CbMale.IsChecked == true;
            bool female = CbFemale.IsChecked == true;

            // Female is the fallback. Male alone gives Male and both give Both; neither checked
            // also gives Female, but the uncheck handler keeps one checked.
            SelectedGender selectedGender = SelectedGender.Female;

            if (male)
            {
                selectedGender = SelectedGender.Male;
            }

            if (male && female)
            {
                selectedGender = SelectedGender.Both;
            }

            // Maps the Ages items to age ranges by index, so this depends on the order set in
            // InitAges.
            Dictionary<SelectedAgeRangeUpperValue, bool> selectedAgesWithUpperValue = new Dictionary<SelectedAgeRangeUpperValue, bool>
            {
                {SelectedAgeRangeUpperValue.Young, Ages[0].IsSelected},
                {SelectedAgeRangeUpperValue.Adult, Ages[1].IsSelected},
                {SelectedAgeRangeUpperValue.MiddleAged, Ages[2].IsSelected},
                {SelectedAgeRangeUpperValue.Senior, Ages[3].IsSelected}
            };

            // Built as flags: Positive is removed only when its box is explicitly false (null
            // keeps it), and Neutral and Negative are added when true. Example: Positive off,
            // Neutral on, Negative off gives Neutral only.
            SelectedEmotion selectedEmotion = SelectedEmotion.Positive;

            if (CbPositive.IsChecked == false)
            {
                selectedEmotion &= ~SelectedEmotion.Positive;
            }

            if (CbNeutral.IsChecked == true)
            {
                selectedEmotion |= SelectedEmotion.Neutral;
            }

            if (CbNegative.IsChecked == true)
            {
                selectedEmotion |= SelectedEmotion.Negative;
            }

            queryOptions = QueryOptionsHelper
                .AddQueryOptionsFilter(queryOptions, selectedGender, selectedAgesWithUpperValue, selectedEmotion);

            return queryOptions;
        }

        /// <summary>
        /// Passes a null item-type list to the builder and keeps only Camera items. Example: a
        /// checked group node with two checked cameras yields just the two camera ids.
        /// </summary>
        private List<Guid> GetCheckedChannelsList()
        {
            List<TreeItemType> itemTypes = null;
            var checkedItems = _channelsTreeBuilder.GetCheckedChannels(itemTypes);

            var checkedChannelsList = new List<Guid>();

            foreach (CheckableChannelTreeViewModel tree in checkedItems)
            {
                if (tree.TreeItemType == TreeItemType.Camera)
                {
                    var channelViewModel = tree;
                    checkedChannelsList.Add(channelViewModel.Description.Id);
                }
            }

            return checkedChannelsList;
        }

        /// <summary>
        /// A click while the flag is set clears the flag and shows an error without exporting. If
        /// the save dialog is cancelled, the method returns with the flag still false. Otherwise
        /// the search options are built, the export task starts, and the wait dialog blocks with an
        /// infinite wait until the task ends. The flag is then cleared and the completion message
        /// shown.
        /// </summary>
        private void StartExport(object o, RoutedEventArgs routedEventArgs)
        {
            if (_isExportStarted)
            {
                _isExportStarted = false;

                McMessageBox.Show(AncestorHelper.FindActiveWindow(), Localization.Strings.FaceRecognitionPlugin.Reports.ExportDataError,
                    Localization.Strings.GUI.Archive.Report.Export, McMessageBoxButton.OK, MessageBoxType.Error);
                return;
            }

            IArchiveEventsReader eventsReader = _faceContext.PluginToolSet.ArchiveEventsReader;
            var exportHelper = new FaceReportExportHelper(_faceContext, eventsReader);

            if (!exportHelper.ShowFileSaveDialogSynchronously())
            {
                return;
            }

            _isExportStarted = true;
            _cancellationToken = new CancellationToken();

            var searchOptions = GetSearchOptions();

            Task task = exportHelper.ExportAsync(searchOptions, _cancellationToken);

            using (var progressDialog = new WaitDialog(null, Localization.Strings.FaceRecognitionPlugin.Reports.ExportStarting,
            host => task.Wait(Timeout.Infinite)))
            {
                progressDialog.Run();
            }

            _isExportStarted = false;

            McMessageBox.Show(AncestorHelper.FindActiveWindow(), Localization.Strings.FaceRecognitionPlugin.Reports.ExportData,
                Localization.Strings.GUI.Archive.Report.Export, McMessageBoxButton.OK, MessageBoxType.Information);
        }

        /// <summary>
        /// Strict selection of the checked camera ids; it is empty when no camera is checked.
        /// </summary>
        private Gardalor.SelectedItemsStrict<Guid> GrubChannels()
            => Gardalor.SelectedItemsStrict<Guid>.CreateStrictSelective(GetCheckedChannelsList());

        /// <summary>
        /// Ignores the command parameter and only raises ReportUpdating.
        /// </summary>
        private void ChangedDatabase(object o)
        {
            ReportUpdating?.Invoke();
        }

        private void InitDateTimeSelector()
        {
            // The end is set to now and the start one day back, so the end does not keep the
            // DateTime.Now value captured when the property was registered.
            var now = DateTime.Now;
            FilterDateTimeLocalEnd = now;
            FilterDateTimeLocalStart = now.AddDays(-1);
        }

        /// <summary>
        /// Resets only the group selections and the three name fields. OnlyIdentified,
        /// IsFilteringOnDatabaseEnabled, RequiredFaceId and any loaded photo keep their values.
        /// </summary>
        private void ClearFacesFilters(object o)
        {
            foreach (var group in Groups)
            {
                group.IsSelected = false;
            }

            Patronymic = string.Empty;
            FirstName = string.Empty;
            LastName = string.Empty;

            IsAnyFacesFilterApplied = false;
        }

        private void OnFaceDatabaseClosed()
        {
            InitGroups();
        }

        /// <summary>
        /// The await comes before Clear, so the old list stays visible until the new groups arrive.
        /// Every rebuilt item starts unselected, so earlier group choices are lost. A license error
        /// also sets IsLicenseError; other errors are only logged and leave the list as it was.
        /// </summary>
        private async void InitGroups()
        {
            try
            {
                List<FaceGroup> groups = await _faceContext.DatabaseCache.GetGroupsAsync();
                Groups.Clear();

                foreach (FaceGroup group in groups)
                {
                    // The group's stored integer color is converted to a color for display.
                    Groups.Add(new FaceGroupComboWithCheckBoxesVm(group, false, BrushColorIntConverterHelper.GetColorFromInt(group.Color)));
                }
            }
            catch (FaceCommandLicenseException ex)
            {
                IsLicenseError = true;
                LogManager.LogException(ex, "ReportSettings-InitGroups");
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, "ReportSettings-InitGroups");
            }
        }

        /// <summary>
        /// Turning OnlyIdentified off first runs its change callback when the value was true, which
        /// clears the group and name filters. That also makes the photo branch of
        /// GetFaceReportSearchOptions reachable.
        /// </summary>
        public void SetFacePhotoForArchiveSearchComplete(BitmapFrame originalFrame, FaceDetectedNotifyEvent faceEvent)
        {
            OnlyIdentified = false;

            FaceFilterPanelVm.SetFacePhoto(originalFrame, faceEvent.BinaryIndex);
        }

        private void OnFilteringDisabled(object sender, RoutedEventArgs e)
        {
            // Runs the same clear as the command binding; nothing happens while the command is
            // null.
            ClearFacesFiltersCommand?.Execute(sender);
        }
    }
}
