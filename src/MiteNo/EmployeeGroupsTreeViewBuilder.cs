/*
 * Builds an employee filter tree under a given root: a header holding an all-employees node and an
 * all-groups node, with one child per employee group under the latter, then checks the groups
 * saved in the filter settings. Every node added goes through AddTreeItemAndSubscribe, so its
 * SelectionChanged reaches OnSelectionChanged, which turns it into GroupSelectionEventArgs and
 * raises GroupSelectionChanged. Dispose walks down from _header to remove those handlers.
 * GetAllowedGroupIds reads the checked children of the all-groups node, so it yields IDs only
 * after a BuildTree call that found groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GUISDK;
using GUISDK.Controls.Trees.ViewModels.RusGuard;
using static Localization.Strings.Plugins.Integration.RusGuard.Settings;

namespace MiteNo
{
	internal class EmployeeGroupsTreeViewBuilder : ITreeBuilder
	{
		/// <summary>
		/// Tree the header is attached to; its own SelectionChanged is handled from construction
		/// until Dispose.
		/// </summary>
		private readonly TreeViewModel _root;

		/// <summary>
		/// Kept so Dispose can start its unsubscribe walk here and so the group reads and selection
		/// restore can reach the group nodes.
		/// </summary>
		private RusGuardGroupsTreeViewModel _header;
		private RusGuardGroupsTreeViewModel _allEmployeesSubHeader;
		private RusGuardGroupsTreeViewModel _allGroupsSubHeader;

		public EmployeeGroupsTreeViewBuilder(TreeViewModel root)
		{
			_root = root;
			_root.SelectionChanged += OnSelectionChanged;
		}

		public event EventHandler<GroupSelectionEventArgs> GroupSelectionChanged;

		public void BuildTree(IEnumerable<GroupViewModel> allGroups, EmployeeFilterSettings employeeFilterSettings)
		{
			// A null source leaves the tree untouched and every header field null.
			if (allGroups == null)
				return;

			// Materialised once so the emptiness check and AddGroups share a single enumeration of
			// the source.
			var allGroupsList = allGroups.ToList();
			// With no groups, no nodes are added and _allGroupsSubHeader stays null, so
			// GetAllowedGroupIds returns no IDs.
			if (!allGroupsList.Any())
				return;

			var employeesGroupName = ChannelSettingsTab.RootEmployeeGroupName;
      
			_header = new RusGuardGroupsTreeViewModel(employeesGroupName);
			AddTreeItemAndSubscribe(_header, _root);

			var allEmployeesGroupName = ChannelSettingsTab.AllEmployeesGroupName;
			// Reported by OnSelectionChanged with the employees flag set and Guid.Empty as its ID.
			_allEmployeesSubHeader = new RusGuardGroupsTreeViewModel(allEmployeesGroupName,
				RusGuardGroupsTreeItemType.Employees, default(Guid));
			AddTreeItemAndSubscribe(_allEmployeesSubHeader, _header);

			var allGroupsName = ChannelSettingsTab.EmployeesGroupsFakeGroupName;
			_allGroupsSubHeader = new RusGuardGroupsTreeViewModel(allGroupsName,
				RusGuardGroupsTreeItemType.EmployeeGroups, default(Guid));
			AddTreeItemAndSubscribe(_allGroupsSubHeader, _header);

			// Group nodes must exist before SetSelectedGroups, which only looks at this node's
			// children.
			AddGroups(allGroupsList, _allGroupsSubHeader);

			SetSelectedGroups(employeeFilterSettings);
			_header.IsExpanded = true;
			_allGroupsSubHeader.IsExpanded = true;
		}

		public IEnumerable<Guid> GetAllowedGroupIds()
		{
			if (_allGroupsSubHeader == null)
				return Enumerable.Empty<Guid>();
			// Lazy query, so it reflects check state when enumerated; the cast holds because
			// AddGroups adds only RusGuardGroupsTreeViewModel nodes here.
			return _allGroupsSubHeader.Children
				.Where(item => ((RusGuardGroupsTreeViewModel)(item)).IsChecked == true)
				.Select(item => ((RusGuardGroupsTreeViewModel)(item)).Id);
		}

		/// <summary>
		/// Removes the handlers from the root and from every node this builder added.
		/// </summary>
		public void Dispose()
		{
			if (_root != null)
				_root.SelectionChanged -= OnSelectionChanged;
			if (_header != null)
				UnsubscribeTree(_header);
		}

		/// <summary>
		/// Mirrors AddTreeItemAndSubscribe recursively; removing a handler that is not attached has
		/// no effect on a C# event.
		/// </summary>
		private void UnsubscribeTree(TreeViewModel node)
		{
			node.SelectionChanged -= OnSelectionChanged;
			foreach (TreeViewModel child in node.Children)
				UnsubscribeTree(child);
		}

		private void OnSelectionChanged(TreeViewModel treeViewModel, bool isSelected)
		{
			var treeItemModel = (RusGuardGroupsTreeViewModel)treeViewModel;
			// The event's AllGroupsSelected flag carries whether the node is the all-employees
			// item.
			var isEmployees = treeItemModel.ItemType == RusGuardGroupsTreeItemType.Employees;
			var eventArgs = new GroupSelectionEventArgs(isSelected, isEmployees, treeItemModel.Id);
			GroupSelectionChanged?.Invoke(this, eventArgs);
		}

		private void AddGroups(IEnumerable<GroupViewModel> groups, TreeViewModel groupsParentTreeVm)
		{
			foreach (var group in groups)
			{
				var groupName = group.Group.Name;
				// Guid.Parse throws on an ID that is not a GUID, stopping the build with the
				// earlier groups already added.
				var id = Guid.Parse(group.Group.ID);
				var groupVm = new RusGuardGroupsTreeViewModel(groupName, RusGuardGroupsTreeItemType.EmployeeGroup, id);

				AddTreeItemAndSubscribe(groupVm, groupsParentTreeVm);
			}
		}

		private void AddTreeItemAndSubscribe(TreeViewModel child, TreeViewModel parent)
		{
			parent.Children.Add(child);
			child.SelectionChanged += OnSelectionChanged;
		}

		private void SetSelectedGroups(EmployeeFilterSettings employeeFilterSettings)
		{
			// Both lists empty means nothing is checked; AllowedEmployees only opens the branch,
			// so with employees listed but no groups, the loop runs and checks nothing.
			if (employeeFilterSettings.AllowedEmployees.Any() || employeeFilterSettings.AllowedGroups.Any())
			{
				foreach (RusGuardGroupsTreeViewModel child in _allGroupsSubHeader.Children)
				{
					if (employeeFilterSettings.AllowedGroups.Contains(child.Id))
					{
						child.IsChecked = true;
					}
				}
			}
		}
	}

	internal class GroupSelectionEventArgs : EventArgs
	{
		public GroupSelectionEventArgs(bool isSelected, bool allGroupsSelected, Guid selectedGroupId)
		{
			IsSelected = isSelected;
			AllGroupsSelected = allGroupsSelected;
			SelectedGroupId = selectedGroupId;
		}

		public bool IsSelected { get; private set; }
		public bool AllGroupsSelected { get; private set; }
		public Guid SelectedGroupId { get; private set; }
	}
}
