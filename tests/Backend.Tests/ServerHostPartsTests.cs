using System;
using System.Collections.Generic;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    public class ServerHostPartsTests
    {
        private sealed class NoChannels : IRtChannelsProvider
        {
            public bool IsRealTimeCameraChannelExist(Guid channelId) { return false; }

            public RealTimeCameraChannel GetRealTimeCameraChannel(Guid channelId) { return null; }

            public IEnumerable<RealTimeCameraChannel> GetAllRealTimeCameraChannels() { return new RealTimeCameraChannel[0]; }
        }

        // The ONVIF service asks the server's stream statistics (ServerHost keeps them as rtChannelsWatcher): a
        // channel with no statistics yet gets the defaults, never 0x0 or a zero rate.
        [Fact]
        public void OnvifStatisticsGiveTheDefaultsForAChannelWithoutStatistics()
        {
            var provider = new OnvifStreamStatisticsProvider(new NoChannels());
            try
            {
                var channelId = Guid.NewGuid();
                var resolution = provider.GetResolution(channelId, ChannelStreamTypes.MainStream);
                Assert.Equal(1920, resolution.Width);
                Assert.Equal(1080, resolution.Height);
                Assert.Equal(2000, provider.GetBitrateKbps(channelId, ChannelStreamTypes.MainStream));
                Assert.Equal(25, provider.GetFrameRate(channelId, ChannelStreamTypes.MainStream));
                Assert.Equal(50, provider.GetGovLength(channelId, ChannelStreamTypes.MainStream));
            }
            finally
            {
                provider.Dispose();
            }
        }
    }
}
