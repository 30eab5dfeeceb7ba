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
    // The Arecont Vision plug-in (006 ArecontVisionPlugin.cs) loaded by the server's plug-in host: its type and
    // formats, and an H.264 channel made through the registry as the server makes it, its driver (ArecontRtspStream on
    // 003's RtspFrameProvider) streaming from stand-in cameras on 127.0.0.1 (AlfaVisionPluginTests' Arecont web camera,
    // DevicePluginChannelTests' RTSP camera).
    [Collection("LogFacade.LogManager")]
    public class ArecontVisionPluginTests
    {
        private static readonly Guid Arecont = new Guid("F840AC4C-F23B-4fc6-8857-BF0C7332FB31");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        [Fact]
        public void ServersPluginHostRegistersTheArecontTypeWithItsMjpegAndH264Formats()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Arecont Vision AVxxxx", registry.DevTypes[Arecont].DevTypeBrandName + " " + registry.DevTypes[Arecont].DevTypeModelName);
            Assert.True(registry.RtfrReferences[Arecont].Keys.OrderBy(f => f).SequenceEqual(new[] { VideoStreamFormats.Mjpeg, VideoStreamFormats.H264 }.OrderBy(f => f)));
        }

        [Fact]
        public void H264ChannelStreamsTheCamerasKeyFrameOverRtspOnTheAddressPort()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, requests);
            // The camera names its RTSP port and sensor size on its web port (MediaPathBuilder).
            var web = AlfaVisionPluginTests.ArecontCamera(requests, ((IPEndPoint)rtsp.LocalEndpoint).Port, null);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = Arecont, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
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
                Assert.IsType<ArecontRtspStream>(driver);
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                web.Stop();
            }
            lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/h264\.sdp\?res=full&x0=0&y0=0&x1=1920&y1=1080&", requests.First(r => r.StartsWith("DESCRIBE")));
        }
    }
}
