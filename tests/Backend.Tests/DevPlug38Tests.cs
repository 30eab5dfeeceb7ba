using System;
using System.Collections.Generic;
using System.IO;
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
    // Issues 24, 29-31 (part devPlug38, session 21): the LG L-series stream of the out Plugin_LG
    // (VH_RealTimeFrameProviding_dH265 on 003's RtspFrameProvider): its RTSP port asked of the camera's SOAP service
    // (Dev5moTests' stand-in web camera), its video from DevicePluginChannelTests' stand-in RTSP camera, both on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class DevPlug38Tests
    {
        public DevPlug38Tests()
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "devplug38-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
        }

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // With the camera's profiles in use the main stream plays Master-0 on the port the camera's GetRTSPPort answers,
        // and hands on the camera's key frame.
        [Fact]
        public void LSeriesStreamPlaysMasterProfileOnThePortTheCamerasSoapServiceGives()
        {
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var web = Dev5moTests.HttpCamera(path => "<soap:Envelope><soap:Body><GetRTSPPortResponse><GetRTSPPortResult>" + rtspPort +
                "</GetRTSPPortResult></GetRTSPPortResponse></soap:Body></soap:Envelope>", webRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty,
                    false, false, false, false, "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(),
                    null, null, null, false, false, false);
                var driver = new VH_RealTimeFrameProviding_dH265(conParams,
                    new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264, IsUsingCamProfileSetting = true });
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
                lock (webRequests) Assert.Contains("<tem:GetRTSPPort/>", webRequests[0]);
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/Master-0?profile=Master-0 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }
    }
}
