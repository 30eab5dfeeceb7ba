/*
 * Loads an archive from a storage drive by listing every stored file as a stream key, reading and
 * deserializing each index file, and matching each index handle to a stored file. Matches build up
 * the shared WriterState: file pointers, per-key index associations, and completed indexes holding
 * only matched handles. Indexes with no matches and stored files with no index are kept apart.
 * OpenArchive runs this load and then, only on a writable drive, the index pass and the recovery
 * setup, and returns the writer built in the constructor, which reads the same state collections.
 */
using System;
using System.Collections.Generic;
using Gardalor.NewArchive;
using Archive;
using ArchiveFile = ArchiveStreamKey; // the storage layer's file record under its built name
using FoundStoryTimes = FileGroupingByDepth; // the depth groups IndexlessFileRecovery and ArchiveIndexGenerator take
using IndexLinkSource = LoadedIndexes;
using ArchiveLocation = ServerIdName; // an index's two Guids: index file, folder
using UniqueFileInfo = ArchiveMediaDescriptionKey;

internal class ArchiveLoader : IDriveArchiveOpener
{
    private readonly DriveArchiveStore _storageDrive;
    private readonly IArchiveWriter _archiveWriter;
    private readonly WriterState _state;
    private readonly ISequenceFilter _folderIndexGenerator;
    private readonly ILinkTable _filesKeeper;
    private readonly bool _logExecutionTime;
    /// <summary>
    /// One grouping instance is passed to both the writer and the recovery object, so both use the
    /// same thresholds.
    /// </summary>
    private readonly FoundStoryTimes _storyTimes = new FoundStoryTimes(new List<double>() { 30, 90, 365 * 1, 365 * 2 });

    public ArchiveLoader(DriveArchiveStore storageDrive, ISequenceFilter folderIndexGenerator,
        ILinkTable filesKeeper, IFileLinkUpdater fileLinkUpdater, bool logExecutionTime)
    {
        if (ReferenceEquals(storageDrive, null))
        {
            throw new ArgumentNullException("storageDrive");
        }
        if (ReferenceEquals(folderIndexGenerator, null))
        {
            throw new ArgumentNullException("folderIndexGenerator");
        }
        if (ReferenceEquals(filesKeeper, null))
        {
            throw new ArgumentNullException("filesKeeper");
        }
        _storageDrive = storageDrive;
        _folderIndexGenerator = folderIndexGenerator;
        _filesKeeper = filesKeeper;
        _logExecutionTime = logExecutionTime;
        _state = new WriterState();
        // The writer is built over _state.Initializers and _state.CompletedIndexes, which are
        // still empty here; it sees whatever LoadFiles later puts into them.
        _archiveWriter =
            new ArchiveIndexGenerator(_storageDrive, folderIndexGenerator,
                new IndexLinkSource(_state.Initializers,
                    _state.CompletedIndexes), filesKeeper, fileLinkUpdater, _storyTimes);
    }

    /// <summary>
    /// Each call loads into the same _state created in the constructor. recovery stays null on a
    /// read-only drive, and filePointers is the state's own list, not a copy.
    /// </summary>
    public IArchiveWriter OpenArchive(IFileLinkUpdater fileLinkUpdater,
        out List<IntPtr> filePointers, out IndexlessFileRecovery recovery)
    {
        recovery = null;
        IPathRegistry oIndexProgress = new ExecutionTimeLogger(ArchiveLogs.InfoLogger, _logExecutionTime);
        MemoryCollector.Collect();
        oIndexProgress.RegisterPath(
            "Начало загрузки архива по пути " + _storageDrive.StorageDrive.StoragePath + ".");
        LoadFiles(fileLinkUpdater);
        if (!_storageDrive.IsReadOnly)
        {
            RemoveIndexesWithoutFiles();
        }

        if (!_storageDrive.IsReadOnly)
        {
            recovery = new IndexlessFileRecovery(_state, _folderIndexGenerator,
                _storageDrive, _archiveWriter, _storyTimes,
                _logExecutionTime);
        }
        filePointers = _state.FilePointers;
        // Flush comes after loading and recovery setup, so the writer has the complete loaded
        // state before it is returned.
        _archiveWriter.Flush();
        oIndexProgress.UnregisterPath(
            "Finish load archive from " + _storageDrive.StorageDrive.StoragePath +
            "." + " Was load " + filePointers.Count + " files.");
        MemoryCollector.Collect();
        return _archiveWriter;
    }

    /// <summary>
    /// Only counts the indexes in _state.Indexes for which IsAvailable on their folder returns
    /// true, and logs that count next to the total.
    /// </summary>
    private void RemoveIndexesWithoutFiles()
    {
        IPathRegistry prStaNum = new ExecutionTimeLogger(ArchiveLogs.InfoLogger, _logExecutionTime);
        prStaNum.RegisterPath("Начало удаления индексов без файлов.");
        int cntRemove = 0;
        foreach (ArchiveIndex index in _state.Indexes)
        {
            if (_storageDrive.IsAvailable(index.Folder))
            {
                cntRemove++;
            }
        }

        prStaNum.UnregisterPath("Finish remove indexes (without files). Was indexes " +
            _state.Indexes.Count + " count, was removes " + cntRemove + " indexes.");
    }

