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
    // The SCSI NVR plug-in (ScsiPlugin) loaded by the server's plug-in host, its channel's live stream
    // (RealMonitorSubStream) and its archive (DvrArchiveSubStream) made through the registry as the server makes them,
    // against stand-ins on 127.0.0.1 (a stand-in web camera and DevicePluginChannelTests' RTSP camera, its 554 mapped to
    // the stand-in's port).
    [Collection("LogFacade.LogManager")]
    public class ScsiPluginTests
    {
        private static readonly Guid ScsiNvr = new Guid("DAD65196-1C12-45E1-8A0F-A0F3698D953D");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void ServersPluginHostRegistersTheScsiNvr()
        {
            var type = PluginFactory.GetDeviceRegistry().DevTypes[ScsiNvr];
            Assert.Equal("SCSI NVR", type.DevTypeBrandName + " " + type.DevTypeModelName);
            Assert.Equal(new[] { 1d }, type.ArchivePlaybackSpeeds);
        }

        // Starts a stream of a SCSI NVR channel as the server does and gives its first frame with the RTSP requests seen.
        private static NewRawFrameEventArgs FirstFrame(ChannelStreamTypes serverStream, DateTime? archiveStart, Func<string, string> web, List<string> rtspRequests, out CameraStreamBase driver)
        {
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var webRequests = new List<string>();
            var camera = StandInCameras.HttpCamera(web, webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "nvr", DevTypeId = ScsiNvr, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            if (archiveStart.HasValue)
                ((CameraStreamProvider)cameraService).GetDeviceArchiveController().SetPlayParameters(archiveStart.Value, DvrSearchMode.Exact, true, 1.0);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(serverStream);
            driver = ((CameraStreamProvider)cameraService).GetStream(archiveStart.HasValue ? serverStream : ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) return frames[0];
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                camera.Stop();
            }
        }

        // The channel's main stream (MAINSTREAM_RTSPSTREAM, renamed Primary) is RealMonitorSubStream: channel 0 asked as 1, subtype 0.
        [Fact]
        public void NvrChannelStreamsTheRealMonitorPathOfItsFirstChannel()
        {
            var rtspRequests = new List<string>();
            CameraStreamBase driver;
            var frame = FirstFrame(ChannelStreamTypes.SubStreamA, null, query => "", rtspRequests, out driver);
            Assert.IsType<RealMonitorSubStream>(driver);
            Assert.Equal(ChannelStreamTypes.SubStreamA, frame.StreamType);
            Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frame.Frame);
            lock (rtspRequests)
                Assert.Contains("/cam/realmonitor?ch=1&subtype=0&authbasic=admin:secret ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }

        // The archive (ARCHIVE_STREAM, renamed PrimaryArchive) made by the camera service on the play parameters the server sets
        // through its archive controller: DvrArchiveSubStream plays from the asked time.
        [Fact]
        public void NvrArchiveIsMadeOnTheArchiveControllersPlayParameters()
        {
            var asked = DateTime.UtcNow.Date.AddDays(-1).AddHours(10).AddSeconds(30);
            var start = asked.AddSeconds(-30).ToLocalTime();
            var end = asked.AddMinutes(59).AddSeconds(30).ToLocalTime();
            int pages = 0;
            var rtspRequests = new List<string>();
            CameraStreamBase driver;
            var frame = FirstFrame(ChannelStreamTypes.PrimaryArchive, asked,
                query => query.Contains("action=factory.create") && Interlocked.Exchange(ref pages, 0) >= 0 ? "result=5\r\n"
                    : query.Contains("action=findNextFile") && Interlocked.Increment(ref pages) == 1
                        ? "found=1\r\nitems[0].EndTime=" + end.ToString("yyyy-MM-dd HH:mm:ss") + "\r\nitems[0].StartTime=" + start.ToString("yyyy-MM-dd HH:mm:ss") + "\r\n"
                        : query.Contains("action=findNextFile") ? "found=0\r\n" : "OK\r\n", rtspRequests, out driver);
            Assert.IsType<DvrArchiveSubStream>(driver);
            Assert.Equal(ChannelStreamTypes.PrimaryArchive, frame.StreamType);
            Assert.Equal(asked, frame.Frame.TimeStamp);
            var local = asked.ToLocalTime();
            lock (rtspRequests)
                Assert.Contains("/cam/playback?channel=1&starttime=" + local.Year + "_" + local.Month + "_" + local.Day + "_" + local.Hour + "_" + local.Minute + "_30&endtime=",
                    rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }
    }
}
