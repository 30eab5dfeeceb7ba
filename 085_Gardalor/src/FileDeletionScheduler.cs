/*
 * Chooses cached archive files to delete until the bytes marked for deletion on a given set of
 * drives reach a requested amount, and keeps a pending list of those choices. GetFilesAfter calls
 * AddFileWithMinTimeToDeleteList repeatedly. That method narrows the shared description caches by
 * priority, picks the cache whose first eligible entry is oldest among those matching the current
 * mode, and records that entry through NoteThatFileToDeleteReadyMapping. Each recorded file adds
 * its length to a per-drive tally that GetTotalSize reads back, and AddFile removes a pending file
 * and subtracts its bytes again. The pending list and the tally share one lock, while the
 * description map is copied under the lock object passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CacheDescription = ArchiveMediaDescriptionKey; // the stream description key
using FileOnFsEntirieWithAccessTimeAndSize = IArchiveStorage; // a drive, as IFileLinkCollector takes it
using FileCatalogGrouping = FileCatalogHelper;
using FileAccessEventHelper = ArchiveFileChecks;

/// <summary>
///     Менеджер файлов
/// </summary>
internal class FileDeletionScheduler : IFileLinkCollector
{
    /// <summary>
    /// Lock object for the shared description map; in this class the map is only read while holding
    /// it.
    /// </summary>
    private readonly object _fileCache;

    /// <summary>
    /// Shared map of description caches supplied by the caller; each deletion step takes a snapshot
    /// of its values rather than iterating it directly.
    /// </summary>
    private readonly Dictionary<CacheDescription, DescriptionFilesCache> _cacheForDescriptionsMap;

    private FilesCache _filesCache;

    /// <summary>
    /// Running total of pending-deletion bytes per drive: raised when a file is recorded and
    /// lowered when AddFile drops it.
    /// </summary>
    private readonly UsageTally _fileByLengthMap = new UsageTally();

    /// <summary>
    /// Files already chosen for deletion with their size and drive, so AddFile can undo exactly the
    /// amount that was added.
    /// </summary>
    private readonly List<PendingDeletion> _filesUsedForProbablyNextRecord = new List<PendingDeletion>();

    /// <summary>
    /// Guards both the pending list and the tally so the two stay in step.
    /// </summary>
    private readonly object _dictionaryForRecordingAsLocker = new object();

    public FileDeletionScheduler(Dictionary<CacheDescription, DescriptionFilesCache> cacheForDescriptionsMap, object fileCache, FilesCache filesCache)
    {
        // Only the map is checked; the lock object and files cache are stored as given.
        if (cacheForDescriptionsMap == null)
        {
            throw new ArgumentNullException("cacheForDescriptionsMap");
        }
        _cacheForDescriptionsMap = cacheForDescriptionsMap;
        _fileCache = fileCache;
        _filesCache = filesCache;
    }

    /// <summary>
    /// Получить файлы которые можно удалить
    /// </summary>
    public List<FileAccessEvent> GetFilesAfter(long skipCount, List<FileOnFsEntirieWithAccessTimeAndSize> filesEntriesInfoWithSizeList)
    {
        try
        {
            // The first pass takes only expired entries (fileSpaceLeft true), trying priorities 0,
            // 1 and 2 in turn. For each priority it keeps adding files until the pending total
            // reaches skipCount or no candidate is left. For example, with skipCount 100 and 60
            // bytes pending, at least one more file is chosen.
            for (int i = 0; i < 3; ++i)
            {
                while (GetTotalSize(filesEntriesInfoWithSizeList) < skipCount)
                {
                    if (!AddFileWithMinTimeToDeleteList(filesEntriesInfoWithSizeList, true, i))
                        break;
                }
            }

            // The second pass runs the same loops with fileSpaceLeft false, taking entries whose
            // resident time has not run out; if the first pass already reached skipCount, its
            // while conditions fail at once.
            for (int i = 0; i < 3; ++i)
            {
                while (GetTotalSize(filesEntriesInfoWithSizeList) < skipCount)
                {
                    if (!AddFileWithMinTimeToDeleteList(filesEntriesInfoWithSizeList, false, i))
                        break;
                }
            }

            var result = new List<FileAccessEvent>();

            // The pending list can hold files from earlier calls and other drives, so only those
            // with a storage drive in the given list are returned.
            lock (_dictionaryForRecordingAsLocker)
            {
                foreach (var fileCacheSafeSpaceLessSizeEntite in _filesUsedForProbablyNextRecord)
                {
                    if (FileAccessEventHelper.HasStorageDriveFor(fileCacheSafeSpaceLessSizeEntite.File, filesEntriesInfoWithSizeList))
                    {
                        result.Add(fileCacheSafeSpaceLessSizeEntite.File);
                    }
                }
            }
            return result;
        }
        catch (Exception ex)
        {
            // Any failure is logged and yields an empty list, so callers get nothing to delete
            // instead of an exception; files recorded before the failure stay pending.
            ArchiveLogs.ErrorLogger.LogInfoException(ex, "Ошибка в получении файлов на удалении.");
            return new List<FileAccessEvent>();
        }
    }

    /// <summary>
    /// Sums the pending bytes of the given drives; a drive with no tally entry adds zero, so an
    /// empty list gives 0.
    /// </summary>
    private long GetTotalSize(List<FileOnFsEntirieWithAccessTimeAndSize> info)
    {
        long result = 0;
        foreach (FileOnFsEntirieWithAccessTimeAndSize fileInfo in info)
        {
            if (_fileByLengthMap.TryGetBytes(fileInfo, out var length))
            {
                result += length;
            }
        }
        return result;
    }

    public void AddFile(FileAccessEvent file)
    {
        lock (_dictionaryForRecordingAsLocker)
        {
            // Only the first matching pending entry is removed, and its recorded size is
            // subtracted from its own drive; a file that is not pending leaves everything
            // unchanged.
            var pendingDeletion = _filesUsedForProbablyNextRecord.Find(f => f.File.Equals(file));
            if (pendingDeletion != null)
            {
                _filesUsedForProbablyNextRecord.Remove(pendingDeletion);
                _fileByLengthMap.AddBytes(pendingDeletion.Owner, -pendingDeletion.Size);
            }
        }
    }

    private void NoteThatFileToDeleteReadyMapping(FileAccessEvent resultFile, FileOnFsEntirieWithAccessTimeAndSize owner)
    {
        lock (_dictionaryForRecordingAsLocker)
        {
            // The size is stored with the entry so the later subtraction in AddFile uses the same
            // number that was added here.
            long totalSize = resultFile.Record.GetVersion().Length;
            _fileByLengthMap.AddBytes(owner, totalSize);
            _filesUsedForProbablyNextRecord.Add(new PendingDeletion()
            {
                File = resultFile,
                Size = totalSize,
                Owner = owner
            });
        }
    }

    private bool AddFileWithMinTimeToDeleteList(List<FileOnFsEntirieWithAccessTimeAndSize> driveDescriptorsList, bool fileSpaceLeft, int priority)
    {
        var deviceDescriptions = new List<DescriptionFilesCache>();

        // The values are copied under the map's lock so the grouping and scanning below work on a
        // stable snapshot while each cache is then locked on its own.
        lock (_fileCache)
        {
            deviceDescriptions.AddRange(_cacheForDescriptionsMap.Values);
        }

        ArchiveEraseLog.LogCacheEntriesWithDepth(driveDescriptorsList, fileSpaceLeft, deviceDescriptions, string.Format("AddFileWithMinTimeToDeleteList ({0})", priority));

        // A group is dropped entirely unless at least one of its descriptions has a media key
        // Index equal to the current priority.
        var descriptionsGroup = FileCatalogGrouping.GroupByDescription(deviceDescriptions).Where(group =>
                group.Any(d => d.GetMediaKey().Index == priority))
            .ToList();


        var descriptionsGroupResult = new List<DescriptionFilesCache>();
        foreach (var group in descriptionsGroup)
        {
            if (!group.Any())
                continue;

            if (group.Count == 1)
            {
                //для одного устройства записи нет смысла сравнивать время
                descriptionsGroupResult.AddRange(group);
            }
            else
            {
                // A group with several descriptions is reduced to one by FindUniqueEntry; a null
                // result drops the group.
                var resultGroup = FileCatalogGrouping.FindUniqueEntry(group, priority);
                if (resultGroup != null)
                {
                    ArchiveEraseLog.LogCacheDescription(resultGroup, "fordelete");
                    descriptionsGroupResult.Add(resultGroup);
                }
            }
        }

        // Returning false ends the caller's while loop for this priority.
        if (!descriptionsGroupResult.Any())
            return false;

        DescriptionFilesCache resultDescription = FindLessMinimalTimeDeviceDescription(descriptionsGroupResult, fileSpaceLeft, driveDescriptorsList);

        if (resultDescription == null)
            return false;

        ArchiveEraseLog.LogCacheDescription(resultDescription, "select");
        FileAccessEvent resultDescriptionForUse;
        FileOnFsEntirieWithAccessTimeAndSize resultFile;

        if (!GetFileWithMinimalAccessTime(resultDescription, fileSpaceLeft, driveDescriptorsList, out resultDescriptionForUse, out resultFile))
            return false;

        ArchiveEraseLog.LogCacheDescription(resultDescription, "erase");
        // Only once a file is found does it become pending and count toward GetTotalSize, which is
        // what lets the caller's loop advance.
        NoteThatFileToDeleteReadyMapping(resultDescriptionForUse, resultFile);
        return true;
    }


    /// <summary>
    /// Выбрать девайс с минимальным временем доступа
    /// </summary>
    private static DescriptionFilesCache FindLessMinimalTimeDeviceDescription(IEnumerable<DescriptionFilesCache> descriptionCollectionsMap, bool fileSpaceLeft, List<FileOnFsEntirieWithAccessTimeAndSize> driveDescriptorsList)
    {
        // Starts at MaxValue so the first matching entry always wins; on equal times the earlier
        // description is kept because the comparison is strict.
        DateTime minimalDateTimeDescriptionEntirie = DateTime.MaxValue;
        DescriptionFilesCache resultDescription = null;
        foreach (DescriptionFilesCache fileSystemDescriptionEntirie in descriptionCollectionsMap)
        {
            lock (fileSystemDescriptionEntirie.GetSyncRoot())
            {
                // Only the first entry that is not busy and lies on one of the given drives is
                // judged; the break below stops the scan whether or not that entry matched the
                // mode.
                foreach (FileAccessEvent driveDescription in fileSystemDescriptionEntirie.AllEntries)
                {
                    if (FileAccessEventHelper.IsFileBusy(driveDescription)
                        || !FileAccessEventHelper.HasStorageDriveFor(driveDescription, driveDescriptorsList))
                        continue;

                    var currentMinWriteTime = driveDescription.Record.GetVersion().Volume.Time;

                    var currentTime = DateTime.UtcNow;
                    var isCurrentScanExpired = CurrentScanIsExpired(currentMinWriteTime, currentTime, fileSystemDescriptionEntirie.GetDescription());

                    // Expired entries count in the first pass and unexpired ones in the second.
                    if ((fileSpaceLeft && isCurrentScanExpired) || (!fileSpaceLeft && !isCurrentScanExpired))
                    {
                        if (currentMinWriteTime < minimalDateTimeDescriptionEntirie)
                        {
                            minimalDateTimeDescriptionEntirie = currentMinWriteTime;
                            resultDescription = fileSystemDescriptionEntirie;
                        }
                    }
                    break;
                }
            }
        }
        return resultDescription;
    }

    private static bool GetFileWithMinimalAccessTime(DescriptionFilesCache description, bool minimalSpaceLeft, List<FileOnFsEntirieWithAccessTimeAndSize> driveDescriptorsList, out FileAccessEvent resultDescription, out FileOnFsEntirieWithAccessTimeAndSize resultFile)
    {
        resultDescription = null;
        resultFile = null;

        lock (description.GetSyncRoot())
        {
            // The first eligible entry is taken, as in the selection step, and its expiry is
            // checked again with a fresh clock reading, so an entry that crossed its resident time
            // in between makes the call return false.
            foreach (var drive in description.AllEntries)
            {
                if (FileAccessEventHelper.IsFileBusy(drive)
                    || !FileAccessEventHelper.HasStorageDriveFor(drive, driveDescriptorsList))
                    continue;

                var currentTime = DateTime.UtcNow;
                var isCurrentScanExpired = CurrentScanIsExpired(drive.Record.GetVersion().Volume.Time, currentTime, description.GetDescription());

                if (minimalSpaceLeft != isCurrentScanExpired)
                    return false;

                // The owner is the given drive whose DriveId matches the record header; without
                // one the entry could not be tallied, so nothing is taken.
                FileOnFsEntirieWithAccessTimeAndSize filesOnFsEntirie = driveDescriptorsList
                    .FirstOrDefault(item => item.StorageDrive.DriveId == drive.Record.GetHeader().DriveId);
                if (filesOnFsEntirie == null)
                    return false;

                // The entry is passed to the description's AddFile before it is returned as the
                // chosen file.
                description.AddFile(drive);
                resultDescription = drive;
                resultFile = filesOnFsEntirie;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// policy.X is compared against elapsed days as the resident time, and a value of zero or less
    /// means entries never expire. For example, X = 7 with a volume time 10 days ago gives 10 &gt;
    /// 7, which is expired, while exactly 7 days is not.
    /// </summary>
    private static bool CurrentScanIsExpired(DateTime dateTime, DateTime currentDateTime, PointD policy)
    {
        double residentTime = policy.X;

        if (residentTime > 0)
        {
            var expireSpan = currentDateTime - dateTime;
            return (expireSpan.TotalDays > residentTime);
        }
        return false;
    }

    /// <summary>
    /// One pending deletion: the file, the byte count added to the tally and the drive it was added
    /// to.
    /// </summary>
    private class PendingDeletion
    {
        public FileAccessEvent File;
        public long Size;
        public FileOnFsEntirieWithAccessTimeAndSize Owner;
    }
}
