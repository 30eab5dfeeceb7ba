/*
 * Tracks drive availability by GUID, with an optional additional check when queried.
 */
using System;

internal interface IDriveAvailability
{
	bool IsDriveAvailable(Guid drive, bool needAdditionalCheck);

	void SetDriveAsUnavailable(Guid drive);

	void SetDriveAsAvailable(Guid drive);
}
