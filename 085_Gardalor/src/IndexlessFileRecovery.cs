/*
 * Recovers archive files that have no index. Pending files from the loader result are sorted by
 * their drive timestamp, and each one is repaired from its stream. Repaired records that come with
 * a folder snapshot are placed into depth groups chosen by FileGroupingByDepth. A group is written
 * as a new ArchiveIndex through the archive writer once it grows too large, and every remaining
 * group is written at the end. GroupedIndexRouter uses the same depth grouping to route existing
 * indexes into one pending-save queue per group.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Gardalor.NewArchive;
using Archive;

/// <summary>
///  Класс пытается восстановить файл без индексной информации
/// </summary>
internal class IndexlessFileRecovery
{
    private readonly WriterState _loaderResult;
    /// <summary>
    /// Receives the folder key of each file whose stream recovery fails.
    /// </summary>
    private readonly ISequenceFilter _folderIndexGenerator;
    private readonly DriveArchiveStore _storageDrive;
    /// <summary>
    /// Writes each finished group as a new index, together with that group's snapshots.
    /// </summary>
    private readonly IArchiveWriter _archiveIndexGenerator;
    private readonly bool _workMode; // какой нам режим работы
    /// <summary>
    /// Decides which group a repaired record goes to, and its GroupsCount sets the size of the
    /// group array built during recovery.
    /// </summary>
    private readonly FileGroupingByDepth _filesGrouping;

    /// <summary>
    /// Every dependency except the boolean mode is required, and a null one throws
    /// ArgumentNullException naming that parameter.
    /// </summary>
    public IndexlessFileRecovery(WriterState archiveLoaderResult, ISequenceFilter folderIndexGenerator, DriveArchiveStore storageDrive, IArchiveWriter archiveIndexGenerator, FileGroupingByDepth filesGrouppingByDeepness, Boolean workMode)
    {
        if (archiveLoaderResult == null)
        {
            throw new ArgumentNullException("archiveLoaderResult");
        }
        if (folderIndexGenerator == null)
        {
            throw new ArgumentNullException("folderIndexGenerator");
        }
        if (storageDrive == null)
        {
            throw new ArgumentNullException("storageDrive");
        }
        if (archiveIndexGenerator == null)
        {
            throw new ArgumentNullException("archiveIndexGenerator");
        }
        if (filesGrouppingByDeepness == null)
        {
            throw new ArgumentNullException("filesGrouppingByDeepness");
        }
        _loaderResult = archiveLoaderResult;
        _folderIndexGenerator = folderIndexGenerator;
        _storageDrive = storageDrive;
        _archiveIndexGenerator = archiveIndexGenerator;
        _workMode = workMode;
        _filesGrouping = filesGrouppingByDeepness;
    }

    /// <summary>
    /// Runs the whole recovery. Any exception is logged and swallowed, so groups already saved stay
    /// written and the remaining entries are not indexed in this run.
    /// </summary>
    public void RecoverFilesWithoutIndex()
    {
        try
        {
            IPathRegistry log = new ExecutionTimeLogger(ArchiveLogs.RepairLogger, _workMode);
            MemoryCollector.Collect();
            log.RegisterPath("Начало восстановления файлов без индекса.");

            Int32 recoveredCount = 0;
            // Files are processed oldest first, so each group receives its entries in timestamp
            // order.
            List<ValueWithTime<ArchiveStreamKey>> files = GetFilesSortedByTime();

            // One list per depth group. The last slot also collects records whose depth is unknown
            // or lies above every threshold.
            List<NativeHandleBinding>[] groups = new List<NativeHandleBinding>[_filesGrouping.GroupsCount];
            for (int groupNumber = 0; groupNumber < groups.Length; groupNumber++)
            {
                groups[groupNumber] = new List<NativeHandleBinding>();
            }

            foreach (ValueWithTime<ArchiveStreamKey> item in files)
            {
                ArchiveStreamKey file = item.Value;
                IntPtr handle;
                FolderSnapshot snapshot;
                if (TryRepairFile(_folderIndexGenerator, file, out handle, out snapshot)) // получилось восстановить наш файл
                {
                    // The count includes repaired files without a snapshot, even though only files
                    // with a snapshot are placed into a group and indexed.
                    recoveredCount++;
                    ReportProgress(recoveredCount, files);

                    if (snapshot != null)
                    {
                        Int32 groupIndex = _filesGrouping.GetGroupIndex(ArchiveRecord.FromNative(handle));

                        List<NativeHandleBinding> group = groups[groupIndex];
                        // The size and count check runs before the current entry is added, so a
                        // saved group never contains the current file, which then starts the
                        // cleared list.
                        if (FlushIfNeeded(group, false))
                        {
                            group.Clear();
                        }

                        group.Add(new NativeHandleBinding(handle, snapshot));
                    }
                }
            }

            // Обработка оставшихся файлов
            foreach (List<NativeHandleBinding> group in groups)
            {
                // A forced flush writes every remaining list, and empty ones are skipped inside
                // SaveIndex.
                FlushIfNeeded(group, true);
            }

            MemoryCollector.Collect();
            log.UnregisterPath(String.Format("End of file recovery without index. All {0} files to recover, was recovered {1} files. Please restart server to access restored archive.", files.Count, recoveredCount));
        }
        catch (Exception ex)
        {
            LoggerFactory.LogException(ex, "Непредвиденная ошибка при восстановлении индексов, часть данных не была восстановлена");
        }
    }

    /// <summary>
    /// Logs only on multiples of ten, for example after the 10th and the 20th recovered file, and
    /// reports progress against the total number of pending files.
    /// </summary>
    private static void ReportProgress(Int32 recoveredCount, List<ValueWithTime<ArchiveStreamKey>> files)
    {
        if (recoveredCount % 10 == 0)
            ArchiveLogs.RepairLogger.LogInfo(string.Format("Восстановлена очередная порция данных, всего восстановлено: {0}/{1}", recoveredCount, files.Count));
    }

    /// <summary>
    /// Saves the group and returns true when forced, when the summed serialized record sizes plus
    /// snapshot sizes reach 1048576, or when the group holds more than 1000 entries. The caller
    /// clears the list only when this returns true. Because the count test is strict, a group is
    /// written once it reaches 1001 entries.
    /// </summary>
    private Boolean FlushIfNeeded(List<NativeHandleBinding> group, Boolean force)
    {
        const Int32 maxGroupSize = 1048576;
        // The sum is recomputed over the whole group on every call by reading each native record.
        Boolean sizeExceeded = group.Sum(repairedFileInfo => ArchiveRecord.FromNative(repairedFileInfo.Handle).SerializedSize + repairedFileInfo.Kind.Size) >= maxGroupSize;
        const Int32 maxFilesCount = 1000;
        Boolean countExceeded = group.Count > maxFilesCount;

        if (sizeExceeded || countExceeded || force)
        {
            SaveIndex(group);
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Pairs each pending file with its drive timestamp and sorts the list in ascending time order.
    /// The comparison looks only at time, so files with equal timestamps have no guaranteed order.
    /// </summary>
    private List<ValueWithTime<ArchiveStreamKey>> GetFilesSortedByTime()
    {
        IPathRegistry log = new ExecutionTimeLogger(ArchiveLogs.RepairLogger, _workMode);
        log.RegisterPath(String.Format("Старт сортировки файлов для восстановления {0}", _loaderResult.PendingArchives.Count));
        List<ValueWithTime<ArchiveStreamKey>> result = new List<ValueWithTime<ArchiveStreamKey>>(_loaderResult.PendingArchives.Count);
        foreach (ArchiveStreamKey file in _loaderResult.PendingArchives)
        {
            DateTime time = _storageDrive.GetTimestamp(file);
            result.Add(new ValueWithTime<ArchiveStreamKey>(file, time));
        }
        result.Sort((ValueWithTime<ArchiveStreamKey> first, ValueWithTime<ArchiveStreamKey> second) => first.Time.CompareTo(second.Time));
        log.UnregisterPath(String.Format("Конец сортировки файлов для восстановления {0}", _loaderResult.PendingArchives.Count));
        return result;
    }

    /// <summary>
    /// Builds one ArchiveIndex from all handles in the group, using a freshly generated identifier
    /// paired with Guid.Empty. The snapshots are passed in the same order as the handles, and
    /// nothing is logged when the writer returns false.
    /// </summary>
    private void SaveIndex(List<NativeHandleBinding> group)
    {
        if (group.Count > 0)
        {
            List<IntPtr> handles = group.Select(repairingFileInfo => repairingFileInfo.Handle).ToList();
            List<FolderSnapshot> snapshots = group.Select(repairingFileInfo => repairingFileInfo.Kind).ToList();
            ArchiveIndex index = new ArchiveIndex(new ServerIdName(Guid.NewGuid(), Guid.Empty), handles.ToArray());
            if (_archiveIndexGenerator.TrySaveArchiveIndex(index, snapshots.ToArray()))
            {
                ArchiveLogs.RepairLogger.LogInfo(string.Format("Восстановлен индекс, состоящий из {0} файлов. Для того, чтобы восстановленный архив стал доступен, перезапустите сервер.", group.Count));
            }
        }
    }

    /// <summary>
    /// Opens the file's stream and tries to recover a native record, a snapshot and the recovered
    /// length. On success, the data length is set to the recovered length rounded up by
    /// AlignmentHelper to a multiple of 524288, and the record is rewritten with that length. On
    /// failure or exception, the handle is freed and false is returned.
    /// </summary>
    private Boolean TryRepairFile(ISequenceFilter filter, ArchiveStreamKey file, out IntPtr handle, out FolderSnapshot snapshot)
    {
        // The outputs are set first, so failing paths and the catch block see a zero handle unless
        // recovery allocated one.
        handle = IntPtr.Zero;
        snapshot = null;

        try
        {
            Int64 repairedLength;
            Int64 streamLength;
            
            Boolean repaired = true;
            using (IFrameStream stream = _storageDrive.OpenStream(file))
            {
                streamLength = stream.Length;
                // A failed recovery reports the file's folder key to the filter, and the handle is
                // freed only after the stream has been closed.
                if (!FileRecovery.TryRecover(file, stream, out handle, out snapshot, out repairedLength)) // Файл с ошибочным слоем класса, добавляем в повторную обработку
                {
                    FolderKey folderKey = new FolderKey(file.Description, file.FolderId);
                    filter.IsValid(folderKey);
                    repaired = false;
                }
            }
            if (!repaired)
            {
                _storageDrive.TryReadFlag(file, out Boolean flag);
                ArchiveRecord.FreeNative(handle);
                return false;
            }

            // The data is opened with the full stream length measured above, then cut back to the
            // rounded length.
            using (IDataStream data = _storageDrive.ReadSamples(file, streamLength, true))
            {
                ArchiveRecord record = ArchiveRecord.FromNative(handle);
                repairedLength = AlignmentHelper.RoundUpToMultiple(repairedLength, 524288L);

                data.SetLength(repairedLength);

                FileIdentity identity = record.GetVersion();

                // Only the length field changes, and all other identity parts are copied from the
                // existing version.
                FileIdentity updatedIdentity = new FileIdentity(identity.Created, identity.Volume, repairedLength, identity.VolumeId, identity.FileId, identity.Policy);

                ArchiveRecord.WriteNative(handle,
                                          record.GetHeader(),
                                          record.Status,
                                          updatedIdentity);
            }
            return true;
        }
        catch (Exception ex)
        {
            ArchiveLogs.ErrorLogger.LogInfoException(ex, "Не смогли восстановить файл без индекса.");
            // Frees the handle only if one was allocated, then resets it so the caller never
            // receives a freed pointer.
            if (handle != IntPtr.Zero)
            {
                ArchiveRecord.FreeNative(handle);
                handle = IntPtr.Zero;
            }
            return false;
        }
    }
}

/// <summary>
/// Maps a record's depth, read from its version's Policy.Y, to a group. The thresholds are kept
/// sorted, and a depth goes to the first threshold it does not exceed. For thresholds [10, 5],
/// sorted to [5, 10], GroupsCount is 3: depth 3 goes to group 0, 7 to group 1, and 12 to group 2.
/// NaN and positive infinity also go to group 2.
/// </summary>
internal class FileGroupingByDepth
{
    private readonly List<Double> _depthThresholds;

    /// <summary>
    /// Copies the list before sorting, so the caller's list keeps its own order.
    /// </summary>
    public FileGroupingByDepth(List<Double> depthThresholds)
    {
        // выполняем копию и сортируем.
        _depthThresholds = new List<Double>(depthThresholds);
        _depthThresholds.Sort();
    }

    public Int32 GroupsCount
    {
        get
        {
            // One extra group beyond the thresholds holds depths above the largest threshold as
            // well as unknown depths.
            return _depthThresholds.Count + 1;
        }
    }

    public Int32 GetGroupIndex(ArchiveRecord fileInfo)
    {
        Int32 errorGroup = _depthThresholds.Count; // номер для обработки

        Double depth = fileInfo.GetVersion().Policy.Y; // разлет в пикселах
        // Negative infinity is not caught here, and it lands in group 0 whenever there is at least
        // one threshold.
        if (Double.IsNaN(depth) || Double.IsPositiveInfinity(depth)) // если разлет неизвестен, помечаем файл, как ошибочный
        {
            return errorGroup;
        }
        for (Int32 i = 0; i < _depthThresholds.Count; i++)
        {
            if (depth <= _depthThresholds[i])
            {
                return i;
            }
        }
        return errorGroup;
    }
}


/// <summary>
/// Keeps one ThousandFileThreshold queue per depth group and routes existing indexes into them by
/// the depth of their first record.
/// </summary>
internal class GroupedIndexRouter
{
    private readonly List<IPendingSaveQueue> _queues;
    private readonly FileGroupingByDepth _filesGrouping;

    public GroupedIndexRouter(FileGroupingByDepth filesGrouping)
    {
        _queues = new List<IPendingSaveQueue>();
        _filesGrouping = filesGrouping;
        for (Int32 groupNumber = 0; groupNumber < _filesGrouping.GroupsCount; groupNumber++)
        {
            _queues.Add(new ThousandFileThreshold());
        }
    }

    public void AddEntry(ArchiveIndex index)
    {
        // Indexes with no handles are ignored because there is no record to read a depth from.
        if (index.Handles.Length != 0) // только для файлов с индексом
        {
            Int32 groupIndex = _filesGrouping.GetGroupIndex(ArchiveRecord.FromNative(index.Handles[0]));
            _queues[groupIndex].Enqueue(index);
        }
    }

    public System.Collections.ObjectModel.ReadOnlyCollection<IPendingSaveQueue> GetGroups()
    {
        // Wraps the live list, so callers see the queues themselves but cannot add or remove
        // queues.
        return new System.Collections.ObjectModel.ReadOnlyCollection<IPendingSaveQueue>(_queues);
    }


    // Удаление ссылки из контекста
    public void RemoveEntry(ArchiveIndex index)
    {
        // Remove is called on every queue because the group an index was routed to is not
        // recorded.
        foreach (IPendingSaveQueue queue in _queues)
        {
            queue.Remove(index);
        }
    }
}
