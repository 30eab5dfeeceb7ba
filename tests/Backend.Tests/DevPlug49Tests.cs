using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Part devPlug49 (issues 24, 29-31, session 22): ACTi's plug-in (006 ActiPlugin.cs) loaded by the server's plug-in
    // host, a channel of its RTSP type streaming from a stand-in camera on 127.0.0.1 (ports 0).
    [Collection("LogFacade.LogManager")]
    public class DevPlug49Tests
    {
        private static readonly Guid ActiLegacy = new Guid("22428C05-097B-48EE-998C-6A0BF9C848D2");
        private static readonly Guid ActiRtsp = new Guid("483EF6BF-94F1-4C8F-8B1A-72284A7C9251");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // The plug-in registers the C/K/T type (MJPEG, MPEG-4, H.264 over the vendor's ports) and the A/E/I/Q type (RTSP);
        // a channel of the RTSP type made by the registry as the server makes it asks the camera its RTSP port and plays
        // /stream1 there to the key frame under the main stream.
        [Fact]
        public void ServersPluginHostRegistersActisTypesAndTheRtspTypesChannelPlaysStream1()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("ACTi Axxx, Cxxx, Kxxx, Txxx", registry.DevTypes[ActiLegacy].DevTypeBrandName + " " + registry.DevTypes[ActiLegacy].DevTypeModelName);
            Assert.Equal("ACTi Axx, Exx, Ixx, Qxx", registry.DevTypes[ActiRtsp].DevTypeBrandName + " " + registry.DevTypes[ActiRtsp].DevTypeModelName);
            Assert.Equal(new[] { VideoStreamFormats.H264, VideoStreamFormats.MJPEG, VideoStreamFormats.MPEG4 }.OrderBy(f => f),
                registry.RtfrReferences[ActiLegacy].Keys.OrderBy(f => f));
            Assert.Equal(new[] { VideoStreamFormats.H264, VideoStreamFormats.H265, VideoStreamFormats.MJPEG }.OrderBy(f => f),
                registry.RtfrReferences[ActiRtsp].Keys.OrderBy(f => f));

            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var webRequests = new List<string>();
            var web = DevRtspTests.WebCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/cmd/system?user=admin&pwd=secret&V2_PORT_RTSP", "V2_PORT_RTSP='" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "'" }
            }, webRequests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "acti", DevTypeId = ActiRtsp, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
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
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", webRequests.Concat(rtspRequests)));
                    Assert.Equal("DefaultSubStream2", driver.GetType().Name);
                    lock (frames)
                    {
                        Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    }
                    lock (rtspRequests)
                        Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/stream1 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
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
        // The A/E/I/Q type's archive (RtspArchiveStream, on 003's ArchiveFrameSourceBase): the camera's records listed through
        // V2_QUERYLS, its encoder asked, the playback path of the asked time (seconds since 1970, UTC) played on the RTSP
        // port the camera gives; the key frame comes out stamped with the asked time.
        [Fact]
        public void RtspTypesArchivePlaysThePlaybackPathOfTheAskedTime()
        {
            var asked = new DateTime(2016, 10, 5, 22, 20, 0, DateTimeKind.Utc);
            uint seconds = (uint)(asked - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var webRequests = new List<string>();
            var web = Dev5moTests.HttpCamera(query => query.Contains("V2_PORT_RTSP") ? "V2_PORT_RTSP='" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "'"
                : query.Contains("VIDEO_ENCODER") ? "VIDEO_ENCODER='H264'"
                : query.Contains("V2_QUERYLS") ? "StartUTC=\"" + (seconds - 600) + "\" StopUTC=\"" + (seconds + 600) + "\"" : "", webRequests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "midedor-plug49-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var driver = new RtspArchiveStream(conParams, new ArchiveSubStreamParameters(asked, DvrSearchMode.Exact, true, 1.0));
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", webRequests.Concat(rtspRequests)));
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
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/playback/video1&timestamp=" + seconds + " ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }
    }
}
