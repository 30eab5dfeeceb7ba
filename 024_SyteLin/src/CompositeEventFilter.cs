/*
 * Combines the message-type, employee and driver-device filters, all built from one channel
 * settings object, so that a log message passes only if all three accept it.
 */
using System.Collections.Generic;
using SyteLin.RusGuard.DAL.Entities.Entity.Log;
using MiteNo;

internal class CompositeEventFilter: IEventFilter
{

	private readonly List<IEventFilter> filters = new List<IEventFilter>();

	public CompositeEventFilter(RusGuardChannelSettings settings)
	{
		MessageTypeFilter item = new MessageTypeFilter(settings.MsgTypeFilterSettings);
		this.filters.Add(item);
		EmployeeFilter item2 = new EmployeeFilter(settings.EmployeeFilterSettings);
		this.filters.Add(item2);
		DriverDeviceFilter item3 = new DriverDeviceFilter(settings.DriverFilterSettings);
		this.filters.Add(item3);
	}

	public bool IsAllowed(LogMessage message)
	{
		// Filters run in the order they were added; the first refusal returns false, and the later
		// filters are not asked.
		foreach (IEventFilter current in this.filters)
		{
			if (!current.IsAllowed(message))
			{
				return false;
			}
		}
		return true;
	}
}
