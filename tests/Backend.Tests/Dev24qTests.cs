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
    // Issues 24, 29-31 (part dev24q, session 18): the RTSP archive streams on 003's ArchiveFrameSourceBase. The Melnonex
    // recorder's archive (ConceptArchiveStream.cs) started as a channel starts it against a stand-in recorder on 127.0.0.1
    // (Dev5moTests' web camera for the mediaFileFind search, DevicePluginChannelTests' RTSP camera, its 554 mapped to the
    // stand-in's port).
    [Collection("LogFacade.LogManager")]
    public class Dev24qTests
    {
        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // The file found for the asked time is played from its own path, the PLAY's range measured from the file's start
        // (10:00:30 in a file from 10:00:00: npt=30), at the asked speed; its key frame comes out stamped with the asked time.
        [Fact]
        public void MelnonexArchivePlaysTheFoundFileFromTheAskedTime()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            string file = "mnt/sd/2026-01-02/001/dav/10/10.00.00-11.00.00[R][0@0][0].dav".PadRight(62, '_');
            int pages = 0; // findNextFile pages since the last findFile: the file on the first, none after
            var webRequests = new List<string>();
            var web = Dev5moTests.HttpCamera(query => query.Contains("name=NTP") ? "table.NTP.TimeZone=0\r\n"
                : query.Contains("action=factory.create") ? "result=5\r\n"
                : query.Contains("action=findFile") && Interlocked.Exchange(ref pages, 0) >= 0 ? "OK\r\n"
                : query.Contains("action=findNextFile") && Interlocked.Increment(ref pages) == 1
                    ? "found=1\r\nitems[0].EndTime=2026-01-02 11:00:00\r\nitems[0].FilePath=" + file + "\r\nitems[0].StartTime=2026-01-02 10:00:00\r\n"
                    : query.Contains("action=findNextFile") ? "found=0\r\n" : "OK\r\n", webRequests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "midedor-24q-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var ports = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(rtspPort, true) } };
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, ports, null, null, null, false, false, false);
                var asked = new DateTime(2026, 1, 2, 10, 0, 30, DateTimeKind.Utc);
                var driver = new MelnonexArchiveSubStream(conParams, new ArchiveSubStreamParameters(asked, DvrSearchMode.Exact, true, 2.0));
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames)
                    {
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                        Assert.Equal(asked, frames[0].TimeStamp);
                    }
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (rtspRequests)
                {
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/" + file + " ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                    string play = rtspRequests.First(r => r.StartsWith("PLAY"));
                    Assert.Contains("\r\nRange: npt=30.000-\r\n", play);
                    Assert.Contains("\r\nSpeed: 2\r\n", play);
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
