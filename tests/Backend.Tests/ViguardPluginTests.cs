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
    // The ViGUARD plug-in (ViguardPlugin.cs) loaded by the server's plug-in host; its 4G/Wi-Fi camera's main stream
    // (ViguardVideoStream = MainSubRtspStream, RTSP) made through the registry as the server makes it, against
    // DevicePluginChannelTests' RTSP camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class ViguardPluginTests
    {
        private static readonly Guid Viguard = new Guid("6329F33A-966A-411E-84FE-52E0CFBCEF24");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // The host registers the ViGUARD type with its archive speeds; a channel's main stream plays /main on 554 (mapped
        // to the stand-in's port) and hands on the H.264 key frame.
        [Fact]
        public void ViguardChannelPlaysTheMainStreamOfTheCamera()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("ViGUARD 4G/Wi-Fi CAM", registry.DevTypes[Viguard].DevTypeBrandName + " " + registry.DevTypes[Viguard].DevTypeModelName);
            Assert.Equal(new[] { 0.5, 1, 2 }, registry.DevTypes[Viguard].ArchivePlaybackSpeeds);

            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "viguard", DevTypeId = Viguard, Ip = "127.0.0.1",
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<MainSubRtspStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (requests) Assert.Contains("/main ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
            }
        }
    }
}
