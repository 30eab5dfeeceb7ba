using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // PTZ controllers of 006_MideDor/src joined to 003's PtzControllerBase (issues 29-31), part ptz16 (session 12), against
    // a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Ptz16Tests
    {
        // A stand-in camera: notes "METHOD path [body]" (path unescaped) of each request, one request a connection, and answers with
        // the text the responder gives for the path.
        private static TcpListener Camera(List<string> requests, Func<string, string> answer = null)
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
                            string path = Uri.UnescapeDataString(parts[1]);
                            var length = System.Text.RegularExpressions.Regex.Match(head.ToString(), "Content-Length: (\\d+)");
                            var body = new StringBuilder();
                            for (int n = length.Success ? int.Parse(length.Groups[1].Value) : 0; n > 0; n--) body.Append((char)s.ReadByte());
                            lock (requests) requests.Add(parts[0] + " " + path + (body.Length > 0 ? " " + body : ""));
                            string text = answer == null ? "OK" : answer(path);
                            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + text.Length +
                                "\r\nConnection: close\r\n\r\n" + text);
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

        private static ConnectionParameters Params(TcpListener camera)
        {
            return new ConnectionParameters(Guid.NewGuid(), Address(camera), 1, Guid.Empty,
                false, false, false, false, "admin", "admin", false, false, true, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // The internal drivers, made as their plug-ins make them.
        private static PtzControllerBase Make(string typeName, params object[] args)
        {
            return (PtzControllerBase)Activator.CreateInstance(typeof(PtzControllerBase).Assembly.GetType(typeName, true), args);
        }

        // PtzController6: initialisation sets the three motion speeds, then keeps as presets only the positions 1..19 the
        // camera calls registered; a preset index goes to that position's number.
        [Fact]
        public void PtzController6KeepsRegisteredPositionsAsPresets()
        {
            var requests = new List<string>();
            var camera = Camera(requests, path => "a\r\nb\r\nc\r\nd\r\nstatus=" +
                (path.Contains("position(2)") || path.Contains("position(5)") ? "registered" : "free") + "\r\n");
            try
            {
                var ptz = new PtzController6(Address(camera), "admin", "admin");
                ptz.Reinitialization();
                Assert.Equal(new[] { "2", "5" }, ptz.GetPresetsNames());
                ptz.SetPresetPosition(1);
                lock (requests)
                {
                    Assert.Equal(3 + 19 + 1, requests.Count);
                    Assert.Equal("GET /api/param?camera.motion.pan.speed=100", requests[0]);
                    Assert.Equal("GET /api/param?camera.position(5).status=goto", requests[requests.Count - 1]);
                }
            }
            finally { camera.Stop(); }
        }

        // PtzCameraControl3 (Tantos): a step move sends only the direction of each axis (-1, 0 or 1).
        [Fact]
        public void PtzCameraControl3StepsByDirectionOnly()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                var ptz = Make("PtzCameraControl3", Address(camera), "admin", "admin", Guid.NewGuid(), null);
                ptz.StepMove(-7, 30);
                ptz.SetPresetPosition(0);
                lock (requests) Assert.Equal(new[] { "GET /setup.cgi?ptzmove=-1,1", "GET /setup.cgi?ptzpreset=1" }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // CgiPtzController5 (EverFocus): a zoom step is the zoom-in frame, then the stop frame, through cgiStream.
        [Fact]
        public void CgiPtzController5StepsZoomWithZoomThenStopFrames()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                var ptz = new CgiPtzController5(Address(camera), "admin", "admin");
                ptz.StepZoomIn(1);
                lock (requests) Assert.Equal(new[]
                {
                    "GET /cgi-bin/cgiStream?video=2&xml=<CMD>00080101<TEXT>0xFA:0x0B:0x20:0x00:0xA0:0x00:0x45</TEXT></CMD>",
                    "GET /cgi-bin/cgiStream?video=2&xml=<CMD>00080101<TEXT>0xFA:0x01:0x20:0x00:0x00:0x00:0x1B</TEXT></CMD>"
                }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // CgiPtzController8: Stop ends the last continuous action only: after a zoom it sends the stop-zoom code 11.
        [Fact]
        public void CgiPtzController8StopEndsTheLastZoom()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                var ptz = new CgiPtzController8(Address(camera), "admin", "admin");
                ptz.ContiniousZoomOut(40);
                ptz.Stop();
                lock (requests) Assert.Equal(new[]
                {
                    "GET /cgi-bin/opecmd.cgi?ope=51&cmd=10", "GET /cgi-bin/opecmd.cgi?ope=51&cmd=11"
                }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // WiseNetPtzController: preset names are read from the camera's preset view.
        [Fact]
        public void WiseNetReadsPresetNamesFromTheCamera()
        {
            var requests = new List<string>();
            var camera = Camera(requests, path => "Channel.0.Preset.1.Name=Gate\r\nChannel.0.Preset.2.Name=Yard\r\n");
            try
            {
                var ptz = Make("WiseNetPtzController", Params(camera));
                Assert.Equal(new[] { "Gate", "Yard" }, ptz.GetPresetsNames());
                lock (requests) Assert.Equal(new[] { "GET /stw-cgi/ptzconfig.cgi?msubmenu=preset&action=view" }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // ActiPtzController: a continuous zoom sends the TELE command with the speed mapped to 1..7; Stop after a zoom
        // stops the zoom, not the pan.
        [Fact]
        public void ActiStopsTheZoomItStarted()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                var ptz = new ActiPtzController(Params(camera));
                ptz.ContiniousZoomIn(50);
                ptz.Stop();
                lock (requests) Assert.Equal(new[]
                {
                    "GET /cgi-bin/encoder?USER=admin&PWD=admin&ZOOM=TELE,0x4", "GET /cgi-bin/encoder?USER=admin&PWD=admin&ZOOM=STOP"
                }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // GetRequestPtzController: a diagonal up-left at full speed is control 5 at the camera's top speed 21.
        [Fact]
        public void GetRequestPtzControllerMovesDiagonallyAtTopSpeed()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                var ptz = Make("GetRequestPtzController", Params(camera));
                ptz.ContiniousMove(-100, 100);
                lock (requests) Assert.Equal(new[] { "GET /vb.htm?control=5&speed=21&point=0" }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // PsiaSerialPtzController: initialisation takes the serial port from the camera's first PTZ channel id; Stop then
        // puts the stop frame to that port's command.
        [Fact]
        public void PsiaSerialSendsStopToThePortTheCameraNames()
        {
            var requests = new List<string>();
            var camera = Camera(requests, path => path == "/PSIA/PTZ/channels"
                ? "<PTZChannelList xmlns=\"urn:psialliance-org\"><PTZChannel><id>3</id></PTZChannel></PTZChannelList>" : "");
            try
            {
                var ptz = new PsiaSerialPtzController(Address(camera), "admin", "admin", Guid.NewGuid());
                ptz.Reinitialization();
                ptz.Stop();
                lock (requests) Assert.Equal(new[]
                {
                    "GET /PSIA/PTZ/channels",
                    "PUT /PSIA/System/Serial/ports/3/command <SerialCommand version=\"1.0\" xmlns=\"urn:psialliance-org\"><serialPortId>" +
                    "</serialPortId><chainNo>0</chainNo><command>FA01200000001B</command></SerialCommand>"
                }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }
    }
}
