using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.Statistics;
using Xunit;

namespace Backend.Tests
{
    // What the licence allows: with no key (the HASP stand-in gives no licence values) none of the server's
    // channels is allowed and a configuration using the server raises licence errors; a key allowing one camera
    // and one server allows the same configuration.
    public class HostStatsTests
    {
        [Fact]
        public void NoLicenceAllowsNoChannel()
        {
            var config = new CommonConfig("system");
            var server = new SecServer { Id = Guid.NewGuid(), Name = "server" };
            config.AddServer(server);
            var channel = new SecChannel { Id = Guid.NewGuid(), Name = "cam" };
            config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
            config.ChannelsBindings[channel.Id] = new ChannelBindings { ServerId = server.Id };

            var noKey = new LicParams(new List<int>(HaspValidator.EnumerateNumbers()));
            Assert.Equal(new[] { channel.Id }, LicenseCheckHelper.GetExcessChannels(noKey, config, server.Id).Keys);
            Assert.Equal(2, LicenseCheckHelper.GetLicErrorsForServer(noKey, config, server.Id).Count);
            Assert.Equal(ProductEditions.None, LicenseCheckHelper.DetermineProductEdition(noKey));

            var oneCamera = new LicParams(new[] { 1, 1, 0 });
            Assert.Empty(LicenseCheckHelper.GetExcessChannels(oneCamera, config, server.Id));
            Assert.Empty(LicenseCheckHelper.GetLicErrorsForServer(oneCamera, config, server.Id));
        }

        private sealed class Camera : ICameraServiceProvider
        {
            public event NewRawFrameEventHandler NewRawFrame;
            public void StartStream(ChannelStreamTypes t) { }
            public void StopStream(ChannelStreamTypes t) { }
            public void Release() { }
            public void SendSound(Gardalor.Frames.Sound.RawSoundFrame frame) { }
            public Gardalor.IpDevices.PTZ.IPtzController GetPtzController() { return null; }
            public Gardalor.IpDevices.IO.IDigitalOutputsController GetDigitalOutputsController() { return null; }
            public void Send(RawFrame f) { NewRawFrame?.Invoke(this, new NewRawFrameEventArgs(ChannelStreamTypes.Video, f)); }
        }

        // The statistics of a live channel: the server's updater fills them from the frames the channel received,
        // for the channels the configuration binds to the server; until then they are empty.
        [Fact]
        public void UpdaterFillsTheStatisticsOfTheServersChannels()
        {
            // In a domain of its own: a server another test ran keeps its updater going after its stop, and that one
            // drops the collectors (statics) of the channels not in its configuration.
            var domain = AppDomain.CreateDomain("statistics", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(UpdaterFillsTheStatistics);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void UpdaterFillsTheStatistics()
        {
            var config = new CommonConfig("system");
            var serverId = Guid.NewGuid();
            var channelDef = new SecChannel { Id = Guid.NewGuid(), Name = "cam" };
            config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channelDef);
            config.ChannelsBindings[channelDef.Id] = new ChannelBindings { ServerId = serverId };
            var camera = new Camera();
            var channel = new RealTimeCameraChannel(true, true) { ChannelId = channelDef.Id, CameraService = camera };
            var bytes = new BytesMemoryManager(1024, 64);
            foreach (var frame in new RawFrame[] { new RawH264IFrame(bytes.CreateReferencedBytes(8)),
                new RawH264PFrame(bytes.CreateReferencedBytes(8)), new RawH264IFrame(bytes.CreateReferencedBytes(8)) })
                camera.Send(frame);
            Assert.False(channel.GetStreamsStatistics().TryGetStreamStatistics(ChannelStreamTypes.Video, out _));

            StreamStatistics statistics;
            using (new StreamStatisticsUpdater(serverId, () => config))
            {
                var waitUntil = DateTime.UtcNow.AddSeconds(5);
                while (!channel.GetStreamsStatistics().TryGetStreamStatistics(ChannelStreamTypes.Video, out statistics) && DateTime.UtcNow < waitUntil)
                    Thread.Sleep(50);
            }

            Assert.True(statistics.TryGetAvgFrameBitrate5Sec(out var bitrate));
            Assert.Equal(24 / 5.0, bitrate, 6);
            Assert.True(statistics.TryGetAvgGovIntervalMs(out _));
            Assert.False(statistics.TryGetStreamSize(out _));
        }
    }
}
