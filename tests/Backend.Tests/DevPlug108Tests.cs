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
    // Issues 24, 29-31 (part samsung24, session 24): the Samsung camera plug-in that came in (CameraPlugin.cs), loaded by
    // the server's plug-in host, a channel of its Techwin type streaming from a stand-in camera on 127.0.0.1 (part
    // devRtsp's web camera, DevicePluginChannelTests' RTSP camera).
    [Collection("LogFacade.LogManager")] // the driver logs through the host's camera log manager
    public class DevPlug108Tests
    {
        private static readonly Guid TechwinType = new Guid("E47FF3F9-F220-4A16-BCE4-637A1F4CF8AC");
        private static readonly Guid WiseNetType = new Guid("252A3565-6406-47CF-A640-E80F1BE79938");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // CameraPlugin: the host registers the Samsung types; a channel of the Techwin type in H.264 is
        // CgiCameraFrameProvider, which reads the profile of its format from /home/monitoring.cgi and the RTSP port from
        // basic.cgi, asks the camera for that profile and hands on the key frame.
        [Fact]
        public void TechwinChannelStreamsTheProfileOfItsFormatOnTheRtspPortTheCameraGives()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Samsung Techwin Old Models", registry.DevTypes[TechwinType].DevTypeBrandName + " " + registry.DevTypes[TechwinType].DevTypeModelName);
            Assert.True(registry.RtfrReferences[WiseNetType].ContainsKey(VideoStreamFormats.H265));

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var pages = new Dictionary<string, string>
            {
                { "/home/monitoring.cgi", "profilename[0] = \"MJPEG\"\r\nprofilename[1] = \"H.264\"\r\n" },
                { "/cgi-bin/basic.cgi?msubmenu=ip&action=view", "ip_type:0 rtsp_port:" + rtspPort + " http_port:80\r\n" }
            };
            var webRequests = new List<string>();
            var web = DevRtspTests.WebCamera(pages, webRequests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = TechwinType, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(chDef);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<CgiCameraFrameProvider>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames)
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    lock (rtspRequests)
                        Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:" + rtspPort + "/profile2/media.smp ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }
    }
}
