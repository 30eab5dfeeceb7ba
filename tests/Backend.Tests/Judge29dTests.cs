using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 29-31 (part judge29d, session 29): RtspArchiveFrameProvider.cs (the archive source of the out MicroDigital
    // plug-in version NetworkCameraPlugin.cs), on the built ArchiveMainStream with the plain ArchiveQueryBase2 (the
    // duration as a <seconds> element), made as a channel makes it against Dev5moTests' web camera (time zone and
    // SearchByTime) and DevicePluginChannelTests' RTSP camera (its 554 mapped to the stand-in's port) on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Judge29dTests
    {
        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void RtspArchiveFrameProviderPlaysTheWindowItsPlainTimeSearchFinds()
        {
            var asked = DateTime.UtcNow.Date.AddDays(-1).AddHours(10).AddSeconds(30);
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var webRequests = new List<string>();
            var web = Dev5moTests.HttpCamera(target => target.StartsWith("/GetDateAndTime")
                ? "<config xmlns=\"http://www.ipc.com/ver10\"><time><timeZone type=\"string\">GMT+00:00</timeZone></time></config>"
                : "<config xmlns=\"http://www.ipc.com/ver10\"><searchResult><item><starttime type=\"string\">" +
                  asked.AddSeconds(-30).ToString("yyyy-MM-dd HH:mm:ss") + "</starttime><seconds type=\"uint32\">3600</seconds></item></searchResult></config>",
                webRequests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "midedor-j29d-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var ports = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } };
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, ports, null, null, null, false, false, false);
                var driver = new RtspArchiveFrameProvider(conParams, new ArchiveSubStreamParameters(asked, DvrSearchMode.Exact, true, 1.0));
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.ToArray().Concat(rtspRequests.ToArray())));
                    lock (frames) Assert.Equal(asked, frames[0].TimeStamp);
                    lock (rtspRequests)
                        Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "/chID=1&date=" + asked.ToString("yyyy-MM-dd") +
                            "&time=10:00:30&timelen=3570&streamType=main ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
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
