using System;
using System.Collections.Generic;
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
    // The Hillo plug-in (HilloPlugin.cs, its registrar PluginRegistrar.cs) loaded by the server's plug-in host, its
    // channel's live stream (SubStreamSource) and archive (ArchiveSubStream3 with its LAPI records reader) made through
    // the registry as the server makes them, against stand-ins on 127.0.0.1 (a web camera for the LAPI pages,
    // DevicePluginChannelTests' RTSP camera, its 554 mapped to the stand-in's port).
    [Collection("LogFacade.LogManager")]
    public class HilloPluginTests
    {
        private static readonly Guid Hillo = new Guid("4513E29A-3820-48BA-92A3-D443828F5205");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void ServersPluginHostRegistersTheHilloCamera()
        {
            var type = PluginFactory.GetDeviceRegistry().DevTypes[Hillo];
            Assert.Equal("Hillo HilloCam", type.DevTypeBrandName + " " + type.DevTypeModelName);
            Assert.Equal(DeviceStorageType.OnDevice, type.StorageType);
        }

        // Starts a stream of a Hillo channel as the server does and gives its first frame with the requests seen.
        private static NewRawFrameEventArgs FirstFrame(ChannelStreamTypes serverStream, DateTime? archiveStart, Func<string, string> web,
            List<string> webRequests, List<string> rtspRequests, out CameraStreamBase driver)
        {
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var camera = StandInCameras.HttpCamera(web, webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "hillo", DevTypeId = Hillo, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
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

        // The channel's main stream is SubStreamSource: the path of the camera's LAPI LivingStream answer.
        [Fact]
        public void HilloChannelStreamsTheLapiLivePath()
        {
            var webRequests = new List<string>();
            var rtspRequests = new List<string>();
            CameraStreamBase driver;
            var frame = FirstFrame(ChannelStreamTypes.SubStreamA, null,
                path => path == "/LAPI/V1.0/Channel/0/Media/LivingStream/0" ? "{\"Response\": {\"Data\": \"rtsp://10.0.0.1:554/unicast/c1/s0/live\"}}" : "",
                webRequests, rtspRequests, out driver);
            Assert.IsType<SubStreamSource>(driver);
            Assert.Equal(ChannelStreamTypes.SubStreamA, frame.StreamType);
            Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frame.Frame);
            lock (rtspRequests)
                Assert.Contains("/unicast/c1/s0/live ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }

        // The channel's archive is ArchiveSubStream3: the camera's records are searched in its own time zone (TimeZone 300 =
        // UTC+3, the range from a day before the asked time sent as Unix seconds of its wall clock), the found record's times
        // turned back to UTC, and the record stream played from the asked time.
        [Fact]
        public void HilloArchiveSearchesTheRecordsInTheCamerasZoneAndPlaysFromTheAskedTime()
        {
            var asked = DateTime.UtcNow.Date.AddDays(-1).AddHours(10).AddSeconds(30);
            var local = asked.AddHours(3);
            Func<DateTime, string> at = t => "{\"Year\": " + t.Year + ", \"Month\": " + t.Month + ", \"MonthDay\": " + t.Day +
                ", \"Hour\": " + t.Hour + ", \"Minute\": " + t.Minute + ", \"Second\": " + t.Second + "}";
            var webRequests = new List<string>();
            var rtspRequests = new List<string>();
            CameraStreamBase driver;
            var frame = FirstFrame(ChannelStreamTypes.PrimaryArchive, asked,
                path => path == "/LAPI/V1.0/System/TimePrivate" ? "{\"Response\": {\"Data\": {\"TimeZone\":\t300}}}"
                    : path.StartsWith("/LAPI/V1.0/Channel/0/Media/Video/Streams/0/Records?")
                        ? "{\"Response\": {\"Data\": {\"RecordInfo\": [{\"Begin\": " + at(local.AddSeconds(-30)) + ", \"End\": " + at(local.AddHours(1)) + "}]}}}"
                    : path == "/LAPI/V1.0/Channel/0/Media/RecordStream" ? "{\"Response\": {\"Data\": {\"URL\": \"rtsp://10.0.0.1:554/media/record0\"}}}"
                    : path == "/LAPI/V1.0/Channel/0/Media/VideoEncode" ? "{\"Response\": {\"Data\": {\"VideoEncoderCfg\": [{\"StreamID\": 0, \"VideoStreamCfg\": {\"EncodeFmt\": 6}}]}}}"
                    : "", webRequests, rtspRequests, out driver);
            Assert.IsType<ArchiveSubStream3>(driver);
            Assert.Equal(ChannelStreamTypes.PrimaryArchive, frame.StreamType);
            Assert.Equal(asked, frame.Frame.TimeStamp);
            lock (webRequests)
                Assert.Contains(webRequests, r => r.StartsWith("GET /LAPI/V1.0/Channel/0/Media/Video/Streams/0/Records?Begin=" +
                    (long)(local.AddDays(-1) - new DateTime(1970, 1, 1)).TotalSeconds + "&End="));
            lock (rtspRequests)
                Assert.Contains("/media/record0 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }
    }
}
