using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    public class Devices6Tests
    {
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
    }
}
