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
    public class DriversTests
    {
        // A camera's IO CGI on loopback: notes each request's method, path and body, and answers with the output's state.
        private static TcpListener IoCamera(List<string> requests, string answer, out int port)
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
                            var reader = new StreamReader(stream, Encoding.ASCII);
                            var requestLine = reader.ReadLine();
                            int length = 0;
                            string header;
                            while (!string.IsNullOrEmpty(header = reader.ReadLine()))
                                if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                                    length = int.Parse(header.Substring(15).Trim());
                            var body = new char[length];
                            for (int read = 0; read < length; )
                                read += reader.Read(body, read, length - read);
                            lock (requests) requests.Add(requestLine.Split(' ')[0] + " " + requestLine.Split(' ')[1] + " " + new string(body));
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + answer.Length + "\r\n\r\n" + answer);
                            stream.Write(bytes, 0, bytes.Length);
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
        public void AvtechDigitalOutputsPostTheOutputsNewStateAndReadItBack()
        {
            var requests = new List<string>();
            int port;
            var listener = IoCamera(requests, "Output=1\r\n", out port);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false,
                    new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                Gardalor.IpDevices.IO.IDigitalOutputsController outputs = new AvtechDigitalOutputs(conParams);

                outputs.SetOutput(0, 1);
                var states = outputs.GetOutputsStates();

                Assert.True(outputs.GetCapabilities().OutputsStatesRequestSupported);
                Assert.Single(states);
                Assert.Equal(1, states[0].Value);
                lock (requests)
                    Assert.Equal(new[]
                    {
                        "POST /cgi-bin/user/IO.cgi action=set&command=output&number=1&value=1",
                        "GET /cgi-bin/user/IO.cgi?action=query&command=status ",
                    }, requests);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
