/*
 * View model that keeps one editor view model per work-time zone in an observable list and
 * subscribes to each editor's delete, edit-mode and validity events. It keeps at most one editor
 * active at a time. It folds the editors' validity into AreAnyZoneInvalid and adds default-named
 * zones through a command. GetWorkTimeZones reads the zone models back in list order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Gardalor;
using Gardalor.GUI;
using FaceRecognition.Settings;
using GUISDK.Helpers;
using RelayCommand = GUISDK.Controls.RelayCommand;

namespace FaceRecognition.Client.Configurator
{
    /// <summary>
    /// Viewmodel of work time zones settings.
    /// </summary>
    internal class WorkTimeTrackingZonesSettingsVm : BaseViewModel
    {
        /// <summary>
        /// The description and plugin id are passed unchanged to every zone editor this view model
        /// creates.
        /// </summary>
        private readonly ISecObjectDescription _rootDescription;
        private readonly Guid _faceRecognitionPluginId;

        /// <summary>
        /// .ctor.
        /// </summary>
        /// <param name="workTimeZones"> Work time zones. </param>
        public WorkTimeTrackingZonesSettingsVm(IReadOnlyCollection<WorkTimeZone> workTimeZones,
            ISecObjectDescription rootDescription, Guid faceRecognitionPluginId)
        {
            WorkTimeZones = new ObservableCollection<WorkTimeTrackingZoneEditorVm>();
            _rootDescription = rootDescription;
            _faceRecognitionPluginId = faceRecognitionPluginId;
            AddWorkTimeZoneCommand = new RelayCommand(AddWorkTimeZone);

            // A null zone collection leaves the list empty.
            if (workTimeZones != null)
            {
                foreach (WorkTimeZone zone in workTimeZones)
                {
                    AddZone(zone);
                }
            }
        }

        /// <summary>
        /// Add work time zone command.
        /// </summary>
        public ICommand AddWorkTimeZoneCommand { get; }

        /// <summary>
        /// Work time zones.
        /// </summary>
        public ObservableCollection<WorkTimeTrackingZoneEditorVm> WorkTimeZones
        {
            get => NotifyPropertyGet(() => WorkTimeZones);
            set => NotifyPropertySet(() => WorkTimeZones, value);
        }

        /// <summary>
        /// Zone which is currently in edit mode.
        /// </summary>
        public WorkTimeTrackingZoneEditorVm SelectedZone
        {
            get => NotifyPropertyGet(() => SelectedZone);
            set => NotifyPropertySet(() => SelectedZone, value);
        }

        /// <summary>
        /// Is in the zone editor mode.
        /// </summary>
        public bool IsInZoneEditMode
        {
            get => NotifyPropertyGet(() => IsInZoneEditMode);
            set => NotifyPropertySet(() => IsInZoneEditMode, value);
        }

        public bool AreAnyZoneInvalid
        {
            get => NotifyPropertyGet(() => AreAnyZoneInvalid);
            set => NotifyPropertySet(() => AreAnyZoneInvalid, value);
        }

        /// <summary>
        /// Get work time zones.
        /// </summary>
        /// <returns> Work time zones. </returns>
        public List<WorkTimeZone> GetWorkTimeZones()
        {
            // Each entry yields the zone model held by its editor, in display order.
            return WorkTimeZones.Select(z => z.WorkTimeZone).ToList();
        }

        private void DeleteWorkTimeZone(WorkTimeTrackingZoneEditorVm zoneEditorVm)
        {
            // Handlers are removed before removal so a deleted editor can no longer raise events
            // here or stay reachable through them.
            zoneEditorVm.ZoneDeleting -= DeleteWorkTimeZone;
            zoneEditorVm.EditModeChanging -= OnEditModeChanging;
            zoneEditorVm.IsZoneValidStateChanged -= ValidateZones;
            WorkTimeZones.Remove(zoneEditorVm);
            // The flag is recomputed because the removed zone may have been the only invalid one.
            ValidateZones();
        }

        private void OnEditModeChanging(WorkTimeTrackingZoneEditorVm zoneEditorVm)
        {
            // Turning off every other editor keeps at most one in edit mode.
            foreach (var zone in WorkTimeZones)
            {
                if (zone != zoneEditorVm)
                {
                    zone.IsEditorActive = false;
                }
            }

            // The mode flag follows the editor that raised the event, and SelectedZone is set even
            // when that editor is switching off.
            IsInZoneEditMode = zoneEditorVm.IsEditorActive;
            SelectedZone = zoneEditorVm;
        }

        private void AddZone(WorkTimeZone zone)
        {
            var workTimeZoneEditorVm = new WorkTimeTrackingZoneEditorVm(zone, _rootDescription, _faceRecognitionPluginId);
            workTimeZoneEditorVm.ZoneDeleting += DeleteWorkTimeZone;
            workTimeZoneEditorVm.EditModeChanging += OnEditModeChanging;
            workTimeZoneEditorVm.IsZoneValidStateChanged += ValidateZones;
            // OR-assignment can only raise the flag. Adding an invalid zone then a valid one gives
            // false|true, which is true, then true|false, which stays true, so loading needs no
            // full revalidation.
            AreAnyZoneInvalid |= workTimeZoneEditorVm.IsZoneInvalid;
            WorkTimeZones.Add(workTimeZoneEditorVm);
        }

        private void ValidateZones()
        {
            // The flag is an OR over all editors, and an empty list gives false.
            AreAnyZoneInvalid = WorkTimeZones.Aggregate(false, (current, zone) => current | zone.IsZoneInvalid);
        }

        private void AddWorkTimeZone(object o)
        {
            var militaryTime = new List<Guid>();
            // The default name uses count plus one: with two zones it formats 3. Names are not
            // checked for uniqueness, so after deleting one of three zones the next new zone is
            // numbered 3 again.
            var zone = new WorkTimeZone(militaryTime, militaryTime)
            {
                Name = string.Format(Localization.Strings.Configurator.ChannelSettingsEditor.ZoneDefaultName, WorkTimeZones.Count + 1)
            };

            AddZone(zone);
        }
    }
}
