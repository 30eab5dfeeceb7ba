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
    // The ALinking plug-in, loaded by the server's plug-in host: its type and RTSP formats; a channel of its second RTSP
    // format (MPEG-4) made through the registry as the server makes it, its driver (006 MideDor/Apexis.cs's
    // Mpeg4FrameProvider7) streaming MPEG-4 from a stand-in camera on 127.0.0.1 (DevicePluginChannelTests' RTSP camera).
    [Collection("LogFacade.LogManager")]
    public class ALinkingPluginTests
    {
        private static readonly Guid ALinking = new Guid("00146E5C-A0B8-42cb-8DCB-5796D01B04D7");

        [Fact]
        public void ServersPluginHostRegistersTheALinkingTypeAndItsMjpegAndMpeg4RtspFormats()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("ALinking ALC-xxxx", registry.DevTypes[ALinking].DevTypeBrandName + " " + registry.DevTypes[ALinking].DevTypeModelName);
            Assert.True(registry.RtfrReferences[ALinking].Keys.OrderBy(f => f).SequenceEqual(new[] { VideoStreamFormats.MJPEG, VideoStreamFormats.MPEG4 }));
        }

        [Fact]
        public void Mpeg4ChannelStreamsTheCamerasMpeg4FromCam1Mpeg4OnTheAddressPort()
        {
            const string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001200086C4;\r\na=control:trackID=1\r\n";
            var vop = new byte[] { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 };
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, vop, requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = ALinking, Ip = "127.0.0.1:" + ((IPEndPoint)rtsp.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 }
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
                Assert.IsType<MideDor.Mpeg4FrameProvider7>(driver);
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
            }
            lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/cam1/mpeg4 ", requests.First(r => r.StartsWith("DESCRIBE")));
        }
    }
}
