/*
 * Indexes archive file events by their stream description key, keeping one DescriptionFilesCache
 * group per key in a dictionary. A class-wide lock guards the dictionary and each group has its
 * own lock over its entries. Most methods look the group up under the class lock, release it, and
 * then work under the group lock. Where both are held (AddFile, Compact, RemoveByChannel,
 * new-group creation), the class lock is always taken first. Queries answer navigation, search,
 * start time, fragments and intervals from a group's entries. GetAllFiles and GetFilesAfter pick
 * entries to hand back, the latter through a scheduler built over the same dictionary and lock.
 */
using Gardalor.Archiving;
using Common;
using Localization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor.NewArchive;
using ArchiveDescription = ArchiveMediaDescriptionKey; // the stream description key
using DriveSearchInfo = IArchiveStorage; // a drive, as IArchiveFileIndex takes it
using SearchTypeMatcher = ArchiveInfoUtils;
using FileGroupingTools = FileCatalogHelper;
using FileUsageTools = ArchiveFileChecks;

/// <summary>
/// Implements IArchiveFileIndex over the per-description groups held in FileGroups.
/// </summary>
internal class FilesCache : IArchiveFileIndex
{
    /// <summary>
    /// Passed to every DescriptionFilesCache that AddFileToGroup creates.
    /// </summary>
    protected readonly IDownloadRegistry DescriptionsInfo;
    /// <summary>
    /// Built over FileGroups, SyncRoot and this instance, so it sees the same groups and lock;
    /// AddFile and GetFilesAfter delegate to it.
    /// </summary>
    private readonly IFileLinkCollector _files_cache;
    private readonly IDriveAvailability _drives_avaliblity;

    /// <summary>
    /// One group per description key; in this class it is read or changed only while SyncRoot is
    /// held, and the scheduler shares the same instance.
    /// </summary>
    internal readonly Dictionary<ArchiveDescription, DescriptionFilesCache> FileGroups;

    protected readonly ILinkTable Options;

    /// <summary>
    /// Handed to each new group along with the drive availability.
    /// </summary>
    private readonly IDeepnessCalculator _deepness_calculator;

    /// <summary>
    /// Read on every AddFile and group add, so toggling it takes effect on the next call.
    /// </summary>
    public bool LoggingEnabled
    {
        get; set;
    }

    /// <summary>
    /// Guards FileGroups only; each group's entries are guarded by that group's own GetSyncRoot
    /// object.
    /// </summary>
    protected readonly object SyncRoot = new object();
    /// <summary>
    /// Only the first two arguments are null-checked; FileGroups must exist before the scheduler is
    /// built because the scheduler is given the dictionary.
    /// </summary>
    public FilesCache(IDownloadRegistry mediaDescriptionsInfo, IDriveAvailability drivesAvailabilty, ILinkTable destination_settings, IDeepnessCalculator deepnessCalculator)
    {
        if (mediaDescriptionsInfo == null)
            throw new ArgumentNullException("mediaDescriptionsInfo");

        if (drivesAvailabilty == null)
            throw new ArgumentNullException("drivesAvailabilty");

        FileGroups = new Dictionary<ArchiveDescription, DescriptionFilesCache>();

        _files_cache = new FileDeletionScheduler(FileGroups, SyncRoot, this);
        _drives_avaliblity = drivesAvailabilty;
        Options = destination_settings;
        _deepness_calculator = deepnessCalculator;

        this.DescriptionsInfo = mediaDescriptionsInfo;
    }

    /// <summary>
    /// Returns null when no group exists for the key; otherwise returns the group's current entry,
    /// read under the group lock after the dictionary lock is released.
    /// </summary>
    public FileAccessEvent GetFileByKey(ArchiveDescription archiveDescription)
    {
        ArchiveTimer timing = new ArchiveTimer(1500);
        timing.RegisterPath("");

        DescriptionFilesCache archDescrFilesCache;

        lock (SyncRoot)
        {
            if (!FileGroups.TryGetValue(archiveDescription, out archDescrFilesCache))
            {
                return null;
            }
        }
        timing.UnregisterPath("TryGetLastFile Step 1");
        timing.RegisterPath("");

        lock (archDescrFilesCache.GetSyncRoot())
        {
            timing.UnregisterPath("TryGetLastFile Step 2");
            return archDescrFilesCache.GetCurrentEntry();
        }
    }

