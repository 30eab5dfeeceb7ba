/*
 * Lets a user pick employee groups and single employees as a filter, starting from saved settings
 * and turning the picks back into settings. The constructor builds a fixed tree: a root holding
 * the All Employees group and a section group whose children are the same list as Groups.
 * LoadEmployeeFilterViewModelAsync then fills Groups through the client and copies every employee
 * into All Employees. BuildTree gives the flat _allGroups list to a tree builder and listens for
 * its selection events. Call order matters: load before BuildTree, because both read
 * _employeeFilterSettings, and BuildTree before GetEmployeeFilterSettings, which reads group IDs
 * from _treeBuilder.
 */
namespace MiteNo
{
    using CalraTec;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using static Localization.Strings.Plugins.Integration.RusGuard.Settings;

    using GUISDK.Helpers;
    using GUISDK.Helpers;

    internal class EmployeeFilterViewModel : BaseViewModel
    {
        private EmployeeFilterSettings _employeeFilterSettings;

        private ITreeBuilder _treeBuilder;

        public GroupViewModel AllEmployeesGroup { get; }

        /// <summary>
        /// Every loaded group in the order it was added, parents before children, used for ID
        /// lookups and handed to the tree builder.
        /// </summary>
        private readonly List<GroupViewModel> _allGroups = new List<GroupViewModel>();

        public EmployeeFilterViewModel()
        {
            AllEmployeesGroup = CreateAllEmployeesGroup();

            var rootGroup = CreateRootGroup();
            rootGroup.ChildGroups.Add(AllEmployeesGroup);

            // Groups must be set before the section group is created, because that group takes
            // this list object as its ChildGroups, so groups loaded later appear under it.
            Groups = new List<GroupViewModel>() { };
            var emplFSectionGroup = CreateEmployeeFilterSectionGroup();
            rootGroup.ChildGroups.Add(emplFSectionGroup);

            RootGroup = new List<GroupViewModel> { rootGroup };
        }

        public List<GroupViewModel> Groups { get; }

        public List<GroupViewModel> RootGroup
        {
            get => NotifyPropertyGet(() => RootGroup);
            set => NotifyPropertySet(() => RootGroup, value);
        }

        public GroupViewModel SelectedGroup
        {
            get => NotifyPropertyGet(() => SelectedGroup);
            set => NotifyPropertySet(() => SelectedGroup, value);
        }

        public bool AllEmployeesAllowed
        {
            get => NotifyPropertyGet(() => AllEmployeesAllowed);
            set => NotifyPropertySet(() => AllEmployeesAllowed, value);
        }

        /// <summary>
        /// Top-level groups are loaded one after another. A second call adds to the existing lists
        /// rather than replacing them.
        /// </summary>
        public async Task LoadEmployeeFilterViewModelAsync(
            EmployeeFilterSettings employeeFilterSettings,
            RusGuardClient authorizedClient)
        {
            _employeeFilterSettings = employeeFilterSettings;
            AllEmployeesAllowed = _employeeFilterSettings.AllowAll;

            var response = await authorizedClient.GetAcsEmployeeGroupsAsync();

            foreach (var employeeGroup in response.GetAcsEmployeeGroupsResult)
            {
                await AddEmployeeGroupAsync(authorizedClient, Groups, employeeGroup);
            }
        }

        public EmployeeFilterSettings GetEmployeeFilterSettings()
        {
            // Employees are read only from All Employees, which holds the same view model objects
            // as the groups, so a tick made under any group counts here. An employee returned for
            // two groups gets two view models, so its ID can appear twice.
            var allowedEmployers =
                AllEmployeesGroup
                    .Employees
                    .Where(e => e.IsSelected)
                    .Select(e => Guid.Parse(e.Employee.ID))
                    .ToList();

            // Group choices come from the tree builder, not from GroupViewModel.IsSelected.
            var allowedGroups = _treeBuilder.GetAllowedGroupIds();

            return new EmployeeFilterSettings
            {
                AllowAll = AllEmployeesAllowed,
                AllowedEmployees = allowedEmployers,
                AllowedGroups = allowedGroups.ToList()
            };
        }

