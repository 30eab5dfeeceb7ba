/*
 * Contract for freeing drive space, deleting files by age, and finding earliest archive time.
 */
using System;

internal interface IArchiveCleaner
{
	bool CanFreeSpace();

	bool TryFreeSpace(Guid driveId, out long deletedBytes);

	void DeleteFilesByMaxDeepness(double maxDeepnessInDays);

	bool TryGetMinArchiveTime(Guid driveId, out DateTime result);
}