    /// <summary>
    /// Takes no lock here; the scheduler was given SyncRoot at construction and does its own
    /// selection from the free-space figure and drive list.
    /// </summary>
    public List<FileAccessEvent> GetFilesAfter(long sizeKBytes_free_space, List<DriveSearchInfo> drivesSearcher)
    {
        ArchiveTimer timing = new ArchiveTimer(1500);
        timing.RegisterPath("");

        List<FileAccessEvent> files = _files_cache.GetFilesAfter(sizeKBytes_free_space, drivesSearcher);

        timing.UnregisterPath("FilesCache.GetFilesForDelete");

        return files;
    }

    /// <summary>
    /// The whole call runs under SyncRoot. With logging on, the FileGroups indexer needs a group
    /// for the event's description, otherwise it throws KeyNotFoundException. The log line reports
    /// the group's X value, its TotalCount and the age in days since the record's Volume time.
    /// </summary>
    public void AddFile(FileAccessEvent fileInfo)
    {
        lock (SyncRoot)
        {
            ArchiveTimer timing = new ArchiveTimer(1500);
            timing.RegisterPath("");

            _files_cache.AddFile(fileInfo);

            timing.UnregisterPath("FilesCache.DeleteFile");

            if (LoggingEnabled)
            {
                DescriptionFilesCache filesCachePerArchiveDescriptions = FileGroups[fileInfo.Record.GetHeader().Description];

                ArchiveLogs.DebugLogger.LogInfo(string.Format("Delete {0}, Depness={1:F1}, TotalFiles={2}, File LiveTime={3:f1}",
                            fileInfo.Record.GetHeader().Description.ArchiveKey.UniqueMediaKey,
                            filesCachePerArchiveDescriptions.GetDescription().X,
                            filesCachePerArchiveDescriptions.TotalCount,
                            (DateTime.UtcNow - fileInfo.Record.GetVersion().Volume.Time).TotalDays));
            }
        }
    }

    /// <summary>
    /// Routes the event to its description's group, creating the group first when none exists, and
    /// then calls that group's RemoveFile.
    /// </summary>
    public void RemoveFile(FileAccessEvent fileInfo)
    {
        AddFileToGroup(fileInfo);
    }

    /// <summary>
    /// Events whose description has no group are ignored without error; the size change itself is
    /// made under the group lock.
    /// </summary>
    public void SetFileSize(FileAccessEvent fileInfo, long size)
    {
        DescriptionFilesCache files;
        lock (SyncRoot)
        {
            ArchiveDescription description = fileInfo.Record.GetHeader().Description;
            if (!FileGroups.TryGetValue(description, out files))
            {
                return;
            }
        }
        lock (files.GetSyncRoot())
        {
            files.SetFileSize(fileInfo, size);
        }
    }

    /// <summary>
    /// Must be called with a group that is already in FileGroups; it calls the group's RemoveFile
    /// under the group lock and logs "Add" with the group's X value and count.
    /// </summary>
    private void Add_files_cache_per_archive_dict(FileAccessEvent fileInfo, DescriptionFilesCache archDescrFilesCache)
    {
        lock (archDescrFilesCache.GetSyncRoot())
        {
            archDescrFilesCache.RemoveFile(fileInfo);
            if (LoggingEnabled)
            {
                DescriptionFilesCache filesCachePerArchiveDescriptions = archDescrFilesCache;

                ArchiveLogs.DebugLogger.LogInfo(string.Format("Add {0}, Depness={1:F1}, TotalFiles={2}",
                                            fileInfo.Record.GetHeader().Description.ArchiveKey.UniqueMediaKey,
                                            filesCachePerArchiveDescriptions.GetDescription().X,
                                            filesCachePerArchiveDescriptions.TotalCount
                                        ));

            }
        }
    }

