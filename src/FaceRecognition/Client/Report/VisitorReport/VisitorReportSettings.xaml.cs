/*
 * Code-behind for a WPF panel where the user sets up a visitor report: which channels to include,
 * the time interval and step, and filters on gender, age, emotion and face group, which it turns
 * into VisitorsReportSearchOptions. Initialize must run after construction, because it stores the
 * face context, fills the group and age lists, loads the database list and the current database,
 * builds the channel tree, and sets a one-day interval and the list of available steps.
 * GetSearchOptions reads the checked cameras, the dates and the filter checkboxes into
 * UnifiedLogEventsSearchParams and then into VisitorsReportSearchOptions. IsSearchReady and
 * AreInputParamsInvalid check the checked-camera count and the interval. Any date change rebuilds
 * the step list, a new current database raises ReportChanging, and the export button raises
 * ReportExported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using FaceRecognition.Client.Common;
using FaceRecognition.Client.FaceDatabase;
using FaceRecognition.Common;
using GUISDK;
using FaceVACSPlugin.GUI;
using GUISDK.Reports;
using Localization;
using GUISDK.Controls;
using Strings = Localization.Strings;

namespace FaceRecognition.Client.Report.VisitorReport
{
    /// <summary>
    /// Interaction logic for VisitorsReportSettings.xaml
    /// </summary>
    internal partial class VisitorReportSettings
    {
        /// <summary>
        /// Assigned only in Initialize. InitGroups, InitializeChannelTree and OnFaceDatabaseClosed
        /// dereference it, so they depend on Initialize having stored it first.
        /// </summary>
        private IFaceContext _faceContext;

        /// <summary>
        /// Created by InitializeChannelTree and read by GetCheckedChannelsList. UpdateStep reads it
        /// through that method, so the tree must exist before any date property changes.
        /// </summary>
        private CheckableChannelTreeBuilder _channelsTreeBuilder;

        /// <summary>
        /// Set to true when group loading fails with FaceCommandLicenseException. No shown code
        /// sets it back to false.
        /// </summary>
        public static readonly DependencyProperty IsLicenseErrorProperty = DependencyProperty.Register(
            nameof(IsLicenseError),
            typeof(bool),
            typeof(VisitorReportSettings),
            new PropertyMetadata(false)
        );

        /// <summary>
        /// The default DateTime.Now is evaluated once when the type is initialised, so Initialize
        /// sets the start and end times explicitly.
        /// </summary>
        public static readonly DependencyProperty FilterDateTimeLocalStartProperty =
            DependencyProperty.Register(nameof(FilterDateTimeLocalStart),
                typeof(DateTime),
                typeof(VisitorReportSettings),
                new PropertyMetadata(DateTime.Now, OnDateTimeChanged));

        /// <summary>
        /// Shares OnDateTimeChanged with the start property, so moving either end of the interval
        /// rebuilds the step list.
        /// </summary>
        public static readonly DependencyProperty FilterDateTimeLocalEndProperty =
            DependencyProperty.Register(nameof(FilterDateTimeLocalEnd),
                typeof(DateTime),
                typeof(VisitorReportSettings),
                new PropertyMetadata(DateTime.Now, OnDateTimeChanged));

        public static readonly DependencyProperty IsUseBackwardOrderProperty =
            DependencyProperty.Register(nameof(IsUseBackwardOrder),
                typeof(bool),
                typeof(VisitorReportSettings),
                new PropertyMetadata(false));

        /// <summary>
        /// The constructor assigns a RelayCommand that wraps ClearFacesFilters.
        /// </summary>
        public static readonly DependencyProperty ClearFacesFiltersCommandProperty = DependencyProperty.Register(
            nameof(ClearFacesFiltersCommand),
            typeof(ICommand),
            typeof(VisitorReportSettings)
        );

        /// <summary>
        /// Of the shown code, only ClearFacesFilters writes this flag, and it writes false.
        /// </summary>
        public static readonly DependencyProperty IsAnyFacesFilterAppliedProperty = DependencyProperty.Register(
            nameof(IsAnyFacesFilterApplied),
            typeof(bool),
            typeof(VisitorReportSettings),
            new PropertyMetadata(false)
        );

        /// <summary>
        /// When false, GetSearchOptions ignores both date properties and searches from
        /// DateTime.MinValue up to the current UTC time. Initialize sets it to true.
        /// </summary>
        public static readonly DependencyProperty IsUseTimeFilterProperty = DependencyProperty.Register(
            nameof(IsUseTimeFilter),
            typeof(bool),
            typeof(VisitorReportSettings),
            new PropertyMetadata(false)
        );

        /// <summary>
        /// Filled asynchronously by InitGroups. GetVisitorReportSearchOptions passes the selected
        /// entries on as the group filter.
        /// </summary>
        public static readonly DependencyProperty GroupsProperty = DependencyProperty.Register(
            nameof(Groups),
            typeof(ComboWithCheckBoxesItems<FaceGroupComboWithCheckBoxesVm>),
            typeof(VisitorReportSettings)
        );

        /// <summary>
        /// Always holds the four entries that InitAges adds, and GetVisitorReportSearchOptions
        /// reads them by position.
        /// </summary>
        public static readonly DependencyProperty AgesProperty = DependencyProperty.Register(
            nameof(Ages),
            typeof(ComboWithCheckBoxesItems<ComboWithCheckBoxesItem>),
            typeof(VisitorReportSettings)
        );

        public static readonly DependencyProperty LastNameProperty = DependencyProperty.Register(
            nameof(LastName),
            typeof(string),
            typeof(VisitorReportSettings),
            new PropertyMetadata("")
        );

        public static readonly DependencyProperty PatronymicProperty = DependencyProperty.Register(
            nameof(Patronymic),
            typeof(string),
            typeof(VisitorReportSettings),
            new PropertyMetadata("")
        );

        public static readonly DependencyProperty FirstNameProperty = DependencyProperty.Register(
            nameof(FirstName),
            typeof(string),
            typeof(VisitorReportSettings),
            new PropertyMetadata("")
        );

        public static readonly DependencyProperty OnlyIdentifiedProperty = DependencyProperty.Register(
            nameof(OnlyIdentified),
            typeof(bool),
            typeof(VisitorReportSettings),
            new PropertyMetadata(false)
        );

        /// <summary>
        /// Written by UpdateStep from VisitorReportSettingsValidator.IsSmallInterval each time the
        /// interval or step list is rebuilt.
        /// </summary>
        public static readonly DependencyProperty IsDateTimeIntervalLessThanHourProperty = DependencyProperty.Register(
            nameof(IsDateTimeIntervalLessThanHour),
            typeof(bool),
            typeof(VisitorReportSettings),
            new PropertyMetadata(false)
        );


        /// <summary>
        /// Raised only by the export button click; this control does not do the export itself.
        /// </summary>
        public event Action ReportExported;
        /// <summary>
        /// Raised by PropertyChangedCallback when CurrentDatabase changes to a different, non-null
        /// description.
        /// </summary>
        public event Action ReportChanging;

        public static readonly DependencyProperty CurrentDatabaseProperty =
            DependencyProperty.Register(nameof(CurrentDatabase),
                typeof(FaceDatabaseDescription),
                typeof(VisitorReportSettings),
                new PropertyMetadata(null, PropertyChangedCallback));

        /// <summary>
        /// Returns early when the new value is null or equals the old one, so re-assigning an equal
        /// description does not raise ReportChanging.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is VisitorReportSettings reportSettings))
                return;

            if (!(e.NewValue is FaceDatabaseDescription valNew) ||
                valNew.Equals(e.OldValue as FaceDatabaseDescription))
                return;

            reportSettings.ReportChanging?.Invoke();
        }

        public FaceDatabaseDescription CurrentDatabase
        {
            get => (FaceDatabaseDescription)GetValue(CurrentDatabaseProperty);
            set => SetValue(CurrentDatabaseProperty, value);
        }

        public static readonly DependencyProperty DatabasesProperty = DependencyProperty.Register(
            nameof(Databases),
            typeof(IReadOnlyCollection<FaceDatabaseDescription>),
            typeof(VisitorReportSettings)
        );

        /// <summary>
        /// Index of the item chosen in the Step combo box, stored by OnStepChanged.
        /// GetVisitorReportSearchOptions casts it directly to SelectedTimeStep, so the combo
        /// position maps to the enum's underlying value, for example index 0 (Hour) to value 0.
        /// </summary>
        private int _timeIndex;

        /// <summary>
        /// The two collections are created here so that bindings, InitAges and ClearFacesFilters
        /// never meet null. The face context and channel tree still wait for Initialize.
        /// </summary>
        public VisitorReportSettings()
        {
            InitializeComponent();

            Groups = new ComboWithCheckBoxesItems<FaceGroupComboWithCheckBoxesVm>();
            Ages = new ComboWithCheckBoxesItems<ComboWithCheckBoxesItem>();

            ClearFacesFiltersCommand = new RelayCommand(ClearFacesFilters);
        }

        public bool IsLicenseError
        {
            get => (bool)GetValue(IsLicenseErrorProperty);
            set => SetValue(IsLicenseErrorProperty, value);
        }

        public DateTime FilterDateTimeLocalStart
        {
            get => (DateTime)GetValue(FilterDateTimeLocalStartProperty);
            set => SetValue(FilterDateTimeLocalStartProperty, value);
        }

        public DateTime FilterDateTimeLocalEnd
        {
            get => (DateTime)GetValue(FilterDateTimeLocalEndProperty);
            set => SetValue(FilterDateTimeLocalEndProperty, value);
        }

        public bool IsUseBackwardOrder
        {
            get => (bool)GetValue(IsUseBackwardOrderProperty);
            set => SetValue(IsUseBackwardOrderProperty, value);
        }

        /// <summary>
        /// Команда очистки установленных пользователем фильтров на лица.
        /// </summary>
        public ICommand ClearFacesFiltersCommand
        {
            get => (ICommand)GetValue(ClearFacesFiltersCommandProperty);
            set => SetValue(ClearFacesFiltersCommandProperty, value);
        }

        /// <summary>
        /// Флаг применения фильтров на лица.
        /// </summary>
        public bool IsAnyFacesFilterApplied
        {
            get => (bool)GetValue(IsAnyFacesFilterAppliedProperty);
            set => SetValue(IsAnyFacesFilterAppliedProperty, value);
        }

        /// <summary>
        /// Флаг применения фильтра по времени.
        /// </summary>
        public bool IsUseTimeFilter
        {
            get => (bool)GetValue(IsUseTimeFilterProperty);
            set => SetValue(IsUseTimeFilterProperty, value);
        }

        public ComboWithCheckBoxesItems<FaceGroupComboWithCheckBoxesVm> Groups
        {
            get => (ComboWithCheckBoxesItems<FaceGroupComboWithCheckBoxesVm>)GetValue(GroupsProperty);
            set => SetValue(GroupsProperty, value);
        }

        public ComboWithCheckBoxesItems<ComboWithCheckBoxesItem> Ages
        {
            get => (ComboWithCheckBoxesItems<ComboWithCheckBoxesItem>)GetValue(AgesProperty);
            set => SetValue(AgesProperty, value);
        }

        public string LastName
        {
            get => (string)GetValue(LastNameProperty);
            set => SetValue(LastNameProperty, value);
        }

        public string Patronymic
        {
            get => (string)GetValue(PatronymicProperty);
            set => SetValue(PatronymicProperty, value);
        }

        public string FirstName
        {
            get => (string)GetValue(FirstNameProperty);
            set => SetValue(FirstNameProperty, value);
        }

        /// <summary>
        /// Setting false through this property first resets every face filter through
        /// ClearFacesFilters. WPF bindings write the value with SetValue and skip this setter, so
        /// the reset happens only when code assigns the property.
        /// </summary>
        public bool OnlyIdentified
        {
            get => (bool)GetValue(OnlyIdentifiedProperty);
            set
            {
                if (!value)
                {
                    ClearFacesFilters(null);
                }

                SetValue(OnlyIdentifiedProperty, value);
            }
        }

        public bool IsDateTimeIntervalLessThanHour
        {
            get => (bool)GetValue(IsDateTimeIntervalLessThanHourProperty);
            set => SetValue(IsDateTimeIntervalLessThanHourProperty, value);
        }

        public IReadOnlyCollection<FaceDatabaseDescription> Databases
        {
            get => (IReadOnlyCollection<FaceDatabaseDescription>)GetValue(DatabasesProperty);
            set => SetValue(DatabasesProperty, value);
        }

        public Guid RequiredFaceId { get; set; }

        /// <summary>
        /// The order of steps matters. CurrentDatabase must be set before InitializeChannelTree,
        /// which compares channels against it. The tree must exist before InitDateTimeSelector,
        /// whose date assignments call UpdateStep and read the checked channels.
        /// </summary>
        public void Initialize(IFaceContext faceContext)
        {
            _faceContext = faceContext;

            InitGroups();
            InitAges();

            // When the face database closes, groups and ages are reloaded; see
            // OnFaceDatabaseClosed.
            faceContext.DatabasePresenter.FaceDatabaseClosed += OnFaceDatabaseClosed;

            _faceDatabaseDescriptionProvider = new FaceDatabaseDescriptionProvider(_faceContext.PluginToolSet);

            Databases = _faceDatabaseDescriptionProvider.GetAllDescriptions(_faceContext.AnalystId);
            // This assignment goes through PropertyChangedCallback, so it can raise ReportChanging
            // during initialisation.
            CurrentDatabase = _faceContext.DatabaseCache.FaceDatabaseDescription;

            InitializeChannelTree();

            InitDateTimeSelector();
            UpdateStep();

            // The time filter starts switched on, so the default one-day interval is used unless
            // the user turns it off.
            IsUseTimeFilter = true;
        }

        /// <summary>
        /// Succeeds only when at least one camera item is checked in the tree. Otherwise it returns
        /// false with a localized "no channels" message in the out exception.
        /// </summary>
        public bool IsSearchReady(out ReportBuildingException exception)
        {
            if (GetCheckedChannelsList().Count <= 0)
            {
                exception = new ReportBuildingException(LocalizationManager.Instance.Translate("GUI.Report.MessageNoChannels"));
                return false;
            }

            exception = null;
            return true;
        }

        private FaceDatabaseDescriptionProvider _faceDatabaseDescriptionProvider;

        /// <summary>
        /// A channel is kept only if the current analyst is attached to it and the provider maps it
        /// to a database equal to CurrentDatabase. For example, a channel attached to the analyst
        /// but mapped to another database is left out. Every kept channel starts checked, and the
        /// whole tree is expanded.
        /// </summary>
        public void InitializeChannelTree()
        {
            ISecObjectDescription rootSecObject = _faceContext.PluginToolSet.ConfigReader.RootSecObjectDescription;

            var allChannels = rootSecObject.GetAllChildrenChannelDescriptions();
            List<Guid> permittedChannels = new List<Guid>();
            foreach (var channel in allChannels)
            {
                if (!channel.AttachedAnalysts.Contains(_faceContext.AnalystId))
                {
                    continue;
                }

                Guid id = channel.Id;

                // The static Equals also treats a null description as equal to a null
                // CurrentDatabase, so that case still keeps the channel.
                if (!Equals(_faceDatabaseDescriptionProvider.GetDescription(_faceContext.AnalystId, id), CurrentDatabase))
                {
                    continue;
                }

                permittedChannels.Add(id);
            }

            _channelsTreeBuilder = new CheckableChannelTreeBuilder();
            _channelsTreeBuilder.BuildChannelsTree(ChannelsTree, rootSecObject, permittedChannels, true);
            _channelsTreeBuilder.SetCheckedChannelsByGuid(permittedChannels);

            ChannelsTree.ExpandAllTree(true);
        }

        public VisitorsReportSearchOptions GetSearchOptions()
        {
            var selectedChannels = GrubChannels();

            // Called before the date properties are read below.
            DateTimeIntervalSelector.UpdateTime();

            // The search asks for no event categories, initiators or extra ids. The face report
            // archive event is its only source.
            var eventTypes = SelectedItems<EventCategories>.CreateNothing();

            var requestedEventSources = SelectedItemsStrict<Guid>.CreateStrictSelective(new List<Guid> { FaceReportArchiveProvider.EventId });

            UnifiedLogEventsSearchParams unifiedLogEventsSearchOptions = new UnifiedLogEventsSearchParams(
                selectedChannels,
                eventTypes,
                requestedEventSources,
                IsUseTimeFilter ? FilterDateTimeLocalStart.ToUniversalTime() : DateTime.MinValue,
                IsUseTimeFilter ? FilterDateTimeLocalEnd.ToUniversalTime() : DateTime.UtcNow,
                SelectedItems<EventInitiatorTypes>.CreateNothing(),
                SelectedItems<Guid>.CreateNothing(),
                IsUseBackwardOrder
            );

            return GetVisitorReportSearchOptions(unifiedLogEventsSearchOptions);
        }

        /// <summary>
        /// Missing start or finish times fall back to the current UTC time, and an end in the
        /// future is clamped to now. For example, an end one day ahead becomes DateTime.UtcNow, so
        /// the report never covers time that has not yet happened.
        /// </summary>
        public VisitorsReportSearchOptions GetVisitorReportSearchOptions(UnifiedLogEventsSearchParams unifiedLogEventsSearchOptions)
        {
            var startTime = unifiedLogEventsSearchOptions.StartTime ?? DateTime.UtcNow;
            var endTime = unifiedLogEventsSearchOptions.FinishTime ?? DateTime.UtcNow;

            if (endTime > DateTime.UtcNow)
            {
                endTime = DateTime.UtcNow;
            }


            var checkedChannelsGuid = unifiedLogEventsSearchOptions.SelectedChannels.Items.ToList();
            var step = (SelectedTimeStep)_timeIndex;

            // Both boxes checked gives Both, and one box gives that gender. If neither is checked
            // the value stays Female, and OnUncheckedAnyGender keeps at least one box checked.
            var gender = SelectedGender.Female;
            if (CbMale.IsChecked == true && CbFemale.IsChecked == true)
            {
                gender = SelectedGender.Both;
            }
            else if (CbMale.IsChecked == true)
            {
                gender = SelectedGender.Male;
            }
            else if (CbFemale.IsChecked == true)
            {
                gender = SelectedGender.Female;
            }

            // Positions 0 to 3 depend on InitAges adding Young, Adult, MiddleAge and Old in that
            // order. Changing that order or count breaks this mapping.
            var ageLimits = new Dictionary<SelectedAgeRangeUpperValue, bool>
            {
                {SelectedAgeRangeUpperValue.Young, Ages[0].IsSelected},
                {SelectedAgeRangeUpperValue.Adult, Ages[1].IsSelected},
                {SelectedAgeRangeUpperValue.MiddleAged, Ages[2].IsSelected},
                {SelectedAgeRangeUpperValue.Senior, Ages[3].IsSelected}
            };

            // Treated as a flag set. Positive starts set and is removed only when CbPositive is
            // explicitly false, so an indeterminate box keeps it. Neutral and Negative are added
            // only when checked. For example, Positive off with Neutral and Negative on gives
            // Neutral | Negative.
            var emotion = SelectedEmotion.Positive;
            if (CbPositive.IsChecked == false)
            {
                emotion &= ~SelectedEmotion.Positive;
            }
            if (CbNeutral.IsChecked == true)
            {
                emotion |= SelectedEmotion.Neutral;
            }
            if (CbNegative.IsChecked == true)
            {
                emotion |= SelectedEmotion.Negative;
            }

            // Only selected groups are passed on, so an empty list results when the user picks
            // none.
            var groups = Groups.Where(group => group.IsSelected).Select(group => group.Group.Group).ToList();

            return new VisitorsReportSearchOptions(startTime, endTime, checkedChannelsGuid, step, ageLimits, gender, emotion, groups);
        }

        /// <summary>
        /// Validates the date pickers converted to UTC, together with the checked-camera count,
        /// regardless of IsUseTimeFilter. It returns true when the settings are invalid and passes
        /// the validator's message out.
        /// </summary>
        public bool AreInputParamsInvalid(out string errorMessage)
        {
            var start = FilterDateTimeLocalStart.ToUniversalTime();
            var end =FilterDateTimeLocalEnd.ToUniversalTime();
            var channelCount = GetCheckedChannelsList().Count;
            var validator = new VisitorReportSettingsValidator(start, end, channelCount);

            return validator.IsInvalidSettings(out errorMessage);
        }

        private static void OnDateTimeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as VisitorReportSettings)?.UpdateStep();
        }

        private void OnStepChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = (ComboBox)sender;
            // Stored here so UpdateStep and GetVisitorReportSearchOptions can use the choice.
            _timeIndex = comboBox.SelectedIndex;
        }

        #region Сборка выбранных пользователем каналов в набор идентификаторов для отправки запроса

        /// <summary>
        /// Only items whose TreeItemType is Camera add their description id, and other checked
        /// nodes of the tree are skipped.
        /// </summary>
        private List<Guid> GetCheckedChannelsList()
        {
            var treeViewModels = _channelsTreeBuilder.GetCheckedChannels();
            var resultList = new List<Guid>();
            foreach (var treeViewModel in treeViewModels)
            {
                if (treeViewModel.TreeItemType != TreeItemType.Camera)
                {
                    continue;
                }
                
                var channel = treeViewModel;
                resultList.Add(channel.Description.Id);
            }

            return resultList;
        }

        private SelectedItemsStrict<Guid> GrubChannels()
        {
            return SelectedItemsStrict<Guid>.CreateStrictSelective(GetCheckedChannelsList());
        }

        #endregion

        #region Assembling time

        private void InitDateTimeSelector()
        {
            // Sets the default interval to the 24 hours ending now. Each of the two assignments
            // fires OnDateTimeChanged and so UpdateStep.
            var now = DateTime.Now;
            FilterDateTimeLocalEnd = now;
            FilterDateTimeLocalStart = now.AddDays(-1);
        }

        #endregion

        #region Assembling faces filtering

        /// <summary>
        /// Returns the face filters to their unfiltered state: no groups selected, every age
        /// selected, and empty name fields. The command parameter is ignored.
        /// </summary>
        private void ClearFacesFilters(object o)
        {
            foreach (var group in Groups)
            {
                group.IsSelected = false;
            }

            foreach (var age in Ages)
            {
                // All ages selected means no age filter, and it also keeps OnAgeChanged's rule
                // that at least one age stays selected.
                age.IsSelected = true;
            }

            Patronymic = string.Empty;
            FirstName = string.Empty;
            LastName = string.Empty;

            IsAnyFacesFilterApplied = false;
        }

        /// <summary>
        /// Reloads groups and ages and resets the age selection to all four entries.
        /// </summary>
        private void OnFaceDatabaseClosed()
        {
            InitGroups();
            InitAges();
        }

        /// <summary>
        /// Runs as async void, so every exception is caught here and logged. A license failure also
        /// sets IsLicenseError. Groups is cleared only after the await completes, so the old
        /// entries stay visible until new data arrives, and stay as they are if loading fails.
        /// </summary>
        private async void InitGroups()
        {
            try
            {
                var fgClringGroups = await _faceContext.DatabaseCache.GetGroupsAsync();

                Groups.Clear();
                foreach (var group in fgClringGroups)
                {
                    // The group's integer colour is converted for display, and each group starts
                    // unselected.
                    Groups.Add(new FaceGroupComboWithCheckBoxesVm(group, false, FaceRecognition.Client.BrushColorIntConverterHelper.GetColorFromInt(group.Color)));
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

        private void InitAges()
        {
            foreach (var age in Ages)
            {
                // Handlers come off the old items before Clear, so items that have been removed no
                // longer call OnAgeChanged.
                age.StateChanged -= OnAgeChanged;
            }

            Ages.Clear();
            Ages.Add(new ComboWithCheckBoxesItem(Strings.FaceRecognitionPlugin.Reports.Young));
            Ages.Add(new ComboWithCheckBoxesItem(Strings.FaceRecognitionPlugin.Reports.Adult));
            Ages.Add(new ComboWithCheckBoxesItem(Strings.FaceRecognitionPlugin.Reports.MiddleAge));
            Ages.Add(new ComboWithCheckBoxesItem(Strings.FaceRecognitionPlugin.Reports.Old));

            foreach (var age in Ages)
            {
                // The handler is attached before selecting. OnAgeChanged returns at once for
                // selected items, so selecting all four triggers nothing.
                age.StateChanged += OnAgeChanged;
                age.IsSelected = true;
            }
        }

        /// <summary>
        /// Keeps at least one gender checked: unchecking the last box turns the other one on. For
        /// example, if only Male is checked and the user unchecks it, Female becomes checked.
        /// </summary>
        private void OnUncheckedAnyGender(object sender, RoutedEventArgs e)
        {
            if (CbMale.IsChecked != true &&
                CbFemale.IsChecked != true)
            {
                if (Equals(sender, CbMale))
                {
                    CbFemale.IsChecked = true;
                }
                else
                {
                    CbMale.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Keeps at least one emotion checked. If all three end up unchecked, unchecking Positive
        /// turns Neutral on, and unchecking Neutral or Negative turns Positive on.
        /// </summary>
        private void OnUncheckedAnyEmotion(object sender, RoutedEventArgs e)
        {
            if (CbPositive.IsChecked != true &&
                CbNeutral.IsChecked != true &&
                CbNegative.IsChecked != true)
            {
                if (Equals(sender, CbPositive))
                {
                    CbNeutral.IsChecked = true;
                }
                else
                {
                    CbPositive.IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds the step choices for the current interval. Hour is always offered, Day from one
        /// day, Week from seven days and Month from thirty days, compared in UTC. The earlier index
        /// is read before the list is cleared and restored only where it still fits. For example, a
        /// ten-day interval with Month previously chosen offers Hour, Day and Week, and the
        /// selection falls back to Hour.
        /// </summary>
        private void UpdateStep()
        {
            var timeIndex = Step.SelectedIndex;

            Step.Items.Clear();
            
            var start = FilterDateTimeLocalStart.ToUniversalTime();
            var end = FilterDateTimeLocalEnd.ToUniversalTime();
            // Reads the channel tree, so the builder must already exist whenever the dates change.
            var channelCount = GetCheckedChannelsList().Count;
            var isLimitByDay = end < start.AddDays(1);
            var isLimitByWeek = end < start.AddDays(7);
            var isLimitByMonth = end < start.AddDays(30);
            var validator = new VisitorReportSettingsValidator(start, end, channelCount);

            IsDateTimeIntervalLessThanHour = validator.IsSmallInterval();

            Step.Items.Add(Strings.GUI.Report.TimePreset.Hour);
            Step.SelectedIndex = 0;

            if (!isLimitByDay)
            {
                Step.Items.Add(Strings.GUI.Report.TimePreset.Day);
                if (timeIndex <= 1)
                {
                    Step.SelectedIndex = timeIndex;
                }
            }
            if (!isLimitByWeek)
            {
                Step.Items.Add(Strings.GUI.Report.TimePreset.Week);
                if (timeIndex <= 2)
                {
                    Step.SelectedIndex = timeIndex;
                }
            }
            if (!isLimitByMonth)
            {
                Step.Items.Add(Strings.GUI.Report.TimePreset.Mounth);
                // Month is the last entry, so any previous index up to 3 is valid here and is
                // restored without a check.
                Step.SelectedIndex = timeIndex;
            }
        }

        /// <summary>
        /// Stops the user from clearing every age. If a deselection leaves no age selected, the
        /// item that was just cleared is selected again.
        /// </summary>
        private void OnAgeChanged(ComboWithCheckBoxesItem s)
        {
            if (s.IsSelected)
                return;

            if (Ages.Count(age => age.IsSelected) < 1)
            {
                s.IsSelected = true;
            }
        }

        #endregion

        #region Export

        /// <summary>
        /// Only raises ReportExported, and the subscribers do the export.
        /// </summary>
        private void OnClickExportButton(object sender, RoutedEventArgs e)
        {
            ReportExported?.Invoke();
        }
        #endregion
    }
}
