/*
 * Fills a checkable tree with the access points from an access-point list and reads back which
 * ones the user has checked. Initialize empties the tree and the internal list and places one
 * folder node under the root. It then adds a child node for each access point, checks those whose
 * Id appears in the channel settings given at construction, and expands the whole tree.
 * GetCheckedAccessPointIds walks the same internal list, so it reflects only the most recent
 * Initialize.
 */
using GUISDK;
using GUISDK.Controls.Trees.ViewModels.TreeViewModels;
using ParsecPlugin.Onvif.AccessControlService;
using System;
using System.Collections.Generic;
using System.Linq;
using IAccessControlServiceProxy = ParsecPlugin.AccessPointList;
using OnvifObject = ParsecPlugin.AccessPointItem;

namespace ParsecPlugin.Onvif.FaceRecognitionChannelSettings
{
    internal class AvailableAccessPointsProvider
    {
        private readonly ExtendedTree _extendedTree;
        private readonly List<OnvifAccessPointViewModel> _accessPointsViewModels = new List<OnvifAccessPointViewModel>();
        /// <summary>
        /// Settings passed at construction. Only their AccessPointsIds are read, to choose the
        /// first check marks, and they are not updated when the user changes the tree.
        /// </summary>
        private readonly OnvifChannelSettings _channelSettings;

        public AvailableAccessPointsProvider(ExtendedTree extendedTree, OnvifChannelSettings initialChannelSettings)
        {
            _extendedTree = extendedTree;
            _channelSettings = initialChannelSettings;
        }

        public void Initialize(IAccessControlServiceProxy accessControlServiceProxy)
        {
            // Clearing both the tree and the list first keeps repeated calls from stacking
            // duplicate nodes or returning ids of nodes no longer shown.
            ClearAll();
            var root = _extendedTree.GetRoot();
            var allAccessPoints = new AllAccessPointsViewModel(Localization.Strings.Plugins.Integration.Parsec.Onvif.Settings.AllAccessPoints);
            root.Children.Add(allAccessPoints);
            FillTree(accessControlServiceProxy, allAccessPoints);
            root.SetExpandRecursiveFromParent(true);
            _extendedTree.ExpandAllTree(true);
        }

        public List<string> GetCheckedAccessPointIds() =>
            _accessPointsViewModels.GetAccessPointsIds();

        private static void FillTreeOnvifObject(
            OnvifObject entry,
            List<string> checkedAccessPointIds,
            AllAccessPointsViewModel allAccessPoints,
            List<OnvifAccessPointViewModel> accesspointsViewModels)
        {
            var accessPointViewModel = new OnvifAccessPointViewModel(entry);
            allAccessPoints.Children.Add(accessPointViewModel);
            accesspointsViewModels.Add(accessPointViewModel);
            // Example: with saved ids a and c and access points a, b and c, nodes a and c start
            // checked and b unchecked. The lookup is a linear search for each entry.
            if (checkedAccessPointIds.Contains(entry.Id))
            {
                accessPointViewModel.IsChecked = true;
            }
        }

        private void FillTree(IAccessControlServiceProxy getTreeOnvifService, AllAccessPointsViewModel allAccessPointsViewModel)
        {
            foreach (var device in getTreeOnvifService.AccessPoints)
            {
                FillTreeOnvifObject(device, _channelSettings.AccessPointsIds, allAccessPointsViewModel, _accessPointsViewModels);
            }
        }

        private void ClearAll()
        {
            _extendedTree.Collection.Clear();
            _accessPointsViewModels.Clear();
        }
    }

    static class AccessPointsViewModelExtensions
    {
        /// <summary>
        /// IsChecked is nullable, and GetValueOrDefault counts a null state as unchecked. An access
        /// point listed twice yields two nodes, so its id can appear twice in the result.
        /// </summary>
        public static List<string> GetAccessPointsIds(this List<OnvifAccessPointViewModel> accessPointViewModels)
        {
            var ids = accessPointViewModels
                .Where(viewModel => viewModel.IsChecked.GetValueOrDefault())
                .Select(viewModel => viewModel.OnvifObject.Id)
                .ToList();
            return ids;
        }
    }
}
