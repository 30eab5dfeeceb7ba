using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    [Collection("LogFacade.LogManager")] // the drivers log through the host's camera log manager
    public class Dev3af9Tests
    {
        // A camera's CGI pages on loopback: each GET is answered with what the page function gives for its path and query.
        private sealed class CgiCamera
        {
            public readonly int Port;
            public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
            public readonly ConcurrentQueue<string> Bodies = new ConcurrentQueue<string>();
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

            public CgiCamera(Func<string, string> page)
            {
                _listener.Start();
                Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var client = _listener.AcceptTcpClient();
                            new Thread(() => Serve(client, page)) { IsBackground = true }.Start();
                        }
                    }
                    catch (Exception)
                    {
                        // the listener was stopped
                    }
                }) { IsBackground = true }.Start();
            }

            private void Serve(TcpClient client, Func<string, string> page)
            {
                try
                {
                    using (client)
                    {
                        var stream = client.GetStream();
                        stream.ReadTimeout = 10000;
                        var header = new StringBuilder();
                        var buffer = new byte[4096];
                        while (!header.ToString().Contains("\r\n\r\n"))
                        {
                            int n = stream.Read(buffer, 0, buffer.Length);
                            if (n <= 0)
                                return;
                            header.Append(Encoding.ASCII.GetString(buffer, 0, n));
                        }
                        string text = header.ToString();
                        string target = text.Split(' ')[1];
                        var length = System.Text.RegularExpressions.Regex.Match(text, @"Content-Length:\s*(\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                        int bodyStart = text.IndexOf("\r\n\r\n") + 4;
                        var body = new StringBuilder(text.Substring(bodyStart));
                        while (length.Success && body.Length < int.Parse(length.Groups[1].Value))
                        {
                            int n = stream.Read(buffer, 0, buffer.Length);
                            if (n <= 0)
                                break;
                            body.Append(Encoding.ASCII.GetString(buffer, 0, n));
                        }
                        Bodies.Enqueue(body.ToString());
                        Requests.Enqueue(target);
                        string answer = page(target);
                        byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " +
                            answer.Length + "\r\nConnection: close\r\n\r\n" + answer);
                        stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (Exception)
                {
                    // the client went away
                }
            }

            public void Stop()
            {
                _listener.Stop();
            }
        }

        private static ConnectionParameters Camera(int port)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dev3af-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, true, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        [Fact]
        public void ArchiveFragmentsAreListedPageByPageFromTheSystemCgi()
        {
            // The camera (ACTi, as ActiPlugin sets its archive provider) lists its records one a line; the first page
            // ends with MOREDATA, so the provider asks again from offset 2.
            var camera = new CgiCamera(target => target.EndsWith(",RECORDING,0")
                ? "StartUTC=\"1700000000\" StopUTC=\"1700000600\"\r\nStartUTC=\"1700001000\" StopUTC=\"1700001060\"\r\nMOREDATA\r\n"
                : "StartUTC=\"1700002000\" StopUTC=\"1700002030\"\r\n");
            try
            {
                var provider = new ArchiveFragmentProvider6(Camera(camera.Port));
                var from = new DateTime(2023, 11, 14, 0, 0, 0, DateTimeKind.Utc);
                var fragments = provider.GetArchiveFragments(from, from.AddDays(1));

                Assert.Equal(new[] { "/cgi-bin/system?USER=admin&PWD=secret&V2_QUERYLS=1699920000,1700006400,RECORDING,0",
                    "/cgi-bin/system?USER=admin&PWD=secret&V2_QUERYLS=1699920000,1700006400,RECORDING,2" }, camera.Requests.ToArray());
                Assert.Equal(3, fragments.Count);
                Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, DateTimeKind.Utc), fragments[0].StartTime);
                Assert.Equal(TimeSpan.FromMinutes(10), fragments[0].Duration);
                Assert.Equal(new DateTime(2023, 11, 14, 22, 46, 40, DateTimeKind.Utc), fragments[2].StartTime);
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void DvripLoginPasswordIsTheEightCharacterMd5Key()
        {
            // The DVRIP-Web login (MideDor.6's Login, "EncryptType": "MD5") sends the password as eight characters made from
            // the MD5 of the password, two bytes a character; an empty password gives the well-known "tlJwpbo6".
            Assert.Equal("tlJwpbo6", AlphanumericKeyGenerator.ConvertHexToAlphanumericKey(""));
        }

        [Fact]
        public void RecordStreamPathIsReadFromTheCamerasLapiReply()
        {
            // The camera answers the LAPI record stream request with its RTSP address; the archive stream takes its path.
            var camera = new CgiCamera(target => "{\"Response\": {\"Data\": {\"URL\": \"rtsp://127.0.0.1:554/media/video1/record\"}}}");
            try
            {
                string mediaPath;
                Assert.True(CameraMedia.TryGetMediaPath(Camera(camera.Port), out mediaPath));
                Assert.Equal("/LAPI/V1.0/Channel/0/Media/RecordStream", camera.Requests.Single());
                Assert.Equal("/media/video1/record", mediaPath);
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void KedacomArchiveFragmentsAreListedInUtcWithTheHashedLogin()
        {
            // The Kedacom camera (as KedacomArchiveStream makes its provider) gives an authentication id, its zone (+03:00),
            // an id for the prepared search, then the records in camera time, two pages.
            var pages = new Queue<string>(new[]
            {
                "<root><recdata><begintime>2016-10-06T01:14:03</begintime><endtime>2016-10-06T01:29:42</endtime></recdata><isfinished>false</isfinished></root>",
                "<root><recdata><begintime>2016-10-06T01:29:40</begintime><endtime>2016-10-06T01:40:00</endtime></recdata><isfinished>true</isfinished></root>"
            });
            var camera = new CgiCamera(target =>
                target == "/kdsapi/link/authenticationid" ? "<contentroot><authenticationid>a1b2</authenticationid></contentroot>" :
                target == "/kdsapi/system/time/info" ? "<contentroot><timezone>+03:00</timezone></contentroot>" :
                target == "/kdsapi/rec/1/preparegetrecdata" ? "<contentroot><preparerecdatainfo><id>7</id></preparerecdatainfo></contentroot>" :
                target == "/kdsapi/rec/1/getrecdata" ? pages.Dequeue() : "");
            try
            {
                var provider = new ArchiveFragmentsProvider2(Camera(camera.Port), null);
                var fragments = provider.GetArchiveFragments(new DateTime(2016, 10, 5, 21, 0, 0, DateTimeKind.Utc),
                    new DateTime(2016, 10, 6, 21, 0, 0, DateTimeKind.Utc));

                Assert.Equal(2, fragments.Count);
                Assert.Equal(new DateTime(2016, 10, 5, 22, 14, 3), fragments[0].StartTime);
                Assert.Equal(new DateTime(2016, 10, 5, 22, 29, 43), fragments[1].StartTime); // the overlap is cut off
                string hash;
                using (var md5 = System.Security.Cryptography.MD5.Create())
                    hash = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes("admin,secret,a1b2")).Select(b => b.ToString("x2")));
                string prepare = camera.Bodies.Single(b => b.Contains("<preparerecdataparam"));
                Assert.Contains("<password>" + Convert.ToBase64String(Encoding.ASCII.GetBytes(hash)) + "</password>", prepare);
                Assert.Contains("<begintime>2016-10-06T00:00:00</begintime>", prepare); // asked for in camera time
            }
            finally
            {
                camera.Stop();
            }
        }

        // A ZLAV packet of the recorder's stream: a 32-byte header with the length big-endian at offset 4, then the bytes.
        private static byte[] ZlavPacket(byte[] content)
        {
            var header = new byte[32];
            header[4] = (byte)(content.Length >> 8);
            header[5] = (byte)content.Length;
            return header.Concat(content).ToArray();
        }

        // A frame: ZLAV, its type at 4, sequence number (big-endian) at 8, time stamp (ms, big-endian) at 20, header
        // of 36 (I frame) or 24 (P frame) bytes, the payload, zlav.
        private static byte[] ZlavFrame(byte type, uint sequence, int stamp, byte[] payload)
        {
            var header = new byte[type == 0xfd ? 36 : 24];
            Encoding.ASCII.GetBytes("ZLAV").CopyTo(header, 0);
            header[4] = type;
            new[] { (byte)(sequence >> 24), (byte)(sequence >> 16), (byte)(sequence >> 8), (byte)sequence }.CopyTo(header, 8);
            new[] { (byte)(stamp >> 24), (byte)(stamp >> 16), (byte)(stamp >> 8), (byte)stamp }.CopyTo(header, 20);
            return header.Concat(payload).Concat(Encoding.ASCII.GetBytes("zlav")).ToArray();
        }

        [Fact]
        public void ZlavFramesSplitOverPacketsAreJoinedAndTimedUntilTheEndOfFile()
        {
            // An I frame in one packet, then a P frame 40 ms later cut over two packets, then the end-of-file header.
            byte[] second = ZlavFrame(0xfc, 2, 1040, new byte[] { 7, 8, 9 });
            var stream = new MemoryStream(ZlavPacket(ZlavFrame(0xfd, 1, 1000, new byte[] { 1, 2, 3, 4 }))
                .Concat(ZlavPacket(second.Take(10).ToArray())).Concat(ZlavPacket(second.Skip(10).ToArray()))
                .Concat(new byte[] { 0xbb, 0x11, 0xee }).Concat(new byte[29]).ToArray());
            var frames = new List<Tuple<byte[], TimeSpan>>();
            using (var reader = new FrameReader2(stream, new BytesMemoryManager(1024 * 1024, 4096)))
            {
                reader.FrameReceived += (sender, e) => frames.Add(Tuple.Create(
                    e.Frame.Buffer.Skip(e.Frame.Offset).Take(e.Frame.Length).ToArray(), e.Timestamp));
                Assert.Throws<MideDor.DevCon.GarvoLix.Models.GarvoLix_R04_08_LB.Archive.ArchiveException.EndOfFileException>(
                    () => reader.ReadLoop(CancellationToken.None));
            }

            Assert.Equal(2, frames.Count);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, frames[0].Item1);
            Assert.Equal(TimeSpan.Zero, frames[0].Item2);
            Assert.Equal(new byte[] { 7, 8, 9 }, frames[1].Item1);
            Assert.Equal(TimeSpan.FromMilliseconds(40), frames[1].Item2);
        }

        [Fact]
        public void FirmwareVersionIsReadFromTheHtmlInfoPage()
        {
            // The camera's /common/info.cgi wraps its key=value lines in HTML; the capabilities give "version Build: build".
            var camera = new CgiCamera(target => target == "/common/info.cgi"
                ? "<html><body>\nmodel=DCS\n<br>version=2.01.04<br>\nbuild=1207<br>\n</body></html>" : "");
            try
            {
                var provider = new DeviceInfoProvider(Camera(camera.Port));
                DeviceCapabilities capabilities = null;
                Exception failure = null;
                using (var done = new ManualResetEventSlim())
                {
                    provider.BeginGetCapabilities(result =>
                    {
                        try { capabilities = provider.EndGetCapabilities(result); }
                        catch (Exception ex) { failure = ex; }
                        done.Set();
                    }, null);
                    Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
                }

                Assert.Null(failure);
                Assert.Equal("2.01.04 Build: 1207", capabilities.FirmwareVersion);
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void AxisRecordingsOfTheSdCardAreListedInTimeOrder()
        {
            // The camera lists its SD card recordings out of order, the last one still running (no stop time).
            var camera = new CgiCamera(target => target.StartsWith("/axis-cgi/record/list.cgi")
                ? "<?xml version=\"1.0\"?><root><recordings totalnumberofrecordings=\"2\">" +
                  "<recording diskid=\"SD_DISK\" recordingid=\"r2\" starttime=\"2020-05-01T12:00:00.000Z\" stoptime=\"\"/>" +
                  "<recording diskid=\"SD_DISK\" recordingid=\"r1\" starttime=\"2020-05-01T10:00:00.000Z\" stoptime=\"2020-05-01T11:00:00.000Z\"/>" +
                  "</recordings></root>" : "");
            try
            {
                var provider = new AxisArchiveProvider(Camera(camera.Port));
                var fragments = provider.GetArchiveFragments(new DateTime(2020, 5, 1, 0, 0, 0, DateTimeKind.Utc),
                    new DateTime(2020, 5, 2, 0, 0, 0, DateTimeKind.Utc));

                Assert.StartsWith("/axis-cgi/record/list.cgi?recordingid=all&diskid=SD_DISK&starttime=2020-05-01T00:00:00.0000000Z", camera.Requests.Single());
                Assert.Equal(2, fragments.Count);
                Assert.Equal(new DateTime(2020, 5, 1, 10, 0, 0, DateTimeKind.Utc), fragments[0].StartTime.ToUniversalTime());
                Assert.Equal(TimeSpan.FromHours(1), fragments[0].Duration);
                Assert.Equal(new DateTime(2020, 5, 1, 12, 0, 0, DateTimeKind.Utc), fragments[1].StartTime.ToUniversalTime());
                Assert.True(fragments[1].EndTime > DateTime.UtcNow.AddMinutes(-3)); // still recording: up to two minutes ago
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void RtspPortIsReadFromTheNetworkConfigurationOfAFirmwareFrom3001On()
        {
            // Firmware 3.1 (not below 3.0.0.1) answers the port in its network configuration, RTSPPort(...value=8554).
            var camera = new CgiCamera(target =>
                target.StartsWith("/cgi-bin/SystemInformationConfiguration.cgi") ? "FirmwareVersion(format=version&value=3.1.0.0)\r\n" :
                target.StartsWith("/cgi-bin/NetworkConfiguration.cgi") ? "NetWorkConfiguration(groupID=1000&RTSPName=\"LIVE\"&RTSPPort(description=\"RTSP\"&min=0&max=65535&value=8554)&HTTPv6Port=80)" :
                target.StartsWith("/cgi-bin/getcamera.cgi") ? "rtspPort=\"7554\";" : "");
            try
            {
                var client = new CameraHttpClient(Camera(camera.Port));
                Assert.False(client.IsNewFw());
                Assert.Equal(8554, client.GetRtspPort());
                Assert.DoesNotContain("/cgi-bin/getcamera.cgi", camera.Requests);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