        public void BuildTree(ITreeBuilder treeBuilder)
        {
            // Drops the handler on the old builder so its events no longer change SelectedGroup.
            if (_treeBuilder != null)
            {
                UnsubscribeFromTreeBuilder();
            }

            _treeBuilder = treeBuilder;

            _treeBuilder.BuildTree(_allGroups, _employeeFilterSettings);
            // The handler is attached after BuildTree, so events raised during the build are not
            // handled here.
            _treeBuilder.GroupSelectionChanged += OnGroupSelectionChanged;
        }

        public void Dispose()
        {
            if (_treeBuilder == null) return;

            UnsubscribeFromTreeBuilder();
            _treeBuilder.Dispose();
        }

        private void UnsubscribeFromTreeBuilder()
        {
            _treeBuilder.GroupSelectionChanged -= OnGroupSelectionChanged;
        }

        private void OnGroupSelectionChanged(object sender, GroupSelectionEventArgs e)
        {
            // On a deselect, SelectedGroup is cleared only if it is the group being deselected, or
            // if every group is deselected while All Employees is shown. For example, deselecting
            // group A while group B is shown leaves B in place.
            if (!e.IsSelected)
            {
                if (SelectedGroup?.Group?.ID != null && e.SelectedGroupId == Guid.Parse(SelectedGroup.Group.ID))
                {
                    SelectedGroup = null;
                }
                else if (e.AllGroupsSelected && SelectedGroup == AllEmployeesGroup)
                {
                    SelectedGroup = null;
                }

                return;
            }

            if (e.AllGroupsSelected)
            {
                SelectedGroup = AllEmployeesGroup;
            }
            else if (e.SelectedGroupId == Guid.Empty)
            {
                SelectedGroup = null;
            }
            else
            {
                // Parsing here does not throw, since every ID in _allGroups was already parsed
                // when it was added. An unknown ID gives null.
                SelectedGroup = _allGroups.FirstOrDefault(item => Guid.Parse(item.Group.ID) == e.SelectedGroupId);
            }
        }

        /// <summary>
        /// Walks one group depth-first. The group is added to _allGroups and its parent before its
        /// employees and child groups are fetched. Each group costs one request.
        /// </summary>
        private async Task AddEmployeeGroupAsync(
            LNetworkServiceClient client,
            ICollection<GroupViewModel> parentsChildGroups,
            AcsEmployeeGroup employeeGroup)
        {
            var groupId = Guid.Parse(employeeGroup.ID);

            var newGroup = new GroupViewModel()
            {
                Group = employeeGroup,
                IsSelected = _employeeFilterSettings.AllowedGroups.Contains(groupId),
            };

            _allGroups.Add(newGroup);

            parentsChildGroups.Add(newGroup);

            var response = await client.GetAcsEmployeesByGroupAsync(employeeGroup.ID, false);

            foreach (var acsEmployee in response.GetAcsEmployeesByGroupResult)
            {
                var employeeId = Guid.Parse(acsEmployee.ID);
                var viewModel = new EmployeeViewModel()
                {
                    Employee = acsEmployee,
                    IsSelected = _employeeFilterSettings.AllowedEmployees.Contains(employeeId)
                };

                // The same object goes into both lists, so ticking an employee in either place
                // changes both.
                AllEmployeesGroup.Employees.Add(viewModel);

                newGroup.Employees.Add(viewModel);
            }

            foreach (var childGroup in employeeGroup.EmployeeGroups)
            {
                await AddEmployeeGroupAsync(client, newGroup.ChildGroups, childGroup);
            }
        }

        private GroupViewModel CreateEmployeeFilterSectionGroup() => new GroupViewModel
        {
            Group = new AcsEmployeeGroup { Name = ChannelSettingsTab.EmployeesGroupsFakeGroupName },
            ChildGroups = Groups,
            IsSelectable = false,
            CanContainEmployeesToSelect = false,
        };

        private static GroupViewModel CreateRootGroup() => new GroupViewModel
        {
            Group = new AcsEmployeeGroup { Name = ChannelSettingsTab.RootEmployeeGroupName },
            IsSelectable = false,
            CanContainEmployeesToSelect = false,
        };

        private static GroupViewModel CreateAllEmployeesGroup()
        {
            return new GroupViewModel
            {
                Group =
                    new AcsEmployeeGroup
                    {
                        Name = ChannelSettingsTab.AllEmployeesGroupName
                    },
                IsSelectable = false
            };
        }
    }
}
