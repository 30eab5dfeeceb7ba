/*
 * Declares per-drive contracts: retention tracking by size and by time with a reset, notification
 * of archive state changes, and checks of integer slot indexes against a capacity.
 */
using System;

internal interface IDriveRetentionTracker
{
	void ResetRetention(Guid driveId);
	void SetRetentionSize(Guid driveId, Int64 size);
	void SetRetentionTime(Guid driveId, DateTime time);
}
internal interface IDriveEventNotifier
{
	void NotifyStateChanged(Guid driveId, ArchiveState state);
}

internal interface IIntegerValidator
{
    Int32 GetCapacity();
    Boolean IsValidIndex(Int32 index);
    Boolean IsSlotFree(Int32 index);
}
