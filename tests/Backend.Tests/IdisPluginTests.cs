using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The IDIS and Dallmeier plug-ins (IdisCameraPlugin, DallmeierPlugin) loaded by the server's plug-in host: an IDIS
    // DC and a Dallmeier DDF channel's main stream (IdisStreamProvider on the built ONVIF connection) made through the
    // registry as the server makes them, against DevicePluginChannelTests' RTSP camera and OnvifPluginTests' ONVIF
    // camera on 127.0.0.1; and the serial DVR channel's output controller of the 006 drivers, on a stream in memory.
    [Collection("LogFacade.LogManager")]
    public class IdisPluginTests
    {
        // The serial DVR channel's output controller (DigitalOutputsController.3.cs, made by DeviceChannel): once the
        // outputs are re-initialised it writes the 13-byte switch command with the state in byte 12 to the channel's
        // stream; only output 0 exists.
        [Fact]
        public void DeviceChannelOutputControllerWritesTheSwitchCommandForOutputZeroOnly()
        {
            var stream = new System.IO.MemoryStream();
            Gardalor.IpDevices.IO.IDigitalOutputsController controller = new DigitalOutputsController(() => stream,
                new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false, "admin", "secret",
                    false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false));
            controller.Reinitialization();
            controller.SetOutput(1, 1);
            controller.SetOutput(0, 5);
            Assert.Equal(new byte[] { 40, 54, 105, 0, 5, 0, 0, 0, 0, 0, 0, 0, 1 }, stream.ToArray());
        }

        // The IDIS DC type's main stream, and the Dallmeier DDF-4220-HDV's (its DallmeierFrameReader joined to it): the H.264
        // profile's URI asked of the camera's ONVIF media service, its path read over RTSP to the key frame.
        [Theory]
        [InlineData("AE1D742A-35D8-4C34-90BF-BEADAD1B6184", "IDIS DC-XXXXX")]
        [InlineData("286BCB7F-6A7F-4D60-A91E-54E766BB14F5", "Dallmeier DDF-4220-HDV")]
        public void OnvifFoundTypesChannelStreamsTheUriItsMediaServiceGives(string typeId, string name)
        {
            var type = PluginFactory.GetDeviceRegistry().DevTypes[new Guid(typeId)];
            Assert.Equal(name, type.DevTypeBrandName + " " + type.DevTypeModelName);
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(CiscoPluginTests.Sdp, CiscoPluginTests.StapA, rtspRequests);
            var requests = new List<string>();
            var camera = OnvifPluginTests.OnvifCamera(requests, OnvifPluginTests.Answers, ((IPEndPoint)rtsp.LocalEndpoint).Port);
            try
            {
                var driver = CiscoPluginTests.StreamKeyFrame(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "onvif", DevTypeId = type.DeviceTypeGuid, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264, IsUsingCamResolutionSetting = true,
                        IsUsingCamFrameRateSetting = true, IsUsingCamCompressionSetting = true, IsUsingCamProfileSetting = true }
                }, ChannelStreamTypes.SubStreamA, ChannelStreamTypes.Primary, () => { lock (requests) lock (rtspRequests) return string.Join("|", requests.Concat(rtspRequests)); });
                Assert.IsType<IdisStreamProvider>(driver);
                lock (requests) Assert.Contains("<ProfileToken>p1</ProfileToken>", requests.Single(r => r.StartsWith("GetStreamUri ")));
                lock (rtspRequests) Assert.Contains("/live/main ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                camera.Stop();
            }
        }
    }
}
