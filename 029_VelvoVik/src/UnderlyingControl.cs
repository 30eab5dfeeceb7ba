/*
 * Shows channel filter settings as a checkable object tree and turns the user's checks back into
 * settings. The view model creates a TreeBuilder in SetDeviceTree, asks it once in Initialize to
 * build the tree from loaded data, and in BuildSettings reads the checked ids from it into a new
 * settings object. TreeBuilder clears its lists, adds a root folder with a doors section, and
 * pre-checks each item whose id appears in the initial settings. It also keeps every added item in
 * a flat list, so checked ids are collected without walking the tree. SetDeviceTree must run
 * before Initialize or BuildSettings.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GUISDK.Controls.Trees.ViewModels.TreeViewModels;
using GUISDK.Helpers;
using VelvoVik.Settings;
using GUISDK;
using static Localization.Strings.Plugins.Integration.Zalleren.Settings;

internal class ZallerenChannelSettingsViewModel : BaseViewModel
{
    /// <summary>
    /// These are the initial settings: their id lists decide which items start checked, and their
    /// filtering flag is copied into IsFilteringByObjects.
    /// </summary>
    private readonly ZallerenChannelSettings _channelSettings;

    private TreeBuilder _deviceTree;
    /// <summary>
    /// Set after the first build and never reset in this class, so Initialize builds the tree on
    /// its first call only.
    /// </summary>
    private bool _isDeviceTreeInitialized;

    private bool _isFilteringByObjects;

    public ZallerenChannelSettingsViewModel(ZallerenChannelSettings channelSettings)
    {
        _channelSettings = channelSettings;
        IsFilteringByObjects = channelSettings.IsFilteringByObjects;
    }

    #region Public properties
    /// <summary>
    /// Plain field-backed property with no change notification, unlike IsConnected; its current
    /// value is what BuildSettings writes back.
    /// </summary>
    public bool IsFilteringByObjects
    {
        get => _isFilteringByObjects;
        set => _isFilteringByObjects = value;
    }

    public bool IsConnected
    {
        get => NotifyPropertyGet(() => IsConnected);
        set => NotifyPropertySet(() => IsConnected, value);
    }
    #endregion

    #region Public methods
    /// <summary>
    /// Creates the tree builder for the given device tree
    /// </summary>
    /// <param name="deviceTree"></param>
    public void SetDeviceTree(ExtendedTree deviceTree)
    {
        _deviceTree = new TreeBuilder(deviceTree, _channelSettings);
    }

    /// <summary>
    /// Builds the object tree from the loaded data once
    /// </summary>
    public void Initialize(TokenContainer d)
    {
        if (_isDeviceTreeInitialized)
        {
            return;
        }

        _deviceTree.Initialize(d);
        _isDeviceTreeInitialized = true;
    }

    /// <summary>
    /// Each call returns a new settings object holding only the ids checked at that moment, so
    /// initial ids with no matching tree item are dropped.
    /// </summary>
    public ZallerenChannelSettings BuildSettings()
    {
        var doorIdList = _deviceTree.GetDoorIds();
        var deviceIdList = _deviceTree.GetDeviceIds();
        var userIdList = _deviceTree.GetUserIds();
        var operatorIdList = _deviceTree.GetOperatorIds();

        return new ZallerenChannelSettings
        {
            DoorIdList = doorIdList,
            DeviceIdList = deviceIdList,
            UserIdList = userIdList,
            OperatorIdList = operatorIdList,
            IsFilteringByObjects = IsFilteringByObjects,
        };
    }
    #endregion
}

[DebuggerDisplay("{ZallerenObject.Name} {ZallerenObject.Id} IsChecked = {IsChecked}")]
internal class ObjectTreeItem : CheckableTreeViewModelWithIcon
{
    private readonly NamedItem _zallerenObject;

    /// <summary>
    /// Keeps the source item so its Id can be read back when checked ids are collected; the
    /// displayed text is the item's Name.
    /// </summary>
    public ObjectTreeItem(NamedItem o) : base(o.Name) => _zallerenObject = o;

    public NamedItem ZallerenObject => _zallerenObject;
}

internal class TreeBuilder
{
    private readonly ExtendedTree _extendedTree;
    private readonly ZallerenChannelSettings _initialChannelSettings;

    /// <summary>
    /// filled in AddX methods with immediate 
    /// update of collection to easy search
    /// of essentianal models
    /// </summary>
    private readonly List<ObjectTreeItem> _cameras = new List<ObjectTreeItem>();
    private readonly List<ObjectTreeItem> _users = new List<ObjectTreeItem>();
    private readonly List<ObjectTreeItem> _domains = new List<ObjectTreeItem>();
    private readonly List<ObjectTreeItem> _archives = new List<ObjectTreeItem>();

    public TreeBuilder(ExtendedTree extendedTree, ZallerenChannelSettings initialChannelSettings)
    {
        _extendedTree = extendedTree;
        _initialChannelSettings = initialChannelSettings;
    }

    public void Initialize(TokenContainer data)
    {
        // Clearing the flat lists first lets a rerun start without stale items from an earlier
        // build.
        ResetTreeCollections();

        var root = _extendedTree.GetRoot();
        var rootOfDeviceSections = new FolderTreeItem(ChannelSettings.AllObjectsRootSectionName);
        root.Children.Add(rootOfDeviceSections);

        AddDoorsToTree(data.Session, rootOfDeviceSections);

        root.SetExpandRecursiveFromParent(true);

        // The expansion flag comes from the initial settings, not from the view model's current
        // IsFilteringByObjects.
        _extendedTree.ExpandAllTree(_initialChannelSettings.IsFilteringByObjects);
    }

    #region Public methods
    /// <summary>
    /// AddDoorsToTree stores door items in _cameras, so this returns the ids of the checked doors.
    /// </summary>
    public List<int> GetDoorIds() => _cameras.ToCheckedIds();

    public List<int> GetDeviceIds() => _domains.ToCheckedIds();

    public List<int> GetUserIds() => _users.ToCheckedIds();

    public List<int> GetOperatorIds() => _archives.ToCheckedIds();
    #endregion

    #region Private methods
    private void FillObjects(string sectionDisplayName, IEnumerable<NamedItem> objectsCollection, List<int> applicableObjectIdList, FolderTreeItem treeSection, List<ObjectTreeItem> filledObjectCollection)
    {
        var objectSection = new FolderTreeItem(sectionDisplayName);
        treeSection.Children.Add(objectSection);

        foreach (var obj in objectsCollection)
        {
            var objectViewModel = new ObjectTreeItem(obj);
            objectSection.Children.Add(objectViewModel);
            filledObjectCollection.Add(objectViewModel);

            if (applicableObjectIdList.Contains(obj.Id))
            {
                objectViewModel.IsChecked = true;
            }
        }
    }

    private void AddUsersToTree(ResourceCatalog users, FolderTreeItem r)
    {
        var rootOfUsers = new FolderTreeItem(ChannelSettings.UsersTreeSectionName);
        r.Children.Add(rootOfUsers);

        foreach (var userGroup in users.DeviceItems)
        {
            var viewOfUserGroup = new FolderTreeItem(userGroup.Status.Name);
            rootOfUsers.Children.Add(viewOfUserGroup);

            foreach (var user in userGroup.Cardholders)
            {
                AddCheckableTreeViewItem(user, _initialChannelSettings.UserIdList, viewOfUserGroup, _users);
            }
        }

        foreach (var d in users.ResourceItems)
        {
            AddCheckableTreeViewItem(d, _initialChannelSettings.UserIdList, rootOfUsers, _users);
        }
    }

    /// <summary>
    /// Doors in a group go under a folder named after that group; RootDoors go straight under the
    /// doors section, after all group folders.
    /// </summary>
    private void AddDoorsToTree(DoorTree d, FolderTreeItem r)
    {
        var shiftDoorsSection = new FolderTreeItem(ChannelSettings.DoorsTreeSectionName);
        r.Children.Add(shiftDoorsSection);

        foreach (var shiftDoorGroup in d.GroupDoors)
        {
            var shiftGroupTreeModel = new FolderTreeItem(shiftDoorGroup.Group.Name);
            shiftDoorsSection.Children.Add(shiftGroupTreeModel);

            foreach (var shiftDoor in shiftDoorGroup.Doors)
            {
                AddCheckableTreeViewItem(shiftDoor, _initialChannelSettings.DoorIdList, shiftGroupTreeModel, _cameras);
            }
        }

        foreach (var shiftDoor in d.RootDoors)
        {
            AddCheckableTreeViewItem(shiftDoor, _initialChannelSettings.DoorIdList, shiftDoorsSection, _cameras);
        }
    }

    private static void AddCheckableTreeViewItem(NamedItem shiftModel, List<int> applicableObjectIdList, FolderTreeItem treeSection, List<ObjectTreeItem> filledObjectCollection)
    {
        var objectViewModel = new ObjectTreeItem(shiftModel);
        treeSection.Children.Add(objectViewModel);
        filledObjectCollection.Add(objectViewModel);

        // Every item is added to the list before the check, so unchecked items are still tracked
        // and can be checked later; an id listed twice has no extra effect.
        if (applicableObjectIdList.Contains(shiftModel.Id))
        {
            objectViewModel.IsChecked = true;
        }
    }

    private void ResetTreeCollections()
    {
        _extendedTree.Collection.Clear();
        _cameras.Clear();
        _domains.Clear();
        _users.Clear();
        _archives.Clear();
    }
    #endregion
}

/// <summary>
/// Folder nodes use a fixed folder icon and are not ObjectTreeItems, so they never add ids to the
/// results.
/// </summary>
internal class FolderTreeItem : CheckableTreeViewModelWithIcon
{
    public FolderTreeItem(string objectName) : base(objectName, "ConfiguratorFilledFolder19Px")
    {
    }
}

internal static class TreeViewModelExtensions
{
    /// <summary>
    /// IsChecked is nullable, and null counts as unchecked. For items with IsChecked true, null and
    /// false and Ids 4, 7 and 9, the result is [4].
    /// </summary>
    public static List<int> ToCheckedIds(this List<ObjectTreeItem> filledListOfCheckableTreeItem) => filledListOfCheckableTreeItem.Where(x => x.IsChecked.GetValueOrDefault()).Select(z => z.ZallerenObject.Id).ToList();
}
