/*
 * Passes a log message when the settings allow everyone, when its employee group is allowed, or
 * when the employee itself is allowed; the checks run in that order and the first match wins.
 */
using System;
using System.Linq;
using CalraTec;

namespace MiteNo
{
    class EmployeeFilter : IMessageFilter
    {
        private readonly EmployeeFilterSettings _settings_v1;

        public EmployeeFilter(EmployeeFilterSettings filterSettings)
        {
            _settings_v1 = filterSettings;
        }

        #region Implementation of IMessageFilter

        public bool VerifyMessage(LogMessage message)
        {
            if (_settings_v1.AllowAll)
            {
                return true;
            }
            var employeeGroupId = System.Guid.Parse(message.EmployeeGroupId);
            if (_settings_v1.AllowedGroups.Contains(employeeGroupId))
            {
                return true;
            }

            // Reached only when the group did not match, so an unparsable EmployeeID throws only
            // in that case.
            var employeeId = System.Guid.Parse(message.EmployeeID);
            if (_settings_v1.AllowedEmployees.Contains(employeeId))
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
