/*
 * Holds the editor view models for all counting zones of a configuration and keeps their shared
 * state: which editor is selected, whether any is in edit mode, and whether any zone is invalid.
 * Each editor created by AddZone is wired to three handlers, and DeleteWorkTimeZone unwires them
 * before removal. GetWorkTimeZones returns the same PeopleCountingZone objects the editors modify,
 * so it reflects all edits made so far.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.GUI;
using GUISDK.Helpers;
using GUISDK.Controls;
using static Localization.Strings.Configurator;

namespace PeopleCounting.Client.GUI.Configurator.CountingZones
{
    internal class PeopleCountingZonesSettingsVm : BaseViewModel
    {
        #region Public properties

        public ICommand                                      AddWorkTimeZoneCommand                { get; }
        public ObservableCollection<PeopleCountingZoneEditorVm>  CountingZones                         { get => NotifyPropertyGet(() => CountingZones);
            set => NotifyPropertySet(() => CountingZones, value);
        }

        public PeopleCountingZoneEditorVm SelectedZone
        {
            get => NotifyPropertyGet(() => SelectedZone);
            set => NotifyPropertySet(() => SelectedZone, value);
        }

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

        #endregion Public properties

        private readonly ISecObjectDescription _rootDescription;
        private readonly Guid                         _pluginId;

        /// <summary>
        /// Returns the zone models held by the editors, in editor order, without copying them.
        /// </summary>
        public List<PeopleCountingZone> GetWorkTimeZones()
        {
            return CountingZones.Select(z => z.CountingZone).ToList();
        }

        public PeopleCountingZonesSettingsVm(
            IReadOnlyCollection<PeopleCountingZone> zones,
            ISecObjectDescription rootDescription, 
            Guid pluginId)
        {
            CountingZones = new ObservableCollection<PeopleCountingZoneEditorVm>();
            _rootDescription = rootDescription;
            _pluginId = pluginId;
            AddWorkTimeZoneCommand = new RelayCommand(AddWorkTimeZone);

            // With null zones the view model starts with an empty list, and the add command still
            // works.
            if(zones == null)
                return;

            foreach (var zone in zones)
                AddZone(zone);
        }

        private void DeleteWorkTimeZone(PeopleCountingZoneEditorVm zoneEditorVm)
        {
            // Handlers are detached first so a removed editor can no longer call back into this
            // view model.
            zoneEditorVm.ZoneDeleting -= DeleteWorkTimeZone;
            zoneEditorVm.EditModeChanging -= OnEditModeChanging;
            zoneEditorVm.IsZoneValidStateChanged -= ValidateZones;
            CountingZones.Remove(zoneEditorVm);
            // A full recomputation is needed here because the incremental OR in AddZone can only
            // set the flag. Example: with zone A invalid and B valid the flag is true; deleting A
            // leaves only B and clears it.
            ValidateZones();
        }

        /// <summary>
        /// Makes the sender the only editor that can remain active: every other editor is
        /// deactivated, IsInZoneEditMode mirrors the sender's IsEditorActive, and the sender
        /// becomes SelectedZone.
        /// </summary>
        private void OnEditModeChanging(PeopleCountingZoneEditorVm zoneEditorVm)
        {
            foreach (var zone in CountingZones)
            {
                if(zone == zoneEditorVm)
                    continue;

                zone.IsEditorActive = false;
            }

            IsInZoneEditMode = zoneEditorVm.IsEditorActive;
            SelectedZone = zoneEditorVm;
        }

        private void AddZone(PeopleCountingZone zone)
        {
            var zoneEditor = new PeopleCountingZoneEditorVm(zone, _rootDescription, _pluginId);
            zoneEditor.ZoneDeleting += DeleteWorkTimeZone;
            zoneEditor.EditModeChanging += OnEditModeChanging;
            zoneEditor.IsZoneValidStateChanged += ValidateZones;
            // The OR keeps an earlier invalid result, so one invalid zone is enough to set the
            // flag.
            AreAnyZoneInvalid |= zoneEditor.IsZoneInvalid;
            CountingZones.Add(zoneEditor);
        }

        private void ValidateZones()
        {
            // ORs the flags of all editors; an empty list gives false.
            AreAnyZoneInvalid = CountingZones.Aggregate(false, (current, zone) => current | zone.IsZoneInvalid);
        }

        private void AddWorkTimeZone(object o)
        {
            // The number is the current count plus one, for example 3 when two zones are present;
            // it comes from the count alone, not from existing names.
            string defaultName = string.Format(ChannelSettingsEditor.ZoneDefaultName, CountingZones.Count + 1);
            var cpz = new PeopleCountingZone(defaultName);
            AddZone(cpz);
        }
    }
}
