using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices (issue 24), part dev24f (session 17): RTSP drivers of 006 written on the bases RtspStreamBase2 and
    // RtspStreamBase, pointed at 003's built RtspFrameProvider, started as a channel starts them against a stand-in
    // camera on 127.0.0.1 (part devRtsp's web camera, DevicePluginChannelTests' RTSP camera).
    [Collection("LogFacade.LogManager")]
    public class Dev24fTests
    {
        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // Each driver asks for its main stream's path (H.264, profile "H.264", no sound) on its RTSP port and hands on the
        // key frame. Drivers that read the port from the camera get it from the pages given ({0} is the RTSP port); the
        // others' fixed 554 is mapped to the stand-in's port as a user maps it (SessionStreamProvider logs in first and
        // asks for the path under the session id of the login's answer).
        [Theory]
        [InlineData(typeof(DefaultSubStream2), "/cgi-bin/cmd/system?user=admin&pwd=secret&V2_PORT_RTSP", "V2_PORT_RTSP='{0}'", null, null, "/stream1")]
        [InlineData(typeof(WiseNetStreamSource), "/stw-cgi/network.cgi?msubmenu=rtsp&action=view", "Port={0}",
            "/stw-cgi/media.cgi?msubmenu=videoprofile&action=view", "Profile.1.Name=MJPEG\r\nProfile.1.EncodingType=MJPEG\r\nProfile.1.Resolution=640x480\r\n" +
            "Profile.2.Name=H.264\r\nProfile.2.EncodingType=H264\r\nProfile.2.Resolution=1920x1080\r\n", "/profile2/media.smp")]
        [InlineData(typeof(LtvStreamProvider), "/ini.htm?rtspport", "rtspport={0}", "/ini.htm?softwareversion", "softwareversion=IPC_v4.3.0", "/Streaming/channels/1")]
        [InlineData(typeof(BoschRtspSubStream), null, null, null, null, "/?h26x=4&inst=1")]
        [InlineData(typeof(StreamTypePathProvider), null, null, null, null, "/main")]
        [InlineData(typeof(H264Stream), null, null, null, null, "/mobotix.h264")]
        [InlineData(typeof(SessionStreamProvider), null, null, "/login.cs", "sessionID=42",
            "/StreamingSetting?version=1.0&sessionID=42&action=getRTSPStream&ChannelID=1&ChannelName=Channel1&EncoderPort=0")]
        public void RtspDriverAsksForItsPathOnItsPortAndHandsOnTheKeyFrame(Type driverType, string portPage, string portAnswer,
            string otherPage, string otherAnswer, string path)
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var pages = new Dictionary<string, string>();
            if (portPage != null)
                pages[portPage] = string.Format(portAnswer, rtspPort);
            if (otherPage != null)
                pages[otherPage] = otherAnswer;
            var webRequests = new List<string>();
            var web = DevRtspTests.WebCamera(pages, webRequests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "midedor-24f-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var ports = new Dictionary<int, ExternalNetworkPortInfo>();
                if (portPage == null)
                    ports[554] = new ExternalNetworkPortInfo(rtspPort, true);
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, ports, null, null, null, false, false, false);
                var subParams = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264, Profile = "H.264" };
                var driver = (CameraStreamBase)Activator.CreateInstance(driverType, conParams, subParams);
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (webRequests)
                    if (portPage != null)
                        Assert.Contains("GET " + portPage, webRequests);
                lock (rtspRequests)
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:" + rtspPort + Regex.Escape(path) + " ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }
    }
}
