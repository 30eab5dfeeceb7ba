using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issues 29-31, 24 (part devPlug27, session 21): the Pelco IPSXME036-2X type (registered by PelcoSpectraPlugin, the
    // fuller version of the out PelcoPlugin.cs) and its PTZ driver PelcoPtzCamera against a stand-in camera.
    [Collection("LogFacade.LogManager")]
    public class DevPlug27Tests
    {
        private static readonly Guid Pelco = new Guid("EE64574C-CB30-4BCC-993B-7014AE3EB09D");

        // A stand-in camera's HTTP API: notes "path|Cookie|body" of each request (one a connection); /auth/validate sets
        // the session cookie.
        private static TcpListener Camera(List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var c = listener.AcceptTcpClient())
                        using (var s = c.GetStream())
                        {
                            var head = new StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n")) head.Append((char)s.ReadByte());
                            var body = new byte[int.Parse(Regex.Match(head.ToString(), @"Content-Length: (\d+)").Groups[1].Value)];
                            for (int n = 0; n < body.Length; ) n += s.Read(body, n, body.Length - n);
                            string path = head.ToString().Split(' ')[1];
                            lock (requests) requests.Add(path + "|" + Regex.Match(head.ToString(), @"Cookie: (.*)\r").Groups[1].Value + "|" + Encoding.UTF8.GetString(body));
                            string extra = path == "/auth/validate" ? "Set-Cookie: session=42\r\n" : "";
                            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\n" + extra + "Content-Length: 0\r\nConnection: close\r\n\r\n");
                            s.Write(reply, 0, reply.Length);
                        }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The type's PTZ driver logs in at its setup (the form post whose Set-Cookie it keeps), then a pan right at full
        // speed posts SetVelocity with the pan table's top step and the cookie; Stop posts the same element with 0.
        [Fact]
        public void PelcoPtzCameraLogsInThenPansWithTheCookieAndStops()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                var conParams = new SecChannel { Id = Guid.NewGuid(), DevTypeId = Pelco, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "pw" }.ExtractConnectionParameters();
                var service = (CameraService)PluginFactory.GetDeviceRegistry().DevTypes[Pelco].GetCameraService(conParams, new[] { new SubStreamParameters(StreamTypes.Main) });
                IPtzController ptz = service.PtzController;
                ptz.Reinitialization();
                Assert.True(ptz.GetCapabilities().HomePositionSupports);
                ptz.ContiniousMove(100, 0);
                ptz.Stop();
                Assert.Equal(3, requests.Count);
                Assert.Equal("/auth/validate||username=admin&password=pw", requests[0]);
                Assert.StartsWith("/control/PositioningControl-1|session=42|", requests[1]);
                Assert.Contains("<ns1:SetVelocity><velocity><rotation><x>9000</x></rotation></velocity></ns1:SetVelocity>", requests[1]);
                Assert.Contains("<x>0</x>", requests[2]);
                Assert.StartsWith("/control/PositioningControl-1|session=42|", requests[2]);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
