using Gardalor.Archiving;
using Common;
using Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor.NewArchive;

/// <summary>
/// Index of archive files, one catalog per archive description. Locking is two-level: SyncRoot
/// guards only the FileGroups dictionary, and each catalog's own SyncRoot guards its file lists.
/// Where both are held, the global lock is always taken first.
/// </summary>
internal class FilesCache : IArchiveFileIndex
{
    protected readonly IDownloadRegistry DescriptionsInfo;
    private readonly IFileLinkCollector _files_cache;
    private readonly IDriveAvailability _drives_avaliblity;

    internal readonly Dictionary<ArchiveDescription, IFileCatalog> FileGroups;

    protected readonly ILinkTable Options;

    private readonly IDeepnessCalculator _deepness_calculator;

    public bool LoggingEnabled
    {
        get; set;
    }

    /// <summary>
    /// Shared with FileDeletionScheduler, so the scheduler and this class lock the same dictionary.
    /// </summary>
    protected readonly object SyncRoot = new object();
    public FilesCache(IDownloadRegistry mediaDescriptionsInfo, IDriveAvailability drivesAvailabilty, ILinkTable destination_settings, IDeepnessCalculator deepnessCalculator)
    {
        if (mediaDescriptionsInfo == null)
            throw new ArgumentNullException("mediaDescriptionsInfo");

        if (drivesAvailabilty == null)
            throw new ArgumentNullException("drivesAvailabilty");

        FileGroups = new Dictionary<ArchiveDescription, IFileCatalog>();

        // The scheduler gets the live dictionary, not a copy, so groups created later are visible
        // to it.
        _files_cache = new FileDeletionScheduler(FileGroups, SyncRoot, this);
        _drives_avaliblity = drivesAvailabilty;
        Options = destination_settings;
        _deepness_calculator = deepnessCalculator;

        this.DescriptionsInfo = mediaDescriptionsInfo;
    }

    public FileAccessEvent GetFileByKey(ArchiveDescription archiveDescription)
    {
        ArchiveTimer timing = new ArchiveTimer(1500);
        timing.LogEntrance("");

        IFileCatalog archDescrFilesCache;

        // The global lock is held only for the lookup and released before the catalog lock is
        // taken. A slow catalog operation therefore never blocks lookups for other channels.
        lock (SyncRoot)
        {
            if (!FileGroups.TryGetValue(archiveDescription, out archDescrFilesCache))
            {
                return null;
            }
        }
        timing.UnregisterPath("TryGetLastFile Step 1");
        timing.LogEntrance("");

        // The catalog may be changed between the two locks. LatestFile is read under the catalog's
        // own lock so the value is consistent at the moment of reading.
        lock (archDescrFilesCache.SyncRoot)
        {
            timing.UnregisterPath("TryGetLastFile Step 2");
            return archDescrFilesCache.LatestFile;
        }
    }

    public List<FileAccessEvent> GetFilesAfter(long sizeKBytes_free_space, List<DriveSearchInfo> drivesSearcher)
    {
        ArchiveTimer timing = new ArchiveTimer(1500);
        timing.LogEntrance("");

        List<FileAccessEvent> files = _files_cache.GetFilesAfter(sizeKBytes_free_space, drivesSearcher);

        timing.UnregisterPath("FilesCache.GetFilesForDelete");

        return files;
    }

    public void AddFile(FileAccessEvent fileInfo)
    {
        // The whole call runs under the global lock, including the dictionary indexer used for
        // logging. The indexer throws if the file's description has no group.
        lock (SyncRoot)
        {
            ArchiveTimer timing = new ArchiveTimer(1500);
            timing.LogEntrance("");

            _files_cache.AddFile(fileInfo);

            timing.UnregisterPath("FilesCache.DeleteFile");

            if (LoggingEnabled)
            {
                IFileCatalog filesCachePerArchiveDescriptions = FileGroups[fileInfo.Record.ArchiveDescription.Description];

                // The last field is the file's age in days, measured from its end time to now.
                // DateTimeEnd.Value throws if the end time is unset.
                ArchiveLogs.DebugLogger.LogInfo(string.Format("Delete {0}, Depness={1:F1}, TotalFiles={2}, File LiveTime={3:f1}",
                            fileInfo.Record.ArchiveDescription.Name,
                            filesCachePerArchiveDescriptions._depness_list_statistics.X,
                            filesCachePerArchiveDescriptions.Count,
                            (DateTime.UtcNow - fileInfo.Record.FileTimeInterval.DateTimeEnd.Value).TotalDays));
            }
        }
    }

