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
    // Issues 29-31 (part gapalias30a, session 30): the Beward plug-in's BK (ZL_NVR) type, whose live stream is the
    // recorder's RealMonitorSubStream, plays its archive through the recorder's DvrArchiveSubStream (its
    // BewardBkPlaybackSubStream/BewardBkArchiveProvider re-pointed from the Beward cameras' playback), against
    // DevPlug14Tests' stand-ins on 127.0.0.1 (Dev5moTests' web recorder, DevicePluginChannelTests' RTSP recorder).
    [Collection("LogFacade.LogManager")]
    public class GapAlias30aTests
    {
        private static readonly Guid BewardBk = new Guid("3D25D7D5-A289-4C2B-965E-8F08C9E49623");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // The recorder's files come from its mediaFileFind search; the playback path carries the asked local time.
        [Fact]
        public void BewardBkArchivePlaysTheRecordersPlaybackPath()
        {
            var asked = DateTime.UtcNow.Date.AddDays(-1).AddHours(10).AddSeconds(30);
            var start = asked.AddSeconds(-30).ToLocalTime();
            var end = asked.AddMinutes(59).AddSeconds(30).ToLocalTime();
            int pages = 0;
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var web = Dev5moTests.HttpCamera(query => query.Contains("action=factory.create") && Interlocked.Exchange(ref pages, 0) >= 0 ? "result=5\r\n"
                : query.Contains("action=findNextFile") && Interlocked.Increment(ref pages) == 1
                    ? "found=1\r\nitems[0].EndTime=" + end.ToString("yyyy-MM-dd HH:mm:ss") + "\r\nitems[0].StartTime=" + start.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n"
                    : query.Contains("action=findNextFile") ? "found=0\r\n" : "OK\r\n", webRequests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "bk-archive", DevTypeId = BewardBk, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            ((CameraStreamProvider)cameraService).GetDeviceArchiveController().SetPlayParameters(asked, DvrSearchMode.Exact, true, 1.0);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.PrimaryArchive);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.PrimaryArchive);
            try
            {
                Assert.Equal("DvrArchiveSubStream", driver.GetType().Name);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.ToArray().Concat(rtspRequests.ToArray())));
                lock (frames) Assert.Equal(asked, frames[0].Frame.TimeStamp);
                var local = asked.ToLocalTime();
                lock (rtspRequests)
                    Assert.Contains("/cam/playback?channel=1&starttime=" + local.Year + "_" + local.Month + "_" + local.Day + "_" + local.Hour + "_" + local.Minute + "_30&endtime=",
                        rtspRequests.First(r => r.StartsWith("DESCRIBE")));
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
