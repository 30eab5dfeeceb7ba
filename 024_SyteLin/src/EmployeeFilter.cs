/*
 * Passes a log message when all employees are allowed, or when its CorrelationId is an allowed
 * group or its ParentId is an allowed employee.
 */
using System.Linq;
using SyteLin.RusGuard.DAL.Entities.Entity.Log;
using MiteNo;

internal class EmployeeFilter: IEventFilter
{
	
	private readonly EmployeeFilterSettings settings;

	public EmployeeFilter(EmployeeFilterSettings settings)
	{
		this.settings = settings;
	}
	public bool IsAllowed(LogMessage message)
	{
		if (this.settings.AllowAll)
		{
			return true;
		}
		// Either match is enough, and missing ids are looked up as their type's default value.
		if (this.settings.AllowedGroups.Contains(message.CorrelationId.GetValueOrDefault()))
		{
			return true;
		}
		if (this.settings.AllowedEmployees.Contains(message.ParentId.GetValueOrDefault()))
		{
			return true;
		}
		return false;
	}
}
