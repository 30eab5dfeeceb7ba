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
        // An Axis-style camera's I/O CGI on loopback: notes each request path; lists port 0 as input and port 1 as output,
        // and reports port 2 (the output's number on the port CGI) as on.
        private static TcpListener IoCamera(List<string> requests, out int port)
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
                                ? "root.IOPort.I0.Direction=input\r\nroot.IOPort.I1.Direction=output\r\n"
                                : line.Contains("check=") ? "port2=1\r\n" : "OK\r\n";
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
            var listener = IoCamera(requests, out port);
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
    }
}
