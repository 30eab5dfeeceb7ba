/*
 * Declares drive-side archive contracts: availability flags per drive Guid, a count of occupied
 * bytes, freeing space and pruning by age, and a node store that finds, steps through, updates and
 * deletes archive files and lists their fragments, time intervals and catalog entries.
 */
using System;
using System.Collections.Generic;
using MacroscopSDK;
using Gardalor.Archiving;
using Gardalor.NewArchive;

internal interface IDriveAvailability
{
    /// <summary>
    /// The caller decides through the flag whether an extra check is requested on top of the plain
    /// availability query.
    /// </summary>
    bool IsDriveAvailable(Guid drive, bool needAdditionalCheck);
    void SetDriveAsUnavailable(Guid drive);
    void SetDriveAsAvailable(Guid drive);
}
internal interface IDriveSpaceReporter { long GetDriveOccupiedBytes();}
internal interface IFreeSpaceManager
{
    bool CanFreeSpace();
    bool TryFreeSpace(Guid driveId, out long deletedBytes);
    void DeleteFilesByMaxDeepness(double maxDeepnessInDays);
    bool TryGetMinArchiveTime(Guid driveId, out DateTime result);
}
internal interface IArchiveStore
{
    ArchiveFile FindNode(ArchiveDrive driveId);
    /// <summary>
    /// The amount of collected nodes has an upper bound, and the list of repositories passed as the
    /// matching rule filters them.
    /// </summary>
    List<ArchiveFile> CollectNodes(long maxAmount, List<IArchiveRepository> matchingRule);
    void DeleteNode(ArchiveFile archiveRecord);
    void UpdateNode(ArchiveFile archiveRecord);
    void SetNodeSize(ArchiveFile archiveRecord, long rfOffset);
    ArchiveFile FindNodeAt(ArchiveDrive driveId, DateTime dateTime, SearchTypes searchType);
    ArchiveFile GetNextNode(ArchiveFile archiveRecord);
    ArchiveFile GetPreviousNode(ArchiveFile archiveRecord);
    IEnumerable<ArchiveCatalogEntry> GetCatalogEntries();
    List<ArchiveFile> GetAllNodes();
    List<RecordFragment> GetRecordFragments(ArchiveDrive driveId, DateTime weekMonday);
    List<ArchiveDateTimeInterval> GetTimeIntervals(ArchiveDrive driveId, DateTime minTime, DateTime maxTime);
    void FlushIndex();
    void RefreshDrive(ArchiveDrive driveId);
    bool TryGetLastArchiveTime(Guid recordId, out DateTime time);
    bool TryGetDriveTime(ArchiveDrive driveId, out DateTime time);
}
