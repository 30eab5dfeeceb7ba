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
    // The GeoVision plug-ins loaded by the server's plug-in host: GeoVisionPlugin.2.cs and beside it the older 006
    // GeoVisionPlugin.cs (MideDor.GeoVisionPlugin, under its own id), whose two own types (the ONVIF PTZ family and the
    // VS21600 video server) are registered while the two type ids it shares with .2 (speed dome, GV-IOBox) keep .2's
    // registration. Channels made through the registry as the server makes them: a GV-BX box camera's H.264 main stream
    // (the vendor's H264FrameProvider5) and a GV bullet's MPEG-4 stream read the RTSP port off param.cgi of a stand-in
    // web camera and play DevicePluginChannelTests' RTSP camera; a VS21600 channel streams against OnvifPluginTests'
    // stand-in ONVIF camera and an RTSP camera; all on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class GeoVisionPluginTests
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
            var camera = StandInCameras.HttpCamera(path => "Network.RTSP.Port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n", requests);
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

        // A GV bullet's MPEG-4 stream is CameraStreamProvider3 (aliased as H265StreamSource in GeoVisionPlugin.2.cs):
        // the RTSP port read off param.cgi, then DESCRIBE /mpeg4 on it.
        [Fact]
        public void BulletCameraMpeg4ChannelDescribesMpeg4OnTheRtspPortItsParameterPageGives()
        {
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, requests);
            var camera = StandInCameras.HttpCamera(path => "Network.RTSP.Port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n", requests);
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

        private static readonly Guid Vs21600 = new Guid("5E345385-F0EA-4AC8-A372-54A6F510F9E5");

        private static readonly Guid SpeedDome = new Guid("0A94FFF3-C3A0-4A73-BD25-CCCCCEBF72D0");

        // Both plug-ins are loaded; the older one's own types are registered, and a type id both register is kept with
        // .2's registration (the first): the speed dome's model name, formats and drivers, the GV-IOBox's outputs.
        [Fact]
        public void HostRegistersTheOlderPluginsTypesAndKeepsDotTwosSharedTypes()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Contains(registry.Plugins, p => p is MideDor.GeoVisionPlugin);
            Assert.Contains(registry.Plugins, p => p is GeoVisionPlugin);
            Assert.Equal("GeoVision VS21600", registry.DevTypes[Vs21600].DevTypeBrandName + " " + registry.DevTypes[Vs21600].DevTypeModelName);
            var ptz = registry.DevTypes[new Guid("737CE623-5D27-43D1-AA49-216D91653B76")];
            Assert.Equal("PPTZ, Bx, Cx, Fx, Mxx, PT, VD", ptz.DevTypeModelName);
            Assert.Equal(new[] { VideoStreamFormats.MJPEG, VideoStreamFormats.H264, VideoStreamFormats.SmartMPEG }.OrderBy(f => f),
                registry.RtfrReferences[ptz.DeviceTypeGuid].Keys.OrderBy(f => f));

            Assert.Equal("GV-SDxxx(S)", registry.DevTypes[SpeedDome].DevTypeModelName);
            Assert.Equal(NetworkConnectionTypes.Udp | NetworkConnectionTypes.Tcp, registry.RtfrReferences[SpeedDome][VideoStreamFormats.H264].ConnectionType);
            var speedDome = (CameraService)registry.ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "speeddome", DevTypeId = SpeedDome, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            Assert.Equal(typeof(MideDor.H264FrameProvider5), speedDome.StreamClasses[ChannelStreamTypes.Primary]);
            Assert.Equal(typeof(MideDor.TcpMotionProvider), speedDome.StreamClasses[ChannelStreamTypes.MdStream]);
            Assert.IsType<MideDor.CgiPtzController4>(speedDome.PtzController);
            var ioBox = (CameraService)registry.ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "iobox", DevTypeId = new Guid("DF72D244-8F1D-4239-AD9F-F76FFA7D45EE"), Ip = "127.0.0.1",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
            });
            Assert.Equal("HttpOutputController", ioBox.DigitalOutputsController.GetType().Name);
        }

        // A VS21600 channel made by the registry as the server makes it (the plug-in's OnvifFrameProvider, its main stream
        // on OnvifStreamConnection) streams the H.264 profile's RTSP URI to the key frame under the main stream.
        [Fact]
        public void Vs21600ChannelStreamsTheProfilesUri()
        {
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var requests = new List<string>();
            var camera = OnvifPluginTests.OnvifCamera(requests, OnvifPluginTests.Answers, ((IPEndPoint)rtsp.LocalEndpoint).Port);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "vs21600", DevTypeId = Vs21600, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264, IsUsingCamResolutionSetting = true,
                        IsUsingCamFrameRateSetting = true, IsUsingCamCompressionSetting = true, IsUsingCamProfileSetting = true }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", requests.Concat(rtspRequests)));
                    Assert.Equal("OnvifFrameProvider", cameraService.GetType().Name);
                    Assert.Equal("OnvifStreamConnection", driver.GetType().Name);
                    lock (frames)
                    {
                        Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    }
                    lock (rtspRequests)
                        Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/live/main ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                rtsp.Stop();
                camera.Stop();
            }
        }
    }
}
