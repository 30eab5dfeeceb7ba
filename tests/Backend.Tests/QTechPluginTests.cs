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
    // The QTech plug-in (006 QTechPlugin.cs) loaded by the server's plug-in host: a channel of the QTech QVC-A2SBR22IPC
    // made through the registry as the server makes it streams its main stream over RTSP
    // (QtechQvc_A2Sbr22Ipc_UnknownSubStream) from DevicePluginChannelTests' RTSP camera, its 554 mapped to the
    // stand-in's port. StreamMain serves MelnonexPluginTests' channels too.
    [Collection("LogFacade.LogManager")]
    public class QTechPluginTests
    {
        private static readonly Guid QvcA2sbr22Ipc = new Guid("5357C530-7BE6-4B54-B342-D7866EE57B1F");

        internal const string H264Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        internal static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // A channel made through the registry as the server makes it, its 554 mapped to the RTSP camera's port: its main
        // stream started as the server starts it hands the camera's H.264 key frame to SubStreamA; gives the DESCRIBE asked.
        internal static string StreamMain(Guid devType, string ip, Type driverType)
        {
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(H264Sdp, StapA, requests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = devType, Ip = ip, Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType(driverType, driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", requests.ToArray()));
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                lock (requests) return requests.First(r => r.StartsWith("DESCRIBE"));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
            }
        }

        [Fact]
        public void QTechChannelStreamsTheCamerasH264FromTheAddressesPath()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("QTECH QVC-A2SBR22IPC", registry.DevTypes[QvcA2sbr22Ipc].DevTypeBrandName + " " + registry.DevTypes[QvcA2sbr22Ipc].DevTypeModelName);
            Assert.True(registry.RtfrReferences[QvcA2sbr22Ipc].ContainsKey(VideoStreamFormats.MJPEG));

            Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/live/main ",
                StreamMain(QvcA2sbr22Ipc, "127.0.0.1/live/main", typeof(QtechQvc_A2Sbr22Ipc_UnknownSubStream)));
        }
    }
}
