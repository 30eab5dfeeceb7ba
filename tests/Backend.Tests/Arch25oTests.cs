using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor.Config;
using Gardalor.NewArchive;
using Archive;
using Xunit;

namespace Backend.Tests
{
    // Issue 25 (part arch25o): the archive's clean-up by the configured depth (FilesCache, the drive's stream file
    // index, as ArchiveManager2 makes it): a stream's files written on a drive folder over several days; the files
    // past the channel's maximum depth are handed out oldest first and deleted from the drive as StorageContainer
    // deletes them, the rest stay; the clean-up by free space (FileDeletionScheduler) then picks the oldest file past the minimum depth.
    public class Arch25oTests
    {
        private class NoExternalSpace : IDriveSpaceInfo
        {
            public long GetDriveOccupiedBytes()
            {
                return 0;
            }
        }

        [Fact]
        public void TheCleanupByDepthDeletesTheFilesPastTheDepthAndKeepsTheRest()
        {
            var root = Path.Combine(Path.GetTempPath(), "arch25o-" + Guid.NewGuid().ToString("N"));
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
    }
}
