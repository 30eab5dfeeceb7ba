using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using MideDor.Manufacturers.Common;
using Xunit;

namespace Backend.Tests
{
    // The TFortis plug-in (TFortisPlugin) loaded by the server's plug-in
    // host; its TELEPORT-1 channel made through the registry as the server makes it, the main stream (LiveFrameSubStream,
    // on RtspFrameProvider) playing DevicePluginChannelTests' stand-in RTSP camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class TFortisPluginTests
    {
        private static readonly Guid Teleport1 = new Guid("57B93BD2-7802-4A6F-8C2F-8F38F862F3FF");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void ServersPluginHostRegistersTheTeleportTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("TFortis TELEPORT-1", types[Teleport1].DevTypeBrandName + " " + types[Teleport1].DevTypeModelName);
            Assert.Equal("TELEPORT-2", types[new Guid("FEB97AFA-4738-45E8-A737-F562CA89E8B6")].DevTypeModelName);
        }

        // An H.264 main stream played on the channel's address and port; its key frame handed on.
        [Fact]
        public void TeleportChannelStreamsTheDevicesRtspStream()
        {
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var port = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "teleport", DevTypeId = Teleport1, Ip = "127.0.0.1:" + port,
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
                Assert.IsType<LiveFrameSubStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
            }
            lock (rtspRequests)
                Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + port + "/ ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }
    }
}
