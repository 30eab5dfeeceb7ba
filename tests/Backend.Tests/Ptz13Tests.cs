using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // PTZ controllers of 006_MideDor/src on 003's PtzControllerBase (issues 29-31), part ptz13 (session 11), against a
    // stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Ptz13Tests
    {
        // A stand-in camera: answers each request with "OK", one request a connection, and notes "METHOD path [body]".
        private static TcpListener Camera(List<string> requests)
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

        // Hi3510PtzController: a pan alone is one hi3510 ptzctrl.cgi request with -act=right.
        [Fact]
        public void Hi3510PansRightWithOneRequest()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                var ptz = new Hi3510PtzController(Address(camera), "admin", "admin");
                ptz.ContiniousMove(50, 0);
                lock (requests) Assert.Equal(new[] { "GET /web/cgi-bin/hi3510/ptzctrl.cgi?-step=0&-act=right" }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // Hi3510PtzController: a diagonal has no single command, so a thread alternates left and down until Stop, which
        // ends the thread and sends -act=stop.
        [Fact]
        public void Hi3510EmulatesADiagonalUntilStop()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                var ptz = new Hi3510PtzController(Address(camera), "admin", "admin");
                ptz.ContiniousMove(-50, -50);
                for (int i = 0; i < 100; i++)
                {
                    lock (requests) if (requests.Count >= 2) break;
                    Thread.Sleep(50);
                }
                ptz.Stop();
                string[] seen;
                lock (requests) seen = requests.ToArray();
                Assert.Equal("GET /web/cgi-bin/hi3510/ptzctrl.cgi?-step=0&-act=left", seen[0]);
                Assert.Equal("GET /web/cgi-bin/hi3510/ptzctrl.cgi?-step=0&-act=down", seen[1]);
                Assert.Equal("GET /web/cgi-bin/hi3510/ptzctrl.cgi?-step=0&-act=stop", seen.Last());
            }
            finally { camera.Stop(); }
        }

        // FocusZoomCameraService: zoom in at 50 sends zoom 0.50 with focus -1.00; a zero speed then stops the zoom with 0.00.
        [Fact]
        public void FocusZoomCameraServiceZoomsAndStopsThroughDevVideoInput()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                var ptz = new FocusZoomCameraService(Params(camera));
                ptz.Reinitialization();
                ptz.ContiniousZoomIn(50);
                ptz.ContiniousZoomIn(0);
                lock (requests) Assert.Equal(new[]
                {
                    "GET /cgi-bin/devVideoInput.cgi?action=adjustFocusContinuously&focus=-1.00&zoom=0.50",
                    "GET /cgi-bin/devVideoInput.cgi?action=adjustFocusContinuously&focus=-1.00&zoom=0.00"
                }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // PtzController4 (BaseGardalorCamera.PTZ): a manual focus move first turns the camera's autofocus off, then
        // sends the signed continuous focus move; a zero speed stops the focus.
        [Fact]
        public void PtzController4TurnsAutofocusOffBeforeAFocusMove()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                var ptz = new PtzController4(Params(camera));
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

        // Epn3600PtzController: a pan left at 60 with a tilt at 30 is one pan/tilt frame posted to cgiStream: reverse flag
        // 1 (left), speed codes 0x1F (51-75) and 0x14 (26-50), checksum 28 + 31 + 20 + 1.
        [Fact]
        public void Epn3600PostsAPanTiltFrameWithSpeedCodesAndChecksum()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                var ptz = new Epn3600PtzController(Address(camera), "admin", "admin", Guid.NewGuid());
                ptz.ContiniousMove(-60, 30);
                lock (requests) Assert.Equal(new[]
                {
                    "POST /cgi-bin/cgiStream video=2&xml=<CMD>00080101<TEXT>0xFC:0x01:0x20:0x00:0x1F:0x00:0x14:0x50</TEXT></CMD>"
                }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }
    }
}
