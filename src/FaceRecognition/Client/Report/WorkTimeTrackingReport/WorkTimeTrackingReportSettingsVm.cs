/*
 * Backs the settings of a work-time tracking report: a date range, group and zone check lists, a
 * name filter, interval bounds and the chosen face database. The constructor fills the zones from
 * its argument and starts an asynchronous group load. It reloads the groups whenever the database
 * presenter reports the face database closed. Callers check IsSearchReady, then read
 * GetSearchOptions and GetChannels. Export requests and database changes reach the owner only
 * through the ReportExporting and ReportChanging events.
 */
using Gardalor;
using Gardalor.GUI;
using FaceRecognition.Client.Common;
using FaceRecognition.Client.FaceDatabase;
using FaceRecognition.Common;
using FaceRecognition.Settings;
using GUISDK;
using FaceVACSPlugin.GUI;
using GUISDK.Helpers;
using GUISDK.Controls;
using GUISDK.Reports;
using Localization;
using Localization.Strings;
using Strings = Localization.Strings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace FaceRecognition.Client.Report.WorkTimeTrackingReport
{
    internal class WorkTimeTrackingReportSettingsVm : BaseViewModel
    {
        private  readonly IFaceContext _faceContext;
        /// <summary>
        /// Created in the constructor after the first group load has started; GetChannels uses it
        /// to find each channel's database.
        /// </summary>
        private  FaceDatabaseDescriptionProvider _faceDatabaseDescriptionProvider;
        public WorkTimeTrackingReportSettingsVm(IFaceContext faceContext, IEnumerable<WorkTimeZone> workTimeZones)
        {
            _faceContext = faceContext;

            // The default range is the day ending at construction time; the two separate
            // DateTime.Now reads may differ by a few ticks.
            FilterDateTimeLocalStart = DateTime.Now.AddDays(-1);
            FilterDateTimeLocalEnd = DateTime.Now;
            Groups = new ComboWithCheckBoxesItems<FaceGroupComboWithCheckBoxesVm>();
            WorkTimeZones = new ComboWithCheckBoxesItems<WorkTimeZoneComboItemVm>();
            ClearFacesFiltersCommand = new RelayCommand(ClearFacesFilters);
            // The command parameter is ignored, and with no subscriber the command does nothing.
            ExportCommand = new RelayCommand(o => ReportExporting?.Invoke());

            foreach (var ztz in workTimeZones)
            {
                // Every zone starts unchecked, so IsSearchReady fails until at least one zone is
                // checked.
                WorkTimeZones.Add(new WorkTimeZoneComboItemVm(ztz, false));
            }

            // Each close runs InitGroups again, which clears and refills Groups from the database
            // cache.
            faceContext.DatabasePresenter.FaceDatabaseClosed += InitGroups;

            // Not awaited: InitGroups is async void, so the constructor continues while groups
            // load, and Groups may still be empty right after construction.
            InitGroups();

            // Set explicitly because the interval setters, which otherwise keep this flag current,
            // have not run yet.
            AreIntervalsValid = true;

            _faceDatabaseDescriptionProvider = new FaceDatabaseDescriptionProvider(_faceContext.PluginToolSet);

            Databases = _faceDatabaseDescriptionProvider.GetAllDescriptions(_faceContext.AnalystId);
            // Calls NotifyPropertySet directly instead of the CurrentDatabase setter, so
            // ReportChanging is not raised during construction.
            NotifyPropertySet(() => CurrentDatabase, _faceContext.DatabaseCache.FaceDatabaseDescription);
        }

        public event Action ReportExporting;
        public event Action ReportChanging;

        public ICommand ClearFacesFiltersCommand { get; }
        public ICommand ExportCommand { get; }

        public bool IsLicenseError
        {
            get => NotifyPropertyGet(() => IsLicenseError);
            set => NotifyPropertySet(() => IsLicenseError, value);
        }

        public DateTime FilterDateTimeLocalStart
        {
            get => NotifyPropertyGet(() => FilterDateTimeLocalStart);
            set => NotifyPropertySet(() => FilterDateTimeLocalStart, value);
        }

        public DateTime FilterDateTimeLocalEnd
        {
            get => NotifyPropertyGet(() => FilterDateTimeLocalEnd);
            set => NotifyPropertySet(() => FilterDateTimeLocalEnd, value);
        }

        public DateTime TimeSelectorFrom
        {
            get => NotifyPropertyGet(() => TimeSelectorFrom);
            set => NotifyPropertySet(() => TimeSelectorFrom, value);
        }
        public DateTime TimeSelectorTo
        {
            get => NotifyPropertyGet(() => TimeSelectorTo);
            set => NotifyPropertySet(() => TimeSelectorTo, value);
        }

        public TimeSpan MinInterval
        {
            get => NotifyPropertyGet(() => MinInterval);
            set
            {
                NotifyPropertySet(() => MinInterval, value);
                // Recomputed when either bound changes: Min 8h and Max 6h gives false, and raising
                // Max to 8h gives true again, since equal bounds are allowed.
                AreIntervalsValid = MaxInterval >= MinInterval;
            }
        }

        public TimeSpan MaxInterval {
            get => NotifyPropertyGet(() => MaxInterval);
            set
            {
                NotifyPropertySet(() => MaxInterval, value);
                AreIntervalsValid = MaxInterval >= MinInterval;
            }
        }

        public bool AreIntervalsValid
        {
            get => NotifyPropertyGet(() => AreIntervalsValid);
            set => NotifyPropertySet(() => AreIntervalsValid, value);
        }

        public bool IsOnlyViolations
        {
            get => NotifyPropertyGet(() => IsOnlyViolations);
            set => NotifyPropertySet(() => IsOnlyViolations, value);
        }

        public ComboWithCheckBoxesItems<FaceGroupComboWithCheckBoxesVm> Groups
        {
            get => NotifyPropertyGet(() => Groups);
            set => NotifyPropertySet(() => Groups, value);
        }

        public ComboWithCheckBoxesItems<WorkTimeZoneComboItemVm> WorkTimeZones
        {
            get => NotifyPropertyGet(() => WorkTimeZones);
            set => NotifyPropertySet(() => WorkTimeZones, value);
        }

        public bool IsReportCreated
        {
            get => NotifyPropertyGet(() => IsReportCreated);
            set => NotifyPropertySet(() => IsReportCreated, value);
        }

        public WorkTimeZoneComboItemVm SelectedItem
        {
            get => NotifyPropertyGet(() => SelectedItem);
            set
            {
                // Unmarks the old item before storing the new one. IsSelected is the same flag
                // that GetSearchOptions and IsSearchReady read, so choosing an item also checks
                // its zone. Setting null only unmarks the old item.
                if (SelectedItem != null) SelectedItem.IsSelected = false;
                NotifyPropertySet(() => SelectedItem, value);
                if (SelectedItem != null) SelectedItem.IsSelected = true;
            }
        }

        public string Name
        {
            get => NotifyPropertyGet(() => Name);
            set => NotifyPropertySet(() => Name, value);
        }

        public bool IsAnyFacesFilterApplied
        {
            get => NotifyPropertyGet(() => IsAnyFacesFilterApplied);
            set => NotifyPropertySet(() => IsAnyFacesFilterApplied, value);
        }

        public FaceDatabaseDescription CurrentDatabase
        {
            get => NotifyPropertyGet(() => CurrentDatabase);
            set
            {
                NotifyPropertySet(() => CurrentDatabase, value);
                // Raised on every set, after the value is stored, whether or not the value
                // differs.
                ReportChanging?.Invoke();
            }
        }

        public IReadOnlyCollection<FaceDatabaseDescription> Databases
        {
            get => NotifyPropertyGet(() => Databases);
            set => NotifyPropertySet(() => Databases, value);
        }

        public WorkTimeReportFilterParams GetSearchOptions()
        {
            // Left as a deferred query, unlike the group ids below, which are materialized with
            // ToList.
            var zones = WorkTimeZones.Where(z => z.IsSelected).Select(z => z.WorkTimeZone);
            var name = Name?.ToLower() ?? string.Empty;

            return new WorkTimeReportFilterParams(Groups.Where(a => a.IsSelected).Select(a => a.Group.Id).ToList(),
                name, zones, FilterDateTimeLocalStart, FilterDateTimeLocalEnd);
        }

        public bool IsSearchReady(out ReportBuildingException exception)
        {
            // The zone check runs first, so with no zones checked and invalid intervals only the
            // zone message is returned. An empty zone list also fails, because All is true for no
            // items.
            if (WorkTimeZones.All(z => !z.IsSelected))
            {
                exception = new ReportBuildingException(Strings.Plugins.WorkTimeTracking.MessageNoZones);
                return false;
            }
            if (!AreIntervalsValid)
            {
                exception = new ReportBuildingException(Strings.Plugins.WorkTimeTracking.IntervalsAreInvalid);
                return false;
            }
            exception = null;
            return true;
        }

        public IEnumerable<IChannelDescription> GetChannels()
        {
            // Keeps the channels whose provider-reported database for the current analyst equals
            // CurrentDatabase under static Equals, so a null CurrentDatabase matches only channels
            // with a null description. The Where filter stays deferred and runs again on each
            // enumeration.
            return _faceContext.PluginToolSet.ConfigReader.GetChannels().ToList().Where(
                channel => Equals(_faceDatabaseDescriptionProvider.GetDescription(_faceContext.AnalystId, channel.Id),
                    CurrentDatabase));
        }

        private void ClearFacesFilters(object o)
        {
            foreach (FaceGroupComboWithCheckBoxesVm item in Groups)
            {
                item.IsSelected = false;
            }

            foreach (WorkTimeZoneComboItemVm item in WorkTimeZones)
            {
                item.IsSelected = false;
            }

            // The loop above has already unchecked the old selection; dates, intervals and the
            // violations flag are not reset.
            SelectedItem = null;
            Name = string.Empty;
            IsAnyFacesFilterApplied = false;
        }

        private async void InitGroups()
        {
            try
            {
                var groups = await _faceContext.DatabaseCache.GetGroupsAsync();

                // Cleared only after the await succeeds, so a failed load keeps the previous
                // groups. On a reload, earlier checks are lost because each new item starts
                // unchecked.
                Groups.Clear();
                foreach (var group in groups)
                {
                    var @new = new FaceGroupComboWithCheckBoxesVm(group, false, FaceRecognition.Client.BrushColorIntConverterHelper.GetColorFromInt(group.Color));
                    Groups.Add(@new);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, because an exception escaping async void
                // would not be observed by any caller.
                LogManager.LogException(ex, "Error while initializing groups");
            }
        }
    }
}
