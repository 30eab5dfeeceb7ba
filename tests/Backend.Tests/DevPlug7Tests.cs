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
    // Issues 29-31, 24 (part devPlug7, session 18): SubStreamSource, the live stream driver of the Hillo/Uniview
    // registrars (PluginRegistrar.cs, UniviewDeviceRegistrar.cs), on 003's RtspFrameProvider with the built Uniview LAPI
    // path reader, and RtspStreamSource on it (RTSP over TCP), started as a channel starts it against a stand-in camera on 127.0.0.1 (part devRtsp's web camera,
    // DevicePluginChannelTests' RTSP camera, its 554 mapped to the stand-in's port).
    [Collection("LogFacade.LogManager")]
    public class DevPlug7Tests
    {
        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // The path is the one the camera's LAPI LivingStream answer gives (host part dropped); without that page the
        // fixed /media/video<n> (n = 1 for the main stream).
        [Theory]
        [InlineData("SubStreamSource", "{\"Response\": {\"Data\": \"rtsp://192.168.0.13:554/unicast/c1/s0/live\"}}", "/unicast/c1/s0/live")]
        [InlineData("RtspStreamSource", null, "/media/video1")]
        public void DriverAsksForTheLapiPathOnPort554AndHandsOnTheKeyFrame(string driverName, string lapiAnswer, string path)
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var pages = new Dictionary<string, string>();
            if (lapiAnswer != null)
                pages["/LAPI/V1.0/Channel/0/Media/LivingStream/0"] = lapiAnswer;
            var webRequests = new List<string>();
            var web = DevRtspTests.WebCamera(pages, webRequests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "midedor-plug7-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var ports = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(rtspPort, true) } };
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, ports, null, null, null, false, false, false);
                var subParams = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 };
                var driver = (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(driverName, true), conParams, subParams);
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
                    Assert.Contains("GET /LAPI/V1.0/Channel/0/Media/LivingStream/0", webRequests);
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