    /// <summary>
    /// Scans the group's entries in EnumerateEntries order. An entry that IsOutOfRange reports for
    /// the time and search type is returned at once. Entries matching MatchesNoSearchType compete
    /// on GetDistanceToBounds, and the smallest wins, with the first seen kept on ties. Returns
    /// null when no group exists.
    /// </summary>
    public FileAccessEvent FindFile(ArchiveDescription ArchiveDescription, DateTime DateTime, SearchTypes E_SearchTypes)
    {
        DescriptionFilesCache archDescrFilesCache;
        lock (SyncRoot)
        {
            if (!FileGroups.TryGetValue(ArchiveDescription, out archDescrFilesCache))
            {
                return null;
            }
        }
        lock (archDescrFilesCache.GetSyncRoot())
        {
            ArchiveTimer timing = new ArchiveTimer(1500);
            timing.RegisterPath("");

            FileAccessEvent closest = null;
            TimeSpan itermin = TimeSpan.MaxValue;

            foreach (FileAccessEvent iter in archDescrFilesCache.EnumerateEntries)
            {
                if (SearchTypeMatcher.IsOutOfRange(iter, DateTime, E_SearchTypes))
                {
                    return iter;
                }

                if (SearchTypeMatcher.MatchesNoSearchType(iter, DateTime, E_SearchTypes))
                {
                    TimeSpan iterTime = SearchTypeMatcher.GetDistanceToBounds(iter, DateTime, E_SearchTypes);
                    // The null test lets the first match win even if its distance equals
                    // TimeSpan.MaxValue.
                    if (closest == null || iterTime < itermin)
                    {
                        itermin = iterTime;
                        closest = iter;
                    }
                }
            }

            // Any search type other than the no-search case ignores the closest match and returns
            // the first of AllEntries, or null for an empty group.
            if (!SearchTypeMatcher.IsNoSearchType(E_SearchTypes))
            {
                return archDescrFilesCache.AllEntries.FirstOrDefault();
            }

            timing.UnregisterPath("FilesCache.TryFindFile");

            return closest;
        }
    }

    /// <summary>
    /// Returns the group's GetParent for the event, or null when its description has no group.
    /// </summary>
    public FileAccessEvent GetNextFile(FileAccessEvent fi)
    {
        DescriptionFilesCache files;

        lock (SyncRoot)
        {
            if (!FileGroups.TryGetValue(fi.Record.GetHeader().Description, out files))
            {
                return null;
            }
        }
        lock (files.GetSyncRoot())
        {
            ArchiveTimer timing = new ArchiveTimer(1500);
            timing.RegisterPath("");

            FileAccessEvent result = files.GetParent(fi);

            timing.UnregisterPath("FilesCache.TryNextFile {0} ms");
            return result;
        }
    }

    /// <summary>
    /// Returns the group's GetNextSibling for the reference event, or null when its description has
    /// no group.
    /// </summary>
    public FileAccessEvent GetPreviousFile(FileAccessEvent refFi)
    {
        DescriptionFilesCache files;
        lock (SyncRoot)
        {
            if (!FileGroups.TryGetValue(refFi.Record.GetHeader().Description, out files))
            {
                return null;
            }
        }
        lock (files.GetSyncRoot())
        {
            ArchiveTimer timing = new ArchiveTimer(1500);
            timing.RegisterPath("");

            FileAccessEvent result = files.GetNextSibling(refFi);

            timing.UnregisterPath("FilesCache.TryPrevFile");
            return result;
        }
    }

