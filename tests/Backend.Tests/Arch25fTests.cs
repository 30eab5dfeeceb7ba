using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor.NewArchive;
using Xunit;

namespace Backend.Tests
{
    // Issue 25 (part arch25f): the storage layer's drive half: which drives can be written (DriveAvailabilityTracker),
    // a folder's file index kept beside the folder (DriveWorkerStarterDummy, the index generator's
    // ISequenceFilter), and the writers that still hold data (SynchronizerRegistry, PendingDataWatcher).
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
    }
}
