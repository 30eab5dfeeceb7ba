using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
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
    // Issue 29: the camera plug-ins of 006's top-level files (digits and A to F), loaded by the server's plug-in host,
    // and a driver of each protocol family streaming from a stand-in camera on 127.0.0.1 through a channel of its type.
    [Collection("LogFacade.LogManager")] // the plug-ins and their drivers log through the host's camera log manager
    public class MideDorPluginsAtoFTests
    {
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

        // A camera's RTSP server on loopback: answers with the SDP and, after PLAY, sends a frame every 50 ms, each of
        // its units (such as H.264's SPS, PPS and slice) an RTP packet interleaved on channel 0, the marker on the last.
        private static TcpListener RtspCamera(string sdp, List<string> requests, params byte[][] units)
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
                        string request;
                        while ((request = ReadRequest(stream)) != null)
                        {
                            lock (requests) requests.Add(request);
                            string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            string answer = head + "Session: 7\r\n\r\n";
                            if (request.StartsWith("DESCRIBE"))
                                answer = head + "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                            else if (request.StartsWith("SETUP"))
                                answer = head + "Session: 7;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                            for (ushort seq = 1; request.StartsWith("PLAY"); Thread.Sleep(50))
                                foreach (var unit in units)
                                {
                                    int length = 12 + unit.Length;
                                    byte marker = (byte)(unit == units.Last() ? 0x80 : 0);
                                    bytes = new byte[] { 0x24, 0, (byte)(length >> 8), (byte)length, 0x80, (byte)(marker | 96), (byte)(seq >> 8), (byte)seq++,
                                        0, 0, 0, 0, 0x11, 0x22, 0x33, 0x44 }.Concat(unit).ToArray();
                                    stream.Write(bytes, 0, bytes.Length);
                                }
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // A camera's MJPEG page on loopback: notes the request and answers with a multipart stream, a JPEG part every
        // 50 ms until the driver hangs up.
        private static TcpListener MjpegCamera(byte[] jpeg, List<string> requests)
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
                        lock (requests) requests.Add(ReadRequest(stream));
                        var head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=frame\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        var part = Encoding.ASCII.GetBytes("--frame\r\nContent-Type: image/jpeg\r\n\r\n").Concat(jpeg).Concat(new byte[] { 13, 10 }).ToArray();
                        for (;; Thread.Sleep(50))
                            stream.Write(part, 0, part.Length);
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // A channel of the type whose main stream (the server's SubStreamA) has the given format, its ports as saved.
        private static ICameraServiceProvider Channel(Guid deviceType, VideoStreamFormats format, Dictionary<int, int> ports, string address = "127.0.0.1", bool ptz = false)
        {
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = deviceType, Ip = address, Login = "admin", Password = "secret", IsPTZ = ptz,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = format },
                ExternalNetworkPorts = ports.ToDictionary(p => p.Key, p => new ExternalNetworkPortInfo(p.Value, true))
            };
            IpDevicesCommon.SystemStarted = true;
            return PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
        }

        // Starts the server's main stream and waits for its first frame from the camera.
        private static NewRawFrameEventArgs FirstMainFrame(ICameraServiceProvider cameraService, out CameraStreamBase driver)
        {
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
            lock (frames) return frames[0];
        }

        [Fact]
        public void ServersPluginHostRegistersTheTypesOfThePlugins()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            var expected = new Dictionary<string, string>
            {
                { "5BB19BCD-223B-4AF9-99D6-DF11F8743598", "NESS Cameras" },
                { "D827694F-8627-4E47-BBC6-CA668BF7A151", "AK Technology AK-series " },
                { "8BA2B67E-0F43-47F8-BE05-73EE9CCB039C", "AXX JASxxx, LIRDxxx, LBFxxx, LBDxxx" },
                { "2B21342C-B656-4CB4-BCE5-12E4DFE5EF62", "Anfrax AFX-IP-xxx xxx (xxx)" },
                { "CF451146-535D-4577-AC8C-4995A824D571", "Avigilon xxx-H3-xxx" },
                { "F6CBC668-8411-41AC-817B-A063CAA79027", "Foscam FI-8909W" },
                { "281A57C5-77B5-49C0-8607-23D06626053E", "CCTV Discover HD-730QPI" },
                { "87F95420-0481-4E24-93E0-79F32A43CC73", "Appro LC (7311, 7317S)" },
                { "221A9FF6-2B80-497F-A04A-60CDF907DA5F", "Appro Speed Dome" },
                { "4031AA1C-A23D-4661-97E2-CCE18FD4CE85", "Alteron Type 1" },
                { "943D9B8D-8788-4863-8A1C-AD9F4B3F1650", "Alteron Type 2" },
                { "823A6734-826F-4C4A-947C-B720137A9830", "Alteron Type 3" },
                { "70D55B5C-EF96-4B78-AC49-961F27D02F13", "BCSEE BP10X-S70E" },
                { "AD42B1E2-346E-45FF-96CF-312857F679CF", "Alert APD-xxxx IPC" },
                { "43BA3BAC-0546-4CFB-A067-41824A2AB02D", "VIDSTAR VSx-xxxxxx" }, // MacroscopPlugin29 (issue 30)
                { "9CB0B0DC-396D-489A-BF01-CCE7FA9AFE61", "Grandstream GXVxxxx" },
                { "9E66BE22-586B-4B30-A478-C5C66823A30A", "Jassun JSI-C,D,DV,DPV,XV-200,300IR" },
                { "4062655A-DB43-4F1D-AAEC-6695966511A5", "Heivision BL-xxxx" },
                { "1E78B09D-AEEF-4443-A834-2DE3659A27F5", "Grundig GCI-K1526T" },
                { "730E8BB9-7B1C-4C19-8AE0-853D93CD1BA6", "Expert ES,ENS-241Z12N" },
                { "90F46A71-9E10-4652-96B6-907B8ACDFCA0", "Shany SNC-series" }, // ShanyPlugin (issue 31), DiscoveryRegistrar
                { "46C6C1E3-E00F-4C84-8E06-44738C79BD93", "Osiris I-BENxx" }, // OsirisPlugin (part dev2), DiscoveryRegistrar
                { "317D484A-05E5-42D2-AD03-C5F14F6D714B", "SOWA K-series" }, // SowaDevicePlugin (issue 31): loaded with an id of its own
                { "848377AF-DD9C-451B-984E-F3BE44C43F40", "SOWA S-series" },
            };
            foreach (var type in expected)
            {
                var info = types[new Guid(type.Key)];
                Assert.Equal(type.Value, info.DevTypeBrandName + " " + info.DevTypeModelName);
            }
        }

        // RTSP: the AK Technology type's AkSubStream asks for /0 for the main stream, on the RTSP port saved with the
        // channel, and hands the camera's H.264 key frame to the server's main stream.
        [Fact]
        public void AkTechnologyChannelStreamsTheRtspCamerasMainStream()
        {
            var keyFrame = Convert.FromBase64String("AAAAAWdCwAraJaEAAAMAAQAAAwAyjxImoAAAAAFozg/IAAABZYiEOiYoAAjHyYoAAl5V14A=");
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;profile-level-id=42c00a\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = RtspCamera(sdp, requests, keyFrame.Skip(4).Take(21).ToArray(),
                keyFrame.Skip(29).Take(4).ToArray(), keyFrame.Skip(36).ToArray());
            var cameraService = Channel(new Guid("D827694F-8627-4E47-BBC6-CA668BF7A151"), VideoStreamFormats.H264,
                new Dictionary<int, int> { { 554, ((IPEndPoint)camera.LocalEndpoint).Port } });
            CameraStreamBase driver = null;
            try
            {
                var frame = FirstMainFrame(cameraService, out driver);
                Assert.Equal("AkSubStream", driver.GetType().Name);
                Assert.Equal(ChannelStreamTypes.SubStreamA, frame.StreamType);
                Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frame.Frame);
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/0 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        // RTSP: the Grandstream type's H.264 driver (StreamWithTrackInfo) asks a single-channel camera for /0 and hands
        // its key frame to the server's main stream.
        [Fact]
        public void GrandstreamChannelStreamsTheRtspCamerasH264()
        {
            var keyFrame = Convert.FromBase64String("AAAAAWdCwAraJaEAAAMAAQAAAwAyjxImoAAAAAFozg/IAAABZYiEOiYoAAjHyYoAAl5V14A=");
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;profile-level-id=42c00a\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = RtspCamera(sdp, requests, keyFrame.Skip(4).Take(21).ToArray(),
                keyFrame.Skip(29).Take(4).ToArray(), keyFrame.Skip(36).ToArray());
            var cameraService = Channel(new Guid("9CB0B0DC-396D-489A-BF01-CCE7FA9AFE61"), VideoStreamFormats.H264,
                new Dictionary<int, int> { { 554, ((IPEndPoint)camera.LocalEndpoint).Port } });
            CameraStreamBase driver = null;
            try
            {
                var frame = FirstMainFrame(cameraService, out driver);
                Assert.IsType<StreamWithTrackInfo>(driver);
                Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frame.Frame);
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/0 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        // RTSP: the Jassun type's driver (VidigiRtspStreamProvider) and the Grundig type's (CameraStreamProvider3) ask the
        // camera's parameter page on its HTTP port for the RTSP port, then ask that port for the main stream's path and hand
        // the key frame to the server's main stream.
        [Theory]
        [InlineData("9E66BE22-586B-4B30-A478-C5C66823A30A", typeof(VidigiRtspStreamProvider), "/cgi-bin/param.cgi?action=list&group=Network.Streaming.RTSP.Port", "/stream.sdp1")]
        [InlineData("1E78B09D-AEEF-4443-A834-2DE3659A27F5", typeof(CameraStreamProvider3), "/cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port", "/h264")]
        public void ChannelAsksTheCameraForItsRtspPortAndStreamsItsMainStream(string type, Type driverType, string portPage, string path)
        {
            var keyFrame = Convert.FromBase64String("AAAAAWdCwAraJaEAAAMAAQAAAwAyjxImoAAAAAFozg/IAAABZYiEOiYoAAjHyYoAAl5V14A=");
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;profile-level-id=42c00a\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = RtspCamera(sdp, requests, keyFrame.Skip(4).Take(21).ToArray(),
                keyFrame.Skip(29).Take(4).ToArray(), keyFrame.Skip(36).ToArray());
            var web = new TcpListener(IPAddress.Loopback, 0);
            web.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = web.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            lock (requests) requests.Add(ReadRequest(stream));
                            var answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\n\r\nroot.Network.Streaming.RTSP.Port=" +
                                ((IPEndPoint)camera.LocalEndpoint).Port + "\r\n");
                            stream.Write(answer, 0, answer.Length);
                        }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            var cameraService = Channel(new Guid(type), VideoStreamFormats.H264,
                new Dictionary<int, int>(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port);
            CameraStreamBase driver = null;
            try
            {
                var frame = FirstMainFrame(cameraService, out driver);
                Assert.IsType(driverType, driver);
                Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frame.Frame);
                lock (requests)
                {
                    Assert.StartsWith("GET " + portPage + " ", requests[0]);
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+" + Regex.Escape(path) + " ", requests.First(r => r.StartsWith("DESCRIBE")));
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
                web.Stop();
            }
        }

        // The Grandstream type's relay stream (AlarmInputStream, the channel's inputs) polls the camera's
        // /goform/device?cmd=get page and raises each relay's state as an input.
        [Fact]
        public void GrandstreamInputStreamPollsTheCamerasRelays()
        {
            var requests = new List<string>();
            var camera = MideDorPartHTests.HttpCamera((line, body) => "channel=1\r\nalarmin.status=1\r\nchannel=2\r\nalarmin.status=0\r\n", requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "io", DevTypeId = new Guid("9CB0B0DC-396D-489A-BF01-CCE7FA9AFE61"),
                Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret", IsIOProcessingOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var events = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
            ((CameraStreamProvider)cameraService).NewRawEvent += (sender, e) =>
            {
                var input = e.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                if (input != null)
                    lock (events) events.Add(input);
            };
            cameraService.StartStream(ChannelStreamTypes.IO);
            var stream = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.IO);
            try
            {
                Assert.IsType<AlarmInputStream>(stream);
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count >= 2; }, 10000));
                lock (events)
                    Assert.Equal(new[] { "2=1", "3=0" }, events.Take(2).Select(e => e.InputNumber + "=" + e.Level).OrderBy(x => x));
                lock (requests) Assert.StartsWith("GET /goform/device?cmd=get ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, stream);
                camera.Stop();
            }
        }

        // HTTP/MJPEG: the Foscam type's FoscamVideoStream reads the camera's /videostream.cgi multipart stream on the
        // channel's address and gives each JPEG part to the server's main stream.
        [Fact]
        public void FoscamChannelStreamsTheHttpCamerasJpegPictures()
        {
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 1, 2, 0xFF, 0xD9 };
            var requests = new List<string>();
            var camera = MjpegCamera(jpeg, requests);
            var cameraService = Channel(new Guid("F6CBC668-8411-41AC-817B-A063CAA79027"), VideoStreamFormats.MJPEG,
                new Dictionary<int, int>(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port);
            CameraStreamBase driver = null;
            try
            {
                var frame = FirstMainFrame(cameraService, out driver);
                Assert.Equal("FoscamVideoStream", driver.GetType().Name);
                Assert.Equal(ChannelStreamTypes.SubStreamA, frame.StreamType);
                var data = frame.Frame.UndecodedRefData;
                Assert.Equal(jpeg, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                lock (requests) Assert.StartsWith("GET /videostream.cgi ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        // Vendor TCP: the CCTV Discover type's CameraStreamProvider6 opens the camera's control and data ports (the
        // channel's saved ports 9000 and 9001), logs in as MideDorConnection does (a request on the control port, the
        // stream's sizes back on the data port, the confirmation), then reads the data port's packets (a 16-byte header
        // with the type and the payload's length) and hands the main stream's MPEG-4 pictures to the server's main stream.
        [Fact]
        public void CctvDiscoverChannelStreamsTheVendorTcpCamerasMainStream()
        {
            var control = new TcpListener(IPAddress.Loopback, 0);
            var data = new TcpListener(IPAddress.Loopback, 0);
            control.Start();
            data.Start();
            var commands = new List<byte[]>();
            new Thread(() =>
            {
                try
                {
                    using (var controlClient = control.AcceptTcpClient())
                    using (var dataClient = data.AcceptTcpClient())
                    {
                        var controlStream = controlClient.GetStream();
                        var dataStream = dataClient.GetStream();
                        for (int n = 0; n < 2; n++)
                        {
                            var command = new byte[12];
                            for (int read = 0; read < 12; )
                                read += controlStream.Read(command, read, 12 - read);
                            lock (commands) commands.Add(command);
                            if (n == 0) // the main stream 640 x 480, the alternative one 320 x 240
                                dataStream.Write(new byte[] { 0, 0, 0, 0, 0x80, 2, 0xE0, 1, 0x40, 1, 0xF0, 0, 0, 0, 0, 0 }, 0, 16);
                        }
                        var vop = new byte[] { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 };
                        var packet = new byte[] { 0x80, 0, 0, 0, (byte)vop.Length, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0 }.Concat(vop).ToArray();
                        for (;; Thread.Sleep(50))
                            dataStream.Write(packet, 0, packet.Length);
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listeners
            }) { IsBackground = true }.Start();
            var cameraService = Channel(new Guid("281A57C5-77B5-49C0-8607-23D06626053E"), VideoStreamFormats.MPEG4,
                new Dictionary<int, int> { { 9000, ((IPEndPoint)control.LocalEndpoint).Port }, { 9001, ((IPEndPoint)data.LocalEndpoint).Port } });
            CameraStreamBase driver = null;
            try
            {
                var frame = FirstMainFrame(cameraService, out driver);
                Assert.Equal("CameraStreamProvider6", driver.GetType().Name);
                Assert.Equal(ChannelStreamTypes.SubStreamA, frame.StreamType);
                Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frame.Frame);
                lock (commands)
                {
                    Assert.Equal(new byte[] { 1, 0, 34, 0, 0, 0, 12, 0, 3, 0, 0, 0 }, commands[0]);
                    Assert.Equal(new byte[] { 1, 0, 2, 0, 0, 0, 12, 0, 1, 0, 0, 0 }, commands[1]);
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                control.Stop();
                data.Stop();
            }
        }

        // PTZ over the camera's web forms: a PTZ channel of the BCSEE type gets the plug-in's FormPtzController from its
        // camera service, which posts each command's code (a move right 2, zoom in 13, stop 0) to /form/PTZSet and a
        // preset's number to /form/presetSet on the channel's address.
        [Fact]
        public void BcseeChannelsPtzPostsTheCamerasFormCommands()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var posts = new List<string>();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var head = ReadRequest(stream);
                            var body = new byte[int.Parse(Regex.Match(head, @"Content-Length: (\d+)", RegexOptions.IgnoreCase).Groups[1].Value)];
                            for (int read = 0; read < body.Length; )
                                read += stream.Read(body, read, body.Length - read);
                            lock (posts) posts.Add(head.Split(' ')[0] + " " + head.Split(' ')[1] + " " + Encoding.ASCII.GetString(body));
                            var answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                            stream.Write(answer, 0, answer.Length);
                        }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            try
            {
                var cameraService = Channel(new Guid("70D55B5C-EF96-4B78-AC49-961F27D02F13"), VideoStreamFormats.H264,
                    new Dictionary<int, int>(), "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, true);
                var ptz = cameraService.GetPtzController();
                Assert.Equal("FormPtzController", ptz.GetType().Name);
                ptz.ContiniousMove(5, 0);
                ptz.ContiniousZoomIn(3);
                ptz.Stop();
                ptz.SetPresetPosition(3);
                lock (posts)
                {
                    Assert.Equal(4, posts.Count);
                    Assert.Matches(@"^POST /form/PTZSet command=2&panSpeed=\d&tiltSpeed=\d&focusSpeed=0&zoomSpeed=0$", posts[0]);
                    Assert.Equal("POST /form/PTZSet command=13&panSpeed=0&tiltSpeed=0&focusSpeed=0&zoomSpeed=0", posts[1]);
                    Assert.Equal("POST /form/PTZSet command=0&panSpeed=0&tiltSpeed=0&focusSpeed=0&zoomSpeed=0", posts[2]);
                    Assert.Equal("POST /form/presetSet flag=4&existFlag=1&presetNum=3", posts[3]);
                }
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
