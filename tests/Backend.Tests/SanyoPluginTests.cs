using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using MideDor;
using Xunit;

namespace Backend.Tests
{
    // The Sanyo VCC plug-in (006 MideDor.2.2.cs) loaded by the server's plug-in host; the older type's main and
    // alternative H.264 streams are MjpegStreamProvider7 (its MultipartStreamProvider on the built
    // HttpStreamFrameProvider): a first GET of the camera's root for its cookies, then /liveimg.cgi's server push, read by
    // HeaderedFrameReader2 from a stand-in camera on 127.0.0.1. The RTSP driver of MideDor.2.2's cameras
    // (HttpFrameProvider) and the PTZ controller CgiPtzController8 (on 003's PtzControllerBase) are made directly, as
    // their plug-ins make them, and asked for their job against stand-in cameras on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class SanyoPluginTests
    {
        private static readonly Guid Legacy = new Guid("A43F1B83-5CDE-4641-8626-15CF246B2AD4");

        private static readonly Guid Hd4600 = new Guid("9761BDA2-291C-48A5-89FE-BCCAF5F55018");

        private static readonly byte[] Picture = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x04, 0x4A, 0x46, 0xFF, 0xD9 };

        [Fact]
        public void LegacyTypesMainAndAlternativeStreamsPlayTheCamerasServerPushJpegs()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Sanyo VCC-HDxxxx", registry.DevTypes[Legacy].DevTypeBrandName + " " + registry.DevTypes[Legacy].DevTypeModelName);
            Assert.Equal("VCC-HD-4600P,5600P", registry.DevTypes[Hd4600].DevTypeModelName);
            var part = Encoding.ASCII.GetBytes("--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + Picture.Length + "\r\n\r\n")
                .Concat(Picture).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray();
            var requests = new List<string>();
            const string push = "GET /liveimg.cgi?serverpush=1&jpeg=1&framerate=5 HTTP/1.1";
            var camera = StandInCameras.Camera(requests, "multipart/x-mixed-replace; boundary=frame", part, new[] { "GET / HTTP/1.1", push });
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "sanyo", DevTypeId = Legacy, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret", ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>(),
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main)
                    { StreamFormat = VideoStreamFormats.H264, IsUsingCamFrameRateSetting = false, LiveFrameRate = 5 },
                    UseAlternativeStream = true,
                    AlternativeStreamSettings = new SubStreamParameters(StreamTypes.Extra)
                    { StreamFormat = VideoStreamFormats.H264, IsUsingCamFrameRateSetting = false, LiveFrameRate = 5 }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(chDef);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamB);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.ExtraStream);
                CameraStreamBase main = null;
                try
                {
                    Assert.IsType<MjpegStreamProvider7>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                    lock (requests) Assert.Equal(new[] { "GET / HTTP/1.1", push }, requests.Take(2).ToArray());
                    // The main stream, which the server starts as SubStreamA, is the drivers' Primary.
                    cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                    main = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                    Assert.IsType<MjpegStreamProvider7>(main);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Exists(f => f.StreamType == ChannelStreamTypes.SubStreamA); }, 10000));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver, main);
                }
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamB, frames[0].StreamType);
                    var data = ((RawMJPEGFrame)frames[0].Frame).UndecodedRefData;
                    Assert.Equal(Picture, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // The older type's MJPEG stream is H264StreamProvider5 (on the built RtspFrameProvider): the RTSP port and, for
        // the alternative stream, its second stream's path taken from the camera's /cgi-bin/net.cgi page.
        [Fact]
        public void LegacyTypesRtspStreamTakesItsPortAndSecondStreamFromTheNetworkPage()
        {
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, stapA, rtspRequests);
            var requests = new List<string>();
            var camera = PageCamera("<INPUT type=\"text\" name=\"rtsp_port\" value=\"" + ((IPEndPoint)rtsp.LocalEndpoint).Port +
                "\">\r\n<OPTION>stream 2</OPTION>\r\n", requests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "sanyo", DevTypeId = Legacy, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret", ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>(),
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG },
                    UseAlternativeStream = true,
                    AlternativeStreamSettings = new SubStreamParameters(StreamTypes.Extra) { StreamFormat = VideoStreamFormats.MJPEG }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamB);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.ExtraStream);
                try
                {
                    Assert.IsType<H264StreamProvider5>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (frames) Assert.IsAssignableFrom<RawH264Frame>(frames[0].Frame);
                lock (requests) Assert.StartsWith("GET /cgi-bin/net.cgi ", requests[0]);
                lock (rtspRequests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/VideoInput/1/h264/2 ", rtspRequests.Find(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
                rtsp.Stop();
            }
        }

        // A stand-in camera's web server: every request gets the page, whole, and the connection closed.
        private static TcpListener PageCamera(string page, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var reader = new StreamReader(stream, Encoding.ASCII);
                            lock (requests) requests.Add(reader.ReadLine());
                            while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                            var body = Encoding.ASCII.GetBytes(page);
                            var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                            stream.Write(head, 0, head.Length);
                            stream.Write(body, 0, body.Length);
                        }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // HttpFrameProvider (MideDorStreamProvider.cs, the RTSP stream of MideDor.2.2's cameras): the RTSP port and the
        // stream's path read from the camera's /cgi-bin/net.cgi page before it connects.
        [Fact]
        public void HttpFrameProviderTakesThePortAndPathFromTheCamerasNetworkPage()
        {
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, stapA, rtspRequests);
            var requests = new List<string>();
            var camera = HanwhaPluginTests.HttpCamera(path => "<input name=\"rtsp_port\" value=\"" + ((IPEndPoint)rtsp.LocalEndpoint).Port +
                "\"><input name=\"/VideoInput/11\" value=\"live/main\">", requests);
            try
            {
                var driver = new HttpFrameProvider(HanwhaPluginTests.Camera(camera), new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests) Assert.StartsWith("GET /cgi-bin/net.cgi ", requests[0]);
                lock (rtspRequests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/live/main ", rtspRequests.Find(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
                rtsp.Stop();
            }
        }

        // CgiPtzController8: Stop ends the last continuous action only: after a zoom it sends the stop-zoom code 11.
        [Fact]
        public void CgiPtzController8StopEndsTheLastZoom()
        {
            var requests = new List<string>();
            var camera = EverFocusPluginTests.Camera(requests);
            try
            {
                var ptz = new CgiPtzController8(EverFocusPluginTests.Address(camera), "admin", "admin");
                ptz.ContiniousZoomOut(40);
                ptz.Stop();
                lock (requests) Assert.Equal(new[]
                {
                    "GET /cgi-bin/opecmd.cgi?ope=51&cmd=10", "GET /cgi-bin/opecmd.cgi?ope=51&cmd=11"
                }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }
    }
}
