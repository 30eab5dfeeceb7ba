using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using CameraStreaming;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.CNB.Basic.Parser;
using Xunit;

namespace Backend.Tests
{
    // The Vivotek plug-in (VivotekPlugin) loaded by the server's plug-in host, its types' drivers (the plug-in's own
    // and the RTSP driver bases it names) made through the registry as the server makes them: the SD/IP/FD type's main
    // stream (the plug-in's VivotekCamH264StreamHQChunkJpeg = VivotekRtspSubStream, on the built VivotekRtpFramePlayer),
    // the PT-71xx, IP-8332 and IZ-7151 streams, the PTZ controller, the digital I/O controller and the archive, against
    // stand-ins on 127.0.0.1 (web cameras, DevicePluginChannelTests' stand-in RTSP camera).
    [Collection("LogFacade.LogManager")]
    public class VivotekPluginTests
    {
        private static ICameraServiceProvider Channel(Guid type, int webPort, VideoStreamFormats format)
        {
            IpDevicesCommon.SystemStarted = true;
            return PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "vivotek", DevTypeId = type, Ip = "127.0.0.1:" + webPort, Login = "root", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = format }
            });
        }

        private static List<NewRawFrameEventArgs> Play(ICameraServiceProvider cameraService, Action<object> check, string log)
        {
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                check(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), log);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
            }
            return frames;
        }

        // PT-71xx, MPEG-4: SysInfoCameraSubStream reads the RTSP access name and port off the camera's sysinfo.cgi and plays
        // that path on that port.
        [Fact]
        public void Pt71xxPlaysTheAccessNameSysInfoGivesOnItsRtspPort()
        {
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Mpeg4Sdp, Vop, rtspRequests);
            var web = StandInCameras.HttpCamera(path => path == "/cgi-bin/sysinfo.cgi"
                ? "RTSPAccessName=live.sdp\r\nRTSPPort=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n" : "", webRequests);
            try
            {
                var frames = Play(Channel(new Guid("A7F7EE66-0C22-4eb3-89ED-362DC8A4CBC8"), ((IPEndPoint)web.LocalEndpoint).Port,
                    VideoStreamFormats.MPEG4), driver => Assert.IsType<SysInfoCameraSubStream>(driver), "no frame");
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frames[0].Frame);
                lock (rtspRequests) Assert.Contains("/live.sdp ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // IP-8332, MPEG-4: rtpDefs' Mpeg4RtspStreamProvider asks the operator's getparam.cgi for the RTSP port, the stream's
        // codec (MPEG-4 only) and its RTSP access name, and plays that path on that port.
        [Fact]
        public void Ip8332PlaysTheMpeg4StreamsRtspAccessNameOnTheRtspPort()
        {
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Mpeg4Sdp, Vop, rtspRequests);
            var web = StandInCameras.HttpCamera(path => path.EndsWith("?network_rtsp_port") ? "network_rtsp_port='" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "'"
                : path.EndsWith("?videoin_c0_s0_codectype") ? "videoin_c0_s0_codectype='mpeg4'"
                : path.EndsWith("?network_rtsp_s0_accessname") ? "network_rtsp_s0_accessname='live.sdp'" : "", webRequests);
            try
            {
                var frames = Play(Channel(new Guid("684CE13E-3FB4-4F77-8093-60DE47B6D235"), ((IPEndPoint)web.LocalEndpoint).Port,
                    VideoStreamFormats.MPEG4), driver => Assert.IsType<Mpeg4RtspStreamProvider>(driver), "no frame");
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frames[0].Frame);
                lock (rtspRequests) Assert.Contains("/live.sdp ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // IZ-7151, MJPEG: VivotekMjpegSubStream asks the viewer's getparam.cgi for the codecs and HTTP access names, takes
        // the first MJPEG stream's and hands on the JPEG parts of that page.
        [Fact]
        public void Iz7151StreamsTheJpegPartsOfTheFirstMjpegAccessName()
        {
            var webRequests = new List<string>();
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 1, 2, 0xFF, 0xD9 };
            var part = Encoding.ASCII.GetBytes("--b\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n");
            var page = part.Concat(jpeg).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray();
            var web = StandInCameras.HttpCamera(path => path.StartsWith("/cgi-bin/viewer/getparam.cgi")
                ? Encoding.ASCII.GetBytes("videoin_c0_s0_codectype='h264'\r\nvideoin_c0_s1_codectype='mjpeg'\r\n" +
                    "network_http_s0_accessname='video0.mjpg'\r\nnetwork_http_s1_accessname='video1.mjpg'\r\n")
                : page.Concat(page).ToArray(), webRequests);
            try
            {
                var frames = Play(Channel(new Guid("74930E46-7A9B-4e32-B1F8-2BA8C3EA7D7F"), ((IPEndPoint)web.LocalEndpoint).Port,
                    VideoStreamFormats.MJPEG), driver => Assert.IsType<VivotekMjpegSubStream>(driver), string.Join("|", webRequests));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0].Frame);
                lock (webRequests)
                {
                    Assert.StartsWith("GET /cgi-bin/viewer/getparam.cgi?videoin&network_http HTTP/1.1", webRequests[0]);
                    Assert.StartsWith("GET /video1.mjpg HTTP/1.1", webRequests[1]);
                }
            }
            finally
            {
                web.Stop();
            }
        }

        private static readonly byte[] Vop = { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 };

        // The config a camera's SDP carries: the visual object sequence, visual object, video object and its layer (the
        // IP-8332's MPEG-4 parser starts frames only after all of them).
        private const string Mpeg4Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001B001000001B509000001000000012000845D4C28;\r\na=control:trackID=1\r\n";

        // A camera's web server on loopback: records each request line and answers every request with the given body.
        internal static TcpListener HttpCamera(string body, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            client.ReceiveTimeout = 10000;
                            var request = new byte[4096];
                            int read = stream.Read(request, 0, request.Length);
                            lock (requests) requests.Add(Encoding.ASCII.GetString(request, 0, read).Split('\r')[0]);
                            var answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
                            stream.Write(answer, 0, answer.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // Gardalor/IpDevices/IO/VivotekDigitalIoController (VerintDevicePlugin's IoController): an output is switched
        // through /cgi-bin/dido/setdo.cgi?doN=V and the states are read from getdo.cgi's doN=V lines.
        [Fact]
        public void VivotekDigitalIoControllerSwitchesAnOutputAndReadsTheOutputsStates()
        {
            var requests = new List<string>();
            var camera = HttpCamera("do0=0\r\ndo1=1\r\n", requests);
            try
            {
                var device = new Gardalor.IpDevices.IO.VivotekDigitalIoController(EverFocusPluginTests.Params(camera));
                device.SetOutput(1, 1);
                var states = device.GetOutputsStates();
                lock (requests)
                {
                    Assert.StartsWith("GET /cgi-bin/dido/setdo.cgi?do1=1 HTTP", requests[0]);
                    Assert.StartsWith("GET /cgi-bin/dido/getdo.cgi HTTP", requests[requests.Count - 1]);
                }
                Assert.Equal(new[] { "0:0", "1:1" }, states.Select(p => p.Index + ":" + p.Value).ToArray());
            }
            finally
            {
                camera.Stop();
            }
        }

        private static readonly Guid Fd = new Guid("48B914FC-5EAE-4904-818B-6DC20906979A");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // The host registers the six Vivotek types; an SD/IP/FD channel reads the RTSP port and the first stream's access
        // name off the camera's getparam.cgi, plays that path on that port and hands on the key frame.
        [Fact]
        public void VivotekChannelPlaysTheStreamTheCameraNamesOnItsRtspPort()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("VIVOTEK SD,IP,FD,CC,FE,VS,IB,IT,MS", registry.DevTypes[Fd].DevTypeBrandName + " " + registry.DevTypes[Fd].DevTypeModelName);
            Assert.Equal("VIVOTEK IP-8332", registry.DevTypes[new Guid("684CE13E-3FB4-4F77-8093-60DE47B6D235")].DevTypeBrandName + " " +
                registry.DevTypes[new Guid("684CE13E-3FB4-4F77-8093-60DE47B6D235")].DevTypeModelName);

            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var web = StandInCameras.HttpCamera(path => path.Contains("network_rtsp_port") ? "network_rtsp_port='" + rtspPort + "'\r\n"
                : path.Contains("network_rtsp_s0_accessname") ? "network_rtsp_s0_accessname='live.sdp'\r\n" : "", webRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "vivotek", DevTypeId = Fd, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "root", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<VivotekRtspSubStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (webRequests) Assert.Contains(webRequests, r => r.StartsWith("GET /cgi-bin/admin/getparam.cgi?network_rtsp_port "));
                lock (rtspRequests) Assert.Contains("/live.sdp ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // The IP-8332 type's SetDeviceParameters hands an H.264 stream's settings to its RTSP driver, which writes the
        // chosen resolution and frame rate of the camera's stream (s1 for the extra stream) through setparam.cgi.
        [Fact]
        public void Ip8332WritesTheExtraH264StreamsResolutionAndFrameRate()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera(path => "", webRequests);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty,
                    false, false, false, false, "root", "secret", false, false, false, false,
                    new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var subParams = new SubStreamParameters(StreamTypes.Extra)
                {
                    StreamFormat = VideoStreamFormats.H264, VideoResolution = new System.Drawing.Size(1280, 720), LiveFrameRate = 15,
                    IsUsingCamCompressionSetting = true
                };
                Assert.True(registry.DevTypes[new Guid("684CE13E-3FB4-4F77-8093-60DE47B6D235")].SetDeviceParameters(conParams, subParams));
                lock (webRequests)
                    Assert.Equal(new[] { "GET /cgi-bin/operator/setparam.cgi?videoin_c0_s1_resolution=1280x720 HTTP/1.1",
                        "GET /cgi-bin/operator/setparam.cgi?videoin_c0_s1_h264_maxframe=15 HTTP/1.1" },
                        webRequests.Select(r => r.Split('\r')[0]));
            }
            finally
            {
                web.Stop();
            }
        }


        [Fact]
        public void VivotekPtzControllerInElectronicModeSendsTheScaledMoveAndItsStopToBothStreams()
        {
            var requests = new List<string>();
            int port;
            var listener = AxisPluginTests.CgiCamera(requests, line => line.Contains("capability_eptz")
                ? "capability_eptz='1'\r\n"
                : line.Contains("resolution") ? "videoin_c0_s0_resolution='1280x720'\r\n" : "OK\r\n", out port);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false,
                    new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var ptz = new MideDor.VivotekPtzController(conParams);

                ptz.Reinitialization();
                ptz.ContiniousMove(100, 0);
                ptz.Stop();

                Assert.True(ptz.GetCapabilities().AreaZoomSupports);
                lock (requests)
                    Assert.Equal(new[]
                    {
                        "/cgi-bin/viewer/getparam.cgi?capability_eptz",
                        "/cgi-bin/viewer/getparam.cgi?videoin_c0_s0_resolution",
                        "/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&vx=70&vy=1&vs=7",
                        "/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=1&vx=70&vy=1&vs=7",
                        "/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&vx=0&vy=0&vs=0",
                        "/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=1&vx=0&vy=0&vs=0",
                    }, requests);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void VivotekSliceListGivesArchiveFragmentsInUtcAndAnOpenSliceEndsNow()
        {
            string reply = "<stormgr><root>" +
                "<slices><sliceStart>2026-12-01T10:00:00.250Z</sliceStart><sliceEnd>2026-12-01T10:05:00.000Z</sliceEnd></slices>" +
                "<slices><sliceStart>2026-12-01T11:00:00.000Z</sliceStart><sliceEnd></sliceEnd></slices>" +
                "</root></stormgr>";
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(MideDor.DevCon.Vivotek.Models.VivotekCam.Archive.Model.VivotekArchiveStorage));
            var storage = (MideDor.DevCon.Vivotek.Models.VivotekCam.Archive.Model.VivotekArchiveStorage)serializer.Deserialize(new StringReader(reply));
            var fragments = storage.ArchiveFragments.Select(f => f.ToArchiveFragment()).ToList();

            Assert.Equal(2, fragments.Count);
            Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0, 250, DateTimeKind.Utc), fragments[0].StartTime);
            Assert.Equal(TimeSpan.FromSeconds(299.75), fragments[0].Duration);
            Assert.Equal(new DateTime(2026, 12, 1, 11, 0, 0, DateTimeKind.Utc), fragments[1].StartTime);
            Assert.True((DateTime.UtcNow - fragments[1].EndTime).Duration() < TimeSpan.FromMinutes(1));
            Assert.Equal("2026-12-01T10:00:00.250Z", storage.ArchiveFragments[0].StartTimeString);
        }

        // The Vivotek IP-8332's MPEG-4 stream, Mpeg4RtspStreamProvider, on its own RtspFrameProviderBase3 and Vivotek RTSP
        // client RtspReceiver3: with the camera's motion detection on, the motion areas come in the RTP header extension
        // of profile 21122 on the video channel and are raised, scaled by the stream's resolution, while the video plays.
        [Fact]
        public void Ip8332RaisesTheMotionAreasOfTheVideoPacketsExtension()
        {
            const string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001B001000001B509000001000000012000845D4C28;\r\na=control:trackID=1\r\n";
            // Extension: 4 bytes (content type, length), the 20-byte frame header with one item, then one motion area of
            // kind 1 at x 100, y 0, 200 wide, 100 high.
            var extension = new byte[32];
            extension[3] = 28;
            extension[23] = 1;
            new byte[] { 0xC0, 0x0C, 0x80, 0x01, 0x90, 50, 0 }.CopyTo(extension, 24);
            var rtp = new byte[] { 0x90, 0x80 | 96, 0, 0, 0, 0, 0, 0, 0x11, 0x22, 0x33, 0x44, 0x52, 0x82, 0, 8 }
                .Concat(extension).Concat(new byte[] { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 }).ToArray();
            var rtspRequests = new List<string>();
            var rtsp = new TcpListener(IPAddress.Loopback, 0);
            rtsp.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = rtsp.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        while (true)
                        {
                            string request = "", line;
                            while ((line = reader.ReadLine()) != null && line.Length > 0)
                                request += line + "\r\n";
                            if (line == null)
                                return;
                            lock (rtspRequests) rtspRequests.Add(request);
                            string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            string answer = request.StartsWith("DESCRIBE") ? head + "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp
                                : request.StartsWith("SETUP") ? head + "Session: 7\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n" : head + "Session: 7\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                            for (int seq = 1; request.StartsWith("PLAY"); seq++)
                            {
                                rtp[3] = (byte)seq;
                                bytes = new byte[] { 0x24, 0, 0, (byte)rtp.Length }.Concat(rtp).ToArray();
                                stream.Write(bytes, 0, bytes.Length);
                                Thread.Sleep(50);
                            }
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera(path => path.EndsWith("?network_rtsp_port") ? "network_rtsp_port='" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "'"
                : path.EndsWith("?videoin_c0_s0_codectype") ? "videoin_c0_s0_codectype='mpeg4'"
                : path.EndsWith("?videoin_c0_s0_resolution") ? "videoin_c0_s0_resolution='640x480'"
                : path.EndsWith("?network_rtsp_s0_accessname") ? "network_rtsp_s0_accessname='live.sdp'" : "", webRequests);
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "root", "secret", true, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(),
                null, null, null, false, false, false);
            try
            {
                var service = (Gardalor.IpDevices.Registration.CameraService)PluginFactory.GetDeviceRegistry().DevTypes[new Guid("684CE13E-3FB4-4F77-8093-60DE47B6D235")]
                    .GetCameraService(conParams, new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 } });
                IpDevicesCommon.SystemStarted = true;
                var stream = service.CreateStream(service.SubStreamTypes[ChannelStreamTypes.Primary], ChannelStreamTypes.Primary);
                Assert.IsType<Mpeg4RtspStreamProvider>(stream);
                var frames = new List<Gardalor.Frames.RawFrame>();
                var motion = new List<System.Windows.Rect[]>();
                stream.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                stream.EventReceived += (sender, e) =>
                {
                    var detected = e.Event as Gardalor.IpDevices.Events.MotionDetectedDeviceEvent;
                    if (detected != null) lock (motion) motion.Add(detected.Rects);
                };
                stream.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) lock (motion) return frames.Count > 0 && motion.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                }
                finally
                {
                    LiveStreamStop.Await(stream.StopSessionInternal, stream);
                }
                lock (motion) Assert.Equal(new System.Windows.Rect(100 / 640.0, 0, 200 / 640.0, 100 / 480.0), Assert.Single(motion[0]));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frames[0]);
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // A stand-in RTSP camera: answers DESCRIBE with the SDP, SETUP with interleaved channel 0, then after PLAY sends
        // the given RTP packet (interleaved, its sequence number counting up) until the client hangs up.
        internal static TcpListener RtspCamera(string sdp, byte[] rtp, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        while (true)
                        {
                            var head = new StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n"))
                            {
                                int b = stream.ReadByte();
                                if (b < 0)
                                    return;
                                head.Append((char)b);
                            }
                            string request = head.ToString();
                            lock (requests) requests.Add(request);
                            string cseq = "RTSP/1.0 200 OK\r\nCSeq: " + System.Text.RegularExpressions.Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            string answer = request.StartsWith("DESCRIBE") ? cseq + "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp
                                : request.StartsWith("SETUP") ? cseq + "Session: 7;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n"
                                : cseq + "Session: 7\r\n\r\n";
                            DLinkPluginTests.Text(answer)(stream);
                            for (ushort seq = 1; request.StartsWith("PLAY"); seq++)
                            {
                                rtp[2] = (byte)(seq >> 8);
                                rtp[3] = (byte)seq;
                                var bytes = new byte[] { 0x24, 0, (byte)(rtp.Length >> 8), (byte)rtp.Length }.Concat(rtp).ToArray();
                                stream.Write(bytes, 0, bytes.Length);
                                Thread.Sleep(50);
                            }
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // VivotekArchiveStream (the Vivotek types' archive): the recordings of lsctrlrec.cgi, then RTSP on the camera's 554
        // at /mod.sdp with the UTC start and end, a PLAY with Range and Speed; each frame takes the camera clock its RTP
        // header extension carries (19 bytes in: flags, then seconds since 1970 and milliseconds, big-endian).
        [Fact]
        public void VivotekArchivePlaysModSdpAndStampsFramesWithTheExtensionClock()
        {
            var asked = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            var clock = asked.AddSeconds(5).AddMilliseconds(250);
            var rtp = new byte[12 + 32 + StapA.Length];
            rtp[0] = 0x90; // version 2, header extension
            rtp[1] = 0x80 | 96;
            rtp[14] = 0; rtp[15] = 7; // 7 words of extension data
            uint seconds = (uint)(clock - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)seconds)).CopyTo(rtp, 12 + 21);
            rtp[12 + 25] = 250 >> 8; rtp[12 + 26] = 250 & 0xFF;
            StapA.CopyTo(rtp, 44);
            var rtspRequests = new List<string>();
            var rtsp = RtspCamera(Sdp, rtp, rtspRequests);
            var webRequests = new List<string>();
            var web = DLinkPluginTests.WebCamera(webRequests, new Dictionary<string, Action<NetworkStream>>
            {
                { "/cgi-bin/admin/lsctrlrec.cgi?cmd=getSlices", DLinkPluginTests.Page("<stormgr><root><slices><sliceStart>2026-01-01T11:00:00.000Z</sliceStart>" +
                    "<sliceEnd>2026-01-01T13:00:00.000Z</sliceEnd></slices></root></stormgr>") }
            });
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid(VivotekPlugin.GuidSdIpFdSeries), Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "root", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                var cameraService = (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
                var ports = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } };
                var conParams = new ConnectionParameters(chDef.Id, chDef.Ip, 1, Guid.Empty, false, false, false, false,
                    "root", "secret", false, false, false, false, ports, null, null, null, false, false, false);
                IpDevicesCommon.SystemStarted = true;
                var driver = (CameraStreamBase)Activator.CreateInstance(cameraService.StreamClasses[ChannelStreamTypes.PrimaryArchive], conParams,
                    new ArchiveSubStreamParameters(asked, DvrSearchMode.Exact, true, 1.0));
                Assert.Equal("VivotekArchiveStream", driver.GetType().Name);
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames)
                    {
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                        Assert.Equal(clock, frames[0].TimeStamp);
                    }
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (rtspRequests)
                {
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/mod\.sdp\?stime=20260101_120000\.000&etime=20260101_130000\.000 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                    string play = rtspRequests.First(r => r.StartsWith("PLAY"));
                    Assert.Contains("\r\nRange: clock=20260101T120000", play);
                    Assert.Contains("\r\nSpeed: 1\r\n", play);
                    Assert.Contains("\r\nUser-Agent: RTPExPlayer\r\n", play);
                }
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }
    }
}
