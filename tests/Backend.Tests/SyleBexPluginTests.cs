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
    // The SyleBex plug-in (006 MacroscopPlugin20.cs) loaded by the server's plug-in host with its six types; a CO-PRO
    // channel made through the registry as the server makes it: its main stream (SyleBexStreamProvider, on 003's
    // RtspFrameProvider through the Surveon camera client) asks a stand-in web camera for the stream's name and the RTSP
    // port, then plays that path from DevicePluginChannelTests' stand-in RTSP camera, both on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class SyleBexPluginTests
    {
        private static readonly Guid CoPro = new Guid("82EC9949-1820-4574-BF20-80595DDF3052");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void SyleBexCoProChannelPlaysThePathAndPortTheCamerasWebServerNames()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal(new[] { "CO", "CO-L", "CO-L PTZ", "CO-PRO", "CO-PRO-i20ZS20X-0012", "CO-PTZxx" },
                types.Values.Where(t => t.DevTypeBrandName == "SyleBex").Select(t => t.DevTypeModelName).OrderBy(n => n, StringComparer.Ordinal));

            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/network/network_port.cgi", "<form><input type=\"text\" id=\"strname1\" name=\"strname1\" maxlength=\"16\" value=\"live0\"/></form>" },
                { "/cgi-bin/liveview/GetCameraParameter.cgi", "1,6010," + rtspPort },
            }, webRequests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "co-pro", DevTypeId = CoPro, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.Primary);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<SyleBexStreamProvider>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                web.Stop();
            }
            lock (rtspRequests)
                Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:" + rtspPort + "/live0 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            lock (webRequests)
                Assert.Equal(new[] { "POST /cgi-bin/checkLogin.cgi", "GET /cgi-bin/network/network_port.cgi", "POST /cgi-bin/checkLogin.cgi",
                    "POST /cgi-bin/liveview/GetCameraParameter.cgi" }, webRequests.Take(4).Select(r => string.Join(" ", r.Split(' ').Take(2))));
        }
    }
}
