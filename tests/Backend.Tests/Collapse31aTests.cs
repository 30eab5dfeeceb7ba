using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 29-31 (part collapse31a, session 31): the Sigma plug-in's camera service (DevTypeRegistrar), as the server's
    // plug-in host builds it for a channel, gives each of the four stream slots the driver of its own stream's format:
    // the first commit's Main/Sub take the main stream's format and Aux/SubAux the alternative one's. Sub had been
    // folded into ExtraStream (Aux's slot), so the main stream's secondary slot (PrimarySecondary, where the server's
    // CameraService puts the main stream's sound) had no driver.
    [Collection("LogFacade.LogManager")]
    public class Collapse31aTests
    {
        private static readonly Guid Ivs01 = new Guid("FF095B66-1453-4A97-B494-D0DEC5674085");

        [Fact]
        public void SigmaServiceGivesEachStreamPairTheDriverOfItsOwnFormat()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var cameraService = (CameraStreamProvider)registry.ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "sigma", DevTypeId = Ivs01, Ip = "127.0.0.1:80",
                Login = "admin", Password = "admin", ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>(),
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                UseAlternativeStream = true,
                AlternativeStreamSettings = new SubStreamParameters(StreamTypes.Extra) { StreamFormat = VideoStreamFormats.MJPEG }
            });
            Assert.Equal(typeof(H264FrameSource), cameraService.StreamClasses[ChannelStreamTypes.Primary]);
            Assert.Equal(typeof(H264FrameSource), cameraService.StreamClasses[ChannelStreamTypes.PrimarySecondary]);
            Assert.Equal(typeof(MjpegFrameSource2), cameraService.StreamClasses[ChannelStreamTypes.ExtraStream]);
            Assert.Equal(typeof(MjpegFrameSource2), cameraService.StreamClasses[ChannelStreamTypes.ExtraArchiveStream]);
        }
    }
}
