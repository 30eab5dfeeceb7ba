using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The 006 PTZ drivers on PtzDeviceBase, joined to 003's PtzControllerBase (issue 24), part dev24d (session 16), against
    // a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Dev24dTests
    {
        // A stand-in camera: notes "METHOD path [body]" (path unescaped) of each request, one request a connection, answers 200 OK.
        private static TcpListener Camera(List<string> requests, CountdownEvent seen)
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
                            var length = System.Text.RegularExpressions.Regex.Match(head.ToString(), "Content-Length: (\\d+)");
                            var body = new StringBuilder();
                            for (int n = length.Success ? int.Parse(length.Groups[1].Value) : 0; n > 0; n--) body.Append((char)s.ReadByte());
                            lock (requests) requests.Add(parts[0] + " " + Uri.UnescapeDataString(parts[1]) + (body.Length > 0 ? " " + body : ""));
                            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nOK");
                            s.Write(reply, 0, reply.Length);
                        }
                        if (seen.CurrentCount > 0) seen.Signal();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static ConnectionParameters Params(TcpListener camera)
        {
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "admin", "admin", false, false, true, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // HttpPtzController2 (IP+Zoom/Focus cameras, made by the Uniview registrar with the channel's connection parameters):
        // its capabilities are zoom and focus without pan/tilt; a continuous zoom through IPtzController is the driver's own
        // (the base's now virtual ContiniousZoomIn): the speed request, then the zoom command; the stop is its own command.
        [Fact]
        public void HttpPtzController2ZoomsWithSpeedThenCommandAndStops()
        {
            var requests = new List<string>();
            var seen = new CountdownEvent(3);
            var camera = Camera(requests, seen);
            try
            {
                var ptz = (IPtzController)Activator.CreateInstance(
                    typeof(PtzControllerBase).Assembly.GetType("HttpPtzController2", true), Params(camera));
                ptz.Reinitialization();
                Assert.True(ptz.GetCapabilities().ContiniousZoomSupports);
                Assert.Equal(PanTiltDirection.None, ptz.GetCapabilities().SupportedContiniousMoveDirections);
                ptz.ContiniousZoomIn(3);
                ptz.Stop();
                Assert.True(seen.Wait(10000));
                lock (requests)
                    Assert.Equal(new[] { "GET /vb.htm?language=ie&ptzspeed=3", "GET /vb.htm?language=ie&ipncptz=zoomin",
                        "GET /vb.htm?language=ie&ipncptz=stop" }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // A speed outside the camera's 0..4 is checked with the check's throw off: it is logged and sent as given, and the
        // focus command follows (the driver's spelling "fosucin" goes as written).
        [Fact]
        public void HttpPtzController2SendsAnOutOfRangeSpeedAsGiven()
        {
            var requests = new List<string>();
            var seen = new CountdownEvent(2);
            var camera = Camera(requests, seen);
            try
            {
                var ptz = (IPtzController)Activator.CreateInstance(
                    typeof(PtzControllerBase).Assembly.GetType("HttpPtzController2", true), Params(camera));
                ptz.ContiniousFocusFar(50);
                Assert.True(seen.Wait(10000));
                lock (requests)
                    Assert.Equal(new[] { "GET /vb.htm?language=ie&ptzspeed=50", "GET /vb.htm?language=ie&ipncptz=fosucin" },
                        requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // GoformPtzDevice (made by the Honeywell plug-in with the channel's connection parameters): a diagonal move is one
        // JSON post to /goform/frmPTZ, the login object then the direction's code (up-right 25) with the vector's length
        // (x=30, y=40: 50) scaled into the camera's 1..10; the stop is the first direction's code with start=1 and speed 0.
        [Fact]
        public void GoformPtzDevicePostsDiagonalMoveAndStopAsJson()
        {
            var requests = new List<string>();
            var seen = new CountdownEvent(2);
            var camera = Camera(requests, seen);
            try
            {
                var ptz = (IPtzController)Activator.CreateInstance(
                    typeof(PtzControllerBase).Assembly.GetType("GoformPtzDevice", true), Params(camera));
                ptz.ContiniousMove(30, 40);
                ptz.Stop();
                Assert.True(seen.Wait(10000));
                const string login = "{\"param\":{\"ip\":\"127.0.0.1\",\"username\":\"admin\",\"pwd\":\"admin\"},";
                lock (requests)
                {
                    Assert.Equal(2, requests.Count);
                    Assert.Equal("POST //goform//frmPTZ " + login + "\"data\":{\"type\":3,\"ch\":1,\"oper\":{\"code\":25,\"start\":0,\"speed\":5}}}",
                        requests[0]);
                    Assert.Equal("POST //goform//frmPTZ " + login + "\"data\":{\"type\":3,\"ch\":1,\"oper\":{\"code\":21,\"start\":1,\"speed\":0}}}",
                        requests[1]);
                }
            }
            finally { camera.Stop(); }
        }
    }
}
