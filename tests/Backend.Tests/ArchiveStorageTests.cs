using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Archive;
using FirebirdSql.Data.FirebirdClient;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Sound;
using QuabeTec.PlatformInvoke;
using Xunit;

namespace Backend.Tests
{
    // The archive's storage layer (085), on DriveArchiveStore drives in temp folders, without a running server:
    // - the drives: which can be written (DriveAvailabilityTracker), a folder's file index kept beside the folder
    //   (DriveWorkerStarterDummy, the index generator's ISequenceFilter), the writers that still hold data
    //   (SynchronizerRegistry, PendingDataWatcher), the written-drive types (TransferRateMonitor), the order in which
    //   drives are chosen (DriveStatus, and ArchiveDriveHelper.SortDrives for a new file: the least filled first, an
    //   overused drive and drives whose writer has finished last) and the free space per drive for writing
    //   (StorageDriveSelector);
    // - the file record (ArchiveStreamKey, the layer's ArchiveFile and StreamKey) and FileInitializerDictionary, which
    //   keeps a value per file by the file's description, folder and id, as the index holder keeps each file's indexes;
    // - the file recovery that rebuilds an archive file's write history from its records after a restart (FileRecovery,
    //   StoredRecord2, WriteHistoryTracker);
    // - the file links cache with its byte limit (ArchiveIndexPreloader over FileLinkCache), the links saved in a
    //   folder's index loaded back, and the write queues kept per stream (PendingQueueStore, served by
    //   ArchiveWriteHelpers);
    // - a drive's archive loaded back from its folder after a restart (ArchiveLoader, as StorageContainer loads each
    //   drive): the files found on the drive matched to the saved folder indexes, their links handed to the links
    //   table, a file no index holds left for the indexless recovery;
    // - a stream's depth and the clean-up by the configured depth (FilesCache, the drive's stream file index, as
    //   ArchiveManager2 makes it): the files past the channel's maximum depth handed out oldest first and deleted from
    //   the drive as StorageContainer deletes them; the clean-up by free space (FileDeletionScheduler) then picks the
    //   oldest file past the minimum depth;
    // - the archive mode of a channel, as the storage container asks it for a stream's file size
    //   (ChannelArchiveModeProvider): the channel's configured mode, or Both for a channel the config does not hold;
    // - the storage container (StorageContainer) on one drive: handed a stream's frames, it makes the files and writes
    //   them; released, it leaves the drive's channel info file, and a new container loading the same drive finds the
    //   files and the stream's channel again;
    // - the readers' semaphore (ULocker): a reader waits for a free slot and times out.
    public class ArchiveStorageTests
    {
        private class NoExternalSpace : IDriveSpaceInfo
        {
            public long GetDriveOccupiedBytes()
            {
                return 0;
            }
        }

        private class Writer : IShrinkableArchive
        {
            public bool Pending;

            public WritingResult OpenRecord(FileMediaChunkReadState header)
            {
                return new WritingResult(WritingStatuses.Success);
            }

            public bool HasPendingData()
            {
                return Pending;
            }

            public void ShrinkFile(out long shrinkedBytes)
            {
                shrinkedBytes = 0;
            }

            public FileAccessEvent Archive()
            {
                return null;
            }

            public void Dispose()
            {
            }
        }

        private static string NewRoot()
        {
            return Path.Combine(Path.GetTempPath(), "archive-storage-" + Guid.NewGuid().ToString("N"));
        }

        private static DriveArchiveStore NewDrive(string root, ArchiveDrivesService drivesService)
        {
            return new DriveArchiveStore(new StorageDriveInfo(Guid.NewGuid(), root, 0, 1L << 30, 4096), new NoExternalSpace(), drivesService, 1);
        }

        [Fact]
        public void ADriveWhoseFreeSpaceCannotBeReadIsKeptUnavailableUntilItAnswersAgain()
        {
            var root = NewRoot();
            var good = NewDrive(root, new ArchiveDrivesService());
            // No drives service: the drive cannot tell its free space.
            var bad = NewDrive(root, null);
            var tracker = new DriveAvailabilityTracker(new List<DriveArchiveStore> { good, bad }, false);

            Assert.True(tracker.IsDriveAvailable(good.StorageDrive.DriveId, true));
            Assert.False(tracker.IsDriveAvailable(bad.StorageDrive.DriveId, true));
            // The failed probe is remembered for the queries that do not probe.
            Assert.False(tracker.IsDriveAvailable(bad.StorageDrive.DriveId, false));
            Assert.True(tracker.IsDriveAvailable(good.StorageDrive.DriveId, false));
            // A drive id the tracker does not hold is no drive to write on.
            Assert.False(tracker.IsDriveAvailable(Guid.NewGuid(), true));

            tracker.SetDriveAsAvailable(bad.StorageDrive.DriveId);
            Assert.True(tracker.IsDriveAvailable(bad.StorageDrive.DriveId, false));
            tracker.SetDriveAsUnavailable(good.StorageDrive.DriveId);
            Assert.False(tracker.IsDriveAvailable(good.StorageDrive.DriveId, false));
        }

        [Fact]
        public void AWriterOnlyTrackerNeverRemembersAFailedDrive()
        {
            var bad = NewDrive(NewRoot(), null);
            var tracker = new DriveAvailabilityTracker(new List<DriveArchiveStore> { bad }, true);

            Assert.False(tracker.IsDriveAvailable(bad.StorageDrive.DriveId, true));
            Assert.True(tracker.IsDriveAvailable(bad.StorageDrive.DriveId, false));
            tracker.SetDriveAsUnavailable(bad.StorageDrive.DriveId);
            Assert.True(tracker.IsDriveAvailable(bad.StorageDrive.DriveId, false));
        }

