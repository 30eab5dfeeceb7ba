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
    // Issues 24, 29-31 (part devPlug68, session 23): the EtroVision plug-in (EtroVisionPlugin) loaded by the server's
    // plug-in host; an EVxxxx/Nxx channel made through the registry as the server makes it, its main stream (LiveSubStream)
    // reading the RTSP path from the stand-in camera's /config/stream.cgi (CameraStreamConfigReader) and streaming the
    // H.264 there from a stand-in RTSP camera on 127.0.0.1 (the channel's port 554 pointed at it); the Dynacolor plug-in
    // (DynacolorPlugin.cs) the same way, its main stream (DynacolorMotionDetectionStream) playing the format's "/h264";
    // the AxyCam plug-in (ProtVrsAlarmDVR.cs), an ATN channel's main stream (RtspAudioStream) playing "/1".
    [Collection("LogFacade.LogManager")]
    public class DevPlug68Tests
    {
        private static readonly Guid Evxxxx = new Guid("4DFCA350-E00E-41E0-A1A1-7E2A0058EA0F");
        private static readonly Guid Dynacolor = new Guid("8D228B00-F99F-4BE3-9287-9D9C203916DB");
        private static readonly Guid AxyCamAd = new Guid("3295B695-2D85-497C-AAE0-C6B61A90D662");
        private static readonly Guid AxyCamAtn = new Guid("695240F5-70C0-46CB-8176-3FA49B21B242");
        private static readonly Guid Ev6 = new Guid("E5B9A8E9-59C9-4D09-B2EA-E4A2679C40AE");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void PluginRegistersTheEtroVisionTypesAndAnEvChannelStreamsFromThePathTheCameraNames()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("EtroVision EV6xxx", registry.DevTypes[Ev6].DevTypeBrandName + " " + registry.DevTypes[Ev6].DevTypeModelName);
            Assert.Equal("EtroVision EVxxxx(A,U,F,R), Nxx(A,U,F)", registry.DevTypes[Evxxxx].DevTypeBrandName + " " + registry.DevTypes[Evxxxx].DevTypeModelName);
            Assert.True(registry.RtfrReferences[Evxxxx].ContainsKey(VideoStreamFormats.H264));

            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(Sdp, StapA, requests);
            var web = DevRtspTests.WebCamera(new Dictionary<string, string> { { "/config/stream.cgi", "{ \"stream_name\" : \"live\" }" } }, requests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = Evxxxx, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "root", Password = "pass",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(chDef);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.Equal("LiveSubStream", driver.GetType().Name);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    lock (requests)
                    {
                        Assert.Contains("GET /config/stream.cgi", requests);
                        Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/live ", requests.First(r => r.StartsWith("DESCRIBE")));
                    }
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                camera.Stop();
                web.Stop();
            }
        }

        [Fact]
        public void PluginRegistersTheDynacolorTypeAndItsChannelStreamsTheH264Path()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Dynacolor DynacolorCam", registry.DevTypes[Dynacolor].DevTypeBrandName + " " + registry.DevTypes[Dynacolor].DevTypeModelName);
            Assert.True(registry.RtfrReferences[Dynacolor].ContainsKey(VideoStreamFormats.H264));

            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(Sdp, StapA, requests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = Dynacolor, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(chDef);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.Equal("DynacolorMotionDetectionStream", driver.GetType().Name);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/h264 ", requests.First(r => r.StartsWith("DESCRIBE")));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void PluginRegistersTheAxyCamTypesAndAnAtnChannelStreamsItsMainPath()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("AxyCam AD-Series", registry.DevTypes[AxyCamAd].DevTypeBrandName + " " + registry.DevTypes[AxyCamAd].DevTypeModelName);
            Assert.Equal("AxyCam ATN-Series", registry.DevTypes[AxyCamAtn].DevTypeBrandName + " " + registry.DevTypes[AxyCamAtn].DevTypeModelName);
            Assert.True(registry.RtfrReferences[AxyCamAtn].ContainsKey(VideoStreamFormats.H264));

            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(Sdp, StapA, requests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = AxyCamAtn, Ip = "127.0.0.1", Login = "admin", Password = "admin",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(chDef);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.Equal("RtspAudioStream", driver.GetType().Name);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/1 ", requests.First(r => r.StartsWith("DESCRIBE")));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
