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
    // Issues 24, 29-31 (part vivotek24, session 24): the Vivotek plug-in (VivotekPlugin) loaded by the server's plug-in
    // host; its SD/IP/FD type's main stream (the plug-in's VivotekCamH264StreamHQChunkJpeg = VivotekRtspSubStream, on the
    // built VivotekRtpFramePlayer) made through the registry as the server makes it, against Dev5moTests' stand-in web
    // camera and DevicePluginChannelTests' stand-in RTSP camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class DevPlug109Tests
    {
        private static readonly Guid Fd = new Guid("48B914FC-5EAE-4904-818B-6DC20906979A");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // The host registers the six Vivotek types; an SD/IP/FD channel reads the RTSP port and the first stream's access
        // name off the camera's getparam.cgi, plays that path on that port and hands on the key frame.
        [Fact]
        public void VivotekChannelPlaysTheStreamTheCameraNamesOnItsRtspPort()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("VIVOTEK SD,IP,FD,CC,FE,VS,IB,IT,MS", registry.DevTypes[Fd].DevTypeBrandName + " " + registry.DevTypes[Fd].DevTypeModelName);
            Assert.Equal("VIVOTEK IP-8332", registry.DevTypes[new Guid("684CE13E-3FB4-4F77-8093-60DE47B6D235")].DevTypeBrandName + " " +
                registry.DevTypes[new Guid("684CE13E-3FB4-4F77-8093-60DE47B6D235")].DevTypeModelName);

            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var web = Dev5moTests.HttpCamera(path => path.Contains("network_rtsp_port") ? "network_rtsp_port='" + rtspPort + "'\r\n"
                : path.Contains("network_rtsp_s0_accessname") ? "network_rtsp_s0_accessname='live.sdp'\r\n" : "", webRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "vivotek", DevTypeId = Fd, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "root", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<VivotekRtspSubStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (webRequests) Assert.Contains(webRequests, r => r.StartsWith("GET /cgi-bin/admin/getparam.cgi?network_rtsp_port "));
                lock (rtspRequests) Assert.Contains("/live.sdp ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // The IP-8332 type's SetDeviceParameters hands an H.264 stream's settings to its RTSP driver, which writes the
        // chosen resolution and frame rate of the camera's stream (s1 for the extra stream) through setparam.cgi.
        [Fact]
        public void Ip8332WritesTheExtraH264StreamsResolutionAndFrameRate()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var webRequests = new List<string>();
            var web = Dev5moTests.HttpCamera(path => "", webRequests);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty,
                    false, false, false, false, "root", "secret", false, false, false, false,
                    new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var subParams = new SubStreamParameters(StreamTypes.Extra)
                {
                    StreamFormat = VideoStreamFormats.H264, VideoResolution = new System.Drawing.Size(1280, 720), LiveFrameRate = 15,
                    IsUsingCamCompressionSetting = true
                };
                Assert.True(registry.DevTypes[new Guid("684CE13E-3FB4-4F77-8093-60DE47B6D235")].SetDeviceParameters(conParams, subParams));
                lock (webRequests)
                    Assert.Equal(new[] { "GET /cgi-bin/operator/setparam.cgi?videoin_c0_s1_resolution=1280x720 HTTP/1.1",
                        "GET /cgi-bin/operator/setparam.cgi?videoin_c0_s1_h264_maxframe=15 HTTP/1.1" },
                        webRequests.Select(r => r.Split('\r')[0]));
            }
            finally
            {
                web.Stop();
            }
        }
    }
}
