/*
 * Contract to free drive space, prune by a day limit, and report the earliest time.
 */
using System;

interface IArchiveSpaceManager
{
    bool CanFreeSpace();
    bool TryFreeSpace(Guid driveId, out long deletedBytes);
    void DeleteFilesByMaxDeepness(double maxDeepnessInDays);
    bool TryGetMinArchiveTime(Guid driveId, out DateTime result);
}