    public void RemoveFile(FileAccessEvent fileInfo)
    {
        AddFileToGroup(fileInfo);
    }

    public void SetFileSize(FileAccessEvent fileInfo, long size)
    {
        IFileCatalog files;
        lock (SyncRoot)
        {
            ArchiveDescription description = fileInfo.Record.ArchiveDescription.Description;
            if (!FileGroups.TryGetValue(description, out files))
            {
                return;
            }
        }
        lock (files.SyncRoot)
        {
            files.SetFileSize(fileInfo, size);
        }
    }

    /// <summary>
    /// Must be called without the global lock held, or with it held only while creating a brand-new
    /// group. Otherwise the global-then-catalog lock order still holds.
    /// </summary>
    private void Add_files_cache_per_archive_dict(FileAccessEvent fileInfo, IFileCatalog archDescrFilesCache)
    {
        lock (archDescrFilesCache.SyncRoot)
        {
            archDescrFilesCache.RemoveFile(fileInfo);
            if (LoggingEnabled)
            {
                IFileCatalog filesCachePerArchiveDescriptions = archDescrFilesCache;

                ArchiveLogs.DebugLogger.LogInfo(string.Format("Add {0}, Depness={1:F1}, TotalFiles={2}",
                                            fileInfo.Record.ArchiveDescription.Name,
                                            filesCachePerArchiveDescriptions._depness_list_statistics.X,
                                            filesCachePerArchiveDescriptions.Count
                                        ));

            }
        }
    }

    public FileAccessEvent TryFindFile(ArchiveDescription ArchiveDescription, DateTime DateTime, SearchTypes E_SearchTypes)
    {
        IFileCatalog archDescrFilesCache;
        lock (SyncRoot)
        {
            if (!FileGroups.TryGetValue(ArchiveDescription, out archDescrFilesCache))
            {
                return null;
            }
        }
        lock (archDescrFilesCache.SyncRoot)
        {
            ArchiveTimer timing = new ArchiveTimer(1500);
            timing.LogEntrance("");

            FileAccessEvent closest = null;
            TimeSpan itermin = TimeSpan.MaxValue;

            // Stops at the first file that IsOutOfRange accepts. Otherwise keeps the file with the
            // smallest distance among those that MatchesNoSearchType accepts. Ties keep the
            // earlier file in list order.
            foreach (FileAccessEvent iter in archDescrFilesCache._files_list)
            {
                if (SearchTypeMatcher.IsOutOfRange(iter, DateTime, E_SearchTypes))
                {
                    return iter;
                }

                if (SearchTypeMatcher.MatchesNoSearchType(iter, DateTime, E_SearchTypes))
                {
                    TimeSpan iterTime = SearchTypeMatcher.GetDistanceToBounds(iter, DateTime, E_SearchTypes);
                    if (closest == null || iterTime < itermin)
                    {
                        itermin = iterTime;
                        closest = iter;
                    }
                }
            }

            // For any search type other than "no search type", the loop result is discarded and
            // the first distinct file is returned. An empty list gives null.
            if (!SearchTypeMatcher.IsNoSearchType(E_SearchTypes))
            {
                return archDescrFilesCache._files_list_with_no_duplicates.FirstOrDefault();
            }

            timing.UnregisterPath("FilesCache.TryFindFile");

            return closest;
        }
    }