        [Fact]
        public void AFoldersFileIndexIsWrittenOnceAndThenListsItsFilesInsteadOfTheFolder()
        {
            var root = NewRoot();
            try
            {
                var drive = NewDrive(root, new ArchiveDrivesService());
                var starter = new DriveWorkerStarterDummy(drive);
                var channel = Guid.NewGuid();
                var description = new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, channel);
                var folder = new FolderKey(description, Guid.NewGuid());
                var code = new MediaTypeCode(Gardalor.NewArchive.MediaTypes.Video, description.Index);
                var folderPath = Path.Combine(root, channel.ToString("N"), ((int)ArchiveTypes.MainArchive).ToString(), code.Key, folder.FolderId.ToString("N"));
                Directory.CreateDirectory(folderPath);
                var first = Guid.NewGuid();
                var second = Guid.NewGuid();
                File.WriteAllBytes(Path.Combine(folderPath, first.ToString("N")), new byte[1]);
                File.WriteAllBytes(Path.Combine(folderPath, second.ToString("N")), new byte[1]);

                Assert.True(starter.IsReady(folder));
                Assert.True(File.Exists(ArchivePathBuilder.BuildFilePath(folder, root)));
                // The index is there now: the folder is not written again.
                Assert.False(starter.IsReady(folder));

                // With a file gone from the folder, the drive still lists both from the index.
                File.Delete(Path.Combine(folderPath, second.ToString("N")));
                var ids = drive.GetIdsBetween(channel, ArchiveTypes.MainArchive, code, folder.FolderId).ToList();
                Assert.Equal(new[] { first, second }.OrderBy(g => g), ids.OrderBy(g => g));

                // The index dropped, the folder's own listing answers again.
                Assert.True(starter.IsValid(folder));
                Assert.Equal(new[] { first }, drive.GetIdsBetween(channel, ArchiveTypes.MainArchive, code, folder.FolderId).ToList());
            }
            finally
            {
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        [Fact]
        public void AnEmptyFolderNeedsNoIndex()
        {
            var root = NewRoot();
            try
            {
                var drive = NewDrive(root, new ArchiveDrivesService());
                var folder = new FolderKey(new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid()), Guid.NewGuid());

                Assert.True(new DriveWorkerStarterDummy(drive).IsReady(folder));
                Assert.False(File.Exists(ArchivePathBuilder.BuildFilePath(folder, root)));
            }
            finally
            {
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        [Fact]
        public void OnlyTheWritersThatStillHoldDataAreReported()
        {
            var registry = new SynchronizerRegistry();
            var channel = Guid.NewGuid();
            var main = new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, channel);
            // The same stream's thinned layer is written by a writer of its own.
            var thinned = new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, channel, 1);
            var idle = new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Audio, channel);
            // One holder per stream layer, whoever asks.
            Assert.Same(registry.GetSynchronizer(main), registry.GetSynchronizer(new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, channel)));
            Assert.NotSame(registry.GetSynchronizer(main), registry.GetSynchronizer(thinned));
            registry.GetSynchronizer(main).FileWriter = new Writer { Pending = true };
            registry.GetSynchronizer(thinned).FileWriter = new Writer { Pending = false };
            registry.GetSynchronizer(idle);

            var reported = new List<SyncHolder>();
            IArchiveEventHandler watcher = new PendingDataWatcher(reported.Add);
            watcher.OnArchiveEvent(registry);

