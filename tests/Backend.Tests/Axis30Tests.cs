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
    // Issues 29-31 (part axis30, session 30): the two Axis H.264 streams moved out of the out Axis_MxxxPxxx_Qxxx_Cam.cs,
    // each in the slot its first-commit plug-in names: an Axis M/P/Q channel's H.264 (AxisDevicePlugin: AxisSoundStream,
    // media.amp read over HTTP) and an Aver discoverable channel's H.264 (MacroscopPlugin9: the RTSP AxisMotionStream,
    // renamed AxisRtspMotionStream), made through the registry as the server makes them, against stand-in cameras on
    // 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Axis30Tests
    {
        // H.264 as the camera sends it over HTTP: SPS, PPS and a key slice, each after a start code, then the next access
        // unit's delimiter (a unit ends where the next start code begins).
        internal static readonly byte[] AnnexB =
        {
            0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80,
            0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20, 0, 0, 0, 1, 0x09, 0xF0
        };

        // The stand-in camera's media.amp answer: the H.264 as one part of a multipart page, as the driver's HTTP part
        // reader takes it (part headers, Content-Length).
        internal static byte[] H264Part(string path)
        {
            if (!path.StartsWith("/axis-media/media.amp"))
                return new byte[0];
            var head = System.Text.Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: video/h264\r\nContent-Length: " + AnnexB.Length + "\r\n\r\n");
            return head.Concat(AnnexB).Concat(System.Text.Encoding.ASCII.GetBytes("\r\n")).ToArray();
        }

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        private static ICameraServiceProvider Channel(Guid type, int port)
        {
            IpDevicesCommon.SystemStarted = true;
            return PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "axis30", DevTypeId = type, Ip = "127.0.0.1:" + port, Login = "root", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
        }

        // Axis M/P/Q, H.264: AxisSoundStream asks the camera's /axis-media/media.amp?videocodec=h264 over HTTP and hands
        // the body on as an H.264 key frame.
        [Fact]
        public void AxisMpqH264ChannelReadsMediaAmpOverHttp()
        {
            var requests = new List<string>();
            var camera = Dev5moTests.HttpCamera(H264Part, requests);
            var cameraService = Channel(new Guid(AxisDevicePlugin.AxisMxxxxDeviceGuid), ((IPEndPoint)camera.LocalEndpoint).Port);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<AxisSoundStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", Copy(requests)));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
            Assert.StartsWith("GET /axis-media/media.amp?videocodec=h264", Copy(requests)[0]);
        }

        // Aver SF1311H-C (discoverable type), H.264: the RTSP port read off param.cgi, media.amp asked over RTSP on it.
        [Fact]
        public void AverDiscoverableH264ChannelPlaysMediaAmpOnTheCamerasRtspPort()
        {
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var camera = Dev5moTests.HttpCamera(path => "root.Network.RTSP.Port=" + rtspPort + "\r\n", webRequests);
            var cameraService = Channel(new Guid(MacroscopPlugin9.DiscoveryDeviceTypeId), ((IPEndPoint)camera.LocalEndpoint).Port);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<AxisRtspMotionStream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                    string.Join("|", Copy(webRequests).Concat(Copy(rtspRequests))));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                camera.Stop();
            }
            Assert.StartsWith("GET /axis-cgi/param.cgi?action=list ", Copy(webRequests)[0]);
            Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:" + rtspPort + @"/axis-media/media\.amp\?videocodec=h264",
                Copy(rtspRequests).First(r => r.StartsWith("DESCRIBE")));
        }

        private static string[] Copy(List<string> requests)
        {
            lock (requests) return requests.ToArray();
        }
    }
}
