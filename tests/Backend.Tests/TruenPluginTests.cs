using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using MideDor;
using Xunit;

namespace Backend.Tests
{
    // The Truen plug-in (006 Truen.cs, CameraPlugin2) loaded by the server's plug-in host; its TCAM channel made through
    // the registry as the server makes it: the main stream (the built UnicStreamProvider) reads the RTSP port off the
    // camera's /manager/network.html page (a stand-in web camera) and plays DevicePluginChannelTests' stand-in RTSP camera
    // there; its PTZ (TruenCameraPtzControl) sends the camera's httpapi commands; all on 127.0.0.1. The Truen cameras'
    // motion stream is made directly, as its plug-in makes it, against a stand-in camera.
    [Collection("LogFacade.LogManager")]
    public class TruenPluginTests
    {
        private static readonly Guid Tcam = new Guid("B39736F4-A22E-4807-8EC0-F186BEDA9DF9");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        private static SecChannel Channel(TcpListener camera)
        {
            return new SecChannel
            {
                Id = Guid.NewGuid(), Name = "truen", DevTypeId = Tcam, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
        }

        [Fact]
        public void ServersPluginHostRegistersTheTruenType()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Truen TCAM-(xxx, xxxx)", types[Tcam].DevTypeBrandName + " " + types[Tcam].DevTypeModelName);
        }

        // The main stream: the RTSP port from the NET_RTSPPORT field of /manager/network.html, then /video1 played there;
        // its key frame handed on.
        [Fact]
        public void TcamChannelStreamsFromThePortOfTheCamerasNetworkPage()
        {
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var camera = StandInCameras.HttpCamera(path => path == "/manager/network.html"
                ? "<tr>\r\n<td><input name=\"NET_RTSPPORT\" id=\"NET_RTSPPORT\" value=\"" + rtspPort + "\" size=5></td>\r\n</tr>\r\n" : "", webRequests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(Channel(camera));
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<UnicStreamProvider>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                camera.Stop();
            }
            lock (rtspRequests)
                Assert.Contains(":" + rtspPort + "/video1 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }

        // A diagonal step: the speeds 12 and -1 rounded up to the camera's tenths (2 and 1), the direction from their signs.
        [Fact]
        public void PtzStepMoveSendsTheDiagonalWithRoundedSpeeds()
        {
            var webRequests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => "OK", webRequests);
            try
            {
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(Channel(camera));
                ((CameraStreamProvider)cameraService).PtzController.StepMove(12, -1);
            }
            finally
            {
                camera.Stop();
            }
            lock (webRequests)
                Assert.StartsWith("GET /httpapi/SendPTZ?action=sendptz&PTZ_CHANNEL=1&PTZ_MOVE=rightdown,2,1&PTZ_TIMEOUT=100 ", webRequests.Last());
        }

        // MotionEventStream2 (the Truen cameras' motion stream): the camera's motion input polled, a motion event over
        // the whole frame while it is set and one end event when it clears.
        [Fact]
        public void MotionEventStream2TurnsTheCamerasMotionInputIntoEvents()
        {
            var requests = new List<string>();
            int polls = 0;
            var camera = HanwhaPluginTests.HttpCamera(path => Interlocked.Increment(ref polls) == 1 ? "GIS_MOTION1=1 " : "GIS_MOTION1=0 ", requests);
            var events = new List<RawEvent>();
            var stream = new MotionEventStream2(HanwhaPluginTests.Camera(camera), new SubStreamParameters(Gardalor.StreamTypes.Main));
            stream.EventReceived += (sender, e) => { lock (events) events.Add(e.Event); };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Exists(e => e is NoMotionDetectedDeviceEvent); }, 10000));
                lock (events)
                {
                    var motion = Assert.IsType<MotionDetectedDeviceEvent>(events.Find(e => e is MotionDetectedDeviceEvent || e is NoMotionDetectedDeviceEvent));
                    Assert.Equal(new System.Windows.Rect(0, 0, 1, 1), Assert.Single(motion.Rects));
                }
                lock (requests) Assert.StartsWith("GET /httpapi/GetState?action=getinput&GIS_MOTION1=0 ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                camera.Stop();
            }
        }
    }
}
