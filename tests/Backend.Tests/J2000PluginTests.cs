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
    // The J2000 plug-in (MacroscopPlugin26) loaded by the server's plug-in host; a channel of its (B,C,PW) type made
    // through the registry as the server makes it streams (RtspPortResolver2, on the built RtspFrameProvider) against a
    // stand-in web camera and DevicePluginChannelTests' RTSP camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class J2000PluginTests
    {
        private static readonly Guid BcPw = new Guid("9046D056-7913-4EDF-8C13-BD158FB036B0");

        // One whole JPEG picture in an RTP payload (RFC 2435): offset 0, type 1, Q 50, 64x48, then its scan data.
        private static readonly byte[] Picture = { 0, 0, 0, 0, 1, 50, 8, 6, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 JPEG/90000\r\na=control:trackID=1\r\n";

        // The host registers the six J2000 types; a (B,C,PW) channel asks the camera's web port for its RTSP port
        // (deviceportparam.asp), then plays /snl/live/1/1 there and hands on its MJPEG picture.
        [Fact]
        public void J2000BcPwChannelPlaysTheSnlLiveStreamOnTheRtspPortTheCameraNames()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(6, registry.DevTypes.Values.Count(t => t.DevTypeBrandName == "J2000ip"));
            Assert.Equal("(B,C,PW)-xxx", registry.DevTypes[BcPw].DevTypeModelName);

            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, Picture, rtspRequests);
            var web = StandInCameras.HttpCamera(path => "<script>\r\nform1.RtsPort.value = " + ((IPEndPoint)rtsp.LocalEndpoint).Port + ";\r\n</script>\r\n", webRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "j2000", DevTypeId = BcPw, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<RtspPortResolver2>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (webRequests) Assert.StartsWith("GET /asppage/english/deviceportparam.asp?ret=1 ", webRequests[0]);
                lock (rtspRequests) Assert.Contains("/snl/live/1/1 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }
    }
}
