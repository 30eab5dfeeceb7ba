using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    public class Devices12Tests
    {
        [Fact]
        public void IcpDasModuleReadsItsIoCountsAndUnitNumberFromTheModulePages()
        {
            // An ICP DAS module's web pages on loopback: the I/O counts on javahmi.htm, the unit number on modset.htm.
            var pages = new Dictionary<string, string>
            {
                { "/cgi_get?page=javahmi.htm", "<script>var dich : 8; DOCH=4;</script>" },
                { "/modset.htm", "<script>AO[271] = 5;</script>" },
            };
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var server = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var buffer = new byte[4096];
                            int read = stream.Read(buffer, 0, buffer.Length);
                            var path = Encoding.ASCII.GetString(buffer, 0, read).Split(' ')[1];
                            string body;
                            var answer = pages.TryGetValue(path, out body)
                                ? "HTTP/1.0 200 OK\r\nContent-Type: text/html\r\nContent-Length: " + body.Length + "\r\n\r\n" + body
                                : "HTTP/1.0 404 Not Found\r\nContent-Length: 0\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            });
            server.Start();
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, true, false,
                    new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);

                var info = ModbusDeviceInfoReader.GetModbusDeviceInformation(conParams);

                Assert.Equal(new ModbusDeviceInfo(5, 8, 0, 4, 0), info);
            }
            finally
            {
                listener.Stop();
                server.Join();
            }
        }
    }
}
