using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Prof Video camera plug-in (ProfVideoPlugin) loaded by the server's plug-in host, its channel streaming from a
    // stand-in RTSP camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class ProfVideoPluginTests
    {
        private static readonly Guid ProfVideoType = new Guid("33B99607-1B8E-4244-86F4-61FB2C3DBFE4");

        private static readonly byte[] Sps = { 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0 };

        private static readonly byte[] Pps = { 0x68, 0xCE, 0x38, 0x80 };

        private const string H264Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
            "a=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // ProfVideoPlugin: the server's plug-in host registers the PV-IPxx type; a channel of it with the H.264 format
        // asks the camera's RTSP port (the channel's port 554) for the path its address gives and hands the camera's
        // H.264 key frame to the server's main stream.
        [Fact]
        public void ProfVideoChannelStreamsTheCamerasH264FromTheAddressesPath()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("ProfVideo PV-IPxx", registry.DevTypes[ProfVideoType].DevTypeBrandName + " " + registry.DevTypes[ProfVideoType].DevTypeModelName);
            Assert.True(registry.RtfrReferences[ProfVideoType].ContainsKey(VideoStreamFormats.H264));

            var requests = new List<string>();
            var camera = RtspClientTests.RtspCamera(H264Sdp, new[] { Sps, Pps, RtspClientTests.Idr }, requests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = ProfVideoType, Ip = "127.0.0.1/live/ch0", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(chDef);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<PvCamVideoDecoder>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames)
                    {
                        Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    }
                    lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/live/ch0 ", requests.First(r => r.StartsWith("DESCRIBE")));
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
