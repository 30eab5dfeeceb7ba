/*
 * Wraps one employee record with a selection flag and a display name built from its three name
 * parts.
 */
namespace MiteNo
{
    using CalraTec;

    using GUISDK.Helpers;

    internal class EmployeeViewModel
    {
        public bool IsSelected { get; set; }

        public AcsEmployeeSlim Employee { get; set; }

        public string Name =>
            EmployeeInfoHelper.GetEmployeeFullName(new[] { Employee.FirstName, Employee.SecondName, Employee.LastName });
    }
}