    public FileAccessEvent GetNextFile(FileAccessEvent fi)
    {
        IFileCatalog files;

        lock (SyncRoot)
        {
            if (!FileGroups.TryGetValue(fi.Record.ArchiveDescription.Description, out files))
            {
                return null;
            }
        }
        lock (files.SyncRoot)
        {
            ArchiveTimer timing = new ArchiveTimer(1500);
            timing.LogEntrance("");

            // Next and previous are resolved by the catalog's own ordering: GetParent for next,
            // GetNextSibling for previous.
            FileAccessEvent result = files.GetParent(fi);

            timing.UnregisterPath("FilesCache.TryNextFile {0} ms");
            return result;
        }
    }

    public FileAccessEvent GetPreviousFile(FileAccessEvent refFi)
    {
        IFileCatalog files;
        lock (SyncRoot)
        {
            if (!FileGroups.TryGetValue(refFi.Record.ArchiveDescription.Description, out files))
            {
                return null;
            }
        }
        lock (files.SyncRoot)
        {
            ArchiveTimer timing = new ArchiveTimer(1500);
            timing.LogEntrance("");

            FileAccessEvent result = files.GetNextSibling(refFi);

            timing.UnregisterPath("FilesCache.TryPrevFile");
            return result;
        }
    }

    /// <summary>
    /// This is an iterator, so nothing runs until enumeration starts. The snapshot of groups is
    /// taken at that point, and each group is locked only while its info is read.
    /// </summary>
    public IEnumerable<ArchiveDescriptionInfo> GetAllEntries()
    {
        // The values are copied under the global lock so the dictionary is never enumerated while
        // another thread adds a group.
        List<IFileCatalog> files = new List<IFileCatalog>();
        lock (SyncRoot)
        {
            files.AddRange(FileGroups.Values);
        }

        ArchiveTimer timing = new ArchiveTimer(1500);
        timing.LogEntrance("");

        foreach (IFileCatalog filecache in files)
        {
            ArchiveDescriptionInfo info;

            if (TryGetInfo(filecache, out info))
            {
                yield return info;
            }
        }

        timing.UnregisterPath("FilesCache.GetArchiveDescriptionInfos");
    }

    /// <summary>
    /// Walks every group and collects the earliest files that TryGetInfo_without_lock removes from
    /// them. Those calls change the catalogs.
    /// </summary>
    public List<FileAccessEvent> GetAllFiles()
    {
        ArchiveTimer timing = new ArchiveTimer(1500);
        timing.LogEntrance("");

        List<FileAccessEvent> result = new List<FileAccessEvent>();

        List<IFileCatalog> files = new List<IFileCatalog>();
        lock (SyncRoot)
        {
            files.AddRange(FileGroups.Values);
        }

        ArchiveEraseLog.LogCacheEntries(files, "GetFilesForDeleteByMaxDeepness");

        foreach (List<IFileCatalog> ArrFiles in FileGroupingTools.GroupByDescription(files))
        {
            if (ArrFiles.Any())
            {

                // A description with a single catalog is drained without limit: the earliest files
                // are removed for as long as the depth condition holds.
                if (ArrFiles.Count == 1)
                {
                    foreach (IFileCatalog filecache in ArrFiles)
                    {
                        List<FileAccessEvent> erased;

                        if (TryGetInfo_without_lock(filecache, out erased, false))
                        {
                            ArchiveEraseLog.LogCacheDescription(filecache, "erase single");
                            result.AddRange(erased);
                        }
                    }
                }
                else
                {
                    // With several catalogs, up to three unique entries are picked by index. Index
                    // 0 is drained fully. Indexes 1 and 2 give up at most one file each per call.
                    for (int i = 0; i < 3; i++)
                    {
                        IFileCatalog filecache = FileGroupingTools.FindUniqueEntry(ArrFiles, i);
                        if (filecache != null)
                        {
                            bool onlyOne = i > 0;
                            List<FileAccessEvent> erased;

                            if (TryGetInfo_without_lock(filecache, out erased, onlyOne))
                            {
                                ArchiveEraseLog.LogCacheDescription(filecache, string.Format("erase ({0}) N:({1})", erased.Count, i));
                                result.AddRange(erased);
                            }
                        }
                    }
                }
            }
        }
        timing.UnregisterPath("FilesCache.GetFilesForDeleteByMaxDeepness");

        return result;
    }

