using System;

/// <summary>
/// Sets this computer's clock; TimeSynchronizer hands it the store's averaged time (UTC). 095's SystemClockController
/// (the platform services' clock) is the one (the written ServerTimeSetter did its work).
/// </summary>
public interface ISystemTimeSetter
{
	void SetSystemTime(DateTime dateTime);
}
