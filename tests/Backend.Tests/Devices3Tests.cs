using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Xunit;

namespace Backend.Tests
{
    public class Devices3Tests
    {
        [Fact]
        public void RegisteringMediaStreamsGivesTheHostOneInfoPerKnownFormatAndSkipsUnknownOnes()
        {
            var host = new ServerPluginHost(null);
            var deviceType = Guid.NewGuid();
            var caps = new MediaStream_Capabilities { SupportedStreamTypes = ChannelStreamTypes.PrimaryStream | ChannelStreamTypes.SecondaryStream };

            host.RegisterMediaStreams(deviceType,
                new[] { VideoStreamFormats.H264, (VideoStreamFormats)999, VideoStreamFormats.MJPEG },
                NetworkConnectionTypes.None, caps);

            var streams = host.RtfrReferences[deviceType];
            Assert.Equal(new[] { VideoStreamFormats.H264, VideoStreamFormats.MJPEG }, new List<VideoStreamFormats>(streams.Keys).ToArray());
            Assert.All(streams.Values, i =>
            {
                Assert.Equal(deviceType, i.DeviceTypeGuid);
                Assert.Same(caps, i.Capabilities);
            });
        }
    }
}
