/*
 * Builds a checkable tree of logical devices grouped under one top folder, then by site, then by
 * hardware class, and tracks which devices are checked. RebuildLogicalDevicesTree clears the tree,
 * places each device under folders found or created by description, subscribes to its check
 * changes and pre-checks saved IDs. HandleTreeItemChecked keeps SelectedLogicalDevices in step and
 * raises SelectedCountChanged with the new count.
 */
using GUISDK;
using TelreVan.ProWatchDataObjects;
using System;
using System.Collections.Generic;
using System.Linq;

internal class LogicalDevicesTreeController
{
    #region Private Fields

    private readonly ExtendedTree _logicalDevicesTree;

    private readonly HashSet<string> _previouslySavedLogicalDeviceIds;

    #endregion

    #region Public Properties

    /// <summary>
    /// Devices in the order they were checked; folders are never added.
    /// </summary>
    public List<PwLogDev> SelectedLogicalDevices { get; } = new List<PwLogDev>();

    #endregion

    #region Events

    public event Action<int> SelectedCountChanged;

    #endregion

    #region Constructors

    public LogicalDevicesTreeController(ExtendedTree logicalDevicesTree, HashSet<string> previouslySavedLogicalDeviceIds)
    {
        _logicalDevicesTree = logicalDevicesTree;
        _previouslySavedLogicalDeviceIds = previouslySavedLogicalDeviceIds;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Detaches the handler from every device leaf before the root is recreated, then empties the
    /// selection and reports a count of 0.
    /// </summary>
    public void ClearTree()
    {
        foreach (var leaf in _logicalDevicesTree.GetRoot().GetAllLeafs())
        {
            var logicalDeviceItem = leaf as LogicalDeviceTreeViewModel;

            if (logicalDeviceItem == null)
            {
                continue;
            }

            logicalDeviceItem.CheckedStateChanged -= HandleTreeItemChecked;
        }

        _logicalDevicesTree.ReCreateRootCollection();
        SelectedLogicalDevices.Clear();
        SelectedCountChanged?.Invoke(SelectedLogicalDevices.Count);
    }

    public void RebuildLogicalDevicesTree(IEnumerable<PwLogDev> logicalDevices)
    {
        ClearTree();

        var root = _logicalDevicesTree.GetRoot();
        var allDevicesFolder = new FolderTreeViewModel(Localization.Strings.Plugins.Integration.HoneywellProWatch.Settings.ChannelSpecificSettings.AllDevices);
        root.Children.Add(allDevicesFolder);

        foreach (var logicalDevice in logicalDevices)
        {
            var logicalDeviceItem = new LogicalDeviceTreeViewModel(logicalDevice);
            // Attaching before IsChecked is set below lets a change event from that assignment be
            // counted.
            logicalDeviceItem.CheckedStateChanged += HandleTreeItemChecked;

            // Folders match by display name. Two devices whose sites are both described as North
            // and whose classes are both Reader share one North, Reader branch even if their site
            // IDs differ.
            var siteFolder = allDevicesFolder.Children.FirstOrDefault(header => header.Name == logicalDevice.Site.Description);

            if (siteFolder == null)
            {
                siteFolder = new FolderTreeViewModel(logicalDevice.Site.Description);
                allDevicesFolder.Children.Add(siteFolder);
            }

            var hardwareClassFolder = siteFolder.Children.FirstOrDefault(header => header.Name == logicalDevice.HWClass.Description);

            if (hardwareClassFolder == null)
            {
                hardwareClassFolder = new FolderTreeViewModel(logicalDevice.HWClass.Description);
                siteFolder.Children.Add(hardwareClassFolder);
            }

            hardwareClassFolder.Children.Add(logicalDeviceItem);

            // With no saved set, or an ID not in it, the item stays unchecked.
            if (_previouslySavedLogicalDeviceIds?.Contains(logicalDevice.LogDevID) ?? false)
            {
                logicalDeviceItem.IsChecked = true;
            }
        }

        _logicalDevicesTree.ExpandAllTree(true);
    }

    #endregion

    #region Private Methods

    private void HandleTreeItemChecked(GUISDK.Controls.Trees.ViewModels.TreeViewModels.CheckableTreeViewModelWithIcon checkableTreeViewModel)
    {
        // Folder items and indeterminate states are ignored, so only definite changes on device
        // items touch the selection.
        var logicalDeviceItem = checkableTreeViewModel as LogicalDeviceTreeViewModel;

        if (logicalDeviceItem == null)
        {
            return;
        }

        if (!checkableTreeViewModel.IsChecked.HasValue)
        {
            return;
        }

        if (checkableTreeViewModel.IsChecked.Value)
        {
            SelectedLogicalDevices.Add(logicalDeviceItem.LogicalDevice);
        }
        else
        {
            // Removes the first entry with the same LogDevID; if none exists, the method returns
            // without raising SelectedCountChanged.
            var index = SelectedLogicalDevices.FindIndex(logDev => logDev.LogDevID == logicalDeviceItem.LogicalDevice.LogDevID);

            if (index == -1)
            {
                return;
            }

            SelectedLogicalDevices.RemoveAt(index);
        }

        SelectedCountChanged?.Invoke(SelectedLogicalDevices.Count);
    }

    #endregion
}
