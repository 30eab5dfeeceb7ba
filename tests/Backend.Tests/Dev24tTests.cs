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
    // Issues 24, 29-31 (part dev24t, session 19): more RTSP archive streams on 003's ArchiveFrameSourceBase (ArchiveStreamBase/
    // ArchiveStreamBase2 of the first commit), made as a channel makes them against stand-ins on 127.0.0.1 (Dev5moTests'
    // web camera for the fragment search, DevicePluginChannelTests' RTSP camera, its 554 mapped to the stand-in's port).
    [Collection("LogFacade.LogManager")]
    public class Dev24tTests
    {
        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        private static ConnectionParameters Channel(int webPort, int rtspPort)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "midedor-24t-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var ports = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(rtspPort, true) } };
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + webPort, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, ports, null, null, null, false, false, false);
        }

        // Starts the stream as a channel does, waits for its first frame and gives it with the RTSP requests seen.
        private static Gardalor.Frames.RawFrame FirstFrame(Func<ConnectionParameters, ArchiveFrameSourceBase> make, Func<string, string> web, List<string> rtspRequests)
        {
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var webRequests = new List<string>();
            var camera = Dev5moTests.HttpCamera(web, webRequests);
            try
            {
                var driver = make(Channel(((IPEndPoint)camera.LocalEndpoint).Port, ((IPEndPoint)rtsp.LocalEndpoint).Port));
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames) return frames[0];
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
            }
            finally
            {
                rtsp.Stop();
                camera.Stop();
            }
        }

        // KedacomArchiveStream (MacroscopPlugin44's OuterCamStream2): the records found through the camera's kdsapi (in its
        // zone, +03:00) are played from the fixed recording path with a clock range of the asked time; the key frame
        // comes out stamped with it.
        [Fact]
        public void KedacomArchivePlaysTheRecordingFromTheAskedTime()
        {
            var asked = new DateTime(2016, 10, 5, 22, 20, 0, DateTimeKind.Utc);
            var rtspRequests = new List<string>();
            var frame = FirstFrame(conParams => new KedacomArchiveStream(conParams, new ArchiveSubStreamParameters(asked, DvrSearchMode.Exact, true, 1.0)),
                target => target == "/kdsapi/link/authenticationid" ? "<contentroot><authenticationid>a1b2</authenticationid></contentroot>"
                    : target == "/kdsapi/system/time/info" ? "<contentroot><timezone>+03:00</timezone></contentroot>"
                    : target == "/kdsapi/rec/1/preparegetrecdata" ? "<contentroot><preparerecdatainfo><id>7</id></preparerecdatainfo></contentroot>"
                    : target == "/kdsapi/rec/1/getrecdata" ? "<root><recdata><begintime>2016-10-06T01:14:03</begintime><endtime>2016-10-06T01:29:42</endtime></recdata><isfinished>true</isfinished></root>"
                    : "", rtspRequests);

            Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frame);
            Assert.Equal(asked, frame.TimeStamp);
            lock (rtspRequests)
            {
                Assert.Contains("/realtime?id=0;mode=videoonly;rid=Recording_0;agent=onvif ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                Assert.Contains("\r\nRange: clock=20161005T222000.0000Z-", rtspRequests.First(r => r.StartsWith("PLAY")));
            }
        }

        // DvrArchiveSubStream (ScsiPlugin's archive): the recorder's mediaFileFind search, then the playback path carrying the
        // asked start and the fragment's end in the recorder's local time; its own PLAY (RtspPlayRequest2)
        // names the path's session only, no range.
        [Fact]
        public void DvrArchivePlaysThePathOfTheAskedTimesWithAPlainPlay()
        {
            // Yesterday (the recorder is searched day by day up to now): 10:00:30 in a file from 10:00 to 11:00.
            var asked = DateTime.UtcNow.Date.AddDays(-1).AddHours(10).AddSeconds(30);
            var start = asked.AddSeconds(-30).ToLocalTime();
            var end = asked.AddMinutes(59).AddSeconds(30).ToLocalTime();
            int pages = 0; // findNextFile pages since the search was made: the file on the first, none after
            var rtspRequests = new List<string>();
            var frame = FirstFrame(conParams => new DvrArchiveSubStream(conParams, new ArchiveSubStreamParameters(asked, DvrSearchMode.Exact, true, 1.0)),
                query => query.Contains("action=factory.create") && Interlocked.Exchange(ref pages, 0) >= 0 ? "result=5\r\n"
                    : query.Contains("action=findNextFile") && Interlocked.Increment(ref pages) == 1
                        ? "found=1\r\nitems[0].EndTime=" + end.ToString("yyyy-MM-dd HH:mm:ss") + "\r\nitems[0].StartTime=" + start.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n"
                        : query.Contains("action=findNextFile") ? "found=0\r\n" : "OK\r\n", rtspRequests);

            Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frame);
            Assert.Equal(asked, frame.TimeStamp);
            var local = asked.ToLocalTime();
            lock (rtspRequests)
            {
                string describe = rtspRequests.First(r => r.StartsWith("DESCRIBE"));
                Assert.Contains("/cam/playback?channel=1&starttime=" + local.Year + "_" + local.Month + "_" + local.Day + "_" + local.Hour + "_" + local.Minute + "_30&endtime=", describe);
                string play = rtspRequests.First(r => r.StartsWith("PLAY"));
                Assert.StartsWith("PLAY rtsp://127.0.0.1:", play);
                Assert.Contains("/cam/playback?channel=1&starttime=", play);
                Assert.DoesNotContain("Range:", play);
            }
        }

        // The Melnonex plug-in's archive providers (DynacolorArchiveProvider and MelnonexArchiveSearch, on 003's
        // ArchiveFragmentProvider) list the recorder's files through its mediaFileFind search, in UTC, as the play time
        // helper asks them through IArchiveProvider.
        [Fact]
        public void MelnonexArchiveProvidersListTheRecordersFiles()
        {
            var day = DateTime.UtcNow.Date.AddDays(-1);
            string start = day.AddHours(10).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            string end = day.AddHours(11).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            int pages = 0;
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(query => query.Contains("action=factory.create") && Interlocked.Exchange(ref pages, 0) >= 0 ? "result=5\r\n"
                : query.Contains("action=findNextFile") && Interlocked.Increment(ref pages) == 1
                    ? "found=1\r\nitems[0].EndTime=" + end + "\r\nitems[0].StartTime=" + start + "\r\n"
                    : query.Contains("action=findNextFile") ? "found=0\r\n" : "OK\r\n", requests);
            try
            {
                var conParams = Channel(((IPEndPoint)camera.LocalEndpoint).Port, 554);
                foreach (IArchiveProvider provider in new IArchiveProvider[] { new DynacolorArchiveProvider(conParams), new MelnonexArchiveSearch(conParams) })
                {
                    var fragment = Assert.Single(provider.GetArchiveFragments(day, day.AddDays(1)));
                    Assert.Equal(day.AddHours(10), fragment.StartTime);
                    Assert.Equal(day.AddHours(11), fragment.EndTime);
                }
                lock (requests)
                    Assert.Contains(requests, r => r.StartsWith("GET /cgi-bin/mediaFileFind.cgi?action=findFile&object=5&condition.Channel=0&condition.StartTime="));
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
