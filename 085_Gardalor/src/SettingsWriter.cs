/*
 * Declares a store of sizes keyed by drive Guid with a reset, and a tracker that adds or subtracts
 * used bytes and snapshots file space for a reader.
 */
using System;

internal interface IDriveSizeStore
{
	Int64 GetDriveSize(Guid driveId);
	void SetDriveSize(Guid driveId, Int64 size);
	void ResetSizes();
}

internal interface IFileSpaceTracker
{
	FileSpaceSnapshot CreateSnapshot(IArchiveReader reader, Int64 size);
	void AddUsedBytes(Guid driveId, Int64 bytes);
	void SubtractUsedBytes(Guid driveId, Int64 bytes);
}
