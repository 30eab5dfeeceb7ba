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
    // Stream/provider files M-Z of 006_MideDor/src (issues 24, 29-31), part streammz16 (session 12), against a
    // stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class Streammz16Tests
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

        private static ConnectionParameters Params(TcpListener camera)
        {
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "admin", "admin", false, false, true, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // PresetNamesProvider (Macroscop's preset list on JsonPtzController): presets are named from "0", unlike the
        // base's "1".."20", and recalling one posts its zero-based index to frmPTZ.
        [Fact]
        public void PresetNamesProviderNamesFromZeroAndRecallsThroughFrmPtz()
        {
            var requests = new List<string>();
            var camera = Camera(requests);
            try
            {
                var ptz = new PresetNamesProvider(Params(camera));
                string[] names = ptz.GetPresetsNames();
                Assert.Equal(Enumerable.Range(0, 20).Select(i => i.ToString()).ToArray(), names);
                ptz.SetPresetPosition(3);
                const string auth = "{\"param\":{\"ip\":\"127.0.0.1\",\"username\":\"admin\",\"pwd\":\"admin\"},";
                lock (requests) Assert.Equal(new[]
                {
                    "POST //goform//frmPTZ " + auth + "\"data\":{\"type\":4,\"ch\":1,\"oper\":{\"code\":39,\"idx\":3}}}"
                }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }
    }
}
