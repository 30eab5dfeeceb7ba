using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using MideDor;
using Xunit;

namespace Backend.Tests
{
    [Collection("LogFacade.LogManager")] // the drivers log through the host's log manager
    public class MideDorSubfoldersTests
    {
        private static ConnectionParameters Camera(string address)
        {
            // As the camera server starts: the plug-in host gives the drivers their memory manager and log.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "midedor-h-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        /// <summary>
        /// A stand-in HTTP camera on 127.0.0.1: reads each request with its body (one a connection) and answers
        /// with the body that <paramref name="answer"/> gives for the request line and body.
        /// </summary>
        private static TcpListener HttpCamera(Func<string, string, string> answer, List<string> requests, out Thread camera)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            camera = new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var head = new StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n"))
                                head.Append((char)stream.ReadByte());
                            int length = 0;
                            foreach (var line in head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
                                if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                                    length = int.Parse(line.Substring(15).Trim());
                            var body = new byte[length];
                            for (int read = 0; read < length;)
                                read += stream.Read(body, read, length - read);
                            string request = head + Encoding.UTF8.GetString(body);
                            lock (requests) requests.Add(request);
                            string reply = answer(head.ToString().Split('\r')[0], Encoding.UTF8.GetString(body));
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + reply.Length + "\r\nConnection: close\r\n\r\n" + reply);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                }
                catch (Exception) { } // the listener was stopped
            });
            camera.IsBackground = true;
            camera.Start();
            return listener;
        }

        [Fact]
        public void OmnyArchiveSearchAsksEachDeviceDayAndGivesItsRecordingsInUtc()
        {
            // The device is at UTC+3 (it writes GMT-3); the asked range is 2 March 00:30 to 3 March 03:00 device time.
            var requests = new List<string>();
            Thread camera;
            var listener = HttpCamera((line, body) =>
            {
                if (line.StartsWith("GET /action/get?subject=systime "))
                    return "<systime><tz>GMT-3</tz></systime>";
                if (body.Contains("<date>20260302</date>"))
                    return "<response><recsearch><recorddesc><begin>3600</begin><end>7200</end></recorddesc></recsearch></response>";
                return ""; // nothing recorded on 3 March: an empty reply
            }, requests, out camera);
            try
            {
                var provider = new ArchiveFragmentProvider7(Camera("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port));
                var fragments = provider.GetArchiveFragments(new DateTime(2026, 3, 1, 21, 30, 0, DateTimeKind.Utc),
                    new DateTime(2026, 3, 3, 0, 0, 0, DateTimeKind.Utc));

                // 01:00-02:00 device time on 2 March is 22:00-23:00 UTC on 1 March; the empty day adds nothing.
                var fragment = Assert.Single(fragments);
                Assert.Equal(new DateTime(2026, 3, 1, 22, 0, 0), fragment.StartTime);
                Assert.Equal(new DateTime(2026, 3, 1, 23, 0, 0), fragment.EndTime);
                lock (requests)
                {
                    var searches = requests.FindAll(r => r.StartsWith("POST /action/stream?subject=recsearch "));
                    Assert.Equal(2, searches.Count);
                    Assert.Contains("<date>20260302</date>", searches[0]);
                    Assert.Contains("<date>20260303</date>", searches[1]);
                    Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")), searches[0]);
                }
            }
            finally
            {
                listener.Stop();
                camera.Join(5000);
            }
        }
    }
}
