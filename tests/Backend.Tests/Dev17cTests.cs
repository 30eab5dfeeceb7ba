using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using Xunit;

namespace Backend.Tests
{
    // Devices 4 (issues 24, 31), part dev17c (session 13): files P-Z directly in 006_MideDor/src: the Uniview archive
    // search against a stand-in camera on 127.0.0.1, the SDP parser on a camera's DESCRIBE answer.
    [Collection("LogFacade.LogManager")] // the drivers log through the host's camera log manager
    public class Dev17cTests
    {
        // A stand-in camera: answers each HTTP request (head and body read) with reply(body, path), one request a
        // connection, and notes "METHOD path body".
        private static TcpListener Camera(List<string> requests, Func<string, string, string> reply)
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
                            var length = System.Text.RegularExpressions.Regex.Match(head.ToString(), "Content-Length: (\\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            var body = new StringBuilder();
                            for (int n = length.Success ? int.Parse(length.Groups[1].Value) : 0; n > 0; n--) body.Append((char)s.ReadByte());
                            string[] parts = head.ToString().Split(' ');
                            lock (requests) requests.Add(parts[0] + " " + parts[1] + " " + body);
                            string answer = reply(body.ToString(), parts[1]);
                            byte[] bytes = Encoding.ASCII.GetBytes((answer == null ? "HTTP/1.0 404 Not Found\r\nContent-Length: 0" : "HTTP/1.0 200 OK\r\nContent-Length: " + answer.Length)
                                + "\r\nConnection: close\r\n\r\n" + (answer ?? ""));
                            s.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static ConnectionParameters Params(TcpListener camera)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "dev17c-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        private static Type Driver(string typeName)
        {
            return typeof(CameraStreamBase).Assembly.GetType(typeName, true);
        }

        // UniviewNvr's ArchiveSearchProvider: logs in (MD5 of the password), asks for a task number with the login handle,
        // then for the records of channel 1 in that range; each u32Begin/u32End pair of recordListV2 is one fragment (UTC).
        [Fact]
        public void UniviewArchiveSearchLogsInAndListsTheRecordedFragments()
        {
            var requests = new List<string>();
            var camera = Camera(requests, (body, path) =>
            {
                if (path != "/cgi-bin/main-cgi") return null;
                if (body.Contains("szUserLoginCert")) return "{\"u32UserLoginHandle\":4711,\"u32ErrorCode\":0}";
                if (body.Contains("\"cmd\":88")) return "{\"u32Task_No\": 9,\"u32ErrorCode\":0}";
                if (body.Contains("\"cmd\":78"))
                    return "{\"recordListV2\":\t[{\"u32Begin\":\t1700000000,\"u32End\":\t1700003600},{\"u32Begin\":\t1700007200,\"u32End\":\t1700010800}]}";
                return null;
            });
            try
            {
                var provider = (ArchiveFragmentProvider)Activator.CreateInstance(Driver("ArchiveSearchProvider"), Params(camera));
                var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

                var fragments = provider.GetArchiveFragments(epoch.AddSeconds(1699990000), epoch.AddSeconds(1700020000));

                Assert.Equal(2, fragments.Count);
                Assert.Equal(epoch.AddSeconds(1700000000), fragments[0].StartTime);
                Assert.Equal(epoch.AddSeconds(1700010800), fragments[1].EndTime);
                string[] sent;
                lock (requests) sent = requests.ToArray();
                Assert.Equal(3, sent.Length);
                Assert.Contains("szUserName=admin", sent[0]);
                Assert.Contains("szUserLoginCert=5ebe2294ecd0e0f08eab7690d2a6ee69", sent[0]); // MD5("secret")
                Assert.Contains("\"u32UserLoginHandle\":4711", sent[1]);
                Assert.Contains("\"u32Task_No\":9,\"u32Begin\":1699990000,\"u32End\":1700020000", sent[2]);
                Assert.Matches("\"astResourceCode\":\\[\"1100([0-9a-f]{2})00010000\\1\"\\]", sent[2]); // the channel, twice in hex
            }
            finally { camera.Stop(); }
        }

        // RtspSessionParser2: the DESCRIBE answer's Content-Base, payload types and track ids, the SPS/PPS of
        // sprop-parameter-sets behind a start code, and an audio config naming the codec (PCMA = G711A).
        [Fact]
        public void RtspSessionParser2ReadsTheCamerasSdp()
        {
            string describe = "RTSP/1.0 200 OK\r\nCSeq: 2\r\nContent-Base: rtsp://10.0.0.5/live/\r\nContent-Type: application/sdp\r\n\r\n" +
                "v=0\r\no=- 1 1 IN IP4 10.0.0.5\r\ns=Live\r\nt=0 0\r\n" +
                "m=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;sprop-parameter-sets=Z0IAKeKQ,aM48gA==\r\na=control:track1\r\n" +
                "m=audio 0 RTP/AVP 8\r\na=rtpmap:8 PCMA/8000\r\na=control:track2\r\n";
            var parser = new RtspSessionParser2 { RequestedStreamType = RtspStreamType.VideoAndAudio };

            Assert.True(parser.ParseSdp(describe, false));

            Assert.Equal(96, parser.VideoPayloadNumber);
            Assert.Equal("track1", parser.VideoTrackId);
            Assert.Equal(8, parser.AudioPayloadNumber);
            Assert.Equal(RtspStreamType.VideoAndAudio, parser.StreamType);
            Assert.Equal(new byte[] { 0, 0, 0, 1 }.Concat(Convert.FromBase64String("Z0IAKeKQ")).ToArray(), parser.SpsBytes);
            Assert.Equal("G711A", Encoding.UTF8.GetString(parser.AudioSpecificConfig, 4, parser.AudioSpecificConfig.Length - 4));
        }
    }
}
