/*
 * Declares archive maintenance operations: freeing drive space, deleting by age, clearing a cache,
 * creating archive ids, and reading drive parts, drive configuration and archive times.
 */
using Gardalor.Archiving;
using Gardalor.NewArchive;
using System;


public interface IArchiveMaintenance
{
    bool HasPendingDeletes();
    bool TryFreeDriveSpace(Guid driveId, out long freeSpace);
    /// <summary>
    /// The age limit is a double number of days, so fractions of a day can be passed.
    /// </summary>
    void DeleteOlderThan(double deepnessInDays);
    void ClearCache();
    Guid CreateArchiveId(DateTime time, bool isForce, ArchiveTypes archiveType);
    void SetLastArchiveTime(DateTime min);
    bool TryGetMinArchiveTime(Guid driveId, out DateTime minTime);
    System.Collections.Generic.List<ArchiveLogicDrivePart> GetDriveParts();
    System.Collections.Generic.List<ArchiveLogicDrivePart> GetDriveParts(ArchiveTypes archiveType);
    ArchiveLogicDriveConfig GetDriveConfig(Guid driveId);
    DateTime? GetLastArchiveTime(Guid driveId);
}
