/*
 * View model for one counting zone in the configurator. It edits a PeopleCountingZone in place:
 * checking or unchecking cameras in its channel tree replaces the zone's AttachedChannels,
 * refreshes the camera list text and recomputes validity. A zone is valid when at least one
 * channel is attached. The owning settings view model learns about deletion, edit-mode requests
 * and validity changes through the three events, and the code-behind builds the tree from
 * RootSecObjectDescription and PluginId.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.GUI;
using GUISDK;
using GUISDK.Helpers;
using GUISDK.Controls;

namespace PeopleCounting.Client.GUI.Configurator.CountingZones
{
    internal class PeopleCountingZoneEditorVm : BaseViewModel
    {
        #region Public events

        public event Action<PeopleCountingZoneEditorVm> ZoneDeleting;
        public event Action<PeopleCountingZoneEditorVm> EditModeChanging;
        /// <summary>
        /// Raised by every IsZoneInvalid assignment, whether or not the value changed.
        /// </summary>
        public event Action IsZoneValidStateChanged;

        #endregion

        #region Public properties

        public CheckableChannelTreeBuilder ChannelsTreeBuilder { get; }
        public PeopleCountingZone        CountingZone          { get; }
        public ICommand               DeleteWorkTimeZoneCommand { get; }
        public ICommand               RenameWorkTimeZoneCommand { get; }
        public ICommand               EditZoneCommand           { get; }
        public ISecObjectDescription         RootSecObjectDescription   { get; }
        public Guid PluginId {get;}

        public bool IsEditorInRenameMode
        {
            get => NotifyPropertyGet(() => IsEditorInRenameMode);
            set => NotifyPropertySet(() => IsEditorInRenameMode, value);
        }

        public bool IsEditorActive
        {
            get => NotifyPropertyGet(() => IsEditorActive);
            set => NotifyPropertySet(() => IsEditorActive, value);
        }

        /// <summary>
        /// True when the zone has no attached channels.
        /// </summary>
        public bool IsZoneInvalid
        {
            get => NotifyPropertyGet(() => IsZoneInvalid);
            set
            {
                NotifyPropertySet(() => IsZoneInvalid, value);
                IsZoneValidStateChanged?.Invoke();
            }
        }

        #region Entrance

        public string EntranceCamerasString
        {
            get => NotifyPropertyGet(() => EntranceCamerasString);
            set => NotifyPropertySet(() => EntranceCamerasString, value);
        }

        /// <summary>
        /// Returns the comma-joined names of the checked cameras; the caller stores the result in
        /// EntranceCamerasString.
        /// </summary>
        private static string UpdateHeaderCamerasText(CheckableChannelTreeBuilder channelsTreeBuilder)
        {
            var checkedChannels = ChannelsTreeExtension.GetCheckedChannels(channelsTreeBuilder);
            var cameras = checkedChannels.Select(ch => ch.Description);
            string camerasString = ChannelsTreeExtension.GetCamerasString(cameras);
            return camerasString;
        }

        #endregion

        #endregion Public properties

        #region Constructor

        public PeopleCountingZoneEditorVm(PeopleCountingZone zone, ISecObjectDescription rootSecObjectDescription, Guid pluginId)
        {
            CountingZone = zone;
            RootSecObjectDescription = rootSecObjectDescription;
            PluginId = pluginId;
            ChannelsTreeBuilder = new CheckableChannelTreeBuilder();
            // Subscribed before any channel is checked so every change in the tree reaches the
            // zone.
            ChannelsTreeBuilder.CheckedStateChanged += OnCamerasCheckedStateChanged;
            DeleteWorkTimeZoneCommand = new RelayCommand(OnDeletingZone);
            // Only raises the event; the settings view model reads IsEditorActive to decide the
            // edit mode.
            EditZoneCommand = new RelayCommand(o =>
            {
                EditModeChanging?.Invoke(this);
            });
            RenameWorkTimeZoneCommand = new RelayCommand(o => IsEditorInRenameMode = !IsEditorInRenameMode);
            // Evaluated while no handler is attached yet, so the owner reads the initial value
            // itself.
            IsZoneInvalid = !IsZoneValid();
        }

        #endregion Constructor

        #region Implementation

        private void OnCamerasCheckedStateChanged(object obj)
        {
            EntranceCamerasString = UpdateHeaderCamerasText(ChannelsTreeBuilder);
            var checkedCamerasIds = ChannelsTreeExtension.GetCheckedChannelsIds(ChannelsTreeBuilder);
            // Clearing and then refilling replaces the list instead of merging. Example: checking
            // cameras A and B gives two Ids and a valid zone, while unchecking both leaves zero
            // and marks the zone invalid.
            CountingZone.AttachedChannels.Clear();
            CountingZone.AttachedChannels.AddRange(checkedCamerasIds);
            IsZoneInvalid = !IsZoneValid();
        }

        private bool IsZoneValid()
        {
            return CountingZone.AttachedChannels.Count > 0;
        }

        private void OnDeletingZone(object o)
        {
            // The editor is deactivated and announced through EditModeChanging before
            // ZoneDeleting, so the owner updates its edit-mode state from an inactive editor
            // before removing it.
            IsEditorActive = false;
            EditModeChanging?.Invoke(this);
            ZoneDeleting?.Invoke(this);
        }

        #endregion
    }
}
