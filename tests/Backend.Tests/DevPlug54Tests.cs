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
    // Issues 29-31, 24 (part devPlug54, session 22): the GeoVision plug-in (GeoVisionPlugin.2.cs) loaded by the server's plug-in
    // host, and a GV-BX box camera's H.264 main stream (the vendor's H264FrameProvider5: the RTSP port read off param.cgi)
    // made through the registry as the server makes it, against Dev5moTests' web camera and DevicePluginChannelTests' RTSP
    // camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class DevPlug54Tests
    {
        private static readonly Guid BoxCamera = new Guid("3AD49BE8-8D70-49CB-9605-E6DA238FBFF2");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void ServersPluginHostRegistersTheGeoVisionTypes()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("GeoVision GV-BXxxx(D,DW,D-E,DM-E", registry.DevTypes[BoxCamera].DevTypeBrandName + " " + registry.DevTypes[BoxCamera].DevTypeModelName);
            Assert.Equal("GV-GVIOBox", registry.DevTypes[new Guid("DF72D244-8F1D-4239-AD9F-F76FFA7D45EE")].DevTypeModelName);
        }

        [Fact]
        public void BoxCameraChannelStreamsH264OnTheRtspPortItsParameterPageGives()
        {
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, requests);
            var camera = Dev5moTests.HttpCamera(path => "Network.RTSP.Port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n", requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "geovision", DevTypeId = BoxCamera, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                camera.Stop();
            }
            Assert.IsType<MideDor.H264FrameProvider5>(driver);
            lock (requests)
            {
                Assert.StartsWith("GET /cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port ", requests[0]);
                Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/h264_2 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            lock (frames)
            {
                Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
        }

        // Part wvo2 (session 36): a GV bullet's MPEG-4 stream is the first-commit CameraStreamProvider3 (aliased as
        // H265StreamSource in GeoVisionPlugin.2.cs): the RTSP port read off param.cgi, then DESCRIBE /mpeg4 on it.
        [Fact]
        public void BulletCameraMpeg4ChannelDescribesMpeg4OnTheRtspPortItsParameterPageGives()
        {
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, requests);
            var camera = Dev5moTests.HttpCamera(path => "Network.RTSP.Port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n", requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "geovision", DevTypeId = new Guid(GeoVisionPlugin.BulletCameraTypeGuid),
                Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Any(r => r.StartsWith("DESCRIBE")); }, 10000), string.Join("|", requests.ToArray()));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                camera.Stop();
            }
            Assert.IsType<CameraStreamProvider3>(driver);
            lock (requests)
            {
                Assert.StartsWith("GET /cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port ", requests[0]);
                Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/mpeg4 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
        }
    }
}
