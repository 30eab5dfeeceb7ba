/*
 * Routes incoming media chunks to per-key write queues and manages the archive files behind them,
 * leaving the drive index, file creation and status changes to subclasses. ApplyChange finds the
 * queue for a chunk's Description and assigns a random drive when a key has no entry yet. Convert
 * starts a new file for a channel by retiring the old file, swapping the writer in the key's
 * SyncHolder and recording the new size. DeleteFilesAsync frees space on flagged drives, then
 * hands old files to per-drive executors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Gardalor.NewArchive;
using DriveWithCrc = DriveArchiveStore; // the drive (the manager's list; its settings are its StorageDrive)

internal abstract partial class ArchiveWriterBase2 : IFileLinkLoader, IArchiveSource, ISessionConverter
{
    /// <summary>
    /// Passed into every ChunksWriter's EventContext, so Convert and the writers see the same
    /// SyncHolder for a given FileKey.
    /// </summary>
    public readonly SynchronizerRegistry Synchronizers;

    protected IDriveAvailability Settings;
    /// <summary>
    /// Not assigned in this constructor; it must be set before DeleteFilesAsync runs, because
    /// DeleteOldArchiveFilesIfNeed calls it for each drive.
    /// </summary>
    protected IIndexStore SpaceTracker;
    protected bool IsReadOnly;
    protected readonly List<DriveWithCrc> Drives;
    /// <summary>
    /// One writer per entry of Drives, in the same order, and null in read-only mode.
    /// </summary>
    protected readonly List<IIndexedFlagSet> DriveWriters;
    protected readonly IDownloadRegistry Context;
    private readonly IWriteStatusProvider _pendingQueues;
    protected readonly IPositionStore Throttle;
    protected readonly IChannelStateListener FileIndex;
    private readonly IChannelItemRegistry _channelItems;
    private readonly ArchiveIoCounter _ioStats;
    private readonly ILinkTable _linkTable;
    /// <summary>
    /// Keyed by drive id, so each drive's deletions are submitted to a separate executor.
    /// </summary>
    private readonly Dictionary<Guid, NamedAsyncExecutor> _asyncFileDeleteExecutors;
    /// <summary>
    /// Per-thread cache from Description to queue pair, so repeat chunks on the same thread skip
    /// the shared pending-queue store; each thread fills its own dictionary on first use.
    /// </summary>
    private readonly ThreadLocal<Dictionary<ArchiveMediaKey, WriteQueuePair>> _streamWriteSynchronizers;

    public ILinkTable LinkTable => _linkTable;

    protected ArchiveWriterBase2(IDriveAvailability drivesAvailability, List<DriveWithCrc> drives, IArchiveFileIndex archiveFileIndex, IChannelSink channelSink, ILinkTable linkTable, IDownloadRegistry downloadRegistry, ArchiveCallbacks callbacks, bool readOnly)
    {
        Synchronizers = new SynchronizerRegistry();
        _pendingQueues = new PendingQueueStore();
        Throttle = new DriveUsageTracker();
        FileIndex = new DriveLoadReporter();
        _channelItems = new InMemorySubscriptionStore();
        _ioStats = new ArchiveIoCounter();
        _asyncFileDeleteExecutors = new Dictionary<Guid, NamedAsyncExecutor>();
        _streamWriteSynchronizers = new ThreadLocal<Dictionary<ArchiveMediaKey, WriteQueuePair>>(() => new Dictionary<ArchiveMediaKey, WriteQueuePair>());
        Settings = drivesAvailability;
        Context = downloadRegistry;
        Drives = drives;
        IsReadOnly = readOnly;
        _linkTable = linkTable;

        // Each writable drive gets a ChunksWriter with its own LayerThrottle but the shared
        // registry, queue store, channel items and I/O counter.
        if (!IsReadOnly)
        {
            DriveWriters = new List<IIndexedFlagSet>();
            for (var i = 0; i < Drives.Count; i++)
            {
                ISessionConverter converter = this;
                var layerThrottle = new LayerThrottle(new ConfigThinningRuleProvider(Context));
                DriveWriters.Add(new ChunksWriter(new EventContext(drives[i].StorageDrive.DriveId, archiveFileIndex, Synchronizers, _pendingQueues, _channelItems, channelSink, converter, _ioStats, _linkTable, Context, callbacks, drives[i].StorageDrive.SequentialWriteFramesCount, layerThrottle)));
            }
        }
        foreach (var drive in drives)
        {
            // Dictionary.Add throws ArgumentException if two drives share a DriveId, so drive ids
            // must be unique.
            var executor = new NamedAsyncExecutor(string.Format("async file delete executor driveId={0}", drive.StorageDrive.DriveId));
            _asyncFileDeleteExecutors.Add(drive.StorageDrive.DriveId, executor);
        }
    }

    public abstract IArchiveFileIndex Drive { get; }
    public abstract Guid Id { get; }
    public abstract FolderSnapshot LoadFileLinks(FileAccessEvent file);
    protected abstract long MaxAge { get; }
    protected abstract IArchiveCleaner SpaceManager { get; }
    public abstract void LoadAchive();
    public abstract void UpdateDescriptionsFiles();
    public abstract IArchiveSearcher CreateFileReader(FileAccessEvent file);
    protected abstract SessionEntry CreateFileOnAvailableDrive(ArchiveContext p0);
    protected abstract PointD CreateFileWriter(FileKey p0);
    protected abstract bool CheckLastFile(FileAccessEvent p0);
    protected abstract void SetFileStatusReading(FileAccessEvent p0);
    protected abstract void OnFileDeletionScheduled(FileAccessEvent p0);

    public SessionEntry Convert(ChannelOwner a)
    {
        var executeInfo = new ArchiveTimer(1500);
        executeInfo.RegisterPath("");
        var s2 = Synchronizers.GetSynchronizer(a.Key);
        executeInfo.UnregisterPath("SyncHolder.GetSynchronizer");
        executeInfo.RegisterPath("");
        var fileOld = Drive.GetFileByKey(a.Key);
        executeInfo.UnregisterPath("FilesCache.TryGetLastFile");
        executeInfo.RegisterPath("");
        // Only a file still in WritingAndReading status is switched to reading before its
        // replacement is made; a null result from GetFileByKey skips this step.
        if (fileOld != null && ArchiveRecord.FromNative(fileOld.Pointer).Status == FileStatuses.WritingAndReading)
        {
            SetFileStatusReading(fileOld);
        }
        executeInfo.UnregisterPath("SetFileStatusAsReading");
        var fileWriter = CreateFileWriter(a.Key);
        executeInfo.RegisterPath("");
        var fileForCreate = CreateNewFile(s2, a, fileOld, fileWriter);
        executeInfo.UnregisterPath("CreateNewFile");
        return fileForCreate;
    }

    public void ApplyChange(MediaChunk a)
    {
        if (IsReadOnly)
            throw new ArchiveInternalException("Попытка записи в архив в режиме только чтения.");
        var path2Syncrinizer = a.Description;
        if (!_streamWriteSynchronizers.Value.TryGetValue(path2Syncrinizer, out var writeSynchronizer))
        {
            // A key unknown to the shared store is first registered with a random drive, for
            // example index 0, 1 or 2 when Next(3) is called with three drives.
            if (!_pendingQueues.HasStatus(path2Syncrinizer))
            {
                if (Drives.Count == 0)
                {
                    ArchiveLogs.ErrorLogger.LogError("Нет дисков для записи архива.");
                    // With no drives the chunk is logged as an error and dropped instead of being
                    // queued.
                    return;
                }
                var driveCrc = Drives[new Random().Next(Drives.Count)];
                _channelItems.AddItem(driveCrc.StorageDrive.DriveId, path2Syncrinizer);
            }
            writeSynchronizer = _pendingQueues.GetStatus(path2Syncrinizer);
            _streamWriteSynchronizers.Value.Add(path2Syncrinizer, writeSynchronizer);
        }
        var currentFramePacket = a;
        _ioStats.AddChunk(currentFramePacket);
        writeSynchronizer.WriteQueue.Enqueue(currentFramePacket);
    }

    public bool CheckDriveState(Guid a, int b)
    {
        // Requires a writable instance and a matching one of the constructor's drive ids;
        // otherwise Find returns null or DriveWriters is null and the call throws.
        return DriveWriters.Find(writer => writer.DriveId == a).HasSlot(b);
    }

    public virtual void ReleaseResources()
    {
        if (DriveWriters == null)
            return;
        // Two passes: every writer is called with 0 before any writer is called with 600000.
        foreach (var e in DriveWriters)
        {
            e.Contains(0);
        }

        foreach (var b in DriveWriters)
        {
            b.Contains(600000);
        }
    }

    public ArchiveIoStats GetStatus()
    {
        return _ioStats;
    }

    private SessionEntry CreateNewFile(SyncHolder a, ChannelOwner b, FileAccessEvent e, PointD i)
    {
        var executeInfo = new ArchiveTimer(1500);
        // The lock covers only the FileWriter swap, not file creation, so between the two lock
        // blocks the holder has no writer.
        lock (a.SyncRoot)
        {
            if (a.FileWriter != null)
            {
                executeInfo.RegisterPath("");
                a.FileWriter.Dispose();
                a.FileWriter = null;
                executeInfo.UnregisterPath("writeSynchronizer.FileWriter.Dispose();");
            }
        }
        executeInfo.RegisterPath("");
        var context = new ArchiveContext(b, e, i, false);
        var fileForCreate = CreateFileOnAvailableDrive(context);
        executeInfo.UnregisterPath("TryCreateFile");
        if (fileForCreate == null)
        {
            // On failure the previous writer is already disposed and FileWriter stays null, and
            // Convert passes the null on to its caller.
            return null;
        }
        lock (a.SyncRoot)
        {
            a.FileWriter = fileForCreate.owner;
        }
        executeInfo.RegisterPath("");
        Drive.RemoveFile(fileForCreate.session);
        // The version length is reported as the file's size to both the usage tracker and the load
        // reporter, under the header's drive id.
        long fileSizeInBytes = fileForCreate.session.Record.GetVersion().Length;
        Throttle.SetPosition(fileForCreate.session.Record.GetHeader().DriveId, fileSizeInBytes);
        FileIndex.OnChannelCountChanged(fileForCreate.session.Record.GetHeader().DriveId, fileSizeInBytes);
        executeInfo.UnregisterPath("FilesCache.AddFile(createResult.File)");
        return fileForCreate;
    }

    protected void DeleteFilesAsync(List<DriveWithCrc> drives, long spaceToFree)
    {
        // Space is freed synchronously first; the per-drive deletions below are only submitted to
        // executors.
        DeleteOldArchiveFilesIfNeed(drives, spaceToFree);
        DeleteDriveFilesAsync(drives, spaceToFree);
    }

    private void DeleteDriveFilesAsync(List<DriveWithCrc> drives, long spaceToFree)
    {
        // Groups files by the drive id in their header; a group whose drive has no executor is
        // skipped.
        var groupedFiles = Drive.GetFilesAfter(MaxAge, drives.ToList<IArchiveStorage>()).GroupBy(file => file.Record.GetHeader().DriveId);
        foreach (var groupedFile in groupedFiles)
        {
            var driveId = groupedFile.Key;
            var groupedFilesList = groupedFile.ToList();
            if (_asyncFileDeleteExecutors.TryGetValue(driveId, out var asyncFileDeleteExecutor))
            {
                asyncFileDeleteExecutor.ExecuteAsync(() => DeleteFilesAsyncInternal(groupedFilesList));
            }
        }
    }

    private void DeleteFilesAsyncInternal(List<FileAccessEvent> filesForDelere)
    {
        var executeInfo = new ArchiveTimer(2000);
        executeInfo.RegisterPath("");
        foreach (var file in filesForDelere)
        {
            // Files already in WaitingDeletion are not scheduled again, but CheckLastFile runs for
            // every file and its result is ignored.
            if (ArchiveRecord.FromNative(file.Pointer).Status != FileStatuses.WaitingDeletion)
            {
                OnFileDeletionScheduled(file);
            }
            CheckLastFile(file);
        }
        executeInfo.UnregisterPath($"DeleteFiles Main Cycle. filesForDelete.Count = {filesForDelere.Count}");
    }

    private void DeleteOldArchiveFilesIfNeed(List<DriveWithCrc> drives, long spaceToFree)
    {
        foreach (var driveWithStatus in drives)
        {
            FlaggedValue getDriveFreeSpaceResult = SpaceTracker.FindIndex(driveWithStatus, spaceToFree);
            // Cleanup runs only when the tracker result is enabled with position zero or less and
            // SpaceManager can free space; the freed amount goes unused.
            if (getDriveFreeSpaceResult.Enabled
                && getDriveFreeSpaceResult.Position <= 0)
            {
                var executeInfo = new ArchiveTimer(2000);
                executeInfo.RegisterPath("");
                if (SpaceManager.CanFreeSpace())
                {
                    SpaceManager.TryFreeSpace(driveWithStatus.StorageDrive.DriveId, out long freeSpace);
                }
                executeInfo.UnregisterPath("DeleteOldArchiveFilesIfNeed");
            }
        }
    }
}
