using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issue 25 (part arch25t): the storage container (StorageContainer) on one DriveArchiveStore drive: loaded, handed a
    // stream's frames, it picks the drive, makes the files there and writes them; released, it leaves the drive's
    // channel info file; a new container loading the same drive finds the files again, from the first frame's time
    // to the last, and the stream's channel.
    public class Arch25tTests
    {
        private static readonly DateTime Start = new DateTime(2026, 12, 16, 14, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void FramesWrittenThroughTheContainerAreFoundByTheNextContainerOnTheDrive()
        {
            var root = Path.Combine(Path.GetTempPath(), "arch25t-" + Guid.NewGuid().ToString("N"));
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
    }
}
