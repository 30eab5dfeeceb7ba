/*
 * Backs the scheduled report settings editor with two checkbox lists, one of car groups and one of
 * directions. Initialize must run first: it stores the analyst id and car context, then fills the
 * group list from the client cache and the direction list from every enum value, checking the
 * entries found in the saved settings. GetReportSettings reads the checked entries back into a new
 * settings object. ValidationMessage holds an error text when groups could not be loaded and is
 * empty after a successful load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Core.Events;
using GUISDK;
using FaceVACSPlugin.GUI;
using GUISDK.Helpers;
using Localization;
using Strings = Localization.Strings;
using PlateRecognition.Client.CarDatabase;
using PlateRecognition.Client.Common;
using PlateRecognition.Client.Report;
using PlateRecognition.Common;

namespace PlateRecognition.Client.Configurator.ScheduledReports
{
    internal sealed class ScheduledReportSettingsEditorVm : BaseViewModel
    {
        /// <summary>
        /// Both fields are set only by Initialize and are read while the group list is built.
        /// </summary>
        private ICarContext _carContext;
        private Guid _analystId;

        public ScheduledReportSettingsEditorVm()
        {
            // Only FilterGroups gets an empty list here; FilterDirections stays null until
            // Initialize fills it, so GetReportSettings needs Initialize to have run.
            FilterGroups = new ComboWithCheckBoxesItems<CarGroupComboWithCheckBoxesVm>();
        }

        public ComboWithCheckBoxesItems<CarGroupComboWithCheckBoxesVm> FilterGroups
        {
            get { return NotifyPropertyGet(() => FilterGroups); }
            set { NotifyPropertySet(() => FilterGroups, value); }
        }

        public ComboWithCheckBoxesItems<CarDirectionComboWithCheckBoxesVm> FilterDirections
        {
            get { return NotifyPropertyGet(() => FilterDirections); }
            set { NotifyPropertySet(() => FilterDirections, value); }
        }

        public string ValidationMessage
        {
            get { return NotifyPropertyGet(() => ValidationMessage); }
            private set { NotifyPropertySet(() => ValidationMessage, value); }
        }

        /// <summary>
        /// Lists every value of the enum on each read, so the direction list gets one entry per
        /// value, whatever was saved.
        /// </summary>
        public IEnumerable<Directions> Directions { get { return Enum.GetValues(typeof(Directions)).Cast<Directions>(); } }


        public void Initialize(Guid analystId, ICarContext carContext, PlateScheduledReportSettings autoNumbersReportSettings)
        {
            _analystId = analystId;
            _carContext = carContext;
            InitializeGroups(autoNumbersReportSettings.Groups);
            InitializeDirections(autoNumbersReportSettings.DirectionForPlateNumbers);
        }

        public PlateScheduledReportSettings GetReportSettings()
        {
            List<CarGroup> groups = new List<CarGroup>();
            // Only checked entries are kept, in list order; with nothing checked the settings hold
            // empty lists.
            foreach (CarGroupComboWithCheckBoxesVm item in FilterGroups)
            {
                if (item.IsSelected)
                {
                    groups.Add(item.GroupVm.CarGroup);
                }
            }

            List<Directions> directions = new List<Directions>();
            foreach (CarDirectionComboWithCheckBoxesVm item in FilterDirections)
            {
                if (item.IsSelected)
                {
                    // The item view model stores the direction as an int, so it is cast back to
                    // the enum here.
                    directions.Add((Directions)item.Direction);
                }
            }

            return new PlateScheduledReportSettings(groups, directions);
        }

        /// <summary>
        /// Compares the id with two fixed ids and returns the matching localized plugin name, or a
        /// fixed English text for any other id.
        /// </summary>
        private static string GetPluginNameById(Guid id)
        {
            if (id == new Guid(@"B102C212-4E53-3BA0-83A3-E761274BCBA9"))
            {
                return Strings.AutoVPRSPlugin.VitPluginName;
            }

            if (id == new Guid(@"5E779E1C-6AC9-4561-A004-1F4B11760B31"))
            {
                return Strings.AutoVPRSPlugin.LannoniaPluginName;
            }

            return "Unknown plugin";
        }

        private void InitializeGroups(IReadOnlyCollection<CarGroup> groups)
        {
            try
            {
                var comboWithCheckBoxesVm = new ComboWithCheckBoxesItems<CarGroupComboWithCheckBoxesVm>();
                // If the cache is still loading, FilterGroups holds the saved groups, all checked,
                // and a message naming the plugin is shown.
                if (!_carContext.ClientCache.CacheLoadingCompleted)
                {
                    foreach (CarGroup carGroup in groups)
                    {
                        comboWithCheckBoxesVm.Add(new CarGroupComboWithCheckBoxesVm(carGroup, true, BrushColorIntConverterHelper.GetColorFromInt(carGroup.Color)));
                    }

                    FilterGroups = comboWithCheckBoxesVm;
                    string pluginName = GetPluginNameById(_analystId);
                    ValidationMessage = string.Format(Strings.FaceRecognitionPlugin.Reports.ScheduledReportGroupsError, pluginName);
                    return;
                }

                // GetGroupsAsync runs on the thread pool and Result blocks until it finishes; an
                // exception from the task surfaces wrapped in an AggregateException and is caught
                // below. A cached group is checked when a saved group has the same Id, so saved
                // groups missing from the cache are dropped.
                foreach (var carGroup in Task.Run(() => _carContext.ClientCache.GetGroupsAsync()).Result)
                {
                    bool isSelected = groups.Any(group => carGroup.Id == group.Id);
                    var carGroupVm = new CarGroupComboWithCheckBoxesVm(carGroup, isSelected, BrushColorIntConverterHelper.GetColorFromInt(carGroup.Color));
                    comboWithCheckBoxesVm.Add(carGroupVm);
                }

                FilterGroups = comboWithCheckBoxesVm;
                // An empty message signals that the groups loaded; both failure paths set the
                // formatted error text instead.
                ValidationMessage = string.Empty;
            }
            catch (Exception)
            {
                // On failure FilterGroups keeps the list it held before, which on a first call is
                // the empty one from the constructor, and only the message changes.
                string pluginName =  GetPluginNameById(_analystId);
                ValidationMessage = string.Format(Strings.FaceRecognitionPlugin.Reports.ScheduledReportGroupsError, pluginName);
            }
        }

        private void InitializeDirections(IEnumerable<Directions> directions)
        {
            try
            {
                var comboWithCheckBoxesVm = new ComboWithCheckBoxesItems<CarDirectionComboWithCheckBoxesVm>();
                // The input is enumerated once into a list, so Contains does not re-enumerate a
                // lazy sequence for every enum value; a null input makes ToList throw, and that
                // exception is only logged.
                IList<Directions> list = directions as IList<Directions> ?? directions.ToList();
                foreach (var direction in Directions)
                {
                    Boolean isSelected = list.Contains(direction);
                    var selectable = new CarDirectionComboWithCheckBoxesVm((int)direction)
                    {
                        IsSelected = isSelected
                    };
                    comboWithCheckBoxesVm.Add(selectable);
                }

                FilterDirections = comboWithCheckBoxesVm;
            }
            catch (Exception ex)
            {
                // A failure is logged and FilterDirections is left as it was, which is null when
                // Initialize runs on a new instance.
                PlateRecognitionCommon.Logger.LogException(ex, "ReportSettings-InitDirections");
            }
        }
    }
}
