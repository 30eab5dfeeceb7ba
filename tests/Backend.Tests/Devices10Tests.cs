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
    public class Devices10Tests
    {
        // A camera's CGI on loopback: notes each request path and answers it with the body the test gives for it.
        private static TcpListener CgiCamera(List<string> requests, Func<string, string> answerFor, out int port)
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
                            var body = answerFor(line);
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
        public void AxisDigitalOutputsSwitchTheListedOutputPortAndReadItsState()
        {
            var requests = new List<string>();
            int port;
            // Lists port 0 as input and port 1 as output, and reports port 2 (the output's number on the port CGI) as on.
            var listener = CgiCamera(requests, line => line.Contains("action=list")
                ? "root.IOPort.I0.Direction=input\r\nroot.IOPort.I1.Direction=output\r\n"
                : line.Contains("check=") ? "port2=1\r\n" : "OK\r\n", out port);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false,
                    new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                Gardalor.IpDevices.IO.IDigitalOutputsController outputs = new MideDor.AxisDigitalOutputs(conParams);

                outputs.Reinitialization();
                outputs.SetOutput(0, 1);
                outputs.SetOutput(0, 0);
                outputs.SetOutput(1001, 1);
                var states = outputs.GetOutputsStates();

                Assert.True(outputs.GetCapabilities().OutputsStatesRequestSupported);
                Assert.Single(states);
                Assert.Equal(1, states[0].Value);
                lock (requests)
                    Assert.Equal(new[]
                    {
                        "/axis-cgi/operator/param.cgi?action=list&group=IOPort",
                        "/axis-cgi/io/port.cgi?action=2:/",
                        "/axis-cgi/io/port.cgi?action=2:%5C",
                        "/axis-cgi/io/port.cgi?check=2",
                    }, requests);
            }
            finally
            {
                listener.Stop();
            }
        }


        [Fact]
        public void VivotekPtzControllerInElectronicModeSendsTheScaledMoveAndItsStopToBothStreams()
        {
            var requests = new List<string>();
            int port;
            var listener = CgiCamera(requests, line => line.Contains("capability_eptz")
                ? "capability_eptz='1'\r\n"
                : line.Contains("resolution") ? "videoin_c0_s0_resolution='1280x720'\r\n" : "OK\r\n", out port);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false,
                    new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var ptz = new MideDor.VivotekPtzController(conParams);

                ptz.Reinitialization();
                ptz.ContiniousMove(100, 0);
                ptz.Stop();

                Assert.True(ptz.GetCapabilities().AreaZoomSupports);
                lock (requests)
                    Assert.Equal(new[]
                    {
                        "/cgi-bin/viewer/getparam.cgi?capability_eptz",
                        "/cgi-bin/viewer/getparam.cgi?videoin_c0_s0_resolution",
                        "/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&vx=70&vy=1&vs=7",
                        "/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=1&vx=70&vy=1&vs=7",
                        "/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=0&vx=0&vy=0&vs=0",
                        "/cgi-bin/camctrl/eCamCtrl.cgi?channel=0&stream=1&vx=0&vy=0&vs=0",
                    }, requests);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