    public List<RecordFragment> GetRecordFragments(ArchiveDescription Description, DateTime DateTime)
    {
        // Fragments are collected from distinct files only. An unknown description or an empty
        // catalog yields an empty list, not null.
        FragmentTypes FragmentType = FragmentTypeMapper.ToFragmentType(Description);

        List<RecordFragment> ListfragmentsInfo = new List<RecordFragment>();

        IFileCatalog ArchDescrFilesCache;
        lock (SyncRoot)
        {
            if (!this.FileGroups.TryGetValue(Description, out ArchDescrFilesCache))
            {
                    return ListfragmentsInfo;
            }
        }
        lock (ArchDescrFilesCache.SyncRoot)
        {
            ArchiveTimer timing = new ArchiveTimer(1500);
            timing.LogEntrance("");

            if (ArchDescrFilesCache.Count == 0)
            {
                return ListfragmentsInfo;
            }


            // The first pass finds, in days, the nearest file start after the given time
            // (min_plus) and the nearest one before it (min_minus).
            double min_minus = double.MaxValue;
            double min_plus = double.MaxValue;


            foreach (FileAccessEvent fileEvent in ArchDescrFilesCache._files_list_with_no_duplicates)
            {
                try
                {
                    double diff_min = fileEvent.Record.FileTimeInterval.DateTimeBeg.Value.Subtract(DateTime).TotalDays;

                    if (diff_min >= 0)
                    {
                        min_plus = Math.Min(min_plus, Math.Abs(diff_min));
                        continue;
                    }
                    else
                    {
                        min_minus = Math.Min(min_minus, Math.Abs(diff_min));
                        continue;
                    }
                }
                catch (ArgumentOutOfRangeException Exc)
                {
                    ArchiveLogs.ErrorLogger.LogInfoException(Exc, "Ошибка в DateTime.Subtract().");
                }
            }

            // The window on each side is the nearest distance plus one day. For example, if the
            // nearest later start is 0.25 days away, starts up to 1.25 days after the time are
            // included. If one side has no files, its window stays near double.MaxValue, which
            // admits everything on that side.
            double minutes_ken_onen__plus = min_plus + 1d;
            double minutes_ken_onen__minus = min_minus + 1d;

            foreach (FileAccessEvent fileEvent in ArchDescrFilesCache._files_list_with_no_duplicates)
            {
                try
                {
                    ArchiveFileInfo ArchiveInfo = fileEvent.Record;

                    double value_min = ArchiveInfo.FileTimeInterval.DateTimeBeg.Value.Subtract(DateTime).TotalDays;

                    if ((value_min >= 0 && Math.Abs(value_min) <= minutes_ken_onen__plus) ||
                        (value_min < 0 && Math.Abs(value_min) <= minutes_ken_onen__minus))
                    {
                        RecordFragment frag = new RecordFragment(ArchiveInfo.FileTimeInterval.DateTimeBeg.Value,
                            ArchiveInfo.FileTimeInterval.DateTimeEnd.Value, FragmentType);

                        // Each fragment is merged into the list through AddFragmentToList with the
                        // 120 parameter, so the result can hold fewer entries than the matching
                        // files.
                        FragListTools.AddFragmentToList(ListfragmentsInfo, frag, 120d);
                    }
                }
                catch (ArgumentOutOfRangeException Exc)
                {
                    ArchiveLogs.ErrorLogger.LogInfoException(Exc, "Ошибка в DateTime.Subtract().");
                }
            }

            timing.UnregisterPath("FilesCache.FindFragmentsRude");
            return ListfragmentsInfo;
        }
    }

