/*
 * Code-behind that fills the zone editor's channel tree whenever its DataContext becomes a
 * PeopleCountingZoneEditorVm. It offers only the enabled channels under the view model's root
 * object that have the view model's PluginId among their attached analysts. It then expands the
 * tree and checks the channels already attached to the zone.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Gardalor;

namespace PeopleCounting.Client.GUI.Configurator.CountingZones
{
    /// <summary>
    /// Interaction logic for PeopleCountingZoneEditor.xaml
    /// </summary>
    internal partial class PeopleCountingZoneEditor
    {
        #region Members

        PeopleCountingZoneEditorVm _vm;

        #endregion

        #region Constructors

        public PeopleCountingZoneEditor()
        {
            InitializeComponent();
            this.DataContextChanged += OnDataContextChanged;
        }

        #endregion

        #region Implementation

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other DataContext, including null, clears _vm and leaves the tree as it is.
            _vm = e.NewValue as PeopleCountingZoneEditorVm;
            if (_vm == null)
                return;
            var allSubChannels = _vm.RootSecObjectDescription.GetAllChildrenChannelDescriptions();
            var cameras = allSubChannels.Where(camera => !camera.IsDisabled).Where(camera => camera.AttachedAnalysts.Contains(_vm.PluginId));
            var camerasIds = cameras.Select(camera => camera.Id).ToList();
            var builder = _vm.ChannelsTreeBuilder;
            builder.BuildChannelsTree(ChannelsTreeEntrance, _vm.RootSecObjectDescription, camerasIds, true);
            ChannelsTreeEntrance.ExpandAllTree(true);
            // Marking the saved channels runs last, after the tree nodes have been built and
            // expanded.
            builder.SetCheckedChannelsByGuid(_vm.CountingZone.AttachedChannels);
        }

        #endregion
    }
}
