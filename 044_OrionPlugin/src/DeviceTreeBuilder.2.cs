/*
 * Builds a checkable device tree grouped by section and tracks which loops, readers and relays are
 * checked. BuildDeviceTree first clears the tree, which unhooks the old items and empties the
 * selection lists. It then adds an all-devices group with one child group per section, holding
 * that section's loops, readers and relays in that order. An item whose id is in the matching
 * previously-selected list starts checked. Each definite check change runs HandleTreeItemChecked,
 * which updates the list for the item's type and raises SelectionCountChanged with the total of
 * all three lists.
 */
using Localization;
using Strings = Localization.Strings;
using GUISDK.Helpers;
using System.Collections.Generic;
using GUISDK;
using OrionPlugin.Service;
using System;
using System.Linq;

internal class DeviceTreeBuilder
{
	/// <summary>
	/// The previously-selected lists are kept by reference and only read, to decide which new items
	/// start checked; this class never modifies them.
	/// </summary>
	public DeviceTreeBuilder(GUISDK.ExtendedTree deviceTree, List<int> previouslySelectedLoopIdsIds, List<int> previouslySelectedReaderIds, List<int> previouslySelectedRelayIds)
	{
		this._deviceTree = deviceTree;
		this._previouslySelectedLoopIds = previouslySelectedLoopIdsIds;
		this._previouslySelectedReaderIds = previouslySelectedReaderIds;
		this._previouslySelectedRelayIds = previouslySelectedRelayIds;
		this._root = deviceTree.GetRoot();
	}

	/// <summary>
	/// Raised with the combined count of the three selection lists after every clear and every
	/// definite check change.
	/// </summary>
	public event Action<int> SelectionCountChanged;

	public List<int> SelectedReaderIds
	{
		get
		{
			return this._selectedReaderIds;
		}
	}

	public List<int> SelectedLoopIds
	{
		get
		{
			return this._selectedLoopIds;
		}
	}

	public List<int> SelectedRelayIds
	{
		get
		{
			return this._selectedRelayIds;
		}
	}

	/// <summary>
	/// Calling this again rebuilds from scratch: the old items and selections are dropped, and
	/// checks are restored from the previously-selected lists rather than from what was checked
	/// before.
	/// </summary>
	public void BuildDeviceTree(List<SectionDevices> mDomainSections)
	{
		this.ClearDeviceTree();
		GroupTreeViewModel allDevicesGroup = new GroupTreeViewModel(Strings.Plugins.Integration.Orion.ChannelSettings.AllDevices);
		this._root.Children.Add(allDevicesGroup);
		foreach (SectionDevices sectionDevices in mDomainSections)
		{
			GroupTreeViewModel sectionGroup = new GroupTreeViewModel(sectionDevices.Section.Name);
			allDevicesGroup.Children.Add(sectionGroup);
			foreach (OrionWsdlService.TDeviceItem deviceItem in sectionDevices.DeviceLoops)
			{
				this.AddAndCheckDeviceItemTreeVmToDeviceTree(sectionGroup, deviceItem, this._previouslySelectedLoopIds, DeviceItemType.Loop);
			}
			foreach (OrionWsdlService.TDeviceItem deviceItem2 in sectionDevices.DeviceReaders)
			{
				this.AddAndCheckDeviceItemTreeVmToDeviceTree(sectionGroup, deviceItem2, this._previouslySelectedReaderIds, DeviceItemType.Reader);
			}
			foreach (OrionWsdlService.TDeviceItem deviceItem3 in sectionDevices.DeviceRelays)
			{
				this.AddAndCheckDeviceItemTreeVmToDeviceTree(sectionGroup, deviceItem3, this._previouslySelectedRelayIds, DeviceItemType.Relay);
			}
		}
		this._root.SetExpandRecursiveFromParent(true);
	}