    /// <summary>
    /// An iterator, so nothing runs until enumeration starts. The group list is copied under
    /// SyncRoot at the first MoveNext, and each group is then read under its own lock. Empty groups
    /// are skipped, and the timer is unregistered only if enumeration runs to the end.
    /// </summary>
    public IEnumerable<ArchiveDescriptionInfo> GetAllEntries()
    {
        List<DescriptionFilesCache> files = new List<DescriptionFilesCache>();
        lock (SyncRoot)
        {
            files.AddRange(FileGroups.Values);
        }

        ArchiveTimer timing = new ArchiveTimer(1500);
        timing.RegisterPath("");

        foreach (DescriptionFilesCache filecache in files)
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
    /// Snapshots the groups, then lets FileGroupingTools group them by description. A lone group is
    /// drained by TryGetInfo_without_lock as far as its limits allow. Larger sets get up to three
    /// passes, one per index from FindUniqueEntry. All collected entries are returned in one list.
    /// </summary>
    public List<FileAccessEvent> GetAllFiles()
    {
        ArchiveTimer timing = new ArchiveTimer(1500);
        timing.RegisterPath("");

        List<FileAccessEvent> result = new List<FileAccessEvent>();

        List<DescriptionFilesCache> files = new List<DescriptionFilesCache>();
        lock (SyncRoot)
        {
            files.AddRange(FileGroups.Values);
        }

        ArchiveEraseLog.LogCacheEntries(files, "GetFilesForDeleteByMaxDeepness");

        foreach (List<DescriptionFilesCache> ArrFiles in FileGroupingTools.GroupByDescription(files))
        {
            if (ArrFiles.Any())
            {

                if (ArrFiles.Count == 1)
                {
                    foreach (DescriptionFilesCache filecache in ArrFiles)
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
                    // Index 0 drains its chosen group fully, while indexes 1 and 2 take at most
                    // one entry each; a null from FindUniqueEntry skips that index.
                    for (int i = 0; i < 3; i++)
                    {
                        DescriptionFilesCache filecache = FileGroupingTools.FindUniqueEntry(ArrFiles, i);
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

    /// <summary>
    /// Works in two passes under the group lock, with times in days from the Created time. The
    /// first pass finds the nearest entry on or after the given time and the nearest before it. The
    /// second keeps every entry within one day beyond each nearest distance. Each kept entry
    /// becomes a Created-to-Volume fragment merged into the list. An unknown or empty group yields
    /// an empty list.
    /// </summary>
    public List<RecordFragment> GetRecordFragments(ArchiveDescription Description, DateTime DateTime)
    {
        FragmentTypes FragmentType = FragmentTypeMapper.ToFragmentType(Description);

        List<RecordFragment> ListfragmentsInfo = new List<RecordFragment>();

        DescriptionFilesCache ArchDescrFilesCache;
        lock (SyncRoot)
        {
            if (!this.FileGroups.TryGetValue(Description, out ArchDescrFilesCache))
            {
                    return ListfragmentsInfo;
            }
        }
        lock (ArchDescrFilesCache.GetSyncRoot())
        {
            ArchiveTimer timing = new ArchiveTimer(1500);
            timing.RegisterPath("");

            if (ArchDescrFilesCache.TotalCount == 0)
            {
                return ListfragmentsInfo;
            }


            // Both stay at double.MaxValue when no entry falls on that side, and adding 1 leaves
            // MaxValue, so that side admits nothing extra.
            double min_minus = double.MaxValue;
            double min_plus = double.MaxValue;


            foreach (FileAccessEvent fileEvent in ArchDescrFilesCache.AllEntries)
            {
                try
                {
                    double diff_min = fileEvent.Record.GetVersion().Created.Time.Subtract(DateTime).TotalDays;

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
                    // The message reads "Error in DateTime.Subtract()."; the entry is logged and
                    // skipped, and the loop goes on.
                    ArchiveLogs.ErrorLogger.LogInfoException(Exc, "Ошибка в DateTime.Subtract().");
                }
            }

            // Example: nearest entries 0.5 days after and 3 days before give limits 1.5 and 4, so
            // an entry 10 days before is dropped.
            double minutes_ken_onen__plus = min_plus + 1d;
            double minutes_ken_onen__minus = min_minus + 1d;

            foreach (FileAccessEvent fileEvent in ArchDescrFilesCache.AllEntries)
            {
                try
                {
                    ArchiveRecord ArchiveInfo = fileEvent.Record;

                    double value_min = ArchiveInfo.GetVersion().Created.Time.Subtract(DateTime).TotalDays;

                    if ((value_min >= 0 && Math.Abs(value_min) <= minutes_ken_onen__plus) ||
                        (value_min < 0 && Math.Abs(value_min) <= minutes_ken_onen__minus))
                    {
                        RecordFragment frag = new RecordFragment(ArchiveInfo.GetVersion().Created.Time,
                            ArchiveInfo.GetVersion().Volume.Time, FragmentType);

                        // Each fragment is merged into the list by FragmentMerger with 120 as the
                        // merge parameter rather than simply appended.
                        FragmentMerger.AppendMerged(ListfragmentsInfo, frag, 120d);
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

    /// <summary>
    /// Returns the parts of the group's entries that overlap the given window, each clipped to it,
    /// after MergeSameDayIntervals combines them. The window ends may be passed in either order. An
    /// unknown or empty group gives an empty list.
    /// </summary>
    public List<ArchiveDateTimeInterval> GetTimeIntervals(ArchiveDescription archiveDescription, DateTime timeIntervalBeg, DateTime timeIntervalEnd)
    {
        if (timeIntervalBeg > timeIntervalEnd)
        {
            DateTime swap = timeIntervalBeg;
            timeIntervalBeg = timeIntervalEnd;
            timeIntervalEnd = swap;
        }

        DescriptionFilesCache filesCachePerArchiveDescriptions;

        List<ArchiveDateTimeInterval> archiveDateTimeIntervals = new List<ArchiveDateTimeInterval>();

        lock (SyncRoot)
        {
            if (!FileGroups.TryGetValue(archiveDescription, out filesCachePerArchiveDescriptions))
            {
                return archiveDateTimeIntervals;
            }
        }

        lock (filesCachePerArchiveDescriptions.GetSyncRoot())
        {
            ArchiveTimer timing = new ArchiveTimer(1500);
            timing.RegisterPath("");

            if (filesCachePerArchiveDescriptions.TotalCount == 0)
            {
                return archiveDateTimeIntervals;
            }

            foreach (FileAccessEvent archiveFileInfo in filesCachePerArchiveDescriptions.AllEntries)
            {
                ArchiveRecord archiveInfo = archiveFileInfo.Record;

                DateTime currTimeBeg = archiveInfo.GetVersion().Created.Time;
                DateTime currTimeEnd = archiveInfo.GetVersion().Volume.Time;

                // An entry whose Volume time precedes its Created time is treated as the reversed
                // span rather than skipped.
                if (currTimeBeg > currTimeEnd)
                {
                    DateTime swap = currTimeBeg;
                    currTimeBeg = currTimeEnd;
                    currTimeEnd = swap;
                }
                // Touching ends still count as overlap; the entry is dropped only when it ends
                // before the window starts or starts after it ends.
                if (currTimeEnd < timeIntervalBeg || currTimeBeg > timeIntervalEnd)
                {
                    continue;
                }

                // Example: window 10:00–12:00 and entry 09:00–11:00 gives 10:00–11:00.
                currTimeBeg = DateTimeBounds.LaterOf(currTimeBeg, timeIntervalBeg);
                currTimeEnd = DateTimeBounds.EarlierOf(currTimeEnd, timeIntervalEnd);

                archiveDateTimeIntervals.Add(new ArchiveDateTimeInterval(currTimeBeg, currTimeEnd, archiveDescription.ArchiveKey.UniqueMediaKey));
            }

            archiveDateTimeIntervals = FragmentMerger.MergeSameDayIntervals(archiveDateTimeIntervals);

            timing.UnregisterPath("FilesCache.FindArchiveDateTimeIntervals");

            return archiveDateTimeIntervals;
        }
    }

    /// <summary>
    /// Holds SyncRoot for the whole loop and each group lock in turn; groups stay in the dictionary
    /// with only their files cleared.
    /// </summary>
    public void Compact()
    {
        lock (SyncRoot)
        {
            foreach (DescriptionFilesCache fileinfo in this.FileGroups.Values)
            {
                lock (fileinfo.GetSyncRoot())
                {
                    fileinfo.ClearFiles();
                }
            }
        }
    }

    /// <summary>
    /// Clears one group's files and keeps the group registered; an unknown description does
    /// nothing.
    /// </summary>
    public void RemoveByChannel(ArchiveDescription ArchiveDescription)
    {
        lock (SyncRoot)
        {
            DescriptionFilesCache cache;
            if (this.FileGroups.TryGetValue(ArchiveDescription, out cache))
            {
                lock (cache.GetSyncRoot())
                {
                    cache.ClearFiles();
                }
            }
        }
    }

    /// <summary>
    /// Asks every group for a time for the given id and returns the smallest one found.
    /// DateTime.MinValue marks "none found", so a reported time equal to MinValue counts as not
    /// found. Returns whether any time was found.
    /// </summary>
    public bool TryGetLastTime(Guid Sid, out DateTime FileType)
    {
        List<DescriptionFilesCache> files = new List<DescriptionFilesCache>();
        lock (SyncRoot)
        {
            files.AddRange(FileGroups.Values);
        }

        FileType = DateTime.MinValue;

        foreach (DescriptionFilesCache archDescrFilesCache in files)
        {
            lock (archDescrFilesCache.GetSyncRoot())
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

    /// <summary>
    /// Yields the Created time of the group's first entry; false for an unknown or empty group,
    /// leaving the output at DateTime.MinValue.
    /// </summary>
    public bool TryGetStartTime(ArchiveDescription ArchiveDescription, out DateTime archiveDateTimeBegin)
    {
        archiveDateTimeBegin = DateTime.MinValue;

        DescriptionFilesCache filesCachePerArchiveDescriptions;
        lock (SyncRoot)
        {
            if (!FileGroups.TryGetValue(ArchiveDescription, out filesCachePerArchiveDescriptions))
            {
                return false;
            }
        }

        lock (filesCachePerArchiveDescriptions.GetSyncRoot())
        {
            if (filesCachePerArchiveDescriptions.TotalCount == 0)
            {
                return false;
            }
            DateTime result = filesCachePerArchiveDescriptions.GetFirstEntry().Record.GetVersion().Created.Time;
            archiveDateTimeBegin = result;
        }
        return true;
    }

    /// <summary>
    /// Builds the summary from the first entry's Created time, the last entry's Volume time and the
    /// sum of all entry lengths; an empty group gives false with a null info.
    /// </summary>
    private static bool TryGetInfo(DescriptionFilesCache files, out ArchiveDescriptionInfo info)
    {
        lock (files.GetSyncRoot())
        {
            info = null;
            if (files.TotalCount == 0)
                return false;

            DateTime begin = files.GetFirstEntry().Record.GetVersion().Created.Time;
            DateTime end = files.GetLastEntry().Record.GetVersion().Volume.Time;

            info = new ArchiveDescriptionInfo(files.GetMediaKey().ArchiveKey, files.GetMediaKey().Index, begin, end, files.AllEntries.Sum(e => e.Record.GetVersion().Length));
            return true;
        }
    }

    /// <summary>
    /// On the new-group path the group is added and filled while SyncRoot is still held. Other
    /// lookups need that lock, so none can find the group before the event is in it. For an
    /// existing group the lock is released before the group is updated.
    /// </summary>
    private void AddFileToGroup(FileAccessEvent fileInfo)
    {
        DescriptionFilesCache archDescrFilesCache;
        lock (SyncRoot)
        {
            ArchiveDescription description = fileInfo.Record.GetHeader().Description;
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
    /// Takes entries from the front of the group while it is non-empty, its first entry is not busy
    /// and GetTimeValue at the current UTC time is at least the group's Y value. A Y value that is
    /// not positive returns false at once. With onlyOne the loop body runs at most once. Returns
    /// whether anything was taken.
    /// </summary>
    private static bool TryGetInfo_without_lock(DescriptionFilesCache filesCachePerArchiveDescriptions, out List<FileAccessEvent> erased, bool onlyOne = false)
    {
        erased = new List<FileAccessEvent>();
        lock (filesCachePerArchiveDescriptions.GetSyncRoot())
        {
            double alias = filesCachePerArchiveDescriptions.GetDescription().Y;

            if (PointD.IsNonPositive(alias))
            {
                return false;
            }

            do
            {
                if (filesCachePerArchiveDescriptions.TotalCount == 0)
                    break;

                if (FileUsageTools.IsFileBusy(filesCachePerArchiveDescriptions.GetFirstEntry()))
                    break;

                if (filesCachePerArchiveDescriptions.GetTimeValue(DateTime.UtcNow) < alias)
                    break;

                FileAccessEvent fileInfo = filesCachePerArchiveDescriptions.GetFirstEntry();
                erased.Add(fileInfo);

                // Each taken entry is passed to the group's AddFile before the loop re-tests
                // TotalCount and the first entry.
                filesCachePerArchiveDescriptions.AddFile(fileInfo);

            }
            while (!onlyOne);

        }

        return erased.Any();
    }
}
