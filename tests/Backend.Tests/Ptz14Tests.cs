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
    // PTZ controllers of 006_MideDor/src on 003's PtzControllerBase (issues 29-31), part ptz14 (session 11), against a
    // stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Ptz14Tests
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

        // IpCamPtzController: a pan is one camset request with both speeds, carrying CameraPageClient's query parameters.
        [Fact]
        public void IpCamPansThroughCamset()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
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
            var camera = Camera(requests);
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
        // JsonPtzController: a diagonal move posts the JSON command with its direction code and the speed scaled to
        // 1..10; Stop posts the stop flag with the first code.
        [Fact]
        public void JsonMovesAndStopsThroughFrmPtz()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                var ptz = new JsonPtzController(Params(camera));
                ptz.ContiniousMove(30, 40);
                ptz.Stop();
                const string auth = "{\"param\":{\"ip\":\"127.0.0.1\",\"username\":\"admin\",\"pwd\":\"admin\"},";
                lock (requests) Assert.Equal(new[]
                {
                    "POST //goform//frmPTZ " + auth + "\"data\":{\"type\":3,\"ch\":1,\"oper\":{\"code\":26,\"start\":0,\"speed\":6}}}",
                    "POST //goform//frmPTZ " + auth + "\"data\":{\"type\":3,\"ch\":1,\"oper\":{\"code\":21,\"start\":1,\"speed\":0}}}"
                }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }
    }
}
