using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 29-31 (part arecont27, session 27): the AlfaVision plug-in's AV-IPWxxx(2014) type names the Arecont pair
    // ArecontVideoStream/RtspVideoStream (the out Plugin.cs), joined to the first commit's built ArecontJpegStream/
    // ArecontRtspStream: a channel made through the registry as the server makes it streams from a stand-in camera on
    // 127.0.0.1 (Dev24Tests' multipart camera, DevicePluginChannelTests' RTSP camera).
    [Collection("LogFacade.LogManager")]
    public class Join27ArecontTests
    {
        private static readonly Guid Model2014 = new Guid("C9571AD3-8930-4C47-BD5B-923DF943FF2C");

        private static NewRawFrameEventArgs FirstFrame(TcpListener camera, VideoStreamFormats format, Type driverType, List<string> requests)
        {
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "alfa", DevTypeId = Model2014, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret", MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = format }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType(driverType, driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests));
                lock (frames) return frames[0];
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        // JPEG: the camera's multipart /mjpeg parts, each an image part, come out as the channel's frames.
        [Fact]
        public void Model2014JpegChannelStreamsTheCamerasJpegPartsThroughArecontVideoStream()
        {
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 1, 2, 0xFF, 0xD9 };
            var requests = new List<string>();
            var data = FirstFrame(Dev24Tests.MjpegCgiCamera(jpeg, requests), VideoStreamFormats.Jpeg, typeof(ArecontJpegStream), requests).Frame.UndecodedRefData;
            Assert.Equal(jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
            lock (requests) Assert.StartsWith("GET /mjpeg ", requests[0]);
        }

        // H.264: the RTSP stream on the address's port, its first frame the camera's key frame.
        [Fact]
        public void Model2014H264ChannelStreamsTheCamerasKeyFrameThroughRtspVideoStream()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var requests = new List<string>();
            var frame = FirstFrame(DevicePluginChannelTests.RtspCamera(sdp, stapA, requests), VideoStreamFormats.H264, typeof(ArecontRtspStream), requests);
            Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frame.Frame);
            lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/h264 ", requests.First(r => r.StartsWith("DESCRIBE")));
        }
    }
}
