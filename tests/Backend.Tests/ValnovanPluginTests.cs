using System;
using System.Collections.Generic;
using System.IO;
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
    // The Valnovan plug-in of 006 (ValnovanPlugin), registered by the server's plug-in host: a channel of its type
    // streaming from a stand-in RTSP camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class ValnovanPluginTests
    {
        // RTSP: the Valnovan type (ValnovanPlugin) keeps its RTSP ports under its own keys (50010 main, 50020 the
        // alternative); an MPEG-4 main stream asks the camera for /VideoStream3 on the main port.
        [Fact]
        public void ValnovanChannelStreamsTheCamerasMpeg4FromItsMainRtspPort()
        {
            var valnovan = new Guid("D7C56525-FEFB-4E10-8F95-AB13252794A2");
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { 50010, 50020 }, registry.DevTypes[valnovan].ExternalNetworkPortDescriptors.Select(p => p.PortKey));

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001200086C4;\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, new byte[] { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 }, requests);
            try
            {
                var frames = DevicePluginChannelTests.DriverStream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = valnovan, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 50010, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                }, ChannelStreamTypes.Primary, typeof(ValnovanRtspStream), requests);
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frames[0].Frame);
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/VideoStream3 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
