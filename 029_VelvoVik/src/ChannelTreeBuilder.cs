/*
 * Builds a checkable tree of doors under an "all objects" folder and reads back which door IDs the
 * user checked. Populate empties the tree and every category list, then adds the root folder and a
 * doors section, pre-checking each door whose ID is already in the channel settings. Each item
 * added is both attached to a folder node and recorded in a category list, so the getters read
 * checked state from those lists without walking the tree. Call Populate before the getters, or
 * they return empty lists.
 */
using System;
using System.Collections.Generic;
using GUISDK;
using JetBrains.Annotations;
using Localization;
using VelvoVik.Settings;

internal class ChannelTreeBuilder
{
    private readonly ExtendedTree _extendedTree;
    private readonly ZallerenChannelSettings _channelSettings;
    /// <summary>
    /// Each list holds the leaf items of one category, in the order they were added, and is emptied
    /// by Clear on every Populate.
    /// </summary>
    private readonly List<ZallerenObjectTreeItem> _doorItems = new List<ZallerenObjectTreeItem>();
    private readonly List<ZallerenObjectTreeItem> _userItems = new List<ZallerenObjectTreeItem>();
    private readonly List<ZallerenObjectTreeItem> _objectItems = new List<ZallerenObjectTreeItem>();
    private readonly List<ZallerenObjectTreeItem> _extraItems = new List<ZallerenObjectTreeItem>();


    
    public ChannelTreeBuilder( ExtendedTree extendedTree, ZallerenChannelSettings initialChannelSettings )
    {
        _extendedTree = extendedTree;
        _channelSettings = initialChannelSettings;
    }


    public void Populate( [NotNull] TokenHolder holder )
    {
        // Clearing first keeps a second Populate from leaving stale items in the lists, which
        // would repeat IDs in the getters' results.
        Clear();

        var root = _extendedTree.GetRoot();
        var filterTreeViewModel = new FolderTreeNode( Strings.Plugins.Integration.Zalleren.Settings.ChannelSettings.AllObjectsRootSectionName );
        root.Children.Add( filterTreeViewModel );
        AddDoors( holder.DoorHierarchy, filterTreeViewModel );

        root.SetExpandRecursiveFromParent( true );

        // Whether the tree opens fully expanded depends on the settings' IsFilteringByObjects
        // flag.
        _extendedTree.ExpandAllTree(_channelSettings.IsFilteringByObjects);
    }


    [NotNull]
    public List<int> GetCheckedDoorIds()
    {
        return _doorItems.GetCheckedIds();
    }


    [NotNull]
    public List<int> GetCheckedObjectIds()
    {
        return _objectItems.GetCheckedIds();
    }


    [NotNull]
    public List<int> GetCheckedUserIds()
    {
        return _userItems.GetCheckedIds();
    }


    [NotNull]
    public List<int> GetCheckedExtraIds()
    {
        return _extraItems.GetCheckedIds();
    }


    private void AddSection( [NotNull] String sectionName, [NotNull] IEnumerable<EntityBase> objects, [NotNull] List<Int32> checkedIds, [NotNull] FolderTreeNode parent,
                             [NotNull] List<ZallerenObjectTreeItem> items )
    {
        var sectionVm = new FolderTreeNode( sectionName );
        parent.Children.Add( sectionVm );

        foreach ( var zallerenObject in objects )
        {
            var treeViewModel = new ZallerenObjectTreeItem( zallerenObject );
            sectionVm.Children.Add( treeViewModel );
            items.Add( treeViewModel );

            // Pre-checks items already selected: with ID list {3, 7}, object 7 is checked and
            // object 5 keeps its default state.
            if ( checkedIds.Contains( zallerenObject.Id ) ) 
                treeViewModel.IsChecked = true;
        }
    }
    
    
    private void AddUsers( [NotNull] ItemCatalog catalog, [NotNull] FolderTreeNode parent )
    {
        var usersSection = new FolderTreeNode(Strings.Plugins.Integration.Zalleren.Settings.ChannelSettings.UsersTreeSectionName);
        parent.Children.Add(usersSection);

        // Each batch gets a folder named after its status, and its cardholders go inside it;
        // primary items then sit directly under the users section.
        foreach ( var batch in catalog.SecondaryItems )
        {
            var batchNode = new FolderTreeNode(batch.Status.Name);
            usersSection.Children.Add(batchNode);

            foreach ( var cardholder in batch.Cardholders )
            {
                AddItem( cardholder, _channelSettings.UserIdList, batchNode, _userItems );
            }
        }

        foreach ( var cardholder in catalog.PrimaryItems )
        {
            AddItem( cardholder, _channelSettings.UserIdList, usersSection, _userItems );
        }
    }


    private void AddDoors([NotNull] GroupHierarchy hierarchy, [NotNull] FolderTreeNode parent )
    {
        var doorsSection = new FolderTreeNode( Strings.Plugins.Integration.Zalleren.Settings.ChannelSettings.DoorsTreeSectionName );
        parent.Children.Add( doorsSection );

        // Grouped doors go into a folder per group first, then ungrouped doors go straight under
        // the doors section; both land in _doorItems, so GetCheckedDoorIds reports both.
        foreach (var groupNode in hierarchy.Groups)
        {
            var groupFolder = new FolderTreeNode( groupNode.Group.Name );
            doorsSection.Children.Add( groupFolder );

            foreach ( var door in groupNode.Items )
            {
                AddItem( door, _channelSettings.DoorIdList, groupFolder, _doorItems );
            }
        }


        foreach ( var door in hierarchy.Doors )
        {
            AddItem( door, _channelSettings.DoorIdList, doorsSection, _doorItems );
        }
    }
    
    
    private static void AddItem( [NotNull] EntityBase zallerenObject, [NotNull] List<Int32> checkedIds, [NotNull] FolderTreeNode parent,
                                 [NotNull] List<ZallerenObjectTreeItem> items )
    {
        var item = new ZallerenObjectTreeItem( zallerenObject );
        parent.Children.Add( item );
        items.Add( item );

        // Contains scans the settings list for every item, so the cost grows with both list sizes.
        if ( checkedIds.Contains( zallerenObject.Id ) ) 
            item.IsChecked = true;
    }
    
    
    private void Clear()
    {
        // The whole tree collection is cleared, not just the children of the root.
        _extendedTree.Collection.Clear();
        _doorItems.Clear();
        _userItems.Clear();
        _objectItems.Clear();
        _extraItems.Clear();
    }
}
