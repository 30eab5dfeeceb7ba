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
    // The ST plug-in (MacroscopPlugin35, 06AD2EAC-...) loaded by the server's plug-in host; a channel of its ST-series
    // (ONVIF) type made through the registry as the server makes it, against OnvifPluginTests' stand-in ONVIF camera and
    // DevicePluginChannelTests' RTSP camera on 127.0.0.1 (ports 0).
    [Collection("LogFacade.LogManager")]
    public class StPluginTests
    {
        private static readonly Guid StSeries = new Guid("C691B04B-91C2-452E-A5BD-EF807BABD3D1");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // The plug-in registers its two types; a channel of the ST series with its two streams, made by the registry as the
        // server makes it, streams its main stream through the type's AlternativeStreamProvider (the ONVIF profile's RTSP URI)
        // to the key frame under the server's main stream.
        [Fact]
        public void PluginHostRegistersTheStTypesWhoseOnvifTypeStreamsItsChannel()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { "ST ST-series", "ST ST-711 IP PRO" },
                new[] { StSeries, new Guid("E734227D-E53C-4467-B358-1A65D44D1B42") }
                    .Select(id => registry.DevTypes[id]).Select(t => t.DevTypeBrandName + " " + t.DevTypeModelName));

            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var requests = new List<string>();
            // Two streams take two profiles: the stand-in's H.264 one and a JPEG one for the alternative stream.
            var answers = new Dictionary<string, string>(OnvifPluginTests.Answers);
            answers["GetProfiles"] = answers["GetProfiles"].Replace("</GetProfilesResponse>", "<Profiles token=\"p2\"><tt:Name>second</tt:Name>"
                + "<tt:VideoEncoderConfiguration token=\"ve2\"><tt:Name>ve2</tt:Name><tt:UseCount>1</tt:UseCount><tt:Encoding>JPEG</tt:Encoding><tt:Resolution>"
                + "<tt:Width>320</tt:Width><tt:Height>240</tt:Height></tt:Resolution><tt:Quality>5</tt:Quality></tt:VideoEncoderConfiguration></Profiles></GetProfilesResponse>");
            var camera = OnvifPluginTests.OnvifCamera(requests, answers, ((IPEndPoint)rtsp.LocalEndpoint).Port);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "st", DevTypeId = StSeries, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264, IsUsingCamResolutionSetting = true,
                        IsUsingCamFrameRateSetting = true, IsUsingCamCompressionSetting = true, IsUsingCamProfileSetting = true },
                    UseAlternativeStream = true, AlternativeStreamSettings = new SubStreamParameters(StreamTypes.Extra) { StreamFormat = VideoStreamFormats.MJPEG }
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
                    Assert.Equal("AlternativeStreamProvider", driver.GetType().Name);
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
                camera.Stop();
                rtsp.Stop();
            }
        }
    }
}
