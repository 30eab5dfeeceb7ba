/*
 * Shows access control territories as a checkable tree in an ExtendedTree and keeps, per domain
 * name, the list of checked device ids. BuildTree clears the tree, moves the current selection
 * aside as the previous one, starts an empty selection, adds a root folder, and under it one
 * folder per domain, filled recursively. Each door or sensor leaf gets a checked-state handler and
 * is then checked if the previous selection held its id. The handler adds or removes ids in the
 * current selection. ClearTree detaches leaf handlers and recreates the root collection, both on
 * rebuild and on Dispose.
 */
using GUISDK;
using GUISDK.Controls.Trees.ViewModels.TreeViewModels;
using ParsecPlugin.Parsec;
using System;
using System.Collections.Generic;
using System.Linq;
using CheckableTreeViewModel = GUISDK.Controls.Trees.ViewModels.TreeViewModels.CheckableTreeViewModelWithIcon;

namespace ParsecPlugin
{
    internal class TerritoriesTreeController : IDisposable
    {
        private readonly ExtendedTree _territoriesTreeView;

        /// <summary>
        /// Selection that was current before the last rebuild; it is only read while leaves are
        /// created, to restore their checked state.
        /// </summary>
        private Dictionary<string, List<Guid>> _previousSelectedDomainNameDeviceIdsDictionary;

        private FolderTreeElementViewModel _rootFolderTreeElementVm;

        private Dictionary<string, List<Guid>> _selectedDomainNameDeviceIdsDictionary;

        /// <summary>
        /// Only the dictionary is copied, so adding or removing domains here never changes the
        /// caller's dictionary.
        /// </summary>
        public TerritoriesTreeController(ExtendedTree territoriesTreeView, Dictionary<string, List<Guid>> previousSelectedDomainNameDeviceIdsDictionary)
        {
            SelectedDomainNameDeviceIdsDictionary = new Dictionary<string, List<Guid>>(previousSelectedDomainNameDeviceIdsDictionary);

            _territoriesTreeView = territoriesTreeView;
        }

        /// <summary>
        /// Replaced by a new, empty dictionary at the start of each BuildTree.
        /// </summary>
        public Dictionary<string, List<Guid>> SelectedDomainNameDeviceIdsDictionary
        {
            get => _selectedDomainNameDeviceIdsDictionary;
            private set => _selectedDomainNameDeviceIdsDictionary = value;
        }
        
        public void Dispose()
        {
            ClearTree();
        }
        
        /// <summary>
        /// Example: two domain nodes give a root with two domain folders, each holding its own
        /// subtree, and the whole tree is then expanded.
        /// </summary>
        public void BuildTree(IList<TreeItemTerritory> territoryNodes)
        {
            ResetTree();

            foreach (var territoryNode in territoryNodes)
            {
                AddDomainTerritoryNode(territoryNode);
            }

            _territoriesTreeView.ExpandAllTree(true);
        }
        
        private void AddDomainTerritoryNode(TreeItemTerritory domainTerritoryNode)
        {
            // A domain node always becomes a folder whatever its Type, and its Name is the domain
            // key for every device beneath it.
            var folderTreeElementVm = new FolderTreeElementViewModel(domainTerritoryNode.Name);

            _rootFolderTreeElementVm.Children.Add(folderTreeElementVm);

            AddChildTerritoryNodesToFolderTreeElementVm(domainTerritoryNode.Children, domainTerritoryNode.Name, folderTreeElementVm);
        }

        private void ResetTree()
        {
            ClearTree();

            // This must happen before the new empty dictionary is assigned, or the checked states
            // to restore would be lost.
            _previousSelectedDomainNameDeviceIdsDictionary = SelectedDomainNameDeviceIdsDictionary;

            SelectedDomainNameDeviceIdsDictionary = new Dictionary<string, List<Guid>>();

            var rootFolder = new FolderTreeElementViewModel(Localization.Strings.Plugins.Integration.Parsec.Settings.AllTerritories);
            
            _rootFolderTreeElementVm = rootFolder;

            _territoriesTreeView.GetRoot().Children.Add(rootFolder);
        }

        private void ClearTree()
        {
            foreach (var treeViewModelLeaf in _territoriesTreeView.GetRoot().GetAllLeafs())
            {
                var treeElementVm = treeViewModelLeaf as CheckableTreeViewModelWithIcon;

                if (treeElementVm == null)
                {
                    return;
                }

                // Handlers are detached so that discarded nodes can no longer change the
                // selection.
                treeElementVm.CheckedStateChanged -= HandleTreeElementCheckedStateChanged;
            }

            _territoriesTreeView.ReCreateRootCollection();
        }

        private void AddChildTerritoryNodesToFolderTreeElementVm(List<TreeItemTerritory> childTerritoryNodes,
            string domainName, CheckableTreeViewModelWithIcon parentFolderTreeElementVm)
        {
            foreach (var territoryNode in childTerritoryNodes)
            {
                string imagePath;

                // Folders recurse with the same domainName, so devices at any depth are keyed by
                // their domain.
                if (territoryNode.Type == TerritoryTypes.Folder)
                {
                    var folderTreeElementVm = new FolderTreeElementViewModel(territoryNode.Name);

                    parentFolderTreeElementVm.Children.Add(folderTreeElementVm);

                    AddChildTerritoryNodesToFolderTreeElementVm(territoryNode.Children,
                        domainName, folderTreeElementVm);

                    continue;
                }

                // Any type that is neither a folder nor a door gets the sensor icon.
                imagePath = territoryNode.Type == TerritoryTypes.Door ? "Entrance16" : "Sensor16";

                var treeElementVm = new TerritoryTreeElementViewModel(territoryNode.Id, territoryNode.Name,
                    domainName, imagePath);

                // The handler is attached before IsChecked is set, so a change raised by that
                // assignment is seen by the handler.
                treeElementVm.CheckedStateChanged += HandleTreeElementCheckedStateChanged;

                parentFolderTreeElementVm.Children.Add(treeElementVm);

                // Example: with a previous selection of {"A": [id1]}, a leaf with id1 under domain
                // "A" comes up checked, but the same id under domain "B" does not.
                treeElementVm.IsChecked = _previousSelectedDomainNameDeviceIdsDictionary.ContainsKey(domainName) &&
                                            _previousSelectedDomainNameDeviceIdsDictionary[domainName].Contains(territoryNode.Id);
            }
        }

        /// <summary>
        /// Unchecking removes only one occurrence of the id. A domain entry is created on the first
        /// event for that domain, even when the event is an uncheck.
        /// </summary>
        private void HandleTreeElementCheckedStateChanged(CheckableTreeViewModel treeElementVm)
        {
            var territoryTreeElementVm = treeElementVm as TerritoryTreeElementViewModel;

            // Example: a folder node makes the cast null, so null ?? true returns early; a
            // territory leaf with IsChecked null (indeterminate) gives !false, which also returns;
            // only a true or false state continues.
            if (!territoryTreeElementVm?.IsChecked.HasValue ?? true)
            {
                return;
            }

            List<Guid> deviceIds;

            if (!SelectedDomainNameDeviceIdsDictionary.TryGetValue(territoryTreeElementVm.DomainName, out deviceIds))
            {
                deviceIds = new List<Guid>();

                SelectedDomainNameDeviceIdsDictionary[territoryTreeElementVm.DomainName] = deviceIds;
            }

            if (territoryTreeElementVm.IsChecked.Value)
            {
                deviceIds.Add(territoryTreeElementVm.DeviceId);

                return;
            }

            deviceIds.Remove(territoryTreeElementVm.DeviceId);
        }
    }
}
