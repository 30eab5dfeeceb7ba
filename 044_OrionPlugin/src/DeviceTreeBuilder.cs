/*
 * Builds the device tree shown in channel settings and tracks which loops, readers and relays the
 * user has checked. FillDeviceTree clears the tree and adds an all-devices group holding one group
 * per section. Under each section it adds one checkable node per device, pre-checking those whose
 * IDs were saved earlier. Each device node's CheckedStateChanged goes to HandleTreeItemChecked,
 * which updates the matching selection list and raises SelectedDevicesCountChanged with the total
 * across the three lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using GUISDK;
using Localization;
using OrionPlugin.Service;
using OrionWsdlService;

internal class DeviceTreeBuilder
{
    private readonly ExtendedTree _deviceTree;
    private readonly List<int> _previouslySelectedLoopIds;
    private readonly List<int> _previouslySelectedReaderIds;
    private readonly List<int> _previouslySelectedRelayIds;
    private readonly TreeViewModel _root;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly List<int> _selectedReaderIds = new List<int>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly List<int> _selectedLoopIds = new List<int>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly List<int> _selectedRelayIds = new List<int>();

    public DeviceTreeBuilder(ExtendedTree deviceTree, List<int> previouslySelectedLoopIdsIds, List<int> previouslySelectedReaderIds, List<int> previouslySelectedRelayIds)
    {
        _deviceTree = deviceTree;
        _previouslySelectedLoopIds = previouslySelectedLoopIdsIds;
        _previouslySelectedReaderIds = previouslySelectedReaderIds;
        _previouslySelectedRelayIds = previouslySelectedRelayIds;
        // The root is read once here, so every later fill adds its groups under this same root.
        _root = deviceTree.GetRoot();
    }

    public event Action<int> SelectedDevicesCountChanged;

    /// <summary>
    /// These properties return the builder's own lists, so callers see later check changes.
    /// </summary>
    public List<int> SelectedReaderIds => _selectedReaderIds;//readers

    public List<int> SelectedLoopIds => _selectedLoopIds;//loops

    public List<int> SelectedRelayIds => _selectedRelayIds;//relays

    public void FillDeviceTree(List<SectionCorridors> sectionCorridors)
    {
        // Clearing first detaches handlers from the old nodes and resets the selections, so a
        // refill does not keep stale IDs.
        ClearDeviceTree();
        GroupTreeViewModel allItemListModel = new GroupTreeViewModel(Strings.Plugins.Integration.Orion.ChannelSettings.AllDevices);
        _root.Children.Add(allItemListModel);

        foreach (SectionCorridors section in sectionCorridors)
        {
            string sectionName = section.Section.Name;
            GroupTreeViewModel sectionTreeVm = new GroupTreeViewModel(sectionName);
            allItemListModel.Children.Add(sectionTreeVm);

            foreach (TDeviceItem deviceLoop in section.DeviceLoops)
            {
                AddAndCheckDeviceItemTreeVmToDeviceTree(sectionTreeVm, deviceLoop, _previouslySelectedLoopIds, DeviceItemType.Loop);
            }

            foreach (TDeviceItem deviceReader in section.DeviceReaders)
            {
                AddAndCheckDeviceItemTreeVmToDeviceTree(sectionTreeVm, deviceReader, _previouslySelectedReaderIds, DeviceItemType.Reader);
            }

            foreach (TDeviceItem deviceRelay in section.DeviceRelays)
            {
                AddAndCheckDeviceItemTreeVmToDeviceTree(sectionTreeVm, deviceRelay, _previouslySelectedRelayIds, DeviceItemType.Relay);
            }
        }

        _root.SetExpandRecursiveFromParent(true);
    }

    private void AddAndCheckDeviceItemTreeVmToDeviceTree(GroupTreeViewModel sectionTreeVm, TDeviceItem deviceItem, List<int> previouslySelectedDevices, DeviceItemType deviceItemType)
    {
        DeviceTreeViewModel deviceTreeVm = new DeviceTreeViewModel(deviceItem.Name, deviceItem.Id, deviceItemType);
        deviceTreeVm.CheckedStateChanged += HandleTreeItemChecked;
        sectionTreeVm.Children.Add(deviceTreeVm);

        // The handler is attached before this check, so any CheckedStateChanged raised by setting
        // IsChecked adds the ID to the matching selection list.
        if (previouslySelectedDevices.Contains(deviceItem.Id))
            deviceTreeVm.IsChecked = true;
    }

    private void ClearDeviceTree()
    {
        // Unsubscribes every device leaf before the nodes are dropped, so old nodes can no longer
        // change the selection lists.
        foreach (TreeViewModel treeVm in _root.GetAllLeafs())
        {
            DeviceTreeViewModel deviceTreeVm = treeVm as DeviceTreeViewModel;
            if (deviceTreeVm == null)
                continue;

            deviceTreeVm.CheckedStateChanged -= HandleTreeItemChecked;
        }

        _deviceTree.Collection.Clear();
        SelectedLoopIds.Clear();
        SelectedReaderIds.Clear();
        SelectedRelayIds.Clear();
        // Reports the total after clearing, which is zero, so listeners reset their count.
        SelectedDevicesCountChanged?.Invoke(SelectedLoopIds.Count + SelectedReaderIds.Count + SelectedRelayIds.Count);
    }

    private void HandleTreeItemChecked(CheckableTreeViewModel treeVm)
    {
        DeviceTreeViewModel deviceTreeVm = treeVm as DeviceTreeViewModel;
        // Non-device nodes and an indeterminate (null) check state are ignored, and the lists stay
        // unchanged.
        if (deviceTreeVm == null || !treeVm.IsChecked.HasValue)
            return;

        List<int> devicesChanged = GetChangedDevices(deviceTreeVm.DeviceItemType);
        if (treeVm.IsChecked.Value)
            devicesChanged.Add(deviceTreeVm.DeviceItemId);
        else
            devicesChanged.Remove(deviceTreeVm.DeviceItemId);

        // The event carries the sum of all three lists; for example, 2 loops, 1 reader and 0
        // relays give 3.
        SelectedDevicesCountChanged?.Invoke(SelectedLoopIds.Count + SelectedReaderIds.Count + SelectedRelayIds.Count);
    }

    private List<int> GetChangedDevices(DeviceItemType type)
    {
        // Maps the node's device type to its selection list; any type other than reader, loop or
        // relay throws ArgumentOutOfRangeException.
        switch (type)
        {
            case DeviceItemType.Reader:
                return SelectedReaderIds;
            case DeviceItemType.Loop:
                return SelectedLoopIds;
            case DeviceItemType.Relay:
                return SelectedRelayIds;
            default:
                throw new ArgumentOutOfRangeException("deviceOrionTreeVm", type, "Got unknown DeviceItemType");
        }
    }
}
