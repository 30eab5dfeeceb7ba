using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Basic.Device.Analysts.Events;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Axis.Models.Axis_2xxCam.IO;
using Xunit;

namespace Backend.Tests
{
    // The Panasonic plug-in (MacroscopPlugin11) loaded by the server's plug-in host, against stand-in cameras on
    // 127.0.0.1. A Business (BB-/BL-/KX-) channel's MJPEG main stream through its driver PrimaryVideoStream2
    // (MjpegHttpStream: the camera's nph server-push JPEG resource), made through the registry as the server makes it,
    // and its PTZ; the iPro cameras' input stream on 003's HttpStreamProviderBase (the camera's multipart event stream
    // opened with HttpStreamClient, cut by HttpMultipartParser) and their H.264 stream; the WJ series' own alarm
    // outputs (PanasonicWjAlarmSource, apart from the simple provider of the single cameras), which are the
    // terminal-numbered iPro outputs controller; and the WV-TW310's archive over FTP.
    [Collection("LogFacade.LogManager")]
    public class PanasonicPluginTests
    {
        private static readonly Guid Business = new Guid("63081237-1B29-45be-B5E0-DDF569BC3DA0");

        private static readonly byte[] Picture = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x04, 0x4A, 0x46, 0xFF, 0xD9 };

        // The host registers the Panasonic types (the iPro type under its alternative id too); a Business channel's MJPEG
        // main stream asks the camera for /nphMotionJpeg at the stream's resolution, frame rate and quality and hands on each JPEG.
        [Fact]
        public void BusinessChannelStreamsTheCamerasNphMotionJpeg()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var type = registry.DevTypes[Business];
            Assert.Equal("Panasonic Business (BB-xxxxxx, BL-xxxx, KX-xxxxx)", type.DevTypeBrandName + " " + type.DevTypeModelName);
            Assert.Contains(new Guid("3445663F-2027-42DC-A1B5-BF2BF83AF8BB"), registry.DevTypes[new Guid("E276C8AF-82EB-4525-86AF-61DF145D730F")].DeviceAlternativeGuids);

