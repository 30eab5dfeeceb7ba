using System;
using Gardalor.Config;
using Gardalor.NewArchive;
using Xunit;

namespace Backend.Tests
{
    // Issue 25 (part arch25r): the archive mode of a channel, as the storage container asks it for a stream's file
    // size (ChannelArchiveModeProvider over the common config reader StorageContainer is given): the channel's
    // configured mode for its streams; a stream of a channel the config does not hold gets the default, Both.
    public class Arch25rTests
    {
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
