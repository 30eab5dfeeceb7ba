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
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Acumen plug-in (CameraDevicePlugin2: Ai-ICxx, Ai-IC59, AiP-Y, AiP-A) loaded by the server's plug-in host under
    // its own id; channels made through the registry as the server makes them, each stream played by the type's driver
    // against stand-in cameras on 127.0.0.1. Also the drivers and helpers of 006_MideDor/src those types use, driven
    // directly (RtspH264Stream, H264StreamProvider4 on the built RtspFrameProvider, CameraHttpHelper), against stand-in
    // cameras on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class AcumenPluginTests
    {
        private static readonly Guid AipY = new Guid(CameraDevicePlugin2.AipYDeviceTypeGuid);

        private static readonly Guid AipA = new Guid(CameraDevicePlugin2.AipADeviceTypeGuid);

        private static ICameraServiceProvider Channel(Guid type, int webPort, VideoStreamFormats format)
        {
            IpDevicesCommon.SystemStarted = true;
            return PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "acumen", DevTypeId = type, Ip = "127.0.0.1:" + webPort, Login = "admin", Password = "secret",
                IsCamMDEnabled = true, IsIOProcessingOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = format }
            });
        }

        // The host registers the four Acumen types; an AiP-A MJPEG channel's main stream is JpegStreamProvider: the first
        // JPEG profile of the camera's /getstreaming list, played on http.asp's old_spook_port, the picture handed on.
        [Fact]
        public void AipAChannelPlaysTheFirstJpegProfileOnTheSpookPort()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { "Acumen Ai-IC59", "Acumen Ai-ICxx", "Acumen AiP-(Yxxx, Ixxx)" },
                new[] { CameraDevicePlugin2.Ic59DeviceTypeGuid, CameraDevicePlugin2.IcxxDeviceTypeGuid, CameraDevicePlugin2.AipYDeviceTypeGuid }
                    .Select(id => registry.DevTypes[new Guid(id)]).Select(t => t.DevTypeBrandName + " " + t.DevTypeModelName).ToArray());
            Assert.Equal(new[] { VideoStreamFormats.MJPEG, VideoStreamFormats.H264 }.OrderBy(f => f), registry.RtfrReferences[AipA].Keys.OrderBy(f => f));

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 JPEG/90000\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, new byte[] { 0, 0, 0, 0, 1, 50, 8, 6, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 }, rtspRequests);
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera(path => path.StartsWith("/http.asp")
                ? "var old_spook_port = Number(" + ((IPEndPoint)rtsp.LocalEndpoint).Port + ");\r\n"
                : "profilename=H264720P\r\nprofilename=JPEG480P\r\nprofilename=JPEGCIF\r\n", webRequests);
            try
            {
                var cameraService = Channel(AipA, ((IPEndPoint)web.LocalEndpoint).Port, VideoStreamFormats.MJPEG);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<JpegStreamProvider>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (rtspRequests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/rtspjpeg480p ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                web.Stop();
                rtsp.Stop();
            }
        }

        // The camera's /getalarmmotion: a multipart stream whose every part (text, between "--myboundary" lines) is `part`.
        private static TcpListener AlarmMotionCamera(string part, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var net = client.GetStream())
                    {
                        var head = new StringBuilder();
                        while (!head.ToString().EndsWith("\r\n\r\n"))
                            head.Append((char)net.ReadByte());
                        lock (requests) requests.Add(head.ToString());
                        var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=myboundary\r\n\r\n");
                        net.Write(bytes, 0, bytes.Length);
                        bytes = Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: text/plain\r\nContent-Length: " + part.Length + "\r\n\r\n" + part + "\r\n");
                        while (true)
                        {
                            net.Write(bytes, 0, bytes.Length);
                            Thread.Sleep(50);
                        }
                    }
                }
                catch (Exception) { } // the stream hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // An AiP-Y channel's camera motion detection (DetectionDataProvider) and alarm inputs (AlarmMotionProvider) both
        // read the camera's /getalarmmotion parts: "motion" 1 is motion over the frame, "alarm" 1 input 1 on.
        [Theory]
        [InlineData("MdStream", "alarm=0;motion=1", "DetectionDataProvider")]
        [InlineData("IO", "alarm=1;motion=0", "AlarmMotionProvider")]
        public void AipYAlarmMotionStreamRaisesTheCameraEvent(string slot, string part, string driverName)
        {
            var requests = new List<string>();
            var camera = AlarmMotionCamera(part, requests);
            try
            {
                var cameraService = Channel(AipY, ((IPEndPoint)camera.LocalEndpoint).Port, VideoStreamFormats.H264);
                var events = new List<RawEvent>();
                ((CameraStreamProvider)cameraService).NewRawEvent += (sender, e) => { lock (events) events.Add(e.Event); };
                var streamType = (ChannelStreamTypes)Enum.Parse(typeof(ChannelStreamTypes), slot);
                cameraService.StartStream(streamType);
                var stream = ((CameraStreamProvider)cameraService).GetStream(streamType);
                try
                {
                    Assert.Equal(driverName, stream.GetType().Name);
                    Assert.True(SpinWait.SpinUntil(() =>
                    {
                        lock (events)
                            return events.OfType<Gardalor.IpDevices.Events.MotionDetectedDeviceEvent>().Any()
                                || events.OfType<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>().Any(e => e.InputNumber == 1 && e.Level == 1);
                    }, 10000), string.Join("|", requests.ToArray()));
                    lock (events)
                        Assert.Equal(slot == "IO", events.OfType<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>().Any());
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, stream);
                }
                lock (requests) Assert.StartsWith("GET /getalarmmotion ", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // The Ai-IC types' data-channel drivers: an Ai-ICxx MPEG-4 channel (FrameDecodingCameraStream, built as
        // RawDataCameraStream) and an Ai-IC59 H.264 channel (the built HttpPortDiscoveryStream, as the Ai-ICxx's H.264)
        // learn their ports from ServerInfo.cgi, log in on the data channel and hand on the key frame of the RTSP stream.
        [Theory]
        [InlineData(CameraDevicePlugin2.IcxxDeviceTypeGuid, VideoStreamFormats.Mpeg4, "JPEG", typeof(MideDor.RawDataCameraStream), typeof(Gardalor.Frames.Video.RawMJPEGFrame))]
        [InlineData(CameraDevicePlugin2.Ic59DeviceTypeGuid, VideoStreamFormats.H264, "H264", typeof(MideDor.HttpPortDiscoveryStream), typeof(Gardalor.Frames.Video.RawH264IFrame))]
        public void AiIcChannelStreamsOverTheDataChannelPorts(string type, VideoStreamFormats format, string codec, Type driverType, Type frameType)
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 " + codec + "/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;sprop-parameter-sets=Z0IAHpWg,aM44gA==\r\na=control:trackID=1\r\n";
            var payload = codec == "H264" ? new byte[] { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 }
                : new byte[] { 0xFF, 0xD8, 0xFF, 0xDB, 0x00, 0x04, 0x01, 0x02, 0xFF, 0xD9 };
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, payload, rtspRequests);
            var data = RtspFrameProviderTests.DataChannel();
            var pages = new Dictionary<string, string> { { "/cgi-bin/ServerInfo.cgi", "cam;1;" + ((IPEndPoint)rtsp.LocalEndpoint).Port + ";" + ((IPEndPoint)data.LocalEndpoint).Port } };
            var webRequests = new List<string>();
            var web = StandInCameras.WebCamera(pages, webRequests);
            try
            {
                var cameraService = Channel(new Guid(type), ((IPEndPoint)web.LocalEndpoint).Port, format);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType(driverType, driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames) Assert.IsType(frameType, frames[0].Frame);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                rtsp.Stop();
                data.Stop();
                web.Stop();
            }
        }

        // CameraHttpHelper.TryGetSpookPort (of H264StreamProvider4): asks the camera's http.asp and reads the number
        // between the brackets after old_spook_port.
        [Fact]
        public void CameraHttpHelperReadsTheSpookPortFromHttpAsp()
        {
            var requests = new List<string>();
            var camera = AxisPluginTests.PagesCamera(new Dictionary<string, string>
            {
                { "/http.asp", "var http_port = Number(80);\r\nvar old_spook_port = Number(6002);\r\n" }
            }, requests);
            try
            {
                int port;
                Assert.True(CameraHttpHelper.TryGetSpookPort(new NetworkCredential("admin", "admin"),
                    "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, out port));
                Assert.Equal(6002, port);
                Assert.Contains("GET /http.asp", requests);
            }
            finally { camera.Stop(); }
        }

            private static byte[] Rtp(ushort seq, bool marker, byte[] payload)
        {
            int length = 12 + payload.Length;
            return new byte[] { 0x24, 0, (byte)(length >> 8), (byte)length, 0x80, (byte)((marker ? 0x80 : 0) | 96), (byte)(seq >> 8), (byte)seq,
                0, 0, 0, 0, 0x11, 0x22, 0x33, 0x44 }.Concat(payload).ToArray();
        }

        private static string ReadRequest(Stream stream)
        {
            var bytes = new List<byte>();
            while (bytes.Count < 4 || !bytes.Skip(bytes.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return null;
                bytes.Add((byte)b);
            }
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        // The camera's web page on loopback: http.asp names the port of its RTSP server.
        private static TcpListener SpookPortPage(int rtspPort, List<string> requests)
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
                            var request = ReadRequest(stream);
                            lock (requests) requests.Add(request.Split('\r')[0]);
                            var body = "var old_spook_port = new Number(" + rtspPort + ");\r\n";
                            var answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/html\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
                            stream.Write(answer, 0, answer.Length);
                        }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The camera's RTSP server on loopback: after PLAY it sends H.264 key frames (SPS, PPS, IDR) interleaved.
        private static TcpListener RtspCamera(List<string> requests)
        {
            var sps = new byte[] { 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0 };
            var pps = new byte[] { 0x68, 0xCE, 0x38, 0x80 };
            var idr = new byte[] { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        string request;
                        while ((request = ReadRequest(stream)) != null)
                        {
                            lock (requests) requests.Add(request);
                            string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            string answer = head + "Session: 7\r\n\r\n";
                            if (request.StartsWith("DESCRIBE"))
                            {
                                string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
                                answer = head + "Content-Base: rtsp://127.0.0.1:" + port + "/rtsph264sxga/\r\nContent-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                            }
                            else if (request.StartsWith("SETUP"))
                                answer = head + "Session: 7;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                            for (ushort seq = 1; request.StartsWith("PLAY"); seq += 3)
                            {
                                bytes = Rtp(seq, false, sps).Concat(Rtp((ushort)(seq + 1), false, pps)).Concat(Rtp((ushort)(seq + 2), true, idr)).ToArray();
                                stream.Write(bytes, 0, bytes.Length);
                                Thread.Sleep(50);
                            }
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the listener was stopped
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void RtspH264StreamAsksHttpAspForTheRtspPortAndPushesTheCamerasH264KeyFrame()
        {
            var rtspRequests = new List<string>();
            var pageRequests = new List<string>();
            var rtsp = RtspCamera(rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var page = SpookPortPage(rtspPort, pageRequests);
            int httpPort = ((IPEndPoint)page.LocalEndpoint).Port;
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "midedor-j-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + httpPort, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(554, false) } }, null, null, null, false, false, false);
            var driver = (CameraStreamBase)Activator.CreateInstance(typeof(MideDor.RtspH264Stream), conParams, new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
            var frames = new List<Gardalor.Frames.RawFrame>();
            driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
            driver.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                lock (pageRequests) Assert.StartsWith("GET /http.asp ", pageRequests[0]);
                lock (rtspRequests) Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/rtsph264sxga ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
            }
            finally
            {
                // The live stop runs on a task of its own: the test ends only when the worker has ended.
                LiveStreamStop.Await(driver.StopSessionInternal, driver);
                rtsp.Stop();
                page.Stop();
            }
        }

        private static ConnectionParameters Camera(TcpListener camera)
        {
            // As the camera server starts: the plug-in host gives the drivers their memory manager and log.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "acumen-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // A stand-in HTTP camera: answers each request (one a connection) with the body for its path.
        private static TcpListener HttpCamera(Func<string, string> answer, List<string> requests)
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
                            stream.ReadTimeout = 5000;
                            var head = new StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n"))
                                head.Append((char)stream.ReadByte());
                            var text = head.ToString();
                            lock (requests) requests.Add(text);
                            string reply = answer(text.Split(' ')[1]);
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + reply.Length + "\r\nConnection: close\r\n\r\n" + reply);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                }
                catch (Exception) { } // the listener was stopped
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string H264Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // H264StreamProvider4 (on the built RtspFrameProvider): the main stream takes the first known H.264 profile of the
        // camera's /getstreaming list and the RTSP port from http.asp's old_spook_port, and hands on the key frame.
        [Fact]
        public void H264StreamProvider4StreamsTheFirstKnownProfileOnTheSpookPort()
        {
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(H264Sdp, StapA, rtspRequests);
            var requests = new List<string>();
            var camera = HttpCamera(path => path.StartsWith("/http.asp")
                ? "var old_spook_port = Number(" + ((IPEndPoint)rtsp.LocalEndpoint).Port + ");\r\n"
                : "profilename=MJPEG\r\nprofilename=H264720P\r\nprofilename=H264480P\r\n", requests);
            try
            {
                var driver = new H264StreamProvider4(Camera(camera), new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (rtspRequests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/rtsph264720p ", rtspRequests.Find(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
                rtsp.Stop();
            }
        }
    }
}
