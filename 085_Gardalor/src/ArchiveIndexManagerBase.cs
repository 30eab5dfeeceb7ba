/*
 * Keeps an in-memory map from archive stream keys to the index files that list them, and turns
 * queued file additions and deletions into saved index files on a periodic pass. Callers queue
 * added files with QueueFile and deleted files with DeleteFile. When at least 30 seconds have
 * passed or final is set, ProcessArchiveIndexes drains both queues, groups added files by depth
 * and saves one new index per group, strips deleted files from their indexes, then merges routed
 * indexes into bigger ones. Indexes that were merged away or emptied wait in a timed list before
 * they leave the loaded set. SyncRoot guards all shared collections, and subclasses supply saving
 * and shutdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using Gardalor.NewArchive;
using Archive;

/// <summary>
/// Класс для работы с холдером индексов и хранителем файлов
/// </summary>
internal abstract class ArchiveIndexManagerBase : IArchiveWriter
{
    /// <summary>
    /// Abstract shutdown hook supplied by the subclass; nothing in this class calls it.
    /// </summary>
    public abstract bool TerminateAndWait(int waitMs);

    /// <summary>
    /// TrySaveArchiveIndex сохраняет индекс на диск
    /// </summary>
    /// <param name="index"></param>
    /// <param name="fileLinkses"></param>
    public abstract bool TrySaveArchiveIndex(ArchiveIndex index, FolderSnapshot[] fileLinkses);

    /// <summary>
    /// Событие закончившегося процесса добавления файла в индекс
    /// </summary>
    public event Action<FileAccessEvent, FolderSnapshot> FileLinksAssigned;

    /// <summary>
    /// Guards _waitingFiles, the router and the loaded index holder; Monitor locks are reentrant,
    /// so a locked method can be called from inside another locked section, as
    /// ProcessArchiveIndexes does with MergeToBigIndex.
    /// </summary>
    protected readonly object SyncRoot = new object();
    /// <summary>
    /// Time of the last full pass; ProcessArchiveIndexes does its work only when more than 30000 ms
    /// have passed since it, unless final is set.
    /// </summary>
    DateTime _lastProcessTime = DateTime.UtcNow;

    protected readonly DriveArchiveStore StorageDrive;
    protected readonly ILinkTable FilesKeeper;
    protected readonly LoadedIndexes ArchiveIndexesHolder;
    readonly GroupedIndexRouter _indexRouter;
    readonly IFileLinkUpdater _cacheManager;

    /// <summary>
    /// Файлы, держим некоторое время после запихивания в архива
    /// </summary>
    readonly ValueTimelines _waitingFiles;
    /// <summary>
    /// Maps each record to a group index below GroupsCount; the router is built from the same
    /// instance, so new and merged indexes are grouped the same way.
    /// </summary>
    readonly FileGroupingByDepth _filesGroupper;

    /// <summary>
    /// Every dependency is required; the waiting lists and the router are created here rather than
    /// passed in.
    /// </summary>
    protected ArchiveIndexManagerBase(DriveArchiveStore storageDrive, LoadedIndexes archiveIndexesHolder, ILinkTable filesKeeper, IFileLinkUpdater cacheManager, FileGroupingByDepth filesGrouppingByDeepness)
    {
        if (storageDrive == null) throw new ArgumentNullException("storageDrive");
        if (archiveIndexesHolder == null) throw new ArgumentNullException("archiveIndexesHolder");
        if (filesKeeper == null) throw new ArgumentNullException("filesKeeper");
        if (cacheManager == null) throw new ArgumentNullException("cacheManager");
        if (filesGrouppingByDeepness == null) throw new ArgumentNullException("filesGrouppingByDeepness");
        FilesKeeper = filesKeeper;
        StorageDrive = storageDrive;
        ArchiveIndexesHolder = archiveIndexesHolder;
        _cacheManager = cacheManager;
        // PrimaryValues holds added files awaiting indexing, SecondaryValues holds deleted files
        // awaiting removal from indexes, and DoubleValues holds indexes awaiting removal from the
        // loaded set, each stamped with the time it was queued.
        _waitingFiles = new ValueTimelines();
        _filesGroupper = filesGrouppingByDeepness;
        _indexRouter = new GroupedIndexRouter(_filesGroupper);
    }

    /// <summary>
    /// Поиск инициализатора индекса, в котором лежит файл
    /// </summary>
    /// <param name="file"></param>
    /// <param name="frame"></param>
    /// <returns></returns>
    public bool TryGetFrame(ArchiveStreamKey file, out ServerIdName frame)
    {
        lock (SyncRoot)
        {
            // Each locked section is wrapped in a timer that is unregistered with a label naming
            // the exit path taken.
            var counter = new ArchiveTimer(1500);
            counter.RegisterPath("");
            frame = default(ServerIdName);
            // Looks up all indexes that list this key; only FirstId is used, so a file held by
            // several indexes gets the folder of the first one.
            if (!ArchiveIndexesHolder.Initializers.TryGetValue(file, out FileAssociationPair indexIds))
            {
                counter.UnregisterPath("TryGetIndexInitializer return false 1");
                return false;
            }
            // A key can stay in the map with no ids; that counts as not found, and frame stays
            // default.
            if (indexIds.Count < 1)
            {
                counter.UnregisterPath("TryGetIndexInitializer return false 2");
                return false;
            }
            frame = ArchiveIndexesHolder.FindEntryByGuid(indexIds.FirstId).Folder;
            counter.UnregisterPath("TryGetIndexInitializer return true");
            return true;
        }
    }

    /// <summary>
    /// Старт слияния индексов для сжатия их и слияния поо размерам
    /// </summary>
    public void Flush()
    {
        if (StorageDrive.IsReadOnly)
            return;
        // Copied into a set under the first lock, so the router receives each index once even if
        // the holder lists it twice.
        var allIndexes = new HashSet<ArchiveIndex>();
        lock (SyncRoot)
        {
            var counter = new ArchiveTimer(1500);
            counter.RegisterPath("");
            foreach (ArchiveIndex archiveIndex in ArchiveIndexesHolder.Indexes)
                allIndexes.Add(archiveIndex);
            counter.UnregisterPath("StartMergeIndex step 1");
        }
        // Routing happens in a second locked section; indexes added to the holder between the two
        // sections are not routed by this call.
        lock (SyncRoot)
        {
            var counter = new ArchiveTimer(1500);
            counter.RegisterPath("");
            foreach (ArchiveIndex index in allIndexes)
                _indexRouter.AddEntry(index);
            counter.UnregisterPath("StartMergeIndex step 2");
        }
    }

    /// <summary>
    /// Добавили файл, держим его некоторое время в кеше
    /// </summary>
    /// <param name="file"></param>
    public void QueueFile(FileAccessEvent file)
    {
        // On a read-only drive additions are dropped silently; Flush and DeleteFile have the same
        // guard.
        if (StorageDrive.IsReadOnly)
            return;
        lock (SyncRoot)
        {
            var counter = new ArchiveTimer(1500);
            counter.RegisterPath("");
            // FilesDatasWaiting compares against this time: a file queued at t is picked only
            // after t plus 5 s, unless the pass is final.
            _waitingFiles.PrimaryValues.Add(
                new ValueWithTime<FileAccessEvent>(file, DateTime.UtcNow));
            counter.UnregisterPath("AddFileToIndex");
        }
    }

    /// <summary>
    /// Удаляем файл только из кеша.
    /// Если файл уже в индексе, то оставляем ссылки на файл и удаляем файл из кеша
    /// </summary>
    /// <param name="deletingFile"></param>
    public void DeleteFile(FileAccessEvent deletingFile)
    {
        if (StorageDrive.IsReadOnly)
            return;
        // Started before the lock so the first label measures the wait to acquire SyncRoot.
        var counter = new ArchiveTimer(1500);
        counter.RegisterPath("");
        lock (SyncRoot)
        {
            counter.UnregisterPath("Lock on DelFileFromIndex");
            counter.RegisterPath("");
            // Matched by native pointer, not by record equality.
            var deletingFileInWaiting = _waitingFiles.PrimaryValues
                .Find(waiting => waiting.Value.Pointer.Equals(deletingFile.Pointer));
            counter.UnregisterPath($"_waitingAddingFiles.Find size = {_waitingFiles.PrimaryValues.Count}");
            // A file still waiting to be indexed is just taken off the add queue and its native
            // record freed; no index holds it yet, so nothing else changes.
            if (deletingFileInWaiting != null)
            {
                counter.RegisterPath("");
                _waitingFiles.PrimaryValues.Remove(deletingFileInWaiting);
                counter.UnregisterPath("_waitingAddingFiles.Remove");
                counter.RegisterPath("");
                ArchiveRecord.FreeNative(deletingFile.Pointer);
                counter.UnregisterPath("File.DestroyFile");
                return;
            }
            counter.RegisterPath("");
            // Otherwise the file is queued for DeleteOldIndexesForDeletedFiles, which strips it
            // from its indexes on the next pass.
            _waitingFiles.SecondaryValues.Add(new ValueWithTime<FileAccessEvent>(deletingFile, DateTime.UtcNow));
            counter.UnregisterPath("_waitingDeletingFiles.Add");
        }
    }

    /// <summary>
    /// Обновляем индексы, полученные файлы добавляем в большой индекс
    /// Удаление старых индексов, где были файлы удаленные
    /// </summary>
    /// <param name="addedFilesDatas"></param>
    /// <param name="indexesDatas"></param>
    /// <param name="newIndex"></param>
    public void WriteFileLinks(List<ValueWithTime<FileAccessEvent>> addedFilesDatas, List<FolderSnapshot> indexesDatas, ArchiveIndex newIndex)
    {
        // Precondition: indexesDatas has at least as many items as addedFilesDatas and matches it
        // by position, as CreateNewIndexFromAddedFiles builds them; handlers run without SyncRoot
        // held.
        for (int i = 0; i < addedFilesDatas.Count; i++)
        {
            var fileId = addedFilesDatas[i].Value;
            var fileLinks = indexesDatas[i];
            OnFileIndexingReady(fileId, fileLinks);
        }

        lock (SyncRoot)
        {
            var counter = new ArchiveTimer(1500);
            counter.RegisterPath("");
            // Handing the new index to the router lets a later MergeToBigIndex fold it into a
            // bigger one.
            _indexRouter.AddEntry(newIndex);
            foreach (var d in addedFilesDatas)
            {
                // Only files placed in the index leave the add queue; files skipped for having no
                // links stay queued and are tried again on a later pass.
                _waitingFiles.PrimaryValues.Remove(d);
                AddFileToIndexesCache((ArchiveStreamKey)d.Value.Record.GetHeader(), newIndex);
            }
            counter.UnregisterPath("CreateNewIndexFromAddedFiles");
        }
    }

    /// <summary>
    /// Процесс в цикле, который делает разную работу
    /// </summary>
    protected void ProcessArchiveIndexes(bool final = false)
    {
        // The comparison binds before |, so the test is (elapsed > 30000) | final, and a final
        // pass always runs; Math.Abs also lets a backward clock step of more than 30 s trigger a
        // pass.
        if (Math.Abs(DateTime.UtcNow.Subtract(_lastProcessTime).TotalMilliseconds) >
            30000 | final)
        {
            // Stamped before the work starts, so a long pass does not shorten the gap to the next
            // one.
            _lastProcessTime = DateTime.UtcNow;
            // лочимся для того, чтобы вытащить информацию из буфера
            List<ValueWithTime<FileAccessEvent>> filesDatas;
            List<ValueWithTime<FileAccessEvent>> filesForDelete;
            lock (SyncRoot)
            {
                var counter = new ArchiveTimer(1500);
                counter.RegisterPath("");
                // Both queues are snapshotted under one lock into new lists, so later steps
                // iterate copies while other threads keep queueing.
                filesDatas = FilesDatasWaiting(final);
                filesForDelete = FilesDatasWaitingDelete();
                counter.UnregisterPath("ProcessArchiveIndexes step 1");
            }
            if (filesDatas.Count > 0)
            {
                // One new index is built and saved per non-empty depth group.
                foreach (var group in SeparateToDeepnessesGroups(filesDatas))
                    CreateNewIndexFromAddedFiles(group);
            }

            // Deleted files are stripped from their indexes before merging, so the merge works on
            // the reduced indexes.
            if (filesForDelete.Count > 0)
                DeleteOldIndexesForDeletedFiles(filesForDelete);
            lock (SyncRoot)
            {
                var counter = new ArchiveTimer(1500);
                counter.RegisterPath("");
                // Every router group is offered for a merge; MergeToBigIndex takes SyncRoot again,
                // which the reentrant lock allows, and so runs entirely while this lock is held.
                foreach (IPendingSaveQueue oneIndex in _indexRouter.GetGroups())
                    MergeToBigIndex(oneIndex);
                counter.UnregisterPath("ProcessArchiveIndexes step 2");
            }
            // Indexes queued by this pass's merges and deletions were just stamped, so they are
            // not old enough to be dropped here.
            ProcessWaitingDeletingIndexes();
        }
    }

    /// <summary>
    /// Buckets files by the group index of their record and returns only non-empty buckets in group
    /// order. Example: with GroupsCount 3 and records mapped to groups 2, 0, 2, the result is group
    /// 0 with one file, then group 2 with two. GetGroupIndex must return a value from 0 to
    /// GroupsCount - 1, or the array access throws.
    /// </summary>
    List<List<ValueWithTime<FileAccessEvent>>> SeparateToDeepnessesGroups(List<ValueWithTime<FileAccessEvent>> filesDatas)
    {
        // разделяем на группы
        var allGroups = new List<ValueWithTime<FileAccessEvent>>[_filesGroupper.GroupsCount];
        for (int i = 0; i < allGroups.Length; i++)
            allGroups[i] = new List<ValueWithTime<FileAccessEvent>>();
        foreach (ValueWithTime<FileAccessEvent> data in filesDatas)
        {
            int index = _filesGroupper.GetGroupIndex(data.Value.Record);
            allGroups[index].Add(data);
        }
        return allGroups.Where(oneGroup => oneGroup.Count > 0).ToList();
    }

    /// <summary>
    /// The event is copied to a local before the null test, so an unsubscribe on another thread
    /// between test and call cannot lead to a call on null.
    /// </summary>
    void OnFileIndexingReady(FileAccessEvent fileId, FolderSnapshot fileLinks)
    {
        Action<FileAccessEvent, FolderSnapshot> handler;
        if ((handler = FileLinksAssigned) != null) handler(fileId, fileLinks);
    }

    /// <summary>
    /// Процесс, который раз за ремя удаляет старые индексы, те которые не используются
    /// </summary>
    void ProcessWaitingDeletingIndexes()
    {
        // Snapshot under the lock, age and availability checks outside it, removal under the lock
        // again.
        var indexesForDelete = new List<ValueWithTime<ArchiveIndex>>();
        var counter = new ArchiveTimer(1500);
        lock (SyncRoot)
        {
            counter.RegisterPath("");
            indexesForDelete.AddRange(_waitingFiles.DoubleValues);
            counter.UnregisterPath("ProcessWaitingDeletingIndexes step 1");
        }
        if (indexesForDelete.Count > 0)
        {
            var deletingIndexes = new List<ValueWithTime<ArchiveIndex>>();
            // The age test uses TotalSeconds, so an index must have been queued more than 5000
            // seconds ago, and the drive must report its folder available; others stay queued.
            foreach (var d in indexesForDelete)
                if (Math.Abs(d.Time.Subtract(DateTime.UtcNow).TotalSeconds) > 5000 &&
                    StorageDrive.IsAvailable(d.Value.Folder))
                    deletingIndexes.Add(d);
            lock (SyncRoot)
            {
                counter.RegisterPath("");
                foreach (ValueWithTime<ArchiveIndex> index in deletingIndexes)
                {
                    // Only the in-memory entry is removed; the index's folder on the drive is not
                    // touched here.
                    ArchiveIndexesHolder.Indexes.Remove(index.Value);
                    _waitingFiles.DoubleValues.Remove(index);
                }
                counter.UnregisterPath("ProcessWaitingDeletingIndexes step 2");
            }
        }
    }

    /// <summary>
    /// Takes one batch from the group queue: the merged index to save and the old indexes it
    /// replaces. Returns early when there is no batch or an old index could not be reloaded from
    /// disk.
    /// </summary>
    void MergeToBigIndex(IPendingSaveQueue oldIndexAndItsDatas)
    {
        var counter = new ArchiveTimer(1500);
        ArchiveIndex resultBigIndex;
        List<ArchiveIndex> oldIndexesForDelete;
        lock (SyncRoot)
        {
            counter.RegisterPath("");
            if (!oldIndexAndItsDatas.TryDequeueBatch(out resultBigIndex, out oldIndexesForDelete))
            {
                counter.UnregisterPath("MergeToBigIndex return 1");
                return;
            }
            if (!GetIndexesForFiles(oldIndexesForDelete))
            {
                counter.UnregisterPath("MergeToBigIndex return 2");
                return;
            }
            counter.UnregisterPath("MergeToBigIndex");
        }
        // Links are gathered in Handles order, the pairing TrySaveArchiveIndex expects.
        var filesLinksFromBigIndex = new FolderSnapshot[resultBigIndex.Handles.Length];
        for (int i = 0; i < resultBigIndex.Handles.Length; i++)
            filesLinksFromBigIndex[i] =
                FilesKeeper.GetLinks(resultBigIndex.Handles[i]);

        if (TrySaveArchiveIndex(resultBigIndex, filesLinksFromBigIndex))
        {
            lock (SyncRoot)
            {
                counter.RegisterPath("");
                // Every file of the merged index is associated with it and dissociated from each
                // old index it came from.
                foreach (nint filePtr in resultBigIndex.Handles)
                {
                    var file = ArchiveRecord.FromNative(filePtr);
                    AddFileToIndexesCache((ArchiveStreamKey)file.GetHeader(), resultBigIndex);
                    foreach (ArchiveIndex oldIndexForDelete in oldIndexesForDelete)
                        DelFileFromIndexesCache((ArchiveStreamKey)file.GetHeader(), oldIndexForDelete);
                }
                foreach (ArchiveIndex oldIndexForDelete in oldIndexesForDelete)
                {
                    // Old indexes are not dropped now; they wait in DoubleValues until
                    // ProcessWaitingDeletingIndexes removes them.
                    _waitingFiles.DoubleValues.Add(
                        new ValueWithTime<ArchiveIndex>(oldIndexForDelete, DateTime.UtcNow));
                    oldIndexAndItsDatas.Remove(oldIndexForDelete);
                }
                counter.UnregisterPath("MergeToBigIndex step 3");
            }
        }
    }

    /// <summary>
    /// Поиск всех индексов вниз по цепочке, для дальнейшего слияния
    /// </summary>
    /// <param name="indexesForDelete"></param>
    /// <returns></returns>
    bool GetIndexesForFiles(IEnumerable<ArchiveIndex> indexesForDelete)
    {
        // Restores missing links of the given indexes by reading each index back from its folder;
        // returns false on the first read failure.
        var newIndexesDelete = new List<ArchiveIndex>();

        // Only indexes with at least one handle whose link entry is null are reloaded; the rest
        // already have every link in memory.
        foreach (ArchiveIndex index in indexesForDelete)
            if (index.Handles.Any(FilesIsNull))
                newIndexesDelete.Add(index);
        foreach (ArchiveIndex index in newIndexesDelete)
        {
            ArchiveIndex nextIndex = null;
            try
            {
                // The whole saved index is read into memory; the length is cast to int, so the
                // file must fit in int.MaxValue bytes.
                using (var data = StorageDrive.OpenStream(index.Folder))
                {
                    BinarySerializer.ReadFileCollection(data.ReadBytes((int)data.Length), 0,
                        StorageDrive.StorageDrive.DriveId, out nextIndex,
                        out FolderSnapshot[] filesLinksFromNextIndex);
                    for (int i = 0; i < nextIndex.Handles.Length; i++)
                    {
                        var file = ArchiveRecord.FromNative(nextIndex.Handles[i]);

                        // Records read from disk have their own native handles, so files are
                        // matched by record equality; links are then set on the in-memory index's
                        // handle and passed to the cache manager.
                        int idx = Array.FindIndex(index.Handles,
                            address => ArchiveRecord.FromNative(address).Equals(file));
                        if (idx >= 0)
                        {
                            var currentFileAddress = index.Handles[idx];
                            FilesKeeper.SetLinks(currentFileAddress, filesLinksFromNextIndex[i]);
                            _cacheManager.LinkFile(new FileAccessEvent(file, currentFileAddress),
                                filesLinksFromNextIndex[i]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure ends the call with false and MergeToBigIndex skips the merge;
                // indexes reloaded earlier in the loop keep their restored links.
                ArchiveLogs.ErrorLogger.LogInfoException(e, "Не смогли загрузить индекс с жесткого диска.");
                return false;
            }
            finally
            {
                // Handles created while reading are temporary and are freed whether reading
                // succeeded or not.
                if(nextIndex != null)
                    foreach (nint nextIndexfileAddress in nextIndex.Handles)
                        ArchiveRecord.FreeNative(nextIndexfileAddress);
            }
        }
        return true;
    }

    /// <summary>
    /// Файлы, которые ждут попадания в какой-либо индекс
    /// </summary>
    /// <param name="final"></param>
    /// <returns></returns>
    private List<ValueWithTime<FileAccessEvent>> FilesDatasWaiting(bool final)
    {
        // Takes files queued more than 5000 ms ago, or every file when final is set, so a final
        // pass flushes the whole add queue.
        var result = new List<ValueWithTime<FileAccessEvent>>();
        foreach (ValueWithTime<FileAccessEvent> oneFileData in _waitingFiles.PrimaryValues)
            if (Math.Abs(DateTime.UtcNow.Subtract(oneFileData.Time).TotalMilliseconds) > 5000 | final)
                result.Add(oneFileData);
        return result;
    }

    /// <summary>
    /// Файлы, которые ждут удаления
    /// </summary>
    /// <returns></returns>
    private List<ValueWithTime<FileAccessEvent>> FilesDatasWaitingDelete()
    {
        // All pending deletions are taken at once; the copy lets DeleteOldIndexesForDeletedFiles
        // remove items from the original while iterating it.
        return _waitingFiles.SecondaryValues.ToList();
    }

    void CreateNewIndexFromAddedFiles(List<ValueWithTime<FileAccessEvent>> addedFilesDatas)
    {
        if (addedFilesDatas.Count > 0)
        {
            var usedAdddFileDatas = new List<ValueWithTime<FileAccessEvent>>();
            var usedFiles = new List<nint>();
            var allFileLinks = new List<FolderSnapshot>();
            // Counts files with no entry in the link table; they are left out of the index and
            // reported in the log.
            var cntNull = 0;
            foreach (var addedFilesData in addedFilesDatas)
            {
                nint fileAddress = addedFilesData.Value.Pointer;

                var fileLinks = FilesKeeper.GetLinks(fileAddress);
                if (fileLinks != null)
                {
                    usedAdddFileDatas.Add(addedFilesData);
                    usedFiles.Add(fileAddress);
                    allFileLinks.Add(fileLinks);
                }
                else
                    cntNull++;
            }
            if (cntNull>0)
                ArchiveLogs.ErrorLogger.LogInfo($"cnt null fileLinks = {cntNull}/{addedFilesDatas.Count}");
            // The new index gets a fresh Guid and an empty second id, with handles in the same
            // order as allFileLinks. Example: of 4 queued files where 1 has no links, the index
            // holds 3 handles and the log reads cnt null fileLinks = 1/4.
            var result = new ArchiveIndex(new ServerIdName(Guid.NewGuid(), Guid.Empty), usedFiles.ToArray());
            // On failure nothing leaves the add queue, so the same files are retried on the next
            // pass.
            if (TrySaveArchiveIndex(result, allFileLinks.ToArray()))
            {
                WriteFileLinks(usedAdddFileDatas, allFileLinks, result);
            }
            else
                ArchiveLogs.ErrorLogger.LogInfo("CreateNewIndexFromAddedFiles zero filelinks");
        }
    }

    /// <summary>
    /// For each deleted file, removes it from every index listed for its key, drops the key, and
    /// deletes the storage folder once no file remains for it; emptied indexes leave the router and
    /// are queued for delayed removal.
    /// </summary>
    void DeleteOldIndexesForDeletedFiles(ICollection<ValueWithTime<FileAccessEvent>> filesForDelete)
    {
        if (filesForDelete.Count > 0)
        {
            var emptyIndexes = new List<ArchiveIndex>();
            lock (SyncRoot)
            {
                var counter = new ArchiveTimer(1500);
                counter.RegisterPath("");
                double sumIndexesSize = 0;
                int sumIndexesCount = 0;

                foreach (var itemForDelete in filesForDelete)
                {
                    var pair = itemForDelete;
                    ArchiveStreamKey itemIndexLifeMark = pair.Value.Record.GetHeader();
                    // у нас индексов-ключей много для одного файла, в зависимости от времени добавления
                    if (ArchiveIndexesHolder.Initializers.TryGetValue((ArchiveStreamKey)itemIndexLifeMark,
                        out FileAssociationPair indexIds))
                    {
                        // мы его протаскиваем по индексам
                        foreach (Guid indexGuid in indexIds)
                        {
                            ArchiveIndex index = ArchiveIndexesHolder.FindEntryByGuid(indexGuid);
                            // Sizes are summed before removal for the logged average. Example: a
                            // file found in indexes of 10 and 30 handles gives avgIndexSize 20.
                            sumIndexesSize += index.Handles.Length;
                            sumIndexesCount++;
                            // Matched by record equality of the native records, not by pointer.
                            int idx = Array.FindIndex(index.Handles,
                                address => ArchiveRecord.FromNative(address).Equals(ArchiveRecord.FromNative(pair.Value.Pointer)));
                            if (idx >= 0)
                            {
                                // An index emptied by this removal is collected so it can be taken
                                // out of the router afterwards.
                                index.RemoveAt(idx);

                                if (index.Handles.Length == 0)
                                    emptyIndexes.Add(index);
                            }
                        }

                        ArchiveIndexesHolder.Initializers.TryDeleteValue((ArchiveStreamKey)itemIndexLifeMark);
                        // When no file remains for the same description and folder id, the storage
                        // folder itself is deleted.
                        if (ArchiveIndexesHolder.Initializers.FilesCount(itemIndexLifeMark.Description, itemIndexLifeMark.FolderId) == 0)
                        {
                            StorageDrive.TryDeleteFolder(itemIndexLifeMark.Description, itemIndexLifeMark.FolderId);
                        }
                        ArchiveRecord.FreeNative(pair.Value.Pointer);
                    }

                    // The item leaves SecondaryValues whether or not its key was found.
                    _waitingFiles.SecondaryValues.Remove(pair);
                }

                // Empty indexes leave the router at once so they are not merged, but stay in the
                // loaded set until ProcessWaitingDeletingIndexes drops them.
                foreach (ArchiveIndex oneEmptyIndex in emptyIndexes)
                    _indexRouter.RemoveEntry(oneEmptyIndex);
                if (emptyIndexes.Count > 0)
                    foreach (ArchiveIndex emptyIndex in emptyIndexes)
                        _waitingFiles.DoubleValues.Add(
                            new ValueWithTime<ArchiveIndex>(emptyIndex, DateTime.UtcNow));
                // The average falls back to 0 when no index was looked up.
                counter.UnregisterPath($"DeleteOldIndexesForDeletedFiles filesForDelete={filesForDelete.Count}, avgIndexSize={(sumIndexesCount==0 ? 0 : sumIndexesSize/sumIndexesCount)}");
            }
        }
    }

    /// <summary>
    /// Файл с полученным Id = old нужно удалить из кеша этого индекса
    /// </summary>
    /// <param name="old"></param>
    /// <param name="index"></param>
    void DelFileFromIndexesCache(ArchiveStreamKey old, ArchiveIndex index)
    {
        // Removes every association of this key with the index; the loop covers an index listed
        // more than once. The key is deleted when no association is left, otherwise the changed
        // value is written back with SetValue.
        if (!ArchiveIndexesHolder.Initializers.TryGetValue(old, out FileAssociationPair indexIds))
            return;
        while (indexIds.ContainsAssociation(index))
            indexIds.RemoveAssociation(index);
        if (indexIds.Count == 0)
            ArchiveIndexesHolder.Initializers.TryDeleteValue(old);
        else
            ArchiveIndexesHolder.Initializers.SetValue(old, indexIds);
    }

    void AddFileToIndexesCache(ArchiveStreamKey newValue, ArchiveIndex index)
    {
        // Starts from default for a new key, adds the index, writes the value back, and registers
        // the index in Indexes if absent so Flush will route it.
        if (!ArchiveIndexesHolder.Initializers.TryGetValue(newValue,
            out FileAssociationPair indexIds))
            indexIds = default(FileAssociationPair);
        indexIds.AddAssociation(index);
        ArchiveIndexesHolder.Initializers.SetValue(newValue, indexIds);
        if (!ArchiveIndexesHolder.Indexes.Contains(index))
            ArchiveIndexesHolder.Indexes.Add(index);
    }

    /// <summary>
    /// A handle counts as missing links when the link table returns null for it; GetIndexesForFiles
    /// uses this to pick indexes to reload.
    /// </summary>
    bool FilesIsNull(nint address)
    {
        return FilesKeeper.GetLinks(address) == null;
    }
}
