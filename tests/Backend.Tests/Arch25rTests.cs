using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.Config;
using Gardalor.NewArchive;
using Xunit;

namespace Backend.Tests
{
    // Issue 25 (part arch25r): the archive mode of a channel, as the storage container asks it for a stream's file
    // size (ChannelArchiveModeProvider over the common config reader StorageContainer is given): the channel's
    // configured mode for its streams; a stream of a channel the config does not hold gets the default, Both. And the
    // drives' order for a new file (ArchiveDriveHelper.SortDrives, StorageContainer's drive choice): drives whose
    // writer has finished last, an overused drive (most of the pending chunks) before them, the least filled first.
    public class Arch25rTests
    {
        private sealed class NoExternalSpace : IDriveSpaceInfo
        {
            public long GetDriveOccupiedBytes()
            {
                return 0;
            }
        }

        private sealed class Writer : IIndexedFlagSet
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
            var drives = sizes.Select(size => new DriveArchiveStore(new StorageDriveInfo(Guid.NewGuid(), "/tmp/arch25r", 0, size, 4096),
                new NoExternalSpace(), null, 1)).ToList();
            var writers = drives.Select(d => new Writer { DriveId = d.StorageDrive.DriveId, Pending = 100 }).ToList();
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
    }
}
