/*
 * Passes log messages whose session id is in the allowed device list, or every message when
 * AllowAllDevices is set.
 */
using System.Linq;
using SyteLin.RusGuard.DAL.Entities.Entity.Log;
using MiteNo;

internal class DriverDeviceFilter: IEventFilter
{
	
	private readonly DriverFilterSettings settings;

	public DriverDeviceFilter(DriverFilterSettings settings)
	{
		this.settings = settings;
	}
	public bool IsAllowed(LogMessage message)
	{
		if (this.settings.AllowAllDevices)
		{
			return true;
		}
		// A message with no SessionId is checked as that type's default value.
		if (this.settings.AllowedDevices.Contains(message.SessionId.GetValueOrDefault()))
		{
			return true;
		}
		return false;
	}
}
