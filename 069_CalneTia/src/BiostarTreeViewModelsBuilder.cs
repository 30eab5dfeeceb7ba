/*
 * Builds a checkable tree of doors and devices from a query response and turns the checked nodes
 * back into monitoring lists. LoadTree clears the old tree and puts one all-objects folder under
 * the tree root, with one branch for doors and one for devices. In each branch, groups are placed
 * level by level, then each item is hung under its parent group and pre-checked when its Id is in
 * the saved monitoring list. The builder keeps the item nodes of each branch in a list, and
 * GetSelectedDoors and GetSelectedDevices read those lists. Before the first LoadTree, both lists
 * are empty and so are the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GUISDK;
using GUISDK.Controls.Trees.ViewModels.TreeViewModels;
using CalneTia.Common;
using CalneTia.Settings.ChannelSettings;
using Strings = Localization.Strings.Plugins.Integration.Biostar2.Settings.ChannelSettings;
using TreeViewModel = GUISDK.TreeViewModel;

internal class ObjectTreeBuilder
{
    /// <summary>
    /// Tree control whose Collection is cleared and whose root is refilled on every LoadTree.
    /// </summary>
    private readonly ExtendedTree _deviceTree;
    private readonly BiostarChannelSettings _initialChannelSettings;

    /// <summary>
    /// Holds only item nodes, not group or folder nodes, so the selection results never contain
    /// groups.
    /// </summary>
    private readonly List<ObjectTreeViewModel> _doorsTreeViewModels = new List<ObjectTreeViewModel>();
    private readonly List<ObjectTreeViewModel> _devicesTreeViewModels = new List<ObjectTreeViewModel>();

    public ObjectTreeBuilder(ExtendedTree deviceTree, BiostarChannelSettings initialChannelSettings)
    {
        _deviceTree = deviceTree;
        _initialChannelSettings = initialChannelSettings;
    }

    public List<BiostarMonitoringObject> GetSelectedDoors() => GenerateMonitoringObjects(_doorsTreeViewModels);

    public List<BiostarMonitoringObject> GetSelectedDevices() => GenerateMonitoringObjects(_devicesTreeViewModels);

    /// <summary>
    /// Doors come from the secondary collections and devices from the primary ones.
    /// </summary>
    public void LoadTree(EventCollections readDevicesAndDoorsQueryResponse)
    {
        // Clearing first keeps a repeated load from duplicating nodes or keeping stale item nodes
        // in the selection lists.
        ClearTree();
        var rootViewModel = _deviceTree.GetRoot();
        var allObjectsRootViewModel = new FolderTreeViewModel(Strings.AllObjectsRootSectionName);
        rootViewModel.Children.Add(allObjectsRootViewModel);

        // Doors are built before devices, so the doors branch comes first under the all-objects
        // folder.
        BuildObjectsTreeBranch(Strings.DoorsTreeSectionName, readDevicesAndDoorsQueryResponse.SecondaryItems.ToList(), readDevicesAndDoorsQueryResponse.SecondaryLogs.ToList(), _doorsTreeViewModels,
            _initialChannelSettings.EventReceivingSettings.DoorMonitoringList, allObjectsRootViewModel, "Entrance16");
        BuildObjectsTreeBranch(Strings.DevicesTreeSectionName, readDevicesAndDoorsQueryResponse.PrimaryItems.ToList(), readDevicesAndDoorsQueryResponse.PrimaryLogs.ToList(),
            _devicesTreeViewModels, _initialChannelSettings.EventReceivingSettings.DeviceMonitoringList, allObjectsRootViewModel, "Hierarchy26Px");
        rootViewModel.SetExpandRecursiveFromParent(true);

        _deviceTree.ExpandAllTree(_initialChannelSettings.EventReceivingSettings.IsObjectFilteringEnabled);
    }

    private static void BuildObjectsTreeBranch(string branchName, List<AccessItem> objects, List<AccessGroup> objectGroups, List<ObjectTreeViewModel> objectsVms,
        List<BiostarMonitoringObject> initialMonitoringObjects, TreeViewModel allObjectsRootVm, string iconName)
    {
        var objectsRootVm = new FolderTreeViewModel(branchName);
        allObjectsRootVm.Children.Add(objectsRootVm);
        var objectGroupVms = BuildGroupsTree(objectGroups, objectsRootVm);
        foreach (var objectDto in objects)
        {
            var objectVm = new ObjectTreeViewModel(objectDto, iconName);
            // Single throws InvalidOperationException unless exactly one group has the item's
            // ParentId, so every item must belong to a listed group and cannot sit directly under
            // the branch folder.
            var parentObjectGroupVm = objectGroupVms.Single(e => e.ObjectGroupDto.Id == objectDto.ParentId);
            parentObjectGroupVm.Children.Add(objectVm);
            // The check state is matched by Id alone. For example, a saved list with Ids 3 and 7
            // checks item 7 and leaves item 5 unchecked.
            objectVm.IsChecked = initialMonitoringObjects.Any(e => e.Id == objectDto.Id);
            objectsVms.Add(objectVm);
        }
    }

    private static List<ObjectGroupTreeViewModel> BuildGroupsTree(List<AccessGroup> objectsGroups, FolderTreeViewModel objectsRootVm)
    {
        var groupTreeViewModels = new List<ObjectGroupTreeViewModel>();
        // Max throws InvalidOperationException on an empty group list, so a branch with no groups
        // stops the whole load.
        var maxNestingLevel = objectsGroups.Max(group => group.Level);

        // Going from level 0 upward means a lower-level parent already has its node when a child
        // is placed; groups with a negative Level are never placed.
        for (var nestingLevel = 0; nestingLevel <= maxNestingLevel; nestingLevel++)
        {
            var currentLevelGroups = objectsGroups.Where(e => e.Level == nestingLevel).ToList();

            foreach (var currentLevelGroup in currentLevelGroups)
            {
                var currentLevelGroupVm = new ObjectGroupTreeViewModel(currentLevelGroup);
                // A group whose parent has no node yet goes under the branch folder. For example,
                // a level-0 group with an unlisted parent lands in the folder, and a level-1 group
                // with that group's Id as ParentId lands under it.
                var parentGroupForCurrentLevelGroup = groupTreeViewModels.FirstOrDefault(e => e.ObjectGroupDto.Id == currentLevelGroup.ParentId) ?? objectsRootVm;
                parentGroupForCurrentLevelGroup.Children.Add(currentLevelGroupVm);
                groupTreeViewModels.Add(currentLevelGroupVm);
            }
        }

        return groupTreeViewModels;
    }

    private static List<BiostarMonitoringObject> GenerateMonitoringObjects(List<ObjectTreeViewModel> objectsTreeViewModels)
    {
        var monitoringObjects = new List<BiostarMonitoringObject>();

        foreach (var vmWithDevice in objectsTreeViewModels)
        {
            // The comparison with true lets only nodes whose IsChecked is exactly true through.
            if (vmWithDevice.IsChecked != true)
            {
                continue;
            }

            // Only Id and Name are carried into the saved settings.
            var monitoringObject = new BiostarMonitoringObject
            {
                Id = vmWithDevice.ObjectDto.Id,
                Name = vmWithDevice.ObjectDto.Name
            };

            monitoringObjects.Add(monitoringObject);
        }

        return monitoringObjects;
    }

    private void ClearTree()
    {
        _deviceTree.Collection.Clear();
        _doorsTreeViewModels.Clear();
        _devicesTreeViewModels.Clear();
    }
}

/// <summary>
/// Folder node with a fixed folder icon, used for the all-objects section, the branch folders and,
/// through inheritance, the group nodes.
/// </summary>
internal class FolderTreeViewModel : CheckableTreeViewModelWithIcon
{
    public FolderTreeViewModel(string objectName)
        : base(objectName, "ConfiguratorFilledFolder19Px")
    {
    }
}

/// <summary>
/// Group node keeping its AccessGroup, whose Id BuildGroupsTree and BuildObjectsTreeBranch match
/// against ParentId values.
/// </summary>
[System.Diagnostics.DebuggerDisplay("{ObjectGroupDto.Name}")]
internal class ObjectGroupTreeViewModel : FolderTreeViewModel
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly AccessGroup _objectGroupDto;

    public ObjectGroupTreeViewModel(AccessGroup treeObject)
        : base(treeObject.Name)
    {
        _objectGroupDto = treeObject;
    }

    public AccessGroup ObjectGroupDto => _objectGroupDto;
}

/// <summary>
/// Item node keeping its AccessItem, from which GenerateMonitoringObjects reads Id and Name.
/// </summary>
[System.Diagnostics.DebuggerDisplay("{ObjectDto.Name}")]
internal class ObjectTreeViewModel : CheckableTreeViewModelWithIcon
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly AccessItem _objectdDto;

    public ObjectTreeViewModel(AccessItem treeObject, string iconName)
        : base(treeObject.Name, iconName)
    {
        _objectdDto = treeObject;
    }

    public AccessItem ObjectDto => _objectdDto;
}
