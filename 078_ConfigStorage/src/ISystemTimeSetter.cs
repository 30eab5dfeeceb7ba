using System;

/// <summary>
/// Sets this computer's clock; TimeSynchronizer hands it the store's averaged time (UTC).
/// </summary>
public interface ISystemTimeSetter
{
	void SetUtcTime(DateTime utcTime);
}