    /// <summary>
    /// LoadIndexes is lazy, so each index is read and matched one at a time inside this loop.
    /// TryLoadIndex stores a handle's links before AddIndexFiles reads them back through GetLinks.
    /// </summary>
    private void LoadFiles(IFileLinkUpdater fileLinkUpdater)
    {
        MemoryCollector.Collect();
        FileInitializerDictionary<ArchiveFile> files = LoadStorageFiles();
        foreach (ArchiveIndex index in LoadIndexes())
        {
            AddIndexFiles(index, files, fileLinkUpdater);
        }
        // Files matched by an index were deleted from the dictionary, so only stored files named
        // by no index become pending.
        foreach (KeyValuePair<ArchiveStreamKey, ArchiveFile> file in files.GetEnumerator())
        {
            _state.PendingArchives.Add(file.Value);
        }
        MemoryCollector.Collect();
    }

    /// <summary>
    /// For each handle, the linked record goes to fileLinkUpdater whether or not it matches. A
    /// match is a key still in files or one already claimed by an earlier index.
    /// </summary>
    private void AddIndexFiles(ArchiveIndex index, FileInitializerDictionary<ArchiveFile> files, IFileLinkUpdater fileLinkUpdater)
    {
        ArchiveTimer prStaNum = new ArchiveTimer(1000);
        bool hasFiles = false;
        List<IntPtr> foundHandles = new List<IntPtr>();
        prStaNum.RegisterPath("");
        IntPtr[] filesArr = index.Handles;
        for (int indexFilePtrCounter = 0; indexFilePtrCounter < filesArr.Length; indexFilePtrCounter++)
        {
            IntPtr filePtr = filesArr[indexFilePtrCounter];
            ArchiveRecord record = ArchiveRecord.FromNative(filePtr);
            fileLinkUpdater.LinkFile(new FileAccessEvent(record, filePtr), _filesKeeper.GetLinks(filePtr));
            ArchiveStreamKey fileToken = record.GetHeader();
            ArchiveFile file;
            FileAssociationPair existingTokenList;
            // Example: key K is named by indexes A and B. For A, K is found in files, its pair
            // count becomes 1, its pointer is added and K is deleted. For B, K is found only
            // through Initializers and the count becomes 2, so the pointer is not added again.
            // Both handles still go into their own index's foundHandles.
            if (files.TryGetValue((ArchiveFile)fileToken, out file) ||
                _state.Initializers.TryGetValue((ArchiveFile)fileToken, out existingTokenList))
            {
                FileAssociationPair indexTokenList;
                if (!_state.Initializers.TryGetValue((ArchiveFile)fileToken, out indexTokenList))
                {
                    indexTokenList = default(FileAssociationPair);
                }
                indexTokenList.AddAssociation(index);
                // The pair is written back after AddAssociation so the stored entry holds the
                // added index.
                _state.Initializers.SetValue((ArchiveFile)fileToken, indexTokenList);
                if (indexTokenList.Count == 1)
                {
                    _state.FilePointers.Add(filePtr);
                }
                // Once a file is matched it is removed, so a later index naming the same key
                // matches it through Initializers, and whatever is left at the end has no index.
                files.TryDeleteValue((ArchiveFile)fileToken);
                hasFiles = true;
                foundHandles.Add(filePtr);
            }
        }
        prStaNum.UnregisterPath("ArchiveLoader.TryLoadIndex.AddFiles filesCnt=" + index.Handles.Length);
        // An index with no matched handle goes to _state.Indexes instead of CompletedIndexes.
        if (!hasFiles)
        {
            _state.Indexes.Add(index);
            return;
        }
        // The completed index keeps the folder but only the matched handles, in their original
        // order.
        ArchiveIndex completedIndex = new ArchiveIndex(index.Folder, foundHandles.ToArray());
        _state.CompletedIndexes.Add(completedIndex);
    }

