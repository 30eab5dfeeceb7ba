/*
 * Reports and sets the availability of drives identified by Guid.
 */
using System;

internal interface IDriveAvailability
{
	bool IsDriveAvailable(Guid drive, bool needAdditionalCheck);

	void SetDriveAsUnavailable(Guid drive);

	void SetDriveAsAvailable(Guid drive);
}
