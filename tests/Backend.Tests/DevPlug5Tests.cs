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
    // Issues 29-31, 24 (part devPlug5, session 17): the camera plug-in that came in (HanwhaWiseNetPlugin), loaded by the
    // server's plug-in host, its type's channel streaming from a stand-in camera on 127.0.0.1 (part devRtsp's web camera,
    // DevicePluginChannelTests' RTSP camera).
    [Collection("LogFacade.LogManager")] // the plug-in and its driver log through the host's camera log manager
    public class DevPlug5Tests
    {
        private static readonly Guid WiseNetType = new Guid("C414E4C0-1DA6-49CE-BF16-0EE7D0C84394");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // HanwhaWiseNetPlugin: the server's plug-in host registers the WiseNet type (JPEG, H.264, H.265 over RTSP); the
        // server's main stream of a channel of it is WiseNetStreamSource, which reads the RTSP port and the video profiles
        // from the camera, asks for the profile of the channel's format and profile name and hands on the key frame.
        [Fact]
        public void WiseNetChannelStreamsTheCamerasProfileOnTheRtspPortTheCameraGives()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Hanwha WiseNet", registry.DevTypes[WiseNetType].DevTypeBrandName + " " + registry.DevTypes[WiseNetType].DevTypeModelName);
            Assert.True(registry.RtfrReferences[WiseNetType].ContainsKey(VideoStreamFormats.H264));

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var pages = new Dictionary<string, string>
            {
                { "/stw-cgi/network.cgi?msubmenu=rtsp&action=view", "Port=" + rtspPort },
                { "/stw-cgi/media.cgi?msubmenu=videoprofile&action=view", "Channel.0.Profile.1.Name=MJPEG\r\nProfile.1.EncodingType=MJPEG\r\nProfile.1.Resolution=640x480\r\n" +
                    "Channel.0.Profile.2.Name=H.264\r\nProfile.2.EncodingType=H264\r\nProfile.2.Resolution=1920x1080\r\n" }
            };
            var webRequests = new List<string>();
            var web = DevRtspTests.WebCamera(pages, webRequests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = WiseNetType, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264, Profile = "H.264" }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(chDef);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<HanwhaStreamUrlProvider>(driver); // part hanwha34: the fuller HanwhaPlugin (Plugin_.cs) now has the id
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames)
                    {
                        Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    }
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
