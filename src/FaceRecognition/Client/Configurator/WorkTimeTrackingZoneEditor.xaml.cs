/*
 * Code-behind that fills the entrance and exit camera trees of one zone editor when its view model
 * arrives as the data context. Both trees are offered the same cameras, then fully expanded, and
 * then checked from the zone's stored in and out camera ids.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Gardalor;
using GUISDK;

namespace FaceRecognition.Client.Configurator
{
	/// <summary>
	/// Логика взаимодействия для WorkTimeTrackingZoneEditor.xaml
	/// </summary>
	public partial class WorkTimeTrackingZoneEditor : UserControl
    {
        private WorkTimeTrackingZoneEditorVm _vm;
        public WorkTimeTrackingZoneEditor()
        {
            InitializeComponent();

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _vm = e.NewValue as WorkTimeTrackingZoneEditorVm;
            if (_vm == null)
                return;

            // Only enabled cameras with the face recognition plugin attached are listed, and the
            // same list feeds both trees.
            var allCameraIds = _vm.RootSecObjectDescription.GetAllChildrenChannelDescriptions()
                .Where(camera => camera.AttachedAnalysts.Contains(_vm.FaceRecognitionPluginId) && !camera.IsDisabled)
                .Select(camera => camera.Id).ToList();

            var exitChannelsTreeBuilder = _vm.ChannelsTreeBuilderForExit;
            var entranceChannelsTreeBuilder = _vm.ChannelsTreeBuilderForEntrance;
            exitChannelsTreeBuilder.BuildChannelsTree(ChannelsTreeExit, _vm.RootSecObjectDescription, allCameraIds, true);
            entranceChannelsTreeBuilder.BuildChannelsTree(ChannelsTreeEntrance, _vm.RootSecObjectDescription, allCameraIds, true);

            ChannelsTreeExit.ExpandAllTree(true);
            ChannelsTreeEntrance.ExpandAllTree(true);

            // Checked state is applied after both trees are built so that it lands on the freshly
            // built items.
            exitChannelsTreeBuilder.SetCheckedChannelsByGuid(_vm.WorkTimeZone.OutCameraIds);
            entranceChannelsTreeBuilder.SetCheckedChannelsByGuid(_vm.WorkTimeZone.InCameraIds);
        }
    }
}
