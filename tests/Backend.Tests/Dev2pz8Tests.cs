using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices 4 (issue 31), part dev2pz (session 8): files of 006_MideDor/src from P to Z brought in this round.
    [Collection("LogFacade.LogManager")]
    public class Dev2pz8Tests
    {
        // A stand-in camera on 127.0.0.1 answering each request by its path (one request a connection).
        private static TcpListener Camera(Func<string, string> answerFor, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var request = new byte[4096];
                            int read = stream.Read(request, 0, request.Length);
                            string text = Encoding.ASCII.GetString(request, 0, read);
                            lock (requests) requests.Add(text);
                            string body = answerFor(text);
                            var answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: application/json\r\nConnection: close\r\nContent-Length: " +
                                body.Length + "\r\n\r\n" + body);
                            stream.Write(answer, 0, answer.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // TimeZoneArchiveSource (the archive provider of the NoviCam plug-in) with ArchiveHelper: the UTC window is asked
        // for in the camera's zone ("TimeZone": -300 is UTC-3) and the records found come back in UTC.
        [Fact]
        public void TimeZoneArchiveSourceListsTheCamerasRecordsInUtc()
        {
            var requests = new List<string>();
            var camera = Camera(request => request.Contains("/TimePrivate")
                ? "{\"Response\":{\"Data\":{\"TimeZone\":\t-300}}}"
                : "{\"Response\":{\"Data\":{\"RecordInfo\":[{\"Begin\":{\"Year\":2024,\"Month\":5,\"MonthDay\":1,\"Hour\":9,\"Minute\":10,\"Second\":0}," +
                  "\"End\":{\"Year\":2024,\"Month\":5,\"MonthDay\":1,\"Hour\":9,\"Minute\":20,\"Second\":30}}]}}}", requests);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var fragments = new TimeZoneArchiveSource(conParams).GetArchiveFragments(
                    new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc), new DateTime(2024, 5, 1, 13, 0, 0, DateTimeKind.Utc));
                Assert.Single(fragments);
                Assert.Equal(new DateTime(2024, 5, 1, 12, 10, 0), fragments[0].StartTime);
                Assert.Equal(new DateTime(2024, 5, 1, 12, 20, 30), fragments[0].EndTime);
                lock (requests)
                {
                    Assert.StartsWith("GET /LAPI/V1.0/System/TimePrivate ", requests[0]);
                    Assert.Contains("Begin=2024/05/01%2009:00:00&End=2024/05/01%2010:00:00", requests[1].Split(new[] { "\r\n" }, StringSplitOptions.None)[0]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