    public List<ArchiveDateTimeInterval> GetTimeIntervals(ArchiveDescription archiveDescription, DateTime timeIntervalBeg, DateTime timeIntervalEnd)
    {
        // Reversed bounds are accepted and swapped, so callers may pass them in either order.
        if (timeIntervalBeg > timeIntervalEnd)
        {
            DateTime swap = timeIntervalBeg;
            timeIntervalBeg = timeIntervalEnd;
            timeIntervalEnd = swap;
        }

        IFileCatalog filesCachePerArchiveDescriptions;

        List<ArchiveDateTimeInterval> archiveDateTimeIntervals = new List<ArchiveDateTimeInterval>();

        lock (SyncRoot)
        {
            if (!FileGroups.TryGetValue(archiveDescription, out filesCachePerArchiveDescriptions))
            {
                return archiveDateTimeIntervals;
            }
        }

        lock (filesCachePerArchiveDescriptions.SyncRoot)
        {
            ArchiveTimer timing = new ArchiveTimer(1500);
            timing.LogEntrance("");

            if (filesCachePerArchiveDescriptions.Count == 0)
            {
                return archiveDateTimeIntervals;
            }

            foreach (FileAccessEvent archiveFileInfo in filesCachePerArchiveDescriptions._files_list_with_no_duplicates)
            {
                ArchiveFileInfo archiveInfo = archiveFileInfo.Record;

                DateTime currTimeBeg = archiveInfo.FileTimeInterval.DateTimeBeg.Value;
                DateTime currTimeEnd = archiveInfo.FileTimeInterval.DateTimeEnd.Value;

                // A file whose end lies before its begin is treated as the interval between the
                // two times.
                if (currTimeBeg > currTimeEnd)
                {
                    DateTime swap = currTimeBeg;
                    currTimeBeg = currTimeEnd;
                    currTimeEnd = swap;
                }
                // Files wholly outside the range are skipped. Those that overlap are clipped to
                // it. For example, a file from 10:00 to 12:00 queried for 11:00 to 13:00 gives
                // 11:00 to 12:00.
                if (currTimeEnd < timeIntervalBeg || currTimeBeg > timeIntervalEnd)
                {
                    continue;
                }

                currTimeBeg = DateTimeBounds.LaterOf(currTimeBeg, timeIntervalBeg);
                currTimeEnd = DateTimeBounds.EarlierOf(currTimeEnd, timeIntervalEnd);

                archiveDateTimeIntervals.Add(new ArchiveDateTimeInterval(currTimeBeg, currTimeEnd, archiveDescription.ArchiveKey.DataRotationType));
            }

            // Clipped intervals are merged per day before they are returned.
            archiveDateTimeIntervals = FragmentMerger.MergeSameDayIntervals(archiveDateTimeIntervals);

            timing.UnregisterPath("FilesCache.FindArchiveDateTimeIntervals");

            return archiveDateTimeIntervals;
        }
    }

    /// <summary>
    /// Clears the files of every group but keeps the groups themselves in the dictionary. Every
    /// catalog lock is taken while the global lock is held.
    /// </summary>
    public void Compact()
    {
        lock (SyncRoot)
        {
            foreach (IFileCatalog fileinfo in this.FileGroups.Values)
            {
                lock (fileinfo.SyncRoot)
                {
                    fileinfo.ClearFiles();
                }
            }
        }
    }

    public void RemoveByChannel(ArchiveDescription ArchiveDescription)
    {
        lock (SyncRoot)
        {
            IFileCatalog cache;
            if (this.FileGroups.TryGetValue(ArchiveDescription, out cache))
            {
                lock (cache.SyncRoot)
                {
                    cache.ClearFiles();
                }
            }
        }
    }

    /// <summary>
    /// Keeps the smallest time reported by any group for the given Sid. DateTime.MinValue doubles
    /// as "not found", so a genuine MinValue time would be reported as false.
    /// </summary>
    public bool TryGetLastTime(Guid Sid, out DateTime FileType)
    {
        List<IFileCatalog> files = new List<IFileCatalog>();
        lock (SyncRoot)
        {
            files.AddRange(FileGroups.Values);
        }

        FileType = DateTime.MinValue;

        foreach (IFileCatalog archDescrFilesCache in files)
        {
            lock (archDescrFilesCache.SyncRoot)
            {
                DateTime time;
                if (archDescrFilesCache.TryGetFileTime(Sid, out time))
                {
                    if (FileType == DateTime.MinValue || time < FileType)
                        FileType = time;
                }
            }
        }

        return FileType != DateTime.MinValue;
    }

