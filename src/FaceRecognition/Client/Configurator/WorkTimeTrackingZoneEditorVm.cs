/*
 * View model for one work time zone, in which two checkable trees, one for exit cameras and one
 * for entrance cameras, feed the zone's out and in camera id lists. Each tree change rebuilds that
 * side's header text and id list and recomputes validity, which listeners learn about through
 * IsZoneValidStateChanged. The delete, edit and rename commands only raise events or flip flags,
 * and the owner handles removal and edit mode.
 */
using System;
using System.Linq;
using System.Windows.Input;
using FaceRecognition.Settings;
using GUISDK;
using GUISDK.Helpers;

namespace FaceRecognition.Client.Configurator
{
    internal class WorkTimeTrackingZoneEditorVm : BaseViewModel
    {
        public WorkTimeTrackingZoneEditorVm(WorkTimeZone workTimeZone, Gardalor.ISecObjectDescription rootSecObjectDescription, Guid faceRecognitionPluginId)
        {
            WorkTimeZone = workTimeZone;
            RootSecObjectDescription = rootSecObjectDescription;
            FaceRecognitionPluginId = faceRecognitionPluginId;

            ChannelsTreeBuilderForExit = new CheckableChannelTreeBuilder();
            ChannelsTreeBuilderForEntrance = new CheckableChannelTreeBuilder();

            // These handlers keep WorkTimeZone in step with the trees; without them, checking
            // cameras would change neither the ids nor the header text.
            ChannelsTreeBuilderForExit.CheckedStateChanged += OnExitCamerasCheckedStateChanged;
            ChannelsTreeBuilderForEntrance.CheckedStateChanged += OnEntranceCamerasCheckedStateChanged;

            DeleteWorkTimeZoneCommand = new GUISDK.Controls.RelayCommand(OnDeletingZone);
            EditZoneCommand = new GUISDK.Controls.RelayCommand(o =>
            {
                EditModeChanging?.Invoke(this);
            });
            RenameWorkTimeZoneCommand = new GUISDK.Controls.RelayCommand(o =>
            {
                IsEditorInRenameMode = !IsEditorInRenameMode;
            });

            // This runs before anyone can subscribe, so the validity event raised here reaches no
            // handler; it only seeds IsZoneInvalid.
            IsZoneInvalid = !IsZoneValid();
        }

        public event Action<WorkTimeTrackingZoneEditorVm> ZoneDeleting;
        public event Action<WorkTimeTrackingZoneEditorVm> EditModeChanging;
        public event Action IsZoneValidStateChanged;

        public CheckableChannelTreeBuilder ChannelsTreeBuilderForEntrance { get; }

        public CheckableChannelTreeBuilder ChannelsTreeBuilderForExit { get; }

        public WorkTimeZone WorkTimeZone { get; }
        public ICommand DeleteWorkTimeZoneCommand { get; }
        public ICommand RenameWorkTimeZoneCommand { get; }
        public ICommand EditZoneCommand { get; }
        public Gardalor.ISecObjectDescription RootSecObjectDescription { get; }
        public Guid FaceRecognitionPluginId { get; }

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
		public bool IsZoneInvalid
		{
			get => NotifyPropertyGet(() => IsZoneInvalid);
			set
			{
				NotifyPropertySet(() => IsZoneInvalid, value);
				// Raised on every assignment, whether or not the value changed, and each tree
				// change makes such an assignment.
				IsZoneValidStateChanged?.Invoke();
			}
		}

		public string ExitCamerasString
        {
            get => NotifyPropertyGet(() => ExitCamerasString);
            set => NotifyPropertySet(() => ExitCamerasString, value);
        }
        
        public string EntranceCamerasString
        {
            get => NotifyPropertyGet(() => EntranceCamerasString);
            set => NotifyPropertySet(() => EntranceCamerasString, value);
        }

        /// <summary>
        /// Header text is the checked cameras' names joined by commas; for example, two checked
        /// cameras named Hall and Gate give "Hall, Gate".
        /// </summary>
        private static string UpdateHeaderCamerasText(CheckableChannelTreeBuilder channelsTreeBuilder)
        {
            var isChannelChecked = ChannelsTreeExtension.GetCheckedChannels(channelsTreeBuilder).Select(ch => ch.Description);

            return ChannelsTreeExtension.GetCamerasString(isChannelChecked);
        }

        private void OnExitCamerasCheckedStateChanged(object obj)
        {
            ExitCamerasString = UpdateHeaderCamerasText(ChannelsTreeBuilderForExit);
            // The zone's id list is replaced with a new list on each change rather than edited in
            // place.
            WorkTimeZone.OutCameraIds = ChannelsTreeExtension.GetCheckedChannelsIds(ChannelsTreeBuilderForExit);
            IsZoneInvalid = !IsZoneValid();
        }

        private void OnEntranceCamerasCheckedStateChanged(object obj)
        {
            EntranceCamerasString = UpdateHeaderCamerasText(ChannelsTreeBuilderForEntrance);
            WorkTimeZone.InCameraIds = ChannelsTreeExtension.GetCheckedChannelsIds(ChannelsTreeBuilderForEntrance);
            IsZoneInvalid = !IsZoneValid();
        }

        /// <summary>
        /// A zone is valid only if both sides have at least one camera and no camera is both
        /// entrance and exit. For example, in {A, B} with out {B} fails on B, while in {A} with out
        /// {C} passes.
        /// </summary>
        private bool IsZoneValid()
        {
            if (!WorkTimeZone.InCameraIds.Any())
                return false;

            if (!WorkTimeZone.OutCameraIds.Any())
                return false;
            
            if (WorkTimeZone.OutCameraIds.Any(oc => WorkTimeZone.InCameraIds.Contains(oc)))
                return false;

            return true;
        }

        private void OnDeletingZone(object o)
        {
            // The editor is deactivated and edit mode listeners are told before the owner receives
            // ZoneDeleting.
            IsEditorActive = false;
            EditModeChanging?.Invoke(this);
            ZoneDeleting?.Invoke(this);
        }
    }
}
