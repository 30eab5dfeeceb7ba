using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The AlfaVision plug-in (AlfaVisionPlugin.cs) loaded by the server's plug-in host: its types, and channels made
    // through the registry as the server makes them, on 127.0.0.1:
    // - AV-IPWxxx(2015) (the KENO/WAPA clone): the main stream (DefaultVideoStream, the built Beward RTSP stream
    //   RtspStreamProviderPrimary) asks the RTSP port of a stand-in web camera and plays DevicePluginChannelTests'
    //   stand-in RTSP camera there;
    // - AV-IPWxxx(2014): its Arecont streams (ArecontVideoStream/RtspVideoStream, built as ArecontJpegStream/
    //   ArecontRtspStream, their paths made by MediaPathBuilder) ask a stand-in camera (DLinkPluginTests' web camera) for
    //   its sensor size (and RTSP port), then stream from it.
    [Collection("LogFacade.LogManager")]
    public class AlfaVisionPluginTests
    {
        private static readonly Guid Model2015 = new Guid("C324058A-3410-4F52-ACA0-74E1371F5B78");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void ServersPluginHostRegistersTheAlfaVisionTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("AlfaVision AV-IPWxxx(2015)", types[Model2015].DevTypeBrandName + " " + types[Model2015].DevTypeModelName);
            Assert.Equal("AV-IPWxxx(2014)", types[new Guid("C9571AD3-8930-4C47-BD5B-923DF943FF2C")].DevTypeModelName);
            Assert.Equal("STD, ECO", types[new Guid("3973F786-A514-42B5-8F7C-8DB3378CB299")].DevTypeModelName);
            Assert.Equal("PRO", types[new Guid("01811AB9-127B-4032-A03A-ABA087C82CF0")].DevTypeModelName);
        }

        // An H.264 main stream: the RTSP port asked of /cgi-bin/rtsp_cgi, then /av0_0 played there; its key frame handed on.
        [Fact]
        public void Model2015ChannelStreamsTheCamerasFirstRtspStream()
        {
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var camera = StandInCameras.HttpCamera(path => path.StartsWith("/cgi-bin/rtsp_cgi")
                ? "rtsp_port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n" : "", webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "alfavision", DevTypeId = Model2015, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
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
                Assert.IsType<RtspStreamProviderPrimary>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                camera.Stop();
            }
            lock (rtspRequests)
                Assert.Contains("/av0_0 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }

        private static readonly Guid Model2014 = new Guid("C9571AD3-8930-4C47-BD5B-923DF943FF2C");

        // The camera's /get pages (its 1920x1080 sensor, the RTSP port), any other GET answered by the given stream.
        internal static TcpListener ArecontCamera(List<string> requests, int rtspPort, Action<NetworkStream> stream)
        {
            return DLinkPluginTests.WebCamera(requests, new Dictionary<string, Action<NetworkStream>>
            {
                { "/get?rtspport", DLinkPluginTests.Page("rtspport=" + rtspPort + "\r\n") },
                { "/get?maxsensorwidth", DLinkPluginTests.Page("maxsensorwidth=1920\r\n") },
                { "/get?maxsensorheight", DLinkPluginTests.Page("maxsensorheight=1080\r\n") },
                { "", stream }
            });
        }

        private static NewRawFrameEventArgs FirstFrame(TcpListener camera, VideoStreamFormats format, Type driverType, List<string> requests)
        {
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "alfa", DevTypeId = Model2014, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = format, LiveFrameRate = 12, CompressionLevel = 10 }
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
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames) return frames[0];
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        // JPEG: the path carries no base (only MJPEG and H.264 get one), the full sensor window and the frame rate; the
        // camera's multipart parts, each an image part, come out as the channel's frames.
        [Fact]
        public void Model2014JpegChannelAsksTheSensorsFullWindowAndStreamsTheJpegParts()
        {
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 1, 2, 0xFF, 0xD9 };
            var part = Encoding.ASCII.GetBytes("--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n").Concat(jpeg).Concat(new byte[] { 13, 10 }).ToArray();
            var requests = new List<string>();
            var camera = ArecontCamera(requests, 0, stream =>
            {
                DLinkPluginTests.Text("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=frame\r\n\r\n")(stream);
                for (;; Thread.Sleep(50))
                    stream.Write(part, 0, part.Length);
            });
            var data = FirstFrame(camera, VideoStreamFormats.Jpeg, typeof(ArecontJpegStream), requests).Frame.UndecodedRefData;
            Assert.Equal(jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
            lock (requests) Assert.Matches(@"^GET /?\?res=full&x0=0&y0=0&x1=1920&y1=1080&fps=12 ", requests.First(r => r.Contains("res=")));
        }

        // H.264: the RTSP port the camera names, the path /h264.sdp with the window, the frame rate, the QP of the
        // strongest compression (37) and a session number; the first frame is the camera's key frame.
        [Fact]
        public void Model2014H264ChannelStreamsOnTheCamerasRtspPortWithTheSensorsWindow()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, stapA, requests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            try
            {
                var frame = FirstFrame(ArecontCamera(requests, rtspPort, null), VideoStreamFormats.H264, typeof(ArecontRtspStream), requests);
                Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frame.Frame);
            }
            finally
            {
                rtsp.Stop();
            }
            lock (requests)
                Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:" + rtspPort + @"/h264\.sdp\?res=full&x0=0&y0=0&x1=1920&y1=1080&fps=12&qp=37&ssn=\d+ ",
                    requests.First(r => r.StartsWith("DESCRIBE")));
        }
    }
}