    /// <summary>
    /// Walks five levels: channel, archive type, range, then two id lists. Each leaf becomes a
    /// stream key that maps to itself.
    /// </summary>
    private FileInitializerDictionary<ArchiveFile> LoadStorageFiles()
    {
        IPathRegistry prStaNum =
            new ExecutionTimeLogger(ArchiveLogs.InfoLogger, _logExecutionTime);
        MemoryCollector.Collect();
        prStaNum.RegisterPath("Начало загрузки файлов.");
        int cntFile = 0;
        var dict1 = new FileInitializerDictionary<ArchiveFile>();
        foreach (Guid driveArchiveEntityId in _storageDrive.GetChannelIds())
        {
            foreach (ArchiveTypes archiveType in _storageDrive.GetArchiveTypes(driveArchiveEntityId))
            {
                foreach (MediaTypeCode archiveInit in _storageDrive.GetArchiveRanges(driveArchiveEntityId, archiveType))
                {
                    foreach (Guid fileArchiveEntityId in _storageDrive.GetIdsBefore(driveArchiveEntityId, archiveType, archiveInit))
                    {
                        foreach (Guid storageFileId in
                            _storageDrive.GetIdsBetween(driveArchiveEntityId, archiveType, archiveInit, fileArchiveEntityId))
                        {
                            // The file info depends only on the three outer loop values, so every
                            // id in the innermost loop shares it.
                            UniqueFileInfo fileInfo = new UniqueFileInfo(archiveType, archiveInit.MediaType, driveArchiveEntityId,
                                archiveInit.SubType);
                            var streamKey = new ArchiveStreamKey(fileInfo, _storageDrive.StorageDrive.DriveId,
                                fileArchiveEntityId,
                                storageFileId);

                            // SetValue keyed by the stream key itself lets AddIndexFiles look up a
                            // header key and delete it once matched.
                            dict1.SetValue((ArchiveFile)streamKey, (ArchiveFile)streamKey);
                            cntFile++;
                        }
                    }
                }
            }
        }
        prStaNum.UnregisterPath("Конец загрузки файлов. Всего " + cntFile + " файлов загружено.");
        MemoryCollector.Collect();
        return dict1;
    }

    private IEnumerable<ArchiveIndex> LoadIndexes()
    {
        IPathRegistry prStaNum = new ExecutionTimeLogger(ArchiveLogs.InfoLogger, _logExecutionTime);
        MemoryCollector.Collect();
        prStaNum.RegisterPath("Начало загрузки индексов.");
        int cntIndex = 0;
        // Each folder id and index id together form the location passed to OpenStream.
        foreach (Guid channelId in _storageDrive.GetFolders())
        {
            foreach (Guid indexId in _storageDrive.GetIdsForChannel(channelId))
            {
                var processArchivePath = new ArchiveLocation(indexId, channelId);
                ArchiveIndex indexInfo;
                // Failed loads are not yielded and not counted. This closing log runs only after
                // the caller has enumerated every index.
                if (TryLoadIndex(processArchivePath, out indexInfo))
                {
                    cntIndex++;
                    yield return indexInfo;
                }
            }
        }
        MemoryCollector.Collect();
        prStaNum.UnregisterPath("Конец загрузки индексов. Всего " + cntIndex + " индексов загружено.");
    }

    /// <summary>
    /// Returns false on any exception, and the caller then skips that index. The total timer is
    /// unregistered only on success.
    /// </summary>
    private bool TryLoadIndex(ArchiveLocation location, out ArchiveIndex index)
    {
        ArchiveTimer totalTimer = new ArchiveTimer(1000);
        totalTimer.RegisterPath("");
        index = null;
        try
        {
            using (IFrameStream stream = _storageDrive.OpenStream(location))
            {
                ArchiveTimer prStaNum = new ArchiveTimer(1000);
                prStaNum.RegisterPath("");
                // The whole index file is read in one call, with its length cast to int.
                byte[] data = stream.ReadBytes((int)stream.Length);
                prStaNum.UnregisterPath("TryLoadIndex.streamRead");
                prStaNum.RegisterPath("");
                FolderSnapshot[] fileInfoLinks;
                Guid driveId = _storageDrive.StorageDrive.DriveId;
                BinarySerializer.ReadFileCollection(data, 0, driveId, out index, out fileInfoLinks);
                prStaNum.UnregisterPath("TryLoadIndex.FromBytes");
                prStaNum.RegisterPath("");
                long lengthCountsLinks = 0;
                // fileInfoLinks is read by the same position as index.Handles, so handle i gets
                // links entry i. The summed sizes are used only in the log line.
                for (int indexFilePtrCounter = 0; indexFilePtrCounter < index.Handles.Length; indexFilePtrCounter++)
                {
                    IntPtr intPtr = index.Handles[indexFilePtrCounter];
                    _filesKeeper.SetLinks(intPtr, fileInfoLinks[indexFilePtrCounter]);
                    lengthCountsLinks += fileInfoLinks[indexFilePtrCounter].Size;
                }
                prStaNum.UnregisterPath("TryLoadIndex.SetFileLinks filesCnt=" + index.Handles.Length + ", sumLinksSize=" + lengthCountsLinks);
            }
        }
        catch (Exception ex)
        {
            ArchiveLogs.ErrorLogger.LogInfoException(ex, "Не смогли загрузить архивный индекс с диска.");
            _storageDrive.IsAvailable(location);
            return false;
        }

        totalTimer.UnregisterPath("TryLoadIndex");
        return true;
    }
}