	private void AddAndCheckDeviceItemTreeVmToDeviceTree(GroupTreeViewModel sectionTreeVm, OrionWsdlService.TDeviceItem deviceItem, List<int> previouslySelectedDevices, DeviceItemType deviceItemType)
	{
		DeviceItemCheckableTreeViewModel deviceItemTreeVm = new DeviceItemCheckableTreeViewModel(deviceItem.Name, deviceItem.Id, deviceItemType);
		// The handler is attached before IsChecked is set, so if setting IsChecked raises
		// CheckedStateChanged, the pre-check also adds the id to the selection list.
		deviceItemTreeVm.CheckedStateChanged += this.HandleTreeItemChecked;
		sectionTreeVm.Children.Add(deviceItemTreeVm);
		if (previouslySelectedDevices.Contains(deviceItem.Id))
		{
			deviceItemTreeVm.IsChecked = new bool?(true);
		}
	}

	private void ClearDeviceTree()
	{
		// Handlers are detached from the old leaves before the collection is cleared, so discarded
		// items can no longer change the selection lists.
		foreach (TreeViewModel treeViewModel in this._root.GetAllLeafs())
		{
			DeviceItemCheckableTreeViewModel deviceItemTreeVm = treeViewModel as DeviceItemCheckableTreeViewModel;
			if (deviceItemTreeVm != null)
			{
				deviceItemTreeVm.CheckedStateChanged -= this.HandleTreeItemChecked;
			}
		}
		// The lists are cleared in place because the Selected*Ids properties hand out these same
		// list objects.
		this._deviceTree.Collection.Clear();
		this.SelectedLoopIds.Clear();
		this.SelectedReaderIds.Clear();
		this.SelectedRelayIds.Clear();
		// The delegate is copied to a local first, so an unsubscribe between the null check and
		// the call cannot cause a null invocation.
		Action<int> selectionCountChanged = this.SelectionCountChanged;
		if (selectionCountChanged == null)
		{
			return;
		}
		// All three lists were just cleared, so this always reports 0.
		selectionCountChanged(this.SelectedLoopIds.Count + this.SelectedReaderIds.Count + this.SelectedRelayIds.Count);
	}

	private void HandleTreeItemChecked(CheckableTreeViewModel treeVm)
	{
		DeviceItemCheckableTreeViewModel deviceItemTreeVm = treeVm as DeviceItemCheckableTreeViewModel;
		if (deviceItemTreeVm == null)
		{
			return;
		}
		// The indeterminate (null) state leaves the lists and the count unchanged.
		if (treeVm.IsChecked == null)
		{
			return;
		}
		List<int> list = this.GetSelectedIdsList(deviceItemTreeVm.DeviceItemType);
		if (treeVm.IsChecked.Value)
		{
			// Add does not check for duplicates, so an id shown under two tree items is stored
			// twice, and each Remove drops only one occurrence.
			list.Add(deviceItemTreeVm.DeviceItemId);
		}
		else
		{
			list.Remove(deviceItemTreeVm.DeviceItemId);
		}
		Action<int> selectionCountChanged = this.SelectionCountChanged;
		if (selectionCountChanged == null)
		{
			return;
		}
		selectionCountChanged(this.SelectedLoopIds.Count + this.SelectedReaderIds.Count + this.SelectedRelayIds.Count);
	}

	private List<int> GetSelectedIdsList(DeviceItemType deviceItemType)
	{
		switch (deviceItemType)
		{
		case DeviceItemType.Loop:
			return this.SelectedLoopIds;
		case DeviceItemType.Reader:
			return this.SelectedReaderIds;
		case DeviceItemType.Relay:
			return this.SelectedRelayIds;
		default:
			// Any DeviceItemType value other than Loop, Reader or Relay throws here.
			throw new ArgumentOutOfRangeException("deviceOrionTreeVm", deviceItemType, "Got unknown DeviceItemType");
		}
	}

	private readonly GUISDK.ExtendedTree _deviceTree;

	private readonly List<int> _previouslySelectedLoopIds;

	private readonly List<int> _previouslySelectedReaderIds;

	private readonly List<int> _previouslySelectedRelayIds;

	private readonly TreeViewModel _root;

	private readonly List<int> _selectedReaderIds = new List<int>();

	private readonly List<int> _selectedLoopIds = new List<int>();

	private readonly List<int> _selectedRelayIds = new List<int>();
}
