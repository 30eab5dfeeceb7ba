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
    // OinOne's plug-in (006 MacroscopPlugin43.cs) loaded by the server's plug-in host, its camera's channel streaming
    // through the ONVIF driver against OnvifPluginTests' stand-in ONVIF camera and an RTSP camera on 127.0.0.1
    // (ports 0).
    [Collection("LogFacade.LogManager")]
    public class OinOnePluginTests
    {
        private static readonly Guid OinOneCam = new Guid("2B57C28F-D4BE-4126-AC18-4A6BB027C0CD");

        private static readonly Guid OinOneNvr = new Guid("2C09C428-FB01-4319-926E-2C8D3D09F4CD");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // The plug-in registers the camera (H.264, MJPEG, H.265) and the recorder (H.264); a channel of the camera made by
        // the registry as the server makes it streams the ONVIF profile's RTSP URI to the key frame under the main stream.
        [Fact]
        public void ServersPluginHostRegistersOinOnesTypesAndTheCamerasChannelStreamsTheProfilesUri()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("OinOne OinOne Cam", registry.DevTypes[OinOneCam].DevTypeBrandName + " " + registry.DevTypes[OinOneCam].DevTypeModelName);
            Assert.Equal("OinOne Nvr", registry.DevTypes[OinOneNvr].DevTypeModelName);
            Assert.NotNull(registry.DevTypes[OinOneCam].GetAdditionalCapabilities);
            Assert.Equal(new[] { VideoStreamFormats.H264, VideoStreamFormats.MJPEG, VideoStreamFormats.H265 }.OrderBy(f => f),
                registry.RtfrReferences[OinOneCam].Keys.OrderBy(f => f));
            Assert.Equal(new[] { VideoStreamFormats.H264 }, registry.RtfrReferences[OinOneNvr].Keys.ToArray());

            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var requests = new List<string>();
            var camera = OnvifPluginTests.OnvifCamera(requests, OnvifPluginTests.Answers, ((IPEndPoint)rtsp.LocalEndpoint).Port);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "oinone", DevTypeId = OinOneCam, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264, IsUsingCamResolutionSetting = true,
                        IsUsingCamFrameRateSetting = true, IsUsingCamCompressionSetting = true, IsUsingCamProfileSetting = true }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(chDef);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", requests.Concat(rtspRequests)));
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
