using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MideDor;
using Xunit;

namespace Backend.Tests
{
    // Drivers of 006_MideDor/src/MideDor brought in by part md16 (issues 24, 29-31, session 12), against a stand-in
    // camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Md16Tests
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
    }
}
