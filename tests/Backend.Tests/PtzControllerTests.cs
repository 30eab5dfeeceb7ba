using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Basic.Device.Analysts.Tampering;
using Basic.Device.Analysts.TrackingMetadata;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor;
using Gardalor.CameraAnalytics.Settings;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;
using MideDor;
using Xunit;

namespace Backend.Tests
{
    // The PTZ controllers of 006_MideDor's drivers (on 003's PtzControllerBase and PtzEmulationController, and the
    // Pelco-D command encoder), each made as its plug-in makes it and asked for its job against a stand-in camera on
    // 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class PtzControllerTests
    {
        // A stand-in camera: answers each request with "OK", one request a connection, and notes "METHOD path".
        internal static TcpListener Camera(List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var c = listener.AcceptTcpClient())
                        using (var s = c.GetStream())
                        {
                            c.ReceiveTimeout = 5000;
                            var head = new StringBuilder();
                            while (!head.ToString().Contains("\r\n\r\n"))
                            {
                                int b = s.ReadByte();
                                if (b < 0) break;
                                head.Append((char)b);
                            }
                            string[] parts = head.ToString().Split(' ');
                            lock (requests) requests.Add(parts[0] + " " + parts[1]);
                            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nOK");
                            s.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static string Address(TcpListener camera)
        {
            return "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port;
        }

        // CgiPtzController4 (the PTZ of GeoVisionPlugin's and MacroscopPlugin20's cameras): a continuous zoom is one
        // ptz.cgi request with the speed, and Stop sends the zoom stop that the last action calls for.
        [Fact]
        public void CgiPtz4ZoomsAndStopsTheZoom()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                var ptz = new CgiPtzController4(Address(camera), "admin", "admin");
                ptz.Reinitialization();
                ptz.ContiniousZoomIn(7);
                ptz.Stop();
                lock (requests) Assert.Equal(new[] {
                    "GET /cgi-bin/com/ptz.cgi?continuouszoommove=7",
                    "GET /cgi-bin/com/ptz.cgi?continuouszoommove=0" }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // Two presets with the same number and name are equal, so a set keeps one of them.
        [Fact]
        public void EqualPtzPresetsAreOneInASet()
        {
            var presets = new HashSet<PtzPreset> { new PtzPreset(3, "gate"), new PtzPreset(3, "gate") };
            Assert.Single(presets);
            Assert.Contains(new PtzPreset(3, "gate"), presets);
        }

        // Stop before any command sends nothing: no last action to stop.
        [Fact]
        public void CgiPtz4StopWhenIdleSendsNothing()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                var ptz = new CgiPtzController4(Address(camera), "admin", "admin");
                ptz.Reinitialization();
                ptz.Stop();
                ptz.SetPresetPosition(2);
                lock (requests) Assert.Equal(new[] { "GET /cgi-bin/com/ptz.cgi?gotoserverpresetno=3" }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // A zoom started with ZoomTele after a pan/tilt move is the action Stop ends.
        [Fact]
        public void CgiPtz4StopEndsAZoomTeleStartedAfterAPanTiltMove()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                var ptz = new CgiPtzController4(Address(camera), "admin", "admin");
                ptz.Reinitialization();
                ptz.ContiniousMove(3, 0);
                ptz.ZoomTele();
                ptz.Stop();
                lock (requests) Assert.Equal(new[] {
                    "GET /cgi-bin/com/ptz.cgi?continuouspantiltmove=3,0",
                    "GET /cgi-bin/com/ptz.cgi?continuouszoommove=100",
                    "GET /cgi-bin/com/ptz.cgi?continuouszoommove=0" }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // The first manual focus move after start turns the camera's autofocus off before moving the focus.
        [Fact]
        public void CgiPtz4TurnsAutofocusOffBeforeTheFirstFocusMove()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                var ptz = new CgiPtzController4(Address(camera), "admin", "admin");
                ptz.Reinitialization();
                ptz.ContiniousFocusNear(20);
                ptz.ContiniousFocusNear(20);
                lock (requests) Assert.Equal(new[] {
                    "GET /cgi-bin/com/ptz.cgi?autofocus=off",
                    "GET /cgi-bin/ptz_HD.cgi?continuousfocusmove=-20",
                    "GET /cgi-bin/ptz_HD.cgi?continuousfocusmove=-20" }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // A PTZ driver that sends its moves as single HTTP commands (a plug-in's class over PtzEmulationController):
        // the commands sent are recorded in order.
        private class RepeatedCommandPtz : Basic.Device.Ptz.PtzEmulationController<string>
        {
            public readonly List<string> Sent = new List<string>();

            protected override int TimeToSleepMilliseconds => 20;

            protected override void _SendPtzCommand(string command)
            {
                lock (Sent)
                    Sent.Add(command);
            }

            public override string[] GetPresetsNames() => new string[0];

            public void Move(string command) => StartCommandSending(command);

            public void Stop(string command) => StopCommandSending(command);

            public int Count(string command)
            {
                lock (Sent)
                    return Sent.Count(c => c == command);
            }
        }

        [Fact]
        public void PtzEmulationRepeatsTheHeldMoveUntilTheStopWhichComesOnceAfterTheLastRepeat()
        {
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "basicc-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var ptz = new RepeatedCommandPtz();
            ptz.Reinitialization();
            try
            {
                ptz.Move("left");
                Assert.True(SpinWait.SpinUntil(() => ptz.Count("left") >= 3, 5000));
                ptz.Move("right");  // a newer move replaces the one repeated
                Assert.True(SpinWait.SpinUntil(() => ptz.Count("right") >= 2, 5000));
                ptz.Stop("stop");
                Thread.Sleep(100);  // the sender's thread sends nothing more
                lock (ptz.Sent)
                {
                    Assert.Equal("stop", ptz.Sent.Last());
                    Assert.Equal(1, ptz.Count("stop"));
                    int firstRight = ptz.Sent.IndexOf("right");
                    Assert.True(ptz.Sent.Skip(firstRight).Take(ptz.Sent.Count - firstRight - 1).All(c => c == "right"));
                }
            }
            finally
            {
                ptz.CleanUp();
            }
        }

        // HttpPtzController5 (a PTZ camera's /cgi/ptdc.cgi): its capabilities set on reinitialization, the preset names
        // read from the camera's control page, a step scaled into the camera's 1..10 sectors.
        [Fact]
        public void HttpPtzController5ReadsThePresetNamesAndMovesBySectors()
        {
            var requests = new List<string>();
            var camera = HanwhaPluginTests.HttpCamera(path => path.StartsWith("/eng/admin/cam_control.cgi")
                ? "<presets><presetName>Door</presetName><presetName>Gate</presetName></presets>" : "OK", requests);
            try
            {
                var ptz = new HttpPtzController5(HanwhaPluginTests.Camera(camera));
                ptz.Reinitialization();
                Assert.True(ptz.GetCapabilities().MoveToSupports);
                Assert.Equal(new[] { "Door", "Gate" }, ptz.GetPresetsNames());
                lock (requests) Assert.Contains("User-Agent: Mozilla/4.0", requests[requests.Count - 1]);
                ptz.StepMove(100, -100);
                lock (requests) Assert.Equal("GET /cgi/ptdc.cgi?command=set_relative_pos&posX=10&posY=-10 HTTP/1.1", requests[requests.Count - 1].Split('\r')[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void PtzCommandEncoderBuildsThePelcoDPacketWithItsChecksumAndSendsNothingForAnActionItHasNoCommandFor()
        {
            var memory = new BytesMemoryManager(1 << 10, 16);

            // Sync, address 1, pan right (00 02) at pan and tilt speed 0x20, checksum 1 + 2 + 0x20 + 0x20 = 0x43.
            Assert.Equal("FF010002202043", PtzCommandEncoder.EncodeCommand(memory, 1, Basic.Device.Ptz.Enums.PtzAction.MoveRight, 0x20, 0x20));
            // Go to preset 5 (00 07), the checksum keeping the sum's low byte: 0xFF + 7 + 5 = 0x10B.
            Assert.Equal("FFFF000700050B", PtzCommandEncoder.EncodeCommand(memory, 0xFF, Basic.Device.Ptz.Enums.PtzAction.CallPreset, 0, 5));
            // Focus stop has no Pelco command in the table: an empty command, nothing to send.
            Assert.Equal(string.Empty, PtzCommandEncoder.EncodeCommand(memory, PtzCommandEncoder.DefaultDeviceAddress, Basic.Device.Ptz.Enums.FocusAction.Stop));
        }

        [Fact]
        public void PtzCommandEncoderSendsFocusNearInTheFirstCommandByteAndFocusFarInTheSecond()
        {
            var memory = new BytesMemoryManager(1 << 10, 16);

            // Pelco-D: focus near is bit 0 of command byte 1 (01 00), focus far bit 7 of command byte 2 (00 80).
            Assert.Equal("FF010100000002", PtzCommandEncoder.EncodeCommand(memory, 1, Basic.Device.Ptz.Enums.FocusAction.Near));
            Assert.Equal("FF010080000081", PtzCommandEncoder.EncodeCommand(memory, 1, Basic.Device.Ptz.Enums.FocusAction.Far));
        }

        // AxisPtzController: reads the preset names from the PTZ.PresetPos parameter list and goes to a preset by its name.
        [Fact]
        public void AxisPtzControllerGoesToAPresetByTheNameTheCameraListed()
        {
            var requests = new List<string>();
            var camera = AxisPluginTests.PagesCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/operator/param?action=list&group=PTZ.PresetPos", "root.PTZ.PresetPos.P0.Name=x\r\nroot.PTZ.PresetPos.P1.Pos=Gate\r\nroot.PTZ.PresetPos.P2.Pos=Yard\r\n" }
            }, requests);
            try
            {
                var ptz = new AxisPtzController(AxisPluginTests.Params(camera));
                Assert.Equal(new[] { "Gate", "Yard" }, ptz.GetPresetsNames());
                ptz.SetPresetPosition(1);
                Assert.Equal("GET /cgi-bin/operator/ptzset?gotoserverpresetname=Yard", requests[1]);
            }
            finally { camera.Stop(); }
        }

        // A PTZ camera's CGI on loopback: notes each request line and answers the preset list to the param query.
        private static TcpListener PtzCamera(List<string> requests, out int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var line = new StreamReader(stream, Encoding.ASCII).ReadLine();
                            lock (requests) requests.Add(line.Split(' ')[1]);
                            var body = line.Contains("action=list")
                                ? "PTZ.PresetPos.P0.label=Door\r\nPTZ.PresetPos.P1.label=Gate\r\n"
                                : "OK\r\n";
                            var answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
                            stream.Write(answer, 0, answer.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    // The test ended first.
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void CgiPtzControllerGoesToAPresetByItsNameAndSendsAMoveOnlyWhenTheDirectionChanges()
        {
            var requests = new List<string>();
            int port;
            var listener = PtzCamera(requests, out port);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false,
                    new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var ptz = new CameraStreaming.PtzController(conParams);

                Assert.Equal(new[] { "Door", "Gate" }, ptz.GetPresetsNames());
                ptz.SetPresetPosition(1);
                ptz.ContiniousMove(5, 0);
                ptz.ContiniousMove(9, 0);
                ptz.ContiniousMove(-3, 4);

                lock (requests)
                    Assert.Equal(new[]
                    {
                        "/cgi-bin/operator/param?action=list&group=PTZ.PresetPos",
                        "/cgi-bin/operator/ptzset?gotoserverpresetname=Gate",
                        "/cgi-bin/operator/ptzset?move=right&move=repeat",
                        "/cgi-bin/operator/ptzset?move=upleft&move=repeat",
                    }, requests);
            }
            finally
            {
                listener.Stop();
            }
        }

        private static string[] Paths(List<string> requests)
        {
            lock (requests) return requests.Select(r => r.Split(' ')[1]).ToArray();
        }

        // CgiPtzController6 (the action.fcgi lens: zoom and focus as af_value 1..600): Reinitialization reads the lens
        // position off get_setup.video.af; a continuous zoom in at full speed goes to 600 from there and is sent by the
        // repeating request until Stop; ZoomWide sends 1.
        [Fact]
        public void CgiPtzController6ReadsTheLensAndSendsZoomTargets()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => path.Contains("get_setup.video.af") ? "zoom=300\r\nfocus=120\r\n" : "OK", requests);
            CgiPtzController6 ptz = null;
            try
            {
                string address = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port;
                ptz = new CgiPtzController6(address, "admin", "secret");
                ptz.Reinitialization();
                Assert.True(ptz.GetCapabilities().ContiniousZoomSupports);
                Assert.Equal("/cgi-bin/action.fcgi?api=get_setup.video.af", Paths(requests).Last());

                ptz.ContiniousZoomIn(100);
                const string zoomTele = "/cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=zoom&af_value=600";
                var watch = Stopwatch.StartNew();
                while (!Paths(requests).Contains(zoomTele) && watch.ElapsedMilliseconds < 5000)
                    Thread.Sleep(20);
                Assert.True(Paths(requests).Contains(zoomTele), string.Join(" | ", Paths(requests)));
                ptz.Stop();

                // The focus far target lies between the read focus (speed 1) and 600 (speed 100): speed 50 gives 357.
                ptz.ContiniousFocusFar(50);
                const string focus = "/cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=focus&af_value=357";
                watch.Restart();
                while (!Paths(requests).Contains(focus) && watch.ElapsedMilliseconds < 5000)
                    Thread.Sleep(20);
                Assert.True(Paths(requests).Contains(focus), string.Join(" | ", Paths(requests)));
                ptz.Stop();

                ptz.ZoomWide();
                Assert.Contains("/cgi-bin/action.fcgi?api=set_setup.video.af&af_cmd=zoom&af_value=1", Paths(requests));
            }
            finally
            {
                if (ptz != null)
                    ptz.CleanUp();
                camera.Stop();
            }
        }

        [Fact]
        public void PtzControlDriverZoomsAndStopsTurnsAutofocusOffForAFocusMoveAndGoesToPresetsNumberedFromOne()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera((line, body) => "OK", requests);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, true, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var ptz = new CameraStreaming.PtzControlDriver(conParams);
                ptz.Reinitialization();
                ptz.ContiniousZoomIn(30);
                ptz.ContiniousFocusNear(20);
                ptz.Stop();
                ptz.SetPresetPosition(0);

                lock (requests)
                    Assert.Equal(new[]
                    {
                        "GET /cgi-bin/com/ptz.cgi?continuouszoommove=30 ",
                        "GET /cgi-bin/com/ptz.cgi?autofocus=off ",
                        "GET /cgi-bin/com/ptz.cgi?continuousfocusmove=-20 ",
                        "GET /cgi-bin/com/ptz.cgi?continuouszoommove=0 ",
                        "GET /cgi-bin/com/ptz.cgi?continuousfocusmove=0 ",
                        "GET /cgi-bin/com/ptz.cgi?gotoserverpresetno=1 ",
                    }, requests.Select(r => r.Substring(0, r.IndexOf("HTTP/1.1", StringComparison.Ordinal))));
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void ChannelIdControllerTakesThePtzChannelFromTheChannelIdElement()
        {
            // The camera's PTZ channel answer: the channel's own id comes first, the ChannelID the PTZ URLs use after it.
            const string answer = "<PTZChannel xmlns=\"http://www.std-cgi.com/ver20/XMLSchema\"><id>1</id>" +
                                  "<ChannelID>3</ChannelID></PTZChannel>";
            using (var camera = new HttpAuthenticationTests.RawReplyHttpCamera(line => line.StartsWith("GET /ISAPI/PTZCtrl/channels/1 ") ? answer : "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"))
            {
                // ChannelIdController is internal to the library: reached through its type.
                Type type = typeof(CgiWebClient).Assembly.GetType("ChannelIdController", true);
                object controller = Activator.CreateInstance(type, camera.Connection(), null);

                object channel = type.GetMethod("GetPtzChannel").Invoke(controller, new object[] { "/ISAPI/PTZCtrl/channels/1" });

                string[] requests;
                lock (camera.Requests) requests = camera.Requests.ToArray();
                Assert.True("3".Equals(channel), "channel " + channel + "; requests: " + string.Join(" | ", requests));
                Assert.Single(requests);
                Assert.StartsWith("GET /ISAPI/PTZCtrl/channels/1 HTTP/1.1", requests[0]);
            }
        }

        // PtzController4 (BaseGardalorCamera.PTZ): a manual focus move first turns the camera's autofocus off, then
        // sends the signed continuous focus move; a zero speed stops the focus.
        [Fact]
        public void PtzController4TurnsAutofocusOffBeforeAFocusMove()
        {
            var requests = new List<string>();
            var camera = EasynPluginTests.Camera(requests);
            try
            {
                var ptz = new PtzController4(MelnonexPluginTests.Params(camera));
                ptz.Reinitialization();
                ptz.ContiniousFocusNear(40);
                ptz.ContiniousFocusNear(0);
                lock (requests) Assert.Equal(new[]
                {
                    "GET /cgi-bin/com/ptz.cgi?autofocus=off",
                    "GET /cgi-bin/com/ptz.cgi?continuousfocusmove=-40",
                    "GET /cgi-bin/com/ptz.cgi?continuousfocusmove=0"
                }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // A stand-in camera: answers each request with "OK", one request a connection, and notes "METHOD path [body]".
        internal static TcpListener OkCamera(List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var c = listener.AcceptTcpClient())
                        using (var s = c.GetStream())
                        {
                            var head = new StringBuilder();
                            while (!head.ToString().Contains("\r\n\r\n"))
                            {
                                int b = s.ReadByte();
                                if (b < 0) break;
                                head.Append((char)b);
                            }
                            string[] parts = head.ToString().Split(' ');
                            var length = System.Text.RegularExpressions.Regex.Match(head.ToString(), "Content-Length: (\\d+)");
                            var body = new StringBuilder();
                            for (int n = length.Success ? int.Parse(length.Groups[1].Value) : 0; n > 0; n--) body.Append((char)s.ReadByte());
                            lock (requests) requests.Add(parts[0] + " " + parts[1] + (body.Length > 0 ? " " + body : ""));
                            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nOK");
                            s.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        internal static ConnectionParameters Params(TcpListener camera)
        {
            return new ConnectionParameters(Guid.NewGuid(), Address(camera), 1, Guid.Empty,
                false, false, false, false, "admin", "admin", false, false, true, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // IpCamPtzController: a pan is one camset request with both speeds, carrying CameraPageClient's query parameters.
        [Fact]
        public void IpCamPansThroughCamset()
        {
            var requests = new List<string>();
            var camera = OkCamera(requests);
            try
            {
                var ptz = new IpCamPtzController(Params(camera));
                ptz.Reinitialization();
                ptz.ContiniousMove(-100, 0);
                lock (requests) Assert.Equal(new[] { "GET /cgi-bin/camset?ipcam.ptz.pt.manual.move.continuous=-40%2C0&ipcamera=test" }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // IpCamPtzController: a repeated zoom in is not sent again; Stop halts the zoom it remembers, not the pan.
        [Fact]
        public void IpCamSkipsRepeatedZoomAndStopsIt()
        {
            var requests = new List<string>();
            var camera = OkCamera(requests);
            try
            {
                var ptz = new IpCamPtzController(Params(camera));
                ptz.Reinitialization();
                ptz.ContiniousZoomIn(50);
                ptz.ContiniousZoomIn(80);
                ptz.Stop();
                lock (requests) Assert.Equal(new[]
                {
                    "GET /cgi-bin/camset?ipcam.ptz.zoom.move.continuous.action=1&ipcamera=test",
                    "GET /cgi-bin/camset?ipcam.ptz.zoom.move.continuous.action=0&ipcamera=test"
                }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // The internal drivers, made as their plug-ins make them.
        internal static PtzControllerBase Make(string typeName, params object[] args)
        {
            return (PtzControllerBase)Activator.CreateInstance(typeof(PtzControllerBase).Assembly.GetType(typeName, true), args);
        }

        // PtzCameraControl3 (Tantos): a step move sends only the direction of each axis (-1, 0 or 1).
        [Fact]
        public void PtzCameraControl3StepsByDirectionOnly()
        {
            var requests = new List<string>();
            var camera = EverFocusPluginTests.Camera(requests);
            try
            {
                var ptz = Make("PtzCameraControl3", EverFocusPluginTests.Address(camera), "admin", "admin", Guid.NewGuid(), null);
                ptz.StepMove(-7, 30);
                ptz.SetPresetPosition(0);
                lock (requests) Assert.Equal(new[] { "GET /setup.cgi?ptzmove=-1,1", "GET /setup.cgi?ptzpreset=1" }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }
    }
}