    public bool TryGetStartTime(ArchiveDescription ArchiveDescription, out DateTime archiveDateTimeBegin)
    {
        archiveDateTimeBegin = DateTime.MinValue;

        IFileCatalog filesCachePerArchiveDescriptions;
        lock (SyncRoot)
        {
            if (!FileGroups.TryGetValue(ArchiveDescription, out filesCachePerArchiveDescriptions))
            {
                return false;
            }
        }

        lock (filesCachePerArchiveDescriptions.SyncRoot)
        {
            if (filesCachePerArchiveDescriptions.Count == 0)
            {
                return false;
            }
            // EarliestFile is safe to dereference here only because Count was checked under the
            // same lock.
            DateTime result = filesCachePerArchiveDescriptions.EarliestFile.Record.FileTimeInterval.DateTimeBeg.Value;
            archiveDateTimeBegin = result;
        }
        return true;
    }

    private static bool TryGetInfo(IFileCatalog files, out ArchiveDescriptionInfo info)
    {
        lock (files.SyncRoot)
        {
            info = null;
            if (files.Count == 0)
                return false;

            // Begin comes from the earliest file's start and end from the last file's end. Both
            // must be read under one lock to be consistent.
            DateTime begin = files.EarliestFile.Record.FileTimeInterval.DateTimeBeg.Value;
            DateTime end = files.LastFile.Record.FileTimeInterval.DateTimeEnd.Value;

            info = new ArchiveDescriptionInfo(files.Description.ArchiveKey, files.Description.Index, begin, end, files.DeepnessStatistics, files.GetDeepness(DateTime.UtcNow));
            return true;
        }
    }

    /// <summary>
    /// Creates the group on first sight of a description. The new catalog is filled while the
    /// global lock is still held, so no other thread can see it empty.
    /// </summary>
    private void AddFileToGroup(FileAccessEvent fileInfo)
    {
        IFileCatalog archDescrFilesCache;
        lock (SyncRoot)
        {
            ArchiveDescription description = fileInfo.Record.ArchiveDescription.Description;
            if (!FileGroups.TryGetValue(description, out archDescrFilesCache))
            {
                archDescrFilesCache = new DescriptionFilesCache(description, DescriptionsInfo, _drives_avaliblity, _deepness_calculator);
                FileGroups.Add(description, archDescrFilesCache);
                Add_files_cache_per_archive_dict(fileInfo, archDescrFilesCache);
                return;
            }
        }
        Add_files_cache_per_archive_dict(fileInfo, archDescrFilesCache);
    }

    /// <summary>
    /// Despite the name, this method takes the catalog lock itself. Callers must not hold the
    /// global lock in a way that would invert the lock order.
    /// </summary>
    private static bool TryGetInfo_without_lock(IFileCatalog filesCachePerArchiveDescriptions, out List<FileAccessEvent> erased, bool onlyOne = false)
    {
        erased = new List<FileAccessEvent>();
        lock (filesCachePerArchiveDescriptions.SyncRoot)
        {
            double alias = filesCachePerArchiveDescriptions._depness_list_statistics.Y;

            // A non-positive depth limit means no limit is set, and nothing is removed.
            if (PointD.IsNonPositive(alias))
            {
                return false;
            }

            do
            {
                if (filesCachePerArchiveDescriptions.Count == 0)
                    break;

                // Removal always goes from the earliest file and stops at the first busy one.
                // Newer files are never taken ahead of an older file that is still in use.
                if (FileUsageTools.IsFileBusy(filesCachePerArchiveDescriptions.EarliestFile))
                    break;

                // Removal stops once the current depth drops below the limit. Each removal is
                // expected to shrink the depth, which ends the loop.
                if (filesCachePerArchiveDescriptions.GetDeepness(DateTime.UtcNow) < alias)
                    break;

                FileAccessEvent fileInfo = filesCachePerArchiveDescriptions.EarliestFile;
                erased.Add(fileInfo);

                // The catalog's AddFile call is what takes the file out of the catalog. Without
                // it, the loop would select the same earliest file again.
                filesCachePerArchiveDescriptions.AddFile(fileInfo);

            }
            while (!onlyOne);

        }

        return erased.Any();
    }
}
