using System;
using System.Collections.Generic;
using System.IO;
using Gardalor;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Archive;
using Xunit;

namespace Backend.Tests
{
    // Issue 25 (part arch25g): the storage layer's write side that came in with 085 Archive.cs and PendingQueueStore.cs:
    // the file links cache with its byte limit (ArchiveIndexPreloader over the built FileLinkCache), the write queues
    // kept per stream (PendingQueueStore, served by ArchiveWriteHelpers), the archive's written-drive types
    // (TransferRateMonitor) and the order in which drives are chosen (DriveStatus).
    public class Arch25gTests
    {
        private class NoExternalSpace : IDriveSpaceInfo
        {
            public long GetDriveOccupiedBytes()
            {
                return 0;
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
            var root = Path.Combine(Path.GetTempPath(), "arch25g-" + Guid.NewGuid().ToString("N"));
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
            var root = Path.Combine(Path.GetTempPath(), "arch25g-" + Guid.NewGuid().ToString("N"));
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

        [Fact]
        public void AStreamLayerIndexGivesItsFragmentType()
        {
            var stream = new ArchiveMediaKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid());

            Assert.Equal(FragmentTypes.Video, FragmentTypeMapper.ToFragmentType(new ArchiveMediaDescriptionKey(stream, 0)));
            Assert.Equal(FragmentTypes.Alarm, FragmentTypeMapper.ToFragmentType(new ArchiveMediaDescriptionKey(stream, 1)));
            Assert.Equal(FragmentTypes.PreAlarm, FragmentTypeMapper.ToFragmentType(new ArchiveMediaDescriptionKey(stream, 2)));
            // An index no mode names falls back to a plain record.
            Assert.Equal(FragmentTypes.Video, FragmentTypeMapper.ToFragmentType(new ArchiveMediaDescriptionKey(stream, 7)));
        }
    }
}
