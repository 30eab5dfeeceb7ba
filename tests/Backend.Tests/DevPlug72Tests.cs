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
    // Issues 24, 29-31 (part devPlug72, session 23): the EDS plug-in (MacroscopPlugin41, a Caldabex 6xxx type) loaded by
    // the server's plug-in host; its EVDA channel's main stream on the built Caldabex Alert type's driver (DefaultSubStream,
    // RTSP) made through the registry as the server makes it, from DevicePluginChannelTests' stand-in RTSP camera (its 554
    // mapped to the stand-in's port) on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class DevPlug72Tests
    {
        private static readonly Guid Evda = new Guid("02B25496-82AD-47D4-B453-9F55302AB1AF");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // The host registers the type with its 34567 detection port and the DVRIP archive's speeds; an H.264 channel's main
        // stream plays /tcp_live/ch0_0 on the camera's RTSP port and hands on the key frame.
        [Fact]
        public void EvdaChannelStreamsTheCamerasMainRtspStream()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var type = registry.DevTypes[Evda];
            Assert.Equal("EDS EVDA", type.DevTypeBrandName + " " + type.DevTypeModelName);
            Assert.Contains(type.ExternalNetworkPortDescriptors, port => port.PortKey == 34567);
            Assert.Equal(new[] { 0.5, 1, 2 }, type.ArchivePlaybackSpeeds);

            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(Sdp, StapA, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "evda", DevTypeId = Evda, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<DefaultSubStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    lock (requests) Assert.Contains("/tcp_live/ch0_0 ", requests.First(r => r.StartsWith("DESCRIBE")));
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
