using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Gardalor.NewArchive;
using Xunit;

namespace Backend.Tests
{
    // Issue 25 (part arch25f): the storage layer's drive half: which drives can be written (DriveAvailabilityTracker),
    // a folder's file index kept beside the folder (DriveWorkerStarterDummy), the archive length a chain of file
    // records covers (AccrualChain), and the writers that still hold data (SynchronizerRegistry, PendingDataWatcher).
    public class Arch25fTests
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

            public WritingResult OpenRecord(RecordHeader header)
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

            public void Dispose()
            {
            }
        }

        private static string NewRoot()
        {
            return Path.Combine(Path.GetTempPath(), "arch25f-" + Guid.NewGuid().ToString("N"));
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

        private static FileHandleRecord NewRecord(DateTime start, DateTime end)
        {
            var driveId = Guid.NewGuid();
            var key = new ArchiveStreamKey(new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid()), driveId, Guid.NewGuid(), Guid.NewGuid());
            var identity = new FileIdentity(new ChunkTimeKey(start, 0), new ChunkTimeKey(end, 0), 4096, driveId, key.FileId, default(PointD));
            var handle = ArchiveRecord.AllocateNative(key, FileStatuses.Reading, identity);
            return new FileHandleRecord(ArchiveRecord.FromNative(handle), handle);
        }

        [Fact]
        public void AChainOfFilesCountsTheirLengthsAndTheGapsShorterThanADay()
        {
            var start = new DateTime(2026, 12, 16, 10, 0, 0, DateTimeKind.Utc);
            var a = NewRecord(start, start.AddHours(1));
            var b = NewRecord(start.AddHours(1.5), start.AddHours(2));
            // Two days later: the gap is a break in the archive, not archive time.
            var c = NewRecord(start.AddDays(2), start.AddDays(2).AddHours(1));
            var handles = new List<IntPtr>();
            try
            {
                var chain = new AccrualChain(new ReadOnlyCollection<IntPtr>(handles));
                foreach (var item in new[] { a, b, c })
                {
                    chain.AddLast(item);
                    handles.Add(item.Handle);
                }
                Assert.Equal(3.0, chain.ComputeTotal() * 24, 6);

                // Taking out the middle file drops its length and both its gaps; its neighbours are two days apart.
                chain.RemoveItem(b);
                handles.Remove(b.Handle);
                Assert.Equal(2.0, chain.ComputeTotal() * 24, 6);

                // Taking out the first file drops its length and the gap after it.
                chain.RemoveItem(a);
                handles.Remove(a.Handle);
                Assert.Equal(1.0, chain.ComputeTotal() * 24, 6);

                // A file not in the chain changes nothing.
                chain.RemoveItem(b);
                Assert.Equal(1.0, chain.ComputeTotal() * 24, 6);
                Assert.Equal(0.0, AccrualChain.ElapsedDaysAt(c.Disk, start.AddDays(4)));
                Assert.Equal(0.5, AccrualChain.ElapsedDaysAt(c.Disk, start.AddDays(2).AddHours(13)), 6);
            }
            finally
            {
                foreach (var item in new[] { a, b, c })
                    ArchiveRecord.FreeNative(item.Handle);
            }
        }

        [Fact]
        public void OnlyTheWritersThatStillHoldDataAreReported()
        {
            var registry = new SynchronizerRegistry();
            var video = new ArchiveMediaKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid());
            var sound = new ArchiveMediaKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Audio, video.UniqueMediaKey);
            var idle = new ArchiveMediaKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid());
            // One holder per stream, whoever asks.
            Assert.Same(registry.GetSynchronizer(video), registry.GetSynchronizer(new ArchiveMediaKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, video.UniqueMediaKey)));
            registry.GetSynchronizer(video).FileWriter = new Writer { Pending = true };
            registry.GetSynchronizer(sound).FileWriter = new Writer { Pending = false };
            registry.GetSynchronizer(idle);

            var reported = new List<SyncHolder>();
            IArchiveEventHandler watcher = new PendingDataWatcher(reported.Add);
            watcher.OnArchiveEvent(registry);

            Assert.Equal(new[] { registry.GetSynchronizer(video) }, reported);
            Assert.Equal(3, registry.GetKeys().Count);
        }
    }
}
