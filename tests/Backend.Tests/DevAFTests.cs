using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices 2 (issue 29), part devAF (session 14): the drivers of 006_MideDor/src ([0-9A-F]*) that came in, each
    // against a stand-in camera on 127.0.0.1.
    public class DevAFTests
    {
        // The camera's web server on loopback: answers every GET with the given text, one request a connection.
        private static TcpListener HttpCamera(string body, List<string> requests)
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
                            var head = new List<byte>();
                            while (head.Count < 4 || !head.Skip(head.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
                            {
                                int b = stream.ReadByte();
                                if (b < 0)
                                    break;
                                head.Add((byte)b);
                            }
                            lock (requests) requests.Add(Encoding.ASCII.GetString(head.ToArray()));
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length +
                                "\r\nConnection: close\r\n\r\n" + body);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void BewardArchiveProviderListsTheCameraRecordFilesThatOverlapTheRangeSortedByStart()
        {
            // The camera's storage list: name (start stamp, local time), stop date and time, size; one file of the day
            // before, one whose size has too few digits, and the two of the range out of order.
            string list = "A0_20260101_101000.avi 2026-01-01 10:20:00 2097152\r\n" +
                          "A0_20251231_101000.avi 2025-12-31 10:20:00 2097152\r\n" +
                          "A0_20260101_100500.avi 2026-01-01 10:06:00 1234\r\n" +
                          "A0_20260101_100000_20260101_101000.avi 2026-01-01 10:10:00 1048576\r\n";
            var requests = new List<string>();
            var camera = HttpCamera(list, requests);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty,
                    false, false, false, false, "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(),
                    null, null, null, false, false, false);
                var provider = (ArchiveFragmentProvider)Activator.CreateInstance(
                    typeof(ArchiveFragmentProvider).Assembly.GetType("BewardArchiveProvider", true), conParams);

                var start = new DateTime(2026, 1, 1, 10, 0, 0, DateTimeKind.Local).ToUniversalTime();
                var fragments = provider.GetArchiveFragments(start.AddHours(-1), start.AddHours(1));

                Assert.Equal(new[] { start, new DateTime(2026, 1, 1, 10, 10, 0, DateTimeKind.Local).ToUniversalTime() },
                    fragments.Select(f => f.StartTime));
                Assert.Equal(new[] { new DateTime(2026, 1, 1, 10, 10, 0), new DateTime(2026, 1, 1, 10, 20, 0) },
                    fragments.Select(f => f.EndTime));
                lock (requests)
                    Assert.StartsWith("GET /cgi-bin/admin/storagemanagement.cgi?action=list HTTP/1.1", requests.Single());
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
