/*
 * A node in the employee filter tree that holds a group record, its employees, its child groups, a
 * selection flag and two flags for the view.
 */
namespace MiteNo
{
    using CalraTec;
    using System.Collections.Generic;

    internal class GroupViewModel
    {
        public bool IsSelected { get; set; }

        public List<EmployeeViewModel> Employees { get; private set; }

        public List<GroupViewModel> ChildGroups { get; set; }

        public AcsEmployeeGroup Group { get; set; }

        public bool IsSelectable { get; set; }

        public bool CanContainEmployeesToSelect { get; set; }

        /// <summary>
        /// By default a group can be selected and can hold employees, and it starts with empty
        /// lists. The built-in groups turn these flags off themselves.
        /// </summary>
        public GroupViewModel()
        {
            IsSelectable = true;
            CanContainEmployeesToSelect = true;
            Employees = new List<EmployeeViewModel>();
            ChildGroups = new List<GroupViewModel>();
        }
    }
}