            Assert.Equal(new[] { registry.GetSynchronizer(main) }, reported);
            Assert.Equal(3, registry.GetKeys().Count);
        }

        [Fact]
        public void FilesAreKeptByFolderAndIdAndAFolderGoesWithItsLastFile()
        {
            var channel = Guid.NewGuid();
            var description = new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, channel);
            var drive = Guid.NewGuid();
            var folder = Guid.NewGuid();
            var otherFolder = Guid.NewGuid();
            var first = new ArchiveStreamKey(description, drive, folder, Guid.NewGuid());
            var second = new ArchiveStreamKey(description, drive, folder, Guid.NewGuid());
            var elsewhere = new ArchiveStreamKey(description, drive, otherFolder, Guid.NewGuid());

            var files = new FileInitializerDictionary<int>();
            files.SetValue(first, 1);
            files.SetValue(second, 2);
            files.SetValue(elsewhere, 3);
            files.SetValue(second, 22);

            Assert.Equal(2, files.FilesCount(description, folder));
            Assert.Equal(1, files.FilesCount(description, otherFolder));
            Assert.True(files.TryGetValue(first, out var value));
            Assert.Equal(1, value);
            Assert.True(files.TryGetValue(second, out value));
            Assert.Equal(22, value);

            Assert.True(files.TryDeleteValue(first));
            Assert.False(files.TryGetValue(first, out _));
            Assert.Equal(1, files.FilesCount(description, folder));
            Assert.True(files.TryDeleteValue(second));
            Assert.False(files.TryDeleteValue(second));
            Assert.Equal(0, files.FilesCount(description, folder));

            var left = files.GetEnumerator().ToList();
            Assert.Single(left);
            Assert.Equal(elsewhere.FileId, left[0].Key.FileId);
            Assert.Equal(otherFolder, left[0].Key.FolderId);
            Assert.Equal(3, left[0].Value);
        }

        private static int WriteRecord(IDataStream stream, long offset, DateTime time, byte[] payload)
        {
            // The record's check value is its offset plus its payload length plus its header length.
            var record = new StoredRecord2(offset, payload.Length, offset + payload.Length + StoredRecord2.SerializedSize, 0L,
                time, payload.Length, 0);
            var header = new byte[StoredRecord2.SerializedSize];
            record.WriteTo(header, 0);
            stream.Write(header, 0, header.Length);
            stream.Write(payload, 0, payload.Length);
            return header.Length + payload.Length;
        }

        [Fact]
        public void AFileWrittenOnTheDriveIsRecoveredUpToItsLastWholeRecord()
        {
            var root = Path.Combine(Path.GetTempPath(), "archive-storage-" + Guid.NewGuid().ToString("N"));
            var handle = IntPtr.Zero;
            try
            {
                var driveId = Guid.NewGuid();
                var drive = new DriveArchiveStore(new StorageDriveInfo(driveId, root, 0, 1L << 30, 4096), new NoExternalSpace(), null, 1);
                var description = new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid());
                var key = new ArchiveStreamKey(description, driveId, Guid.NewGuid(), Guid.NewGuid());
                var start = new DateTime(2026, 12, 16, 7, 0, 0, DateTimeKind.Utc);
                var identity = new FileIdentity(new ChunkTimeKey(start, 0), new ChunkTimeKey(start, 0), 4096, driveId, key.FileId, default(PointD));

                long end;
                using (var stream = drive.ReadSamples(key, 4096, false))
                {
                    var head = new byte[identity.Size];
                    BinarySerializer.Write(identity, head, 0);
                    stream.Write(head, 0, head.Length);
                    end = head.Length;
                    end += WriteRecord(stream, end, start, new byte[] { 1, 2, 3 });
                    end += WriteRecord(stream, end, start.AddSeconds(1), new byte[] { 4, 5 });
                    end += WriteRecord(stream, end, start.AddSeconds(10), new byte[] { 6, 7, 8, 9 });
                }

                // The rest of the preallocated file is zeros: the first record there fails its check and the valid
                // length ends with the third record.
                FolderSnapshot snapshot;
                long validLength;
                using (var stream = drive.OpenStream(key))
                {
                    Assert.True(FileRecovery.TryRecover(key, stream, out handle, out snapshot, out validLength));
                }
                Assert.Equal(end, validLength);
                // Writes within 3 seconds of a segment's end extend it; the write 9 seconds later opens another.
                Assert.Equal(2, snapshot.Folders.Length);
                Assert.Equal(start, snapshot.Folders[0].Start);
                Assert.Equal(start.AddSeconds(1), snapshot.Folders[0].End);
                Assert.Equal(start.AddSeconds(10), snapshot.Folders[1].Start);
                var recovered = ArchiveRecord.FromNative(handle);
                Assert.Equal(FileStatuses.Reading, recovered.Status);
                Assert.Equal(start.AddSeconds(10), recovered.GetVersion().Volume.Time);
            }
            finally
            {
                if (handle != IntPtr.Zero)
                    ArchiveRecord.FreeNative(handle);
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        // A new file opened for writing where a file is already on the drive (its CreateNew fails) leaves that file as
        // it was.
        [Fact]
        public void ANewFileOpenedOverOneAlreadyOnTheDriveLeavesThatFileInPlace()
        {
            var root = NewRoot();
            try
            {
                var driveId = Guid.NewGuid();
                var drive = new DriveArchiveStore(new StorageDriveInfo(driveId, root, 0, 1L << 30, 4096), new NoExternalSpace(), null, 1);
                var description = new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid());
                var key = new ArchiveStreamKey(description, driveId, Guid.NewGuid(), Guid.NewGuid());
                using (var stream = drive.ReadSamples(key, 4096, false))
                    stream.Write(new byte[] { 1, 2, 3 }, 0, 3);

                Assert.ThrowsAny<IOException>(() => drive.ReadSamples(key, 4096, false));
                var path = ArchivePathBuilder.BuildFilePath(key, root);
                Assert.True(File.Exists(path));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(path).Take(3).ToArray());
            }
            finally
            {
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        private static readonly FolderSnapshot Links = new FolderSnapshot(
            new[] { new ChunkTimeKey(new DateTime(2026, 12, 16, 9, 0, 0, DateTimeKind.Utc), 0) }, new DateRange[0]);

        private static MediaChunk Chunk(ArchiveMediaKey stream, DateTime time)
        {
            var data = new ArchiveChunkDataForInsert(time, default(FrameId), 0, FrameEncodingFormats.H264IFrame, false);
            return MediaChunk.Create(stream, data, null, ByteArrayFactory.Create(new byte[] { 0, 0, 0, 1, 0x65 }));
        }

        [Fact]
        public void TheLinksCacheFlushesItsOldestFilesToMakeRoomAndRefusesAFileBeyondItsLimit()
        {
            var table = new FileLinkCache();
            var files = new List<FileAccessEvent>();
            for (int i = 1; i <= 3; i++)
            {
                var file = new FileAccessEvent(default(ArchiveRecord), (IntPtr)i);
                table.SetLinks(file.Pointer, Links);
                files.Add(file);
            }
            // Room for two files' links.
            var cache = new ArchiveIndexPreloader(table, 2L * Links.Size);

            cache.LinkFile(files[0], Links);
            cache.LinkFile(files[1], Links);
            Assert.NotNull(table.GetLinks(files[0].Pointer));

            // The third does not fit: the oldest pending file's links are released and its room taken.
            cache.LinkFile(files[2], Links);
            Assert.Null(table.GetLinks(files[0].Pointer));
            Assert.NotNull(table.GetLinks(files[1].Pointer));
            Assert.NotNull(table.GetLinks(files[2].Pointer));

            // A file whose links exceed the whole limit frees one more pending file and still does not fit:
            // its own links are released.
            var big = new FileAccessEvent(default(ArchiveRecord), (IntPtr)4);
            var bigLinks = new FolderSnapshot(new ChunkTimeKey[8], new DateRange[0]);
            table.SetLinks(big.Pointer, bigLinks);
            cache.LinkFile(big, bigLinks);
            Assert.Null(table.GetLinks(big.Pointer));
            Assert.Null(table.GetLinks(files[1].Pointer));
            Assert.NotNull(table.GetLinks(files[2].Pointer));
        }

        private class NoNewFolders : ISequenceFilter
        {
            public bool IsReady(FolderKey folder)
            {
                return false;
            }

            public bool IsValid(FolderKey folder)
            {
                return true;
            }
        }

        [Fact]
        public void AFilesLinksSavedInItsFolderIndexAreLoadedBackFromTheDrive()
        {
            var root = Path.Combine(Path.GetTempPath(), "archive-storage-" + Guid.NewGuid().ToString("N"));
            var handle = IntPtr.Zero;
            var other = IntPtr.Zero;
            ArchiveIndexGenerator generator = null;
            try
            {
                var driveId = Guid.NewGuid();
                var drive = new DriveArchiveStore(new StorageDriveInfo(driveId, root, 0, 1L << 30, 4096), new NoExternalSpace(), null, 1);
                var description = new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid());
                var start = new DateTime(2026, 12, 16, 9, 0, 0, DateTimeKind.Utc);
                var key = new ArchiveStreamKey(description, driveId, Guid.NewGuid(), Guid.NewGuid());
                var identity = new FileIdentity(new ChunkTimeKey(start, 0), new ChunkTimeKey(start, 0), 4096, driveId, key.FileId, default(PointD));
                handle = ArchiveRecord.AllocateNative(key, FileStatuses.Reading, identity);
                var otherKey = new ArchiveStreamKey(description, driveId, key.FolderId, Guid.NewGuid());
                other = ArchiveRecord.AllocateNative(otherKey, FileStatuses.Reading, identity);

                // The folder's index holds the file; the initializers map the file to the index.
                var index = new ArchiveIndex(new ServerIdName(Guid.NewGuid(), Guid.NewGuid()), new nint[] { handle });
                var association = new FileAssociationPair();
                association.AddAssociation(index);
                var initializers = new FileInitializerDictionary<FileAssociationPair>();
                initializers.SetValue(key, association);
                var table = new FileLinkCache();
                var linksCache = new ArchiveIndexPreloader(table, 1L << 20);
                generator = new ArchiveIndexGenerator(drive, new NoNewFolders(), new LoadedIndexes(initializers, new List<ArchiveIndex> { index }),
                    table, linksCache, new FileGroupingByDepth(new List<double> { 1 }));

                var links = new FolderSnapshot(new[] { new ChunkTimeKey(start, 0), new ChunkTimeKey(start.AddSeconds(1), 7) },
                    new[] { new DateRange(start, start.AddSeconds(1)) });
                Assert.True(generator.TrySaveArchiveIndex(index, new[] { links }));

                var service = new DriveCacheService(drive, generator, linksCache, new NoNewFolders());
                var loaded = service.LoadFolderIndex(new FileAccessEvent(ArchiveRecord.FromNative(handle), handle), null);
                Assert.NotNull(loaded);
                Assert.Equal(links.Files, loaded.Files);
                Assert.Equal(links.Folders, loaded.Folders);

                // A file no index holds has no links to load.
                Assert.Null(service.LoadFolderIndex(new FileAccessEvent(ArchiveRecord.FromNative(other), other), null));
            }
            finally
            {
                if (generator != null)
                    generator.TerminateAndWait(5000);
                if (handle != IntPtr.Zero)
                    ArchiveRecord.FreeNative(handle);
                if (other != IntPtr.Zero)
                    ArchiveRecord.FreeNative(other);
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        [Fact]
        public void AStreamsChunksShareOneQueueAndTheOlderHeadIsWrittenFirst()
        {
            var store = new PendingQueueStore();
            var first = new ArchiveMediaKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid());
            var second = new ArchiveMediaKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid());
            var start = new DateTime(2026, 12, 16, 9, 0, 0, DateTimeKind.Utc);

            Assert.False(store.HasStatus(first));
            store.GetStatus(first).WriteQueue.Enqueue(Chunk(first, start.AddSeconds(2)));
            store.GetStatus(first).WriteQueue.Enqueue(Chunk(first, start.AddSeconds(3)));
            store.GetStatus(second).WriteQueue.Enqueue(Chunk(second, start));

            Assert.True(store.HasStatus(first));
            Assert.Equal(3, store.GetStatusCount());
            Assert.Equal(2, store.GetStatus(first).WriteQueue.Count);

            // The writer serves the queue whose head frame is older.
            var next = ArchiveWriteHelpers.SelectNextArchive(store.GetStatus(first), store.GetStatus(second));
            Assert.Equal(second, next.Provider);
        }

        [Fact]
        public void TheRateMonitorReportsTheTypesOfTheDrivesWrittenTo()
        {
            var root = Path.Combine(Path.GetTempPath(), "archive-storage-" + Guid.NewGuid().ToString("N"));
            try
            {
                var main = Guid.NewGuid();
                var emergency = Guid.NewGuid();
                var duplicate = Guid.NewGuid();
                var drives = new List<DriveArchiveStore>
                {
                    new DriveArchiveStore(new StorageDriveInfo(main, Path.Combine(root, "m"), 0, 1L << 30, 4096), new NoExternalSpace(), null, 1),
                    new DriveArchiveStore(new StorageDriveInfo(emergency, Path.Combine(root, "e"), 0, 1L << 30, 4096, true), new NoExternalSpace(), null, 1),
                    // Flagged both emergency and duplicate: it counts as a duplicate drive only.
                    new DriveArchiveStore(new StorageDriveInfo(duplicate, Path.Combine(root, "d"), 0, 1L << 30, 4096, true, true), new NoExternalSpace(), null, 1),
                };
                var stream = new ArchiveMediaKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid());
                Func<Guid, ArchiveTypes> typeAfterWritingTo = driveId =>
                {
                    var monitor = new TransferRateMonitor();
                    monitor.SetDrives(drives);
                    Assert.Equal(ArchiveTypes.None, monitor.GetArchiveType());
                    monitor.Submit(driveId, Chunk(stream, DateTime.UtcNow));
                    return monitor.GetArchiveType();
                };

                Assert.Equal(ArchiveTypes.Primary, typeAfterWritingTo(main));
                Assert.Equal(ArchiveTypes.Emergency, typeAfterWritingTo(emergency));
                Assert.Equal(ArchiveTypes.Duplicate, typeAfterWritingTo(duplicate));
                // A drive the monitor was not given adds no type.
                Assert.Equal(ArchiveTypes.None, typeAfterWritingTo(Guid.NewGuid()));
            }
            finally
            {
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        [Fact]
        public void DrivesAreChosenOnlineFirstThenUnpinnedThenWithTheShortestSpan()
        {
            var pinned = new DriveStatus(null, false, 0, 1, true);
            var offline = new DriveStatus(null, true, 0, 1, false);
            var longSpan = new DriveStatus(null, false, 0, 10, false);
            var shortSpan = new DriveStatus(null, false, 5, 8, false);
            var order = new List<DriveStatus> { offline, pinned, longSpan, shortSpan };

            order.Sort();

            Assert.Equal(new[] { shortSpan, longSpan, pinned, offline }, order);
        }

        // The space tracker the writers ask before a file is opened on a drive: the configured limit less the bytes
        // allotted there and those other archives occupy (or the disk's free space less its reserve, when smaller);
        // 0 when less than asked; a drive whose free space cannot be read is flagged.
        [Fact]
        public void TheDriveForWritingIsChosenByItsFreeSpace()
        {
            var root = Path.Combine(Path.GetTempPath(), "archive-storage-" + Guid.NewGuid().ToString("N"));
            try
            {
                const long limit = 64L << 20;
                var external = new ArchiveEngineTests.NoExternalSpace();
                var first = new DriveArchiveStore(new StorageDriveInfo(Guid.NewGuid(), Path.Combine(root, "a"), 0, limit, 4096), external, new ArchiveDrivesService(), 1);
                var second = new DriveArchiveStore(new StorageDriveInfo(Guid.NewGuid(), Path.Combine(root, "b"), 0, limit, 4096), new ArchiveEngineTests.NoExternalSpace(), new ArchiveDrivesService(), 1);
                var unreadable = new DriveArchiveStore(new StorageDriveInfo(Guid.NewGuid(), Path.Combine(root, "c"), 0, limit, 4096), new ArchiveEngineTests.NoExternalSpace(), null, 1);
                IIndexStore tracker = new StorageDriveSelector(new[] { first, second, unreadable });

                var space = tracker.FindIndex(first, 1L << 20);
                Assert.True(space.Enabled);
                Assert.Equal(limit, space.Position);

                // Files written on the first drive and other archives there leave it less than a 16 MiB file needs.
                tracker.AddIndex(first.StorageDrive.DriveId, 40L << 20);
                external.Occupied = 10L << 20;
                Assert.Equal(0, tracker.FindIndex(first, 16L << 20).Position);
                Assert.Equal(limit - (50L << 20), tracker.FindIndex(first, 1L << 20).Position);
                Assert.Equal(limit, tracker.FindIndex(second, 16L << 20).Position);

                // A file deleted gives its bytes back.
                tracker.RemoveIndex(first.StorageDrive.DriveId, 40L << 20);
                Assert.Equal(limit - (10L << 20), tracker.FindIndex(first, 16L << 20).Position);

                space = tracker.FindIndex(unreadable, 1L << 20);
                Assert.False(space.Enabled);
                Assert.Equal(0, space.Position);
            }
            finally
            {
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        // A stream's archive depth (StorageSequence/ChainCache as the drive's file index keeps them per media
        // description): its files' days and the gaps between them shorter than the channel's allowed hole (the archive
        // config's, through ArchiveHoleSizeProvider), files more than a day apart in separate chains.
        [Fact]
        public void AStreamsDepthCountsItsFilesAndTheGapsShorterThanTheAllowedHole()
        {
            var handles = new List<IntPtr>();
            try
            {
                var common = new CommonConfig();
                var channel = new SecChannel { Name = "cam", ArchiveEnabled = true };
                common.ChannelsConfig.AddChannel(common.ChannelsConfig.RootSecObject, channel);
                var holes = new ArchiveHoleSizeProvider(new CommonConfigHolder(common),
                    new Gardalor.Archiving.ArchiveConfig { ArchiveMaxHoleSizeForDeepnessCalculationInDays = 0.5 });
                var description = new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, channel.Id);
                var driveId = Guid.NewGuid();
                var files = new DescriptionFilesCache(description, new MediaDescriptionStore(),
                    new DriveAvailabilityTracker(new List<DriveArchiveStore>(), false), holes);
                Func<double, double, FileAccessEvent> file = (from, to) =>
                {
                    var key = new ArchiveStreamKey(description, driveId, Guid.NewGuid(), Guid.NewGuid());
                    var identity = new FileIdentity(new ChunkTimeKey(ArchiveEngineTests.FileReaderStart.AddHours(from), 0), new ChunkTimeKey(ArchiveEngineTests.FileReaderStart.AddHours(to), 0),
                        4096, driveId, key.FileId, default(PointD));
                    var handle = ArchiveRecord.AllocateNative(key, FileStatuses.Reading, identity);
                    handles.Add(handle);
                    return new FileAccessEvent(ArchiveRecord.FromNative(handle), handle);
                };

                // Hours 0-2, 3-5 (a 1 h gap, counted), 20-22 (a 15 h gap, over the 12 h hole: not counted): one chain.
                var a = file(0, 2);
                var b = file(3, 5);
                var c = file(20, 22);
                foreach (var f in new[] { a, b, c })
                    files.RemoveFile(f); // the class's name for adding a file as its current one
                Assert.Equal(7 / 24.0, files.GetTimeValue(ArchiveEngineTests.FileReaderStart.AddHours(22)), 9);
                Assert.Equal(9 / 24.0, files.GetTimeValue(ArchiveEngineTests.FileReaderStart.AddHours(24)), 9);
                Assert.Equal(7 / 24.0, files.GetTimeValue(ArchiveEngineTests.FileReaderStart.AddHours(40)), 9);

                // A file more than a day after the chain's first starts another; the gap between chains is clipped too.
                var d = file(50, 51);
                files.RemoveFile(d);
                Assert.Equal(8 / 24.0, files.GetTimeValue(ArchiveEngineTests.FileReaderStart.AddHours(51)), 9);
                Assert.Equal(d.Pointer, files.GetParent(c).Pointer);
                Assert.Equal(c.Pointer, files.GetNextSibling(d).Pointer);
                Assert.Equal(b.Pointer, files.GetParent(a).Pointer);
                Assert.Null(files.GetParent(d));
                Assert.Equal(a.Pointer, files.GetFirstEntry().Pointer);
                Assert.Equal(d.Pointer, files.GetCurrentEntry().Pointer);
                DateTime oldest;
                Assert.True(files.TryGetFileTime(driveId, out oldest));
                Assert.Equal(ArchiveEngineTests.FileReaderStart, oldest);

                // A file taken out (AddFile, the class's name) takes its days and its gaps with it.
                files.AddFile(b);
                Assert.Equal(5 / 24.0, files.GetTimeValue(ArchiveEngineTests.FileReaderStart.AddHours(51)), 9);
                Assert.Equal(c.Pointer, files.GetParent(a).Pointer);
            }
            finally
            {
                foreach (var handle in handles)
                    ArchiveRecord.FreeNative(handle);
            }
        }

        [Fact]
        public void ADrivesFilesAreMatchedToTheirSavedIndexWhenTheArchiveIsLoaded()
        {
            var root = Path.Combine(Path.GetTempPath(), "archive-storage-" + Guid.NewGuid().ToString("N"));
            var handles = new List<IntPtr>();
            var writers = new List<IArchiveWriter>();
            try
            {
                var driveId = Guid.NewGuid();
                var drive = new DriveArchiveStore(new StorageDriveInfo(driveId, root, 0, 1L << 30, 4096), new NoExternalSpace(), null, 1);
                var description = new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid());
                var start = new DateTime(2026, 12, 16, 9, 0, 0, DateTimeKind.Utc);
                var folderId = Guid.NewGuid();
                var indexed = new ArchiveStreamKey(description, driveId, folderId, Guid.NewGuid());
                var unindexed = new ArchiveStreamKey(description, driveId, folderId, Guid.NewGuid());
                var identity = new FileIdentity(new ChunkTimeKey(start, 0), new ChunkTimeKey(start, 0), 4096, driveId, indexed.FileId, default(PointD));
                foreach (var key in new[] { indexed, unindexed })
                {
                    using (var stream = drive.ReadSamples(key, 4096, false))
                    {
                        var head = new byte[identity.Size];
                        BinarySerializer.Write(identity, head, 0);
                        stream.Write(head, 0, head.Length);
                    }
                }

                // The folder's index, saved as the running archive saves it, holds the first file with its links.
                var handle = ArchiveRecord.AllocateNative(indexed, FileStatuses.Reading, identity);
                handles.Add(handle);
                var index = new ArchiveIndex(new ServerIdName(Guid.NewGuid(), Guid.NewGuid()), new nint[] { handle });
                var saving = new ArchiveIndexGenerator(drive, new NoNewFolders(), new LoadedIndexes(new FileInitializerDictionary<FileAssociationPair>(),
                    new List<ArchiveIndex>()), new FileLinkCache(), new ArchiveIndexPreloader(new FileLinkCache(), 1L << 20),
                    new FileGroupingByDepth(new List<double> { 1 }));
                writers.Add(saving);
                var links = new FolderSnapshot(new[] { new ChunkTimeKey(start, 0), new ChunkTimeKey(start.AddSeconds(1), 7) },
                    new[] { new DateRange(start, start.AddSeconds(1)) });
                Assert.True(saving.TrySaveArchiveIndex(index, new[] { links }));

                // After a restart: the drive loaded from its folder.
                var table = new FileLinkCache();
                var linksCache = new ArchiveIndexPreloader(table, 1L << 20);
                var loader = new ArchiveLoader(drive, new DriveWorkerStarterDummy(drive), table, linksCache, false);
                List<IntPtr> files;
                IndexlessFileRecovery recovery;
                var writer = loader.OpenArchive(linksCache, out files, out recovery);
                writers.Add(writer);
                handles.AddRange(files);

                var loaded = Assert.Single(files);
                Assert.Equal(indexed, ArchiveRecord.FromNative(loaded).GetHeader());
                Assert.Equal(links.Files, table.GetLinks(loaded).Files);
                Assert.Equal(links.Folders, table.GetLinks(loaded).Folders);
                // The drive is writable: the file no index holds waits for the indexless recovery.
                Assert.NotNull(recovery);
            }
            finally
            {
                foreach (var writer in writers)
                    writer.TerminateAndWait(5000);
                foreach (var handle in handles)
                    ArchiveRecord.FreeNative(handle);
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        [Fact]
        public void TheCleanupByDepthDeletesTheFilesPastTheDepthAndKeepsTheRest()
        {
            var root = Path.Combine(Path.GetTempPath(), "archive-storage-" + Guid.NewGuid().ToString("N"));
            var handles = new List<IntPtr>();
            try
            {
                var common = new CommonConfig();
                var channel = new SecChannel { Name = "cam", ArchiveEnabled = true };
                common.ChannelsConfig.AddChannel(common.ChannelsConfig.RootSecObject, channel);
                var holes = new ArchiveHoleSizeProvider(new CommonConfigHolder(common),
                    new Gardalor.Archiving.ArchiveConfig { ArchiveMaxHoleSizeForDeepnessCalculationInDays = 0.5 });
                var description = new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, channel.Id);
                var registry = new MediaDescriptionStore();
                // The channel's depth range in days (its thinning rule's, as ArchiveManager2 registers it): 0.5 to 2.5.
                registry.Register(description, new StoredRecord(new PointD(0.5, 2.5), Guid.NewGuid(), "cam", ThinningLayer.Disabled));
                var driveId = Guid.NewGuid();
                var drive = new DriveArchiveStore(new StorageDriveInfo(driveId, root, 0, 1L << 30, 4096), new NoExternalSpace(), null, 1);
                var index = new FilesCache(registry, new DriveAvailabilityTracker(new List<DriveArchiveStore> { drive }, false),
                    new FileLinkCache(), holes);

                // Five files of a day each, the last ending a minute ago: a depth of five days.
                var now = DateTime.UtcNow;
                var files = new List<FileAccessEvent>();
                for (int day = 5; day >= 1; day--)
                {
                    var key = new ArchiveStreamKey(description, driveId, Guid.NewGuid(), Guid.NewGuid());
                    var identity = new FileIdentity(new ChunkTimeKey(now.AddDays(-day), 0),
                        new ChunkTimeKey(day == 1 ? now.AddMinutes(-1) : now.AddDays(1 - day), 0), 4096, driveId, key.FileId, default(PointD));
                    using (var stream = drive.ReadSamples(key, 4096, false))
                    {
                        var head = new byte[identity.Size];
                        BinarySerializer.Write(identity, head, 0);
                        stream.Write(head, 0, head.Length);
                    }
                    var handle = ArchiveRecord.AllocateNative(key, FileStatuses.Reading, identity);
                    handles.Add(handle);
                    var file = new FileAccessEvent(ArchiveRecord.FromNative(handle), handle);
                    files.Add(file);
                    index.RemoveFile(file); // the index's name for taking a new file in
                }
                Func<FileAccessEvent, bool> onDrive = f => File.Exists(ArchivePathBuilder.BuildFilePath(f.Record.GetHeader(), root));
                Assert.True(files.All(onDrive));
                Assert.Equal(files[4].Pointer, index.GetFileByKey(description).Pointer);

                // The clean-up by depth: the oldest files go while the depth is 2.5 days or more: three of them.
                var byDepth = index.GetAllFiles();
                Assert.Equal(new[] { files[0].Pointer, files[1].Pointer, files[2].Pointer }, byDepth.Select(f => f.Pointer).ToArray());
                foreach (var file in byDepth)
                {
                    bool existed;
                    Assert.True(drive.TryReadFlag(file.Record.GetHeader(), out existed));
                    Assert.True(existed);
                }
                Assert.False(files.Take(3).Any(onDrive));
                Assert.True(files.Skip(3).All(onDrive));
                DateTime begin;
                Assert.True(index.TryGetStartTime(description, out begin));
                Assert.Equal(files[3].Record.GetVersion().Created.Time, begin);
                // Within the depth now: nothing more to clean up.
                Assert.Empty(index.GetAllFiles());

                // The clean-up by space: 4 KB asked of the drive gives its oldest file, older than the minimum depth.
                var bySpace = index.GetFilesAfter(4096, new List<IArchiveStorage> { drive });
                Assert.Equal(new[] { files[3].Pointer }, bySpace.Select(f => f.Pointer).ToArray());
            }
            finally
            {
                foreach (var handle in handles)
                    ArchiveRecord.FreeNative(handle);
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        // A drive's writer as the drives' order sees it: its drive, whether it has finished and its pending chunks.
        private sealed class DriveWriter : IIndexedFlagSet
        {
            public Guid DriveId { get; set; }
            public bool IsFinished { get; set; }
            public int Pending;

            public int GetCount()
            {
                return Pending;
            }

            public bool Contains(int index)
            {
                return true;
            }

            public bool HasSlot(int index)
            {
                return true;
            }
        }

        [Fact]
        public void TheDrivesForANewFileGoLeastFilledFirstOverusedAndFinishedLast()
        {
            const long Gb = 1L << 30;
            var sizes = new[] { 100 * Gb, 100 * Gb, 200 * Gb, 100 * Gb };
            var drives = sizes.Select(size => new DriveArchiveStore(new StorageDriveInfo(Guid.NewGuid(), "/tmp/archive-drive", 0, size, 4096),
                new NoExternalSpace(), null, 1)).ToList();
            var writers = drives.Select(d => new DriveWriter { DriveId = d.StorageDrive.DriveId, Pending = 100 }).ToList();
            writers[0].IsFinished = true;
            writers[1].Pending = 1200; // 1200 of 1500 pending chunks: overused
            var made = new DriveUsageTracker(); // the bytes of the files made on each drive, as the writer base adds them
            made.SetPosition(drives[2].StorageDrive.DriveId, 400 * Gb); // half the bytes on 40 % of the size
            made.SetPosition(drives[3].StorageDrive.DriveId, 100 * Gb); // an eighth on 20 %

            var sorted = ArchiveDriveHelper.SortDrives(drives, writers.Cast<IIndexedFlagSet>().ToList(), made);

            Assert.Equal(new[] { drives[3], drives[2], drives[1], drives[0] }, sorted);
        }

        [Fact]
        public void TheModeIsTheChannelsConfiguredOneAndBothForAnUnknownChannel()
        {
            var common = new CommonConfig();
            var channel = new SecChannel { Name = "cam", ArchiveEnabled = true, ArchiveMode = ChannelArchiveModes.OnEvents };
            common.ChannelsConfig.AddChannel(common.ChannelsConfig.RootSecObject, channel);
            IChannelArchiveModeProvider provider = new ChannelArchiveModeProvider(new CommonConfigHolder(common));

            var stream = new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, channel.Id, 1);
            Assert.Equal(ChannelArchiveModes.OnEvents, provider.GetChannelArchiveMode(stream));
            var sound = new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Audio, channel.Id);
            Assert.Equal(ChannelArchiveModes.OnEvents, provider.GetChannelArchiveMode(sound));

            var unknown = new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid());
            Assert.Equal(ChannelArchiveModes.Both, provider.GetChannelArchiveMode(unknown));
        }

        private static readonly DateTime Start = new DateTime(2026, 12, 16, 14, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void FramesWrittenThroughTheContainerAreFoundByTheNextContainerOnTheDrive()
        {
            var root = Path.Combine(Path.GetTempPath(), "archive-storage-" + Guid.NewGuid().ToString("N"));
            var driveId = Guid.NewGuid();
            var sequence = Guid.NewGuid();
            var stream = new ArchiveMediaKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid());
            var description = new ArchiveMediaDescriptionKey(stream, 0);
            try
            {
                var registry = new MediaDescriptionStore();
                registry.Register(description, new StoredRecord(new PointD(0.5, 2.5), Guid.NewGuid(), "cam", ThinningLayer.Disabled));
                FilesCache index;
                int saved = 0, failed = 0;
                var container = NewContainer(root, driveId, registry, new ArchiveCallbacks(() => failed++, (id, type, length) => saved++), out index);
                container.LoadAchive();

                const int frames = 200;
                for (var i = 0; i < frames; i++)
                {
                    container.ApplyChange(MediaChunk.Create(stream,
                        new ArchiveChunkDataForInsert(Start.AddSeconds(i), new FrameId { SeqId = sequence, NumInSeq = i }, i % 2,
                            i % 2 == 0 ? FrameEncodingFormats.H264I : FrameEncodingFormats.H264P, false),
                        null, new ByteArrayReference(new byte[] { 0, 0, 0, 1, (byte)i })));
                }
                Assert.True(container.CheckDriveState(driveId, 20000));
                container.UpdateDescriptionsFiles();
                container.ReleaseResources();
                Assert.Equal(0, failed);
                Assert.Equal(frames, saved);
                var written = index.GetAllEntries().Single();
                Assert.Equal(Start, written.Begin);
                Assert.True(File.Exists(Path.Combine(root, "LastWorkInfo")));

                // A new container on the same drive, with an empty registry: the drive's files and channel come back.
                var registry2 = new MediaDescriptionStore();
                FilesCache index2;
                var next = NewContainer(root, driveId, registry2, new ArchiveCallbacks(() => { }, (id, type, length) => { }), out index2);
                next.LoadAchive();
                next.ReleaseResources();
                var entry = index2.GetAllEntries().Single();
                Assert.Equal(stream, entry.ArchiveKey);
                Assert.Equal(Start, entry.Begin);
                Assert.Equal(Start.AddSeconds(frames - 1), entry.End);
                StoredRecord record;
                Assert.True(registry2.TryGetEntry(description, out record));
                Assert.Equal("cam", record.Label);
            }
            finally
            {
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        private static StorageContainer NewContainer(string root, Guid driveId, MediaDescriptionStore registry, ArchiveCallbacks callbacks, out FilesCache index)
        {
            var drive = new DriveArchiveStore(new StorageDriveInfo(driveId, root, 0, 1L << 30, 4096), new NoSpace(), new ArchiveDrivesService(), 1);
            var drives = new List<DriveArchiveStore> { drive };
            var config = new CommonConfigHolder(new CommonConfig());
            var availability = new DriveAvailabilityTracker(drives, false);
            var links = new FileLinkCache();
            index = new FilesCache(registry, availability, links, new ArchiveHoleSizeProvider(config, new ArchiveConfig()));
            return new StorageContainer(Guid.NewGuid(), 1L << 20, 30, drives, new NoCleaner(), registry, index, availability,
                new StorageDriveSelector(drives), new TransferRateMonitor(), links, config, new SemaphoreOptions(), callbacks, 10, 1);
        }

        private class NoCleaner : IArchiveCleaner
        {
            public bool CanFreeSpace() { return false; }
            public bool TryFreeSpace(Guid driveId, out long deletedBytes) { deletedBytes = 0; return false; }
            public void DeleteFilesByMaxDeepness(double maxDeepnessInDays) { }
            public bool TryGetMinArchiveTime(Guid driveId, out DateTime result) { result = DateTime.MinValue; return false; }
        }

        private class NoSpace : IDriveSpaceInfo
        {
            public long GetDriveOccupiedBytes()
            {
                return 0;
            }
        }

        [Fact]
        public void ArchiveReadersWaitForAFreeSlotAndTimeOut()
        {
            var locker = new ULocker(new SemaphoreOptions { Enable = true, MaxReadCount = 1, TimeOutMs = 50 });

            using (locker.GetCursor())
                Assert.Throws<TimeoutException>(() => locker.GetCursor());
            using (locker.GetCursor(0)) { } // the slot is free again once the first reader is done
        }
    }
}
