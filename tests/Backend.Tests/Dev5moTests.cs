using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Frames;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices 3 (issue 30), part dev5mo (session 10): the 006 drivers of files M to O brought in this round, each asked
    // for its job against a stand-in camera on 127.0.0.1 (their plug-ins are still out, so the drivers are made as
    // their plug-ins make them).
    [Collection("LogFacade.LogManager")] // the drivers log through the host's log manager
    public class Dev5moTests
    {
        private static ConnectionParameters Camera(TcpListener camera, Dictionary<int, ExternalNetworkPortInfo> ports = null)
        {
            // As the camera server starts: the plug-in host gives the drivers their memory manager and log.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dev5mo-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            // A camera whose ports are all named apart is addressed by its host alone.
            string address = ports == null ? "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port : "127.0.0.1";
            return new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, ports ?? new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // A stand-in HTTP camera: answers each request (head and body, one a connection) with the body for its path.
        internal static TcpListener HttpCamera(Func<string, byte[]> answer, List<string> requests)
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
                            int at = text.IndexOf("Content-Length:", StringComparison.OrdinalIgnoreCase);
                            if (at >= 0)
                            {
                                int length = int.Parse(text.Substring(at + 15, text.IndexOf('\r', at) - at - 15).Trim());
                                var body = new byte[length];
                                for (int read = 0; read < length;)
                                    read += stream.Read(body, read, length - read);
                                text += Encoding.UTF8.GetString(body);
                            }
                            lock (requests) requests.Add(text);
                            byte[] reply = answer(text.Split(' ')[1]);
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + reply.Length + "\r\nConnection: close\r\n\r\n");
                            stream.Write(bytes, 0, bytes.Length);
                            stream.Write(reply, 0, reply.Length);
                        }
                }
                catch (Exception) { } // the listener was stopped
            }) { IsBackground = true }.Start();
            return listener;
        }

        internal static TcpListener HttpCamera(Func<string, string> answer, List<string> requests)
        {
            return HttpCamera(path => Encoding.ASCII.GetBytes(answer(path)), requests);
        }

        private static string Last(List<string> requests)
        {
            lock (requests) return requests[requests.Count - 1];
        }

        // MobotixPtzController (made by MobotixPlugin.2): sixteen views, a view loaded as 1-based, moves and zooms as
        // relative clicks on /control/click.cgi with the camera's login.
        [Fact]
        public void MobotixPtzControllerLoadsViewsAndMovesByClicks()
        {
            var requests = new List<string>();
            var camera = HttpCamera(path => "OK", requests);
            try
            {
                var ptz = new MobotixPtzController(Camera(camera));
                ptz.Reinitialization();
                Assert.Equal(16, ptz.GetPresetsNames().Length);
                ptz.SetPresetPosition(0);
                Assert.StartsWith("GET /control/click.cgi?loadview=1 ", Last(requests));
                Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")), Last(requests));
                ptz.ContiniousMove(5, -3);
                Assert.StartsWith("GET /control/click.cgi?moverel&x=5&y=-3 ", Last(requests));
                ptz.ContiniousZoomOut(4);
                Assert.StartsWith("GET /control/click.cgi?zoomrel=-4 ", Last(requests));
                ptz.ContiniousZoomOut(0);
                Assert.StartsWith("GET /control/click.cgi?zoomrel=0 ", Last(requests));
            }
            finally
            {
                camera.Stop();
            }
        }

        // NvcPtzController: the camera's ptzid read from the ptzinfo query names the device in every ptz2.fcgi command;
        // zoom out is the zoom command with the speed negated.
        [Fact]
        public void NvcPtzControllerSendsCommandsForTheCamerasPtzId()
        {
            var requests = new List<string>();
            var camera = HttpCamera(path => path.Contains("query=ptzinfo") ? "ptzid=7\r\n" : "OK", requests);
            try
            {
                var ptz = new NvcPtzController(Camera(camera));
                ptz.Reinitialization();
                Assert.StartsWith("GET /nvc-cgi/ptz/ptz2.fcgi?query=ptzinfo ", Last(requests));
                Assert.True(ptz.GetCapabilities().ContiniousZoomSupports);
                ptz.ContiniousZoomOut(3);
                Assert.StartsWith("POST /nvc-cgi/ptz/ptz2.fcgi ", Last(requests));
                Assert.EndsWith("ptzid=7&czoommove=-3", Last(requests));
                ptz.Stop();
                Assert.EndsWith("ptzid=7&cpantiltzoommove=0,0,0", Last(requests));
            }
            finally
            {
                camera.Stop();
            }
        }

        // BvtProtocolClient (the BVT cameras' control link on their port 6000, used by the BVT live stream and alarm
        // plug-ins): the login's user id goes into the talk request; a reply without a user id refuses the login.
        [Theory]
        [InlineData("BVT/1.0 200 OK\r\nuserid: 42\r\ncseq: 1\r\n", true)]
        [InlineData("BVT/1.0 401 Unauthorized\r\ncseq: 1\r\n\r\n\r\n\r\n", false)]
        public void BvtProtocolClientLogsInAndOpensTalk(string loginReply, bool loggedIn)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var received = new StringBuilder();
            var talked = new ManualResetEventSlim();
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        stream.ReadTimeout = 5000;
                        string Request()
                        {
                            var text = new StringBuilder();
                            while (!text.ToString().EndsWith("\r\n\r\n"))
                                text.Append((char)stream.ReadByte());
                            lock (received) received.Append(text);
                            return text.ToString();
                        }
                        Request();
                        var login = Encoding.ASCII.GetBytes(loginReply.PadRight(51, ' '));
                        stream.Write(login, 0, 51);
                        if (Request().StartsWith("OPENTALK"))
                        {
                            stream.Write(new byte[540], 0, 540);
                            talked.Set();
                        }
                    }
                }
                catch (Exception) { } // the client left
            }) { IsBackground = true }.Start();
            try
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                var client = new BvtProtocolClient(Camera(listener, new Dictionary<int, ExternalNetworkPortInfo> { { BvtProtocolClient.ControlPortKey, new ExternalNetworkPortInfo(port, true) } }));
                Assert.Equal(loggedIn, client.Connect());
                if (loggedIn)
                {
                    client.OpenTalk();
                    Assert.True(talked.Wait(5000));
                    lock (received) Assert.Contains("OPENTALK BVT/1.0\r\nuserid: 42 cseq: 1\r\n\r\n", received.ToString());
                }
                lock (received) Assert.StartsWith("LOGIN BVT/1.0\r\ncseq: 1\r\nusername: admin\r\npassword: secret\r\n\r\n", received.ToString());
                client.Disconnect();
            }
            finally
            {
                listener.Stop();
            }
        }

        // MjpegStream2 (the MJPEG stream of IpDevPluginClass): one picture a request from /jpgmulreq, each under the
        // stream's own key, handed on as a video frame.
        [Fact]
        public void MjpegStream2ReadsOnePictureARequest()
        {
            var requests = new List<string>();
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, 0x4A, 0x46, 0x49, 0x46, 0, 1, 1, 0, 0, 1, 0, 1, 0, 0, 0xFF, 0xD9 };
            var camera = HttpCamera(path => jpeg, requests);
            var stream = new MjpegStream2(Camera(camera), new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG });
            var frames = new List<RawFrame>();
            stream.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count >= 2; }, 10000));
                lock (requests)
                {
                    Assert.Matches(@"^GET /jpgmulreq/1/image\.jpg\?key=\d+&lq= ", requests[0]);
                    Assert.Equal(requests[0].Split(' ')[1], requests[1].Split(' ')[1]);
                }
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                camera.Stop();
            }
        }

        // MotionAreaManager (the motion areas of a DVR's motion streams): the areas read from the recorder's motion setup
        // (a 12x8 cell mask each), an event message's bit mask turned into the triggered areas, the end of motion once.
        [Fact]
        public void MotionAreaManagerReportsTheTriggeredAreasOfTheRecordersSetup()
        {
            var requests = new List<string>();
            var mask = new StringBuilder();
            for (int row = 0; row < 8; row++)
                for (int column = 0; column < 12; column++)
                    mask.Append(row < 4 && column < 6 ? '1' : '0');
            var camera = HttpCamera(path => "enable=1\r\nsensitivity=50\r\ncount=1\r\narea0=" + mask + "\r\nname0=Door\r\n", requests);
            Camera(camera);
            var detected = new List<System.Windows.Rect[]>();
            int stopped = 0;
            var manager = new MotionAreaManager(rects => { lock (detected) detected.Add(rects); }, () => Interlocked.Increment(ref stopped),
                new NetworkCredential("admin", "secret"), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port);
            manager.StartMonitoring();
            try
            {
                var triggered = new byte[24];
                triggered[15] = 1; // area 0's bit
                Assert.True(SpinWait.SpinUntil(() =>
                {
                    manager.ProcessFrame(triggered);
                    lock (detected) return detected.Count > 0;
                }, 10000));
                lock (detected) Assert.Equal(new System.Windows.Rect(0, 0, 0.5, 0.5), Assert.Single(detected[0]));
                lock (requests) Assert.StartsWith("GET /cgi-bin/action.fcgi?api=get_setup.event.motion ", requests[0]);
                manager.ProcessFrame(new byte[24]);
                manager.ProcessFrame(new byte[24]);
                Assert.Equal(1, stopped);
            }
            finally
            {
                manager.StopMonitoring();
                camera.Stop();
            }
        }

        // NovusMjpegStream (the Novus 2DN cameras' MJPEG): the MJPEG port asked of the camera, the pictures of the
        // multipart stream on that port cut by their Content-Length and handed on.
        [Fact]
        public void NovusMjpegStreamReadsThePicturesOnTheReportedPort()
        {
            var requests = new List<string>();
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, 0x4A, 0x46, 0x49, 0x46, 0, 1, 1, 0, 0, 1, 0, 1, 0, 0, 0xFF, 0xD9 };
            var part = Encoding.ASCII.GetBytes("--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n");
            var multipart = new List<byte>();
            for (int i = 0; i < 3; i++)
            {
                multipart.AddRange(part);
                multipart.AddRange(jpeg);
                multipart.AddRange(Encoding.ASCII.GetBytes("\r\n"));
            }
            TcpListener camera = null;
            camera = HttpCamera(path => path.StartsWith("/cgi-bin/admin/param.cgi")
                ? Encoding.ASCII.GetBytes("Network.HTTP.MjpegPort=" + ((IPEndPoint)camera.LocalEndpoint).Port + "\r\n")
                : multipart.ToArray(), requests);
            var stream = new NovusMjpegStream(Camera(camera), new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG });
            var frames = new List<RawFrame>();
            stream.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count >= 2; }, 10000));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frames[0]);
                lock (requests)
                {
                    Assert.StartsWith("GET /cgi-bin/admin/param.cgi?action=list&group=Network.HTTP.MjpegPort ", requests[0]);
                    Assert.StartsWith("GET / ", requests[1]);
                }
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                camera.Stop();
            }
        }

        // MjpegStream (the MJPEG of IpDevicePlugin3's cameras, on MjpegStreamBase2): the stream whose codec is MJPEG
        // looked up in the camera's parameters, its access name read as the path, the pictures cut by Content-Length.
        [Fact]
        public void MjpegStreamTakesThePathOfTheCamerasMjpegStream()
        {
            var requests = new List<string>();
            var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, 0x4A, 0x46, 0x49, 0x46, 0, 1, 1, 0, 0, 1, 0, 1, 0, 0, 0xFF, 0xD9 };
            var multipart = new List<byte>();
            for (int i = 0; i < 3; i++)
            {
                multipart.AddRange(Encoding.ASCII.GetBytes("--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n"));
                multipart.AddRange(jpeg);
                multipart.AddRange(Encoding.ASCII.GetBytes("\r\n"));
            }
            var camera = HttpCamera(path => path.StartsWith("/cgi-bin/admin/getparam.cgi")
                ? Encoding.ASCII.GetBytes("videoin_c0_s0_codectype='h264'\r\nvideoin_c0_s1_codectype='mjpeg'\r\nnetwork_http_s0_accessname='video.h264'\r\nnetwork_http_s1_accessname='video2.mjpg'\r\n")
                : multipart.ToArray(), requests);
            var stream = new MjpegStream(Camera(camera), new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.MJPEG });
            var frames = new List<RawFrame>();
            stream.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count >= 2; }, 10000));
                lock (requests) Assert.StartsWith("GET /video2.mjpg ", requests[1]);
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                camera.Stop();
            }
        }

        // MotionDetectionParser (the motion flag of a camera's event text): the "detected" item in either attribute
        // order; no flag in text without MotionDetection or without that item.
        [Theory]
        [InlineData("<tt:Topic>MotionDetection</tt:Topic><tt:SimpleItem Name=\"detected\" Value=\"true\"/>", true)]
        [InlineData("<tt:Topic>MotionDetection</tt:Topic><tt:SimpleItem Value=\"False\" Name=\"detected\"/>", false)]
        [InlineData("<tt:Topic>MotionDetection</tt:Topic><tt:SimpleItem Name=\"state\" Value=\"true\"/>", null)]
        [InlineData("<tt:Topic>AlarmIn</tt:Topic><tt:SimpleItem Name=\"detected\" Value=\"true\"/>", null)]
        public void MotionDetectionParserReadsTheDetectedItem(string text, bool? detected)
        {
            Assert.Equal(detected, MotionDetectionParser.ParseMotionDetection(text));
        }

        // MediaFileFinder (the recorders' mediaFileFind.cgi archive search): a finder made, the day's files asked for on
        // the channel, the fragments within the range read, the finder closed and destroyed.
        [Fact]
        public void MediaFileFinderListsTheRecordersFragments()
        {
            var requests = new List<string>();
            var camera = HttpCamera(path => path.Contains("action=factory.create") ? "result=5\r\n"
                : path.Contains("action=findNextFile")
                    ? "found=2\r\nitems[0].StartTime=2026-01-02 10:00:00\r\nitems[0].EndTime=2026-01-02 11:00:00\r\n" +
                      "items[1].StartTime=2026-01-03 10:00:00\r\nitems[1].EndTime=2026-01-03 11:00:00\r\n"
                    : "OK\r\n", requests);
            try
            {
                var fragments = new MediaFileFinder(Camera(camera)).FindArchiveFragments(new DateTime(2026, 1, 2, 0, 0, 0), new DateTime(2026, 1, 2, 23, 0, 0));
                var fragment = Assert.Single(fragments);
                Assert.Equal(new DateTime(2026, 1, 2, 10, 0, 0, DateTimeKind.Local).ToUniversalTime(), fragment.StartTime);
                lock (requests)
                {
                    Assert.StartsWith("GET /cgi-bin/mediaFileFind.cgi?action=findFile&object=5&condition.Channel=0&condition.StartTime=2026-1-2", requests[1]);
                    Assert.StartsWith("GET /cgi-bin/mediaFileFind.cgi?action=destroy&object=5 ", requests[requests.Count - 1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // MediaFilesFinderApi (the recorder archive search of ArchiveSubStream.2): the dav and mp4 files of the range asked
        // for, each file found read as a fragment; a day the recorder answers with an error is skipped.
        [Fact]
        public void MediaFilesFinderApiReadsTheFilesFound()
        {
            var requests = new List<string>();
            string path = "/mnt/sd/2026-01-02/001/dav/10/10.00.00-11.00.00[R][0@0][0].dav".PadRight(62, '_');
            var camera = HttpCamera(query => query.Contains("action=factory.create") ? "result=3\r\n"
                : query.Contains("action=findNextFile")
                    ? "found=1\r\nitems[0].EndTime=2026-01-02 11:00:00\r\nitems[0].FilePath=" + path + "\r\nitems[0].StartTime=2026-01-02 10:00:00\r\n"
                    : "OK\r\n", requests);
            try
            {
                var start = new DateTime(2026, 1, 2, 0, 0, 0, DateTimeKind.Local);
                var fragment = Assert.Single(new MediaFilesFinderApi(Camera(camera)).FindFragments(start, start.AddHours(23)));
                Assert.Equal(new DateTime(2026, 1, 2, 10, 0, 0, DateTimeKind.Local).ToUniversalTime(), fragment.StartTime.ToUniversalTime());
                lock (requests)
                {
                    Assert.Contains(requests, r => r.StartsWith("GET /cgi-bin/mediaFileFind.cgi?action=findFile&object=3&condition.Channel=0&") && r.Contains("condition.Types[0]=dav&condition.Types[1]=mp4"));
                    Assert.StartsWith("GET /cgi-bin/mediaFileFind.cgi?action=destroy&object=3 ", requests[requests.Count - 1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // AlarmInputMonitor (on CameraEventMonitor): the camera's event page polled, its Alarm_in value raised as the
        // level of the camera's first input.
        [Fact]
        public void AlarmInputMonitorRaisesTheAlarmInputLevel()
        {
            var requests = new List<string>();
            var camera = HttpCamera(path => "Motion_Detection=0\r\nAlarm_in=1\r\n", requests);
            var events = new List<RawEvent>();
            var stream = new AlarmInputMonitor(Camera(camera), new SubStreamParameters(StreamTypes.Main));
            stream.EventReceived += (sender, e) => { lock (events) events.Add(e.Event); };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Exists(e => e is InputSignalLevelChangedDeviceEvent); }, 10000));
                lock (events)
                {
                    var input = (InputSignalLevelChangedDeviceEvent)events.Find(e => e is InputSignalLevelChangedDeviceEvent);
                    Assert.Equal(1, input.InputNumber);
                    Assert.Equal(1, input.Level);
                }
                lock (requests) Assert.StartsWith("GET /cgi-bin/EventInfo_tag.cgi?EventInfo_tag=get ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                camera.Stop();
            }
        }
    }
}
