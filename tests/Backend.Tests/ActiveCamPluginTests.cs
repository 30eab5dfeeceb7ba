using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The ActiveCam plug-in (MacroscopPlugin14) loaded by the server's plug-in host, and a channel of its AC-D4031 type
    // streaming from stand-in cameras on 127.0.0.1 (a web camera for the port page, DevicePluginChannelTests' RTSP camera).
    [Collection("LogFacade.LogManager")]
    public class ActiveCamPluginTests
    {
        private static readonly Guid Ac4031Type = new Guid("2A559D7D-948B-43A2-8A69-B3E093F45990");

        [Fact]
        public void ServersPluginHostRegistersTheActiveCamTypes()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var expected = new Dictionary<Guid, string>
            {
                { Ac4031Type, "ActiveCam AC-D4031" },
                { new Guid("DB822235-97FB-4A5E-96DB-608F696F10BD"), "ActiveCam AC-D4151IR1" },
                { new Guid("F73A01AB-2C0E-48E6-B512-245F860729DB"), "ActiveCam AC-D(2,3)xxx" },
                { new Guid("17F2016C-39AD-4954-A552-99E8CC14A344"), "ActiveCam AC-D6xxx" },
            };
            foreach (var type in expected)
                Assert.Equal(type.Value, registry.DevTypes[type.Key].DevTypeBrandName + " " + registry.DevTypes[type.Key].DevTypeModelName);
        }

        // The AC-D4031's H.264 main stream is PortSetQueryStream: it reads the RTSP port from the camera's
        // /cgi-bin/portset.cgi page (<rtsp_port>) on the channel's HTTP port, then asks that port for /g711 and hands the
        // key frame to the server's main stream.
        [Fact]
        public void Ac4031ChannelReadsTheRtspPortFromPortsetCgiAndStreamsG711Path()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, stapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = StandInCameras.WebCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/portset.cgi?get=49.32249560859054", "<rtsp_port>" + rtspPort + "</rtsp_port>" }
            }, webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = Ac4031Type, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<PortSetQueryStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                    string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                lock (webRequests) Assert.Equal("GET /cgi-bin/portset.cgi?get=49.32249560859054", webRequests[0]);
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/g711 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                web.Stop();
            }
        }
    }
}