            var part = Encoding.ASCII.GetBytes("--myboundary\r\nContent-Type: image/jpeg\r\nContent-Length: " + Picture.Length + "\r\n\r\n")
                .Concat(Picture).Concat(Encoding.ASCII.GetBytes("\r\n")).ToArray();
            var requests = new List<string>();
            var camera = StandInCameras.Camera(requests, "multipart/x-mixed-replace; boundary=myboundary", part,
                new[] { "GET /nphMotionJpeg?Resolution=320x240&Framerate=5&Quality=Standard HTTP/1.1" });
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "bb-hcm", DevTypeId = Business, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG, VideoResolution = new System.Drawing.Size(320, 240), LiveFrameRate = 5, CompressionLevel = 5 }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<MjpegHttpStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 1; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames)
                    {
                        var data = ((Gardalor.Frames.Video.RawMJPEGFrame)frames[1].Frame).UndecodedRefData;
                        Assert.Equal(Picture, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                    }
                    lock (requests) Assert.Equal("GET /nphMotionJpeg?Resolution=320x240&Framerate=5&Quality=Standard HTTP/1.1", requests[0]);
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

        // The Business type's PTZ controller (PanasonicPtzController, handed over as the service's PTZ) moves to a preset
        // through the camera-control CGI, numbering the presets from 1.
        [Fact]
        public void BusinessChannelsPtzMovesToThePresetThroughTheCameraControlCgi()
        {
            var requests = new List<string>();
            var camera = PtzControllerTests.Camera(requests);
            try
            {
                var conParams = new SecChannel { Id = Guid.NewGuid(), DevTypeId = Business, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret" }.ExtractConnectionParameters();
                var service = (Gardalor.IpDevices.Registration.CameraService)PluginFactory.GetDeviceRegistry().DevTypes[Business].GetCameraService(conParams,
                    new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG } });
                service.PtzController.SetPresetPosition(2);
                lock (requests) Assert.Equal(new[] { "GET /nphControlCamera?Direction=Preset&PresetOperation=Move&Data=3" }, requests.ToArray());
            }
            finally
            {
                camera.Stop();
            }
        }

        // The camera: a request line starting with `text` gets `page`; one starting with `stream` gets a multipart
        // stream of `parts` (each given with its content type), the last one repeated until the client hangs up.
        internal static TcpListener Camera(List<string> requests, string text, string page, string stream, params string[][] parts)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        new Thread(() =>
                        {
                            try
                            {
                                using (client)
                                using (var net = client.GetStream())
                                {
                                    var head = new StringBuilder();
                                    while (!head.ToString().EndsWith("\r\n\r\n"))
                                    {
                                        int b = net.ReadByte();
                                        if (b < 0)
                                            return;
                                        head.Append((char)b);
                                    }
                                    string line = head.ToString().Substring(0, head.ToString().IndexOf("\r\n"));
                                    lock (requests) requests.Add(line);
                                    bool streaming = line.StartsWith("GET " + stream + " ");
                                    string answer = streaming ? "HTTP/1.1 200 OK\r\nContent-Type: multipart/mixed; boundary=boundary\r\n\r\n"
                                        : line.StartsWith("GET " + text + " ") ? "HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + page.Length + "\r\nConnection: close\r\n\r\n" + page
                                        : "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n";
                                    var bytes = Encoding.ASCII.GetBytes(answer);
                                    net.Write(bytes, 0, bytes.Length);
                                    for (int i = 0; streaming; i = Math.Min(i + 1, parts.Length - 1))
                                    {
                                        bytes = Encoding.ASCII.GetBytes("--boundary\r\nContent-Type: " + parts[i][0] + "\r\nContent-Length: " + parts[i][1].Length + "\r\n\r\n" + parts[i][1] + "\r\n");
                                        net.Write(bytes, 0, bytes.Length);
                                        Thread.Sleep(20);
                                    }
                                }
                            }
                            catch (Exception) { } // the stream hung up
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // As the camera server starts a channel's stream of `typeName`: the events it raises until `enough` says so.
        internal static List<RawEvent> Run(string typeName, TcpListener camera, Func<List<RawEvent>, bool> enough, bool cameraMotion = false)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "panasonic-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "admin", cameraMotion, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var stream = (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(typeName, true), conParams,
                new SubStreamParameters(StreamTypes.Main));
            var events = new List<RawEvent>();
            stream.EventReceived += (sender, e) => { lock (events) events.Add(e.Event); };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return enough(events); }, 10000));
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                camera.Stop();
            }
            lock (events) return events.ToList();
        }

        // PanasonicIProDigitalInputProvider (the iPro cameras' input stream): the terminal count from get_capability, then
        // get_io's monitor stream; a terminal going Low is input on, back High off, each reported once on its change.
        [Fact]
        public void PanasonicInputProviderReportsTheTerminalChanges()
        {
            var requests = new List<string>();
            var camera = Camera(requests, "/cgi-bin/get_capability", "video_server.peripheral.io.number=2\r\n", "/cgi-bin/get_io?mode=monitor",
                new[] { "text/plain", "terminal1\tI\tHigh\r\nterminal2\tI\tLow\r\n" },
                new[] { "text/plain", "terminal1\tI\tHigh\r\nterminal2\tI\tHigh\r\n" });
            var levels = Run("PanasonicIProDigitalInputProvider", camera, e => e.OfType<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>().Count() >= 2)
                .OfType<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>().Select(e => e.InputNumber + "=" + e.Level).ToArray();
            Assert.Equal(new[] { "2=1", "2=0" }, levels.Take(2).ToArray());
            lock (requests) Assert.Equal(new[] { "GET /cgi-bin/get_capability HTTP/1.1", "GET /cgi-bin/get_io?mode=monitor HTTP/1.1" }, requests.Take(2).ToArray());
        }

        [Fact]
        public void PanasonicTerminalReplyRaisesInputsThatLeaveTheirLastState()
        {
            var signals = new List<string>();
            var helper = new MideDor.DevCon.Panasonic.Models.IO.PanasonicIPro_IOHelper((index, value) => signals.Add(index + "=" + value), 3);

            // All inputs start inactive; High is inactive, Low active, a missing terminal keeps its state.
            helper.ProcessAlarmInData("terminal1\tI\tLow\r\nterminal2\tI\tHigh\r\n");
            Assert.Equal(new[] { "0=1" }, signals);

            signals.Clear();
            helper.ProcessAlarmInData("terminal1\tI\tHigh\r\nterminal3\tI\tLow\r\n");
            Assert.Equal(new[] { "0=0", "2=1" }, signals);
        }

        private static readonly Guid WjSeries = new Guid("67476926-B8EC-4937-B7A6-B21B56E69D67");

        // The WJ service's outputs read the unit's terminals from /cgi-bin/getdata (ATRMINn,"2": alarm output n) and
        // switch the second output through /cgi-bin/alarm_out naming its terminal 2.
        [Fact]
        public void WjSeriesOutputsNameTheTerminalTheyDrive()
        {
            using (var camera = new HttpAuthenticationTests.RawReplyHttpCamera(line =>
                line.StartsWith("GET /cgi-bin/getdata") ? "ATRMIN1,\"2\"\r\nATRMIN2,\"2\"\r\nATRMIN3,\"3\"\r\n" : "OK"))
            {
                var service = (Gardalor.IpDevices.Registration.CameraService)PluginFactory.GetDeviceRegistry().DevTypes[WjSeries]
                    .GetCameraService(camera.Connection(), new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG } });
                var outputs = service.DigitalOutputsController;
                outputs.Reinitialization();
                outputs.SetOutput(1, 1);

                string[] requests;
                lock (camera.Requests)
                {
                    requests = camera.Requests.ToArray();
                }
                Assert.True(requests.Length == 2, string.Join(" | ", requests));
                Assert.StartsWith("GET /cgi-bin/getdata ", requests[0]);
                Assert.StartsWith("POST /cgi-bin/alarm_out ", requests[1]);
                Assert.EndsWith("alarm_trm=latch&initial=open&alarm_outnum=2", requests[1]);
            }
        }

        private static readonly Guid Tw310 = new Guid("ED1F390C-8041-4786-A6B6-CF0EC2424C94");

        // The Panasonic WV-TW310's archive (MacroscopPlugin11's ArchiveFragmentProvider12, made directly: the plug-in
        // registers the TW310 type only in 32-bit processes, and the tests run in a 64-bit one): the SD mode from
        // /admin/setup_sdcard.html names the folder ("alm" -> ALARM), the drive is the first whose listing holds it, and
        // each file time in a folder of the range is a one-minute fragment, read from the camera's FTP server.
        [Fact]
        public void Tw310ArchiveListsOneMinuteFragmentsFromTheSdCardOverFtp()
        {
            var commands = new List<string>();
            var http = new TcpListener(IPAddress.Loopback, 0);
            var ftp = new TcpListener(IPAddress.Loopback, 0);
            http.Start();
            ftp.Start();
            Serve(http, (reader, writer) =>
            {
                lock (commands) commands.Add(reader.ReadLine());
                while (reader.ReadLine() != "") { }
                writer.Write("HTTP/1.0 200 OK\r\nConnection: close\r\n\r\n<script>var gsSdMode = \"alm_rec\";</script>\r\n");
            });
            Serve(ftp, (reader, writer) => FtpSession(reader, writer, commands));
            try
            {
                var conParams = new SecChannel { Id = Guid.NewGuid(), DevTypeId = Tw310, Ip = "127.0.0.1:" + ((IPEndPoint)http.LocalEndpoint).Port,
                    Login = "admin", Password = "secret" }.ExtractConnectionParameters();
                conParams.ExternalNetworkPortStorage[21] = new ExternalNetworkPortInfo(((IPEndPoint)ftp.LocalEndpoint).Port, true);
                var folder = new DateTime(2026, 6, 1, 10, 15, 0, DateTimeKind.Local);
                var fragments = new ArchiveFragmentProvider12(conParams).GetArchiveFragments(folder.AddHours(-1).ToUniversalTime(), folder.AddHours(1).ToUniversalTime());

                Assert.Equal(new[] { folder.ToUniversalTime(), folder.AddMinutes(1).ToUniversalTime() }, fragments.Select(f => f.StartTime).ToArray());
                Assert.Equal(folder.AddMinutes(2).ToUniversalTime(), fragments[1].EndTime);
                lock (commands)
                {
                    Assert.Equal("GET /admin/setup_sdcard.html HTTP/1.1", commands[0]);
                    Assert.Contains(commands, c => c.StartsWith("LIST") && c.Contains("B:/ALARM/20260601"));
                }
            }
            finally
            {
                http.Stop();
                ftp.Stop();
            }
        }

        // A stand-in SD card: drive A holds nothing, B the ALARM folder with one folder of the day and its two recordings.
        private static void FtpSession(StreamReader reader, StreamWriter writer, List<string> commands)
        {
            TcpListener data = null;
            writer.Write("220 ready\r\n");
            string line, path = "";
            while ((line = reader.ReadLine()) != null)
            {
                lock (commands) commands.Add(line + " " + path);
                string verb = line.Split(' ')[0].ToUpperInvariant();
                string arg = line.Length > verb.Length ? line.Substring(verb.Length + 1) : "";
                if (verb == "USER") writer.Write("331 password\r\n");
                else if (verb == "PASS") writer.Write("230 in\r\n");
                else if (verb == "PWD") writer.Write("257 \"/\"\r\n");
                else if (verb == "CWD") { path = arg; writer.Write("250 ok\r\n"); }
                else if (verb == "QUIT") { writer.Write("221 bye\r\n"); return; }
                else if (verb == "EPSV" || verb == "EPRT") writer.Write("502 no\r\n");
                else if (verb == "PASV")
                {
                    data = new TcpListener(IPAddress.Loopback, 0);
                    data.Start();
                    int port = ((IPEndPoint)data.LocalEndpoint).Port;
                    writer.Write("227 Entering Passive Mode (127,0,0,1," + port / 256 + "," + port % 256 + ")\r\n");
                }
                else if (verb == "NLST" || verb == "LIST")
                {
                    lock (commands) commands[commands.Count - 1] = verb + " " + path + "/" + arg;
                    string where = path + "/" + arg;
                    string listing = verb == "NLST"
                        ? (where.Contains("B:") ? "ALARM\r\nLOG\r\n" : "")
                        : where.Contains("20260601")
                            ? "06-01-26  10:15AM              1048576 0001.mp4\r\n06-01-26  10:16AM              1048576 0002.mp4\r\n06-01-26  10:16AM                  512 0002.idx\r\n"
                            : "06-01-26  10:15AM       <DIR>          20260601\r\n05-01-26  09:00AM       <DIR>          20260501\r\n";
                    writer.Write("150 opening\r\n");
                    using (var client = data.AcceptTcpClient())
                    {
                        var bytes = Encoding.ASCII.GetBytes(listing);
                        client.GetStream().Write(bytes, 0, bytes.Length);
                    }
                    data.Stop();
                    writer.Write("226 done\r\n");
                }
                else writer.Write("200 ok\r\n");
            }
        }

        private static void Serve(TcpListener listener, Action<StreamReader, StreamWriter> session)
        {
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        new Thread(() =>
                        {
                            try
                            {
                                using (client)
                                using (var stream = client.GetStream())
                                using (var reader = new StreamReader(stream, Encoding.ASCII))
                                using (var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true })
                                    session(reader, writer);
                            }
                            catch (Exception) { } // the client hung up
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
        }

        // Panasonic iPro (MacroscopPlugin11), H.264: IProRtspFrameProvider.cs's iPro stream (IProRtspFrameProvider) takes the
        // camera's UID from its web port, publishes it for the channel's sound out, and streams /MediaInput/h264/stream_1
        // on the channel's RTSP port.
        [Fact]
        public void IProChannelStreamsTheMediaInputPathAndPublishesTheCamerasUid()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, stapA, rtspRequests);
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera(path => path.StartsWith("/cgi-bin/getuid") ? "UID=4f2a9c\r\n" : "", webRequests);
            try
            {
                int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
                var channel = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "wv-s1531", DevTypeId = new Guid("E276C8AF-82EB-4525-86AF-61DF145D730F"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(rtspPort, true) } },
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(channel);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<IProRtspFrameProvider>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                    Assert.Equal("4f2a9c", Basic.Deprecated.SharedPlace.SharedPlace<Guid, string>.SafeContainer.GetValue(channel.Id, 0));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (webRequests) Assert.StartsWith("GET /cgi-bin/getuid?FILE=1&vcodec=jpeg ", webRequests[0]);
                lock (rtspRequests) Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/MediaInput/h264/stream_1 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }
    }
}
