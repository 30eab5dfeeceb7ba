/*
 * Backs the editor for a scheduled plate report: it builds check-box lists of car groups, parking
 * zones and directions, loads them from saved PlateScheduledReportSettings, and builds new
 * settings from the current selection. The constructor creates the zone list from the given zones
 * and wires each zone's StateChanged to Validate. Initialize must then run before
 * GetReportSettings, since it sets the car context, the saved channel ids and the groups and
 * directions lists. Changing the content type re-validates the zone selection and raises
 * SelectedScheduledReportContentTypeChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Core.Events;
using GUISDK;
using GUISDK.Helpers;
using FaceVACSPlugin.GUI;
using Localization.Strings;
using PlateRecognition.Client.CarDatabase;
using PlateRecognition.Client.Common;
using PlateRecognition.Client.Report;
using PlateRecognition.Client.Report.Parking.Common;
using PlateRecognition.Common;
using PlateRecognition.Report.Parking.Counting;
using PlateRecognition.Settings;

namespace PlateRecognition.Client.Configurator.ScheduledReports
{
    internal sealed class ScheduledReportSettingsEditorVm : BaseViewModel
    {
        private ICarContext _carContext;
        private Guid _analystId;
        /// <summary>
        /// Channel ids from the loaded settings, passed back unchanged when the report is about
        /// plate numbers.
        /// </summary>
        private List<Guid> _oldChannels;
        public event Action SelectedScheduledReportContentTypeChanged;
        public ScheduledReportSettingsEditorVm(IEnumerable<ParkingZoneSettings> parkingZones)
        {
            FilterGroups = new ComboWithCheckBoxesItems<CarGroupComboWithCheckBoxesVm>();
            ParkingZones = new ComboWithCheckBoxesItems<ParkingZoneComboWithCheckBoxesVm>();
            foreach (ParkingZoneSettings item in parkingZones)
            {
                // Zones start unchecked; InitializeParkingZones later checks the saved ones.
                ParkingZoneComboWithCheckBoxesVm zone = new ParkingZoneComboWithCheckBoxesVm(item, false);
                zone.StateChanged += this.Validate;
                ParkingZones.Add(zone);
            }

            // Defaults that Initialize overrides; this setter already runs Validate and raises the
            // change event.
            SelectedScheduledReportContentType = ScheduledReportContentType.PlateNumbers;
            SelectedChartStep = ChartStep.Hour;
        }

        public ComboWithCheckBoxesItems<CarGroupComboWithCheckBoxesVm> FilterGroups
        {
            get { return NotifyPropertyGet(() => FilterGroups); }
            private set { NotifyPropertySet(() => FilterGroups, value); }
        }

        public ComboWithCheckBoxesItems<ParkingZoneComboWithCheckBoxesVm> ParkingZones
        {
            get { return NotifyPropertyGet(() => ParkingZones); }
            private set { NotifyPropertySet(() => ParkingZones, value); }
        }
        public ComboWithCheckBoxesItems<CarDirectionComboWithCheckBoxesVm> FilterDirections
        {
            get { return NotifyPropertyGet(() => FilterDirections); }
            private set { NotifyPropertySet(() => FilterDirections, value); }
        }

        public ChartStep SelectedChartStep
        {
            get { return NotifyPropertyGet(() => SelectedChartStep); }
            set { NotifyPropertySet(() => SelectedChartStep, value); }
        }

        public string ValidationMessage
        {
            get { return NotifyPropertyGet(() => ValidationMessage); }
            private set { NotifyPropertySet(() => ValidationMessage, value); }
        }

        public ScheduledReportContentType SelectedScheduledReportContentType
        {
            get { return NotifyPropertyGet(() => SelectedScheduledReportContentType); }
            set
            {
                // Validation runs before the event, so handlers see the zone error state that
                // matches the new type.
                NotifyPropertySet(() => SelectedScheduledReportContentType, value);
                Validate();
                SelectedScheduledReportContentTypeChanged?.Invoke();
            }
        }

        /// <summary>
        /// Every value of the Directions enum, in ascending order of underlying value;
        /// InitializeDirections makes one check box per value.
        /// </summary>
        public IEnumerable<Directions> Directions => Enum.GetValues(typeof(Directions))
            .Cast<Directions>();

        /// <summary>
        /// Stores the analyst id and car context used by InitializeGroups, so they are assigned
        /// before it runs.
        /// </summary>
        public void Initialize(Guid analystId, ICarContext carContext, PlateScheduledReportSettings autoNumbersReportSettings)
        {
            _analystId = analystId;
            _carContext = carContext;
            _oldChannels = autoNumbersReportSettings.ChannelIds;
            this.SelectedChartStep = autoNumbersReportSettings.ChartStep;
            // Runs before the zones are checked, so the validation it triggers sees no selected
            // zones yet.
            InitializeType(autoNumbersReportSettings.ScheduledReportContentType);
            InitializeGroups(autoNumbersReportSettings.Groups);
            this.InitializeParkingZones(autoNumbersReportSettings.ParkingIds);
            this.InitializeDirections(autoNumbersReportSettings.DirectionForPlateNumbers);
        }
        /// <summary>
        /// Collects checked groups and directions and, for types other than PlateNumbers, the
        /// checked zone ids and the distinct union of their channels. Example: checked zones with
        /// channels {1,2} and {2,3} give channels {1,2,3}; for PlateNumbers the zone list is empty
        /// and the saved channel ids are reused.
        /// </summary>
        public PlateScheduledReportSettings GetReportSettings()
        {
            var groups = new List<CarGroup>();
            foreach (var carGroup in FilterGroups)
            {
                if (carGroup.IsSelected)
                {
                    groups.Add(carGroup.GroupVm.CarGroup);
                }
            }

            var directions = new List<Directions>();
            foreach (var carDirection in FilterDirections)
            {
                if (carDirection.IsSelected)
                {
                    // Each direction check box holds the enum value as an int, cast back here.
                    directions.Add((Directions)carDirection.Direction);
                }
            }

            var parkingIds =
                this.SelectedScheduledReportContentType != ScheduledReportContentType.PlateNumbers ?
                    ParkingZones.Where(z => z.IsSelected).Select(z => z.Zone.ZoneId).ToList() 
                    : new List<Guid>();
            var channelIds =
                this.SelectedScheduledReportContentType != ScheduledReportContentType.PlateNumbers ?
                    ParkingZones.Where(z => z.IsSelected).SelectMany(z => z.Zone.AllChannels).Distinct().ToList()
                    : this._oldChannels;

            var reportSettings = new PlateScheduledReportSettings(groups, directions, this.SelectedScheduledReportContentType) { ChartStep = this.SelectedChartStep, ParkingIds = parkingIds, ChannelIds = channelIds };
            return reportSettings;
        }

        /// <summary>
        /// Maps two fixed analyst ids to localized plugin names for the groups error message; any
        /// other id yields a fixed English fallback.
        /// </summary>
        private static string GetPluginNameById(Guid id)
        {
            if (id == Guid.Parse("B102C212-4E53-3BA0-83A3-E761274BCBA9"))
            {
                return Localization.Strings.AutoVPRSPlugin.VitPluginName;
            }

            if (id == Guid.Parse("5E779E1C-6AC9-4561-A004-1F4B11760B31"))
            {
                return Localization.Strings.AutoVPRSPlugin.LannoniaPluginName;
            }

            return "Unknown plugin";
        }

        private void InitializeType(ScheduledReportContentType type)
        {
            this.SelectedScheduledReportContentType = type;
        }

        private void InitializeParkingZones(IReadOnlyList<Guid> parkingIds)
        {
            // Saved ids with no matching zone in the constructor's list are ignored.
            foreach (var zoneVm in ParkingZones.Where(z => parkingIds.Contains(z.Zone.ZoneId)))
            {
                zoneVm.IsSelected = true;
            }
        }

        /// <summary>
        /// If the cache has not finished loading, FilterGroups holds the saved groups, all checked,
        /// and the message is set.
        /// </summary>
        private void InitializeGroups(IReadOnlyCollection<CarGroup> groups)
        {
            try
            {
                var filterGroupsVms = new ComboWithCheckBoxesItems<CarGroupComboWithCheckBoxesVm>();
                if (!_carContext.ClientCache.CacheLoadingCompleted)
                {
                    foreach (CarGroup carGroup in groups)
                    {
                        filterGroupsVms.Add(new CarGroupComboWithCheckBoxesVm(carGroup, true, BrushColorIntConverterHelper.GetColorFromInt(carGroup.Color)));
                    }

                    FilterGroups = filterGroupsVms;
                    string name = GetPluginNameById(_analystId);
                    ValidationMessage = string.Format(Localization.Strings.FaceRecognitionPlugin.Reports.ScheduledReportGroupsError, name);
                    return;
                }

                // Blocks the calling thread until the cache returns all groups; a failure surfaces
                // from Result as an AggregateException and lands in the catch below.
                var carsGroups = Task.Run(() => this._carContext.ClientCache.GetGroupsAsync()).Result;

                foreach (CarGroup carGroup in carsGroups)
                {
                    // A cached group is checked when a saved group has the same Id; saved groups
                    // absent from the cache are dropped from the list.
                    var check = groups.Any(group => carGroup.Id == group.Id);

                    var groupVm = new CarGroupComboWithCheckBoxesVm(carGroup, check, BrushColorIntConverterHelper.GetColorFromInt(carGroup.Color));
                    filterGroupsVms.Add(groupVm);
                }

                FilterGroups = filterGroupsVms;
                // An empty message clears any earlier groups error.
                ValidationMessage = string.Empty;
            }
            catch (Exception)
            {
                // On failure FilterGroups keeps its previous value, which is the empty list from
                // the constructor on the first call.
                string name = GetPluginNameById(_analystId);
                ValidationMessage = string.Format(Localization.Strings.FaceRecognitionPlugin.Reports.ScheduledReportGroupsError, name);
            }
        }

        private void InitializeDirections(IEnumerable<Directions> directions)
        {
            try
            {
                var filterDirectionsVms = new ComboWithCheckBoxesItems<CarDirectionComboWithCheckBoxesVm>();
                // Materializes the input once so each Contains call below does not re-enumerate
                // it.
                var directionsList = directions as IList<Directions> ?? directions.ToList();
                foreach (var direction in Directions)
                {
                    var check = directionsList.Contains(direction);

                    var groupVm = new CarDirectionComboWithCheckBoxesVm((int)direction) { IsSelected = check };
                    filterDirectionsVms.Add(groupVm);
                }

                FilterDirections = filterDirectionsVms;
            }
            catch (Exception e)
            {
                // Errors are logged and FilterDirections keeps its previous value, which stays
                // null if this was the first call.
                PlateRecognitionCommon.Logger.LogException(e, "ReportSettings-InitDirections");
            }
        }

        /// <summary>
        /// The parameter lets this method subscribe to each zone's StateChanged. Zones are invalid
        /// only when the type is not PlateNumbers and no zone is checked; a plate-number report
        /// needs no zones.
        /// </summary>
        private void Validate(ComboWithCheckBoxesItem obj = null)
        {
            if (this.SelectedScheduledReportContentType == ScheduledReportContentType.PlateNumbers || ParkingZones.Any(z => z.IsSelected))
            {
                MarkPropertyValid(() => ParkingZones);
            }
            else
            {
                MarkPropertyInvalid(() => ParkingZones);
            }
        }
    }
}
