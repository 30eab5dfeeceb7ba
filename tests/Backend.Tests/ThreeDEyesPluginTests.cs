using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The 3DEyes plug-in (006 ThreeDEyesPlugin.cs) loaded by the server's plug-in host; its channel made through the
    // registry as the server makes it: the main stream (OnvifStream) reads the RTSP port off the camera's
    // /Management/port.asp page (a stand-in web camera) and plays DevicePluginChannelTests' stand-in RTSP camera's first
    // profile there; all on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class ThreeDEyesPluginTests
    {
        private static readonly Guid ThreeDEyes = new Guid("56523A12-8526-4DAC-8F90-AD8199C91A70");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void ServersPluginHostRegistersThe3DEyesType()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("PCC ELEKTRONIK 3DEyes", types[ThreeDEyes].DevTypeBrandName + " " + types[ThreeDEyes].DevTypeModelName);
        }

        // The main stream: the RTSP port from the "RtspPort.value =" line of /Management/port.asp, then /Onvif/live/1/1
        // played there; its key frame handed on.
        [Fact]
        public void ChannelStreamsFromThePortOfTheCamerasPortPage()
        {
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var camera = StandInCameras.HttpCamera(path => path == "/Management/port.asp"
                ? "<script>\r\nform.RtspPort.value = " + rtspPort + ";\r\n</script>\r\n" : "", webRequests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "3deyes", DevTypeId = ThreeDEyes, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<OnvifStream>(driver);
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
                Assert.Contains(":" + rtspPort + "/Onvif/live/1/1 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }
    }
}
