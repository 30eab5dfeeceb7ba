using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor;
using Xunit;

namespace Backend.Tests
{
    [Collection("LogFacade.LogManager")] // the RTSP client logs through the host's log manager
    public class Basic7Tests
    {
        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.ASCII.GetBytes(text)).Select(b => b.ToString("x2")));
        }

        private static string ReadRequest(Stream stream)
        {
            var bytes = new List<byte>();
            while (bytes.Count < 4 || !bytes.Skip(bytes.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return null;
                bytes.Add((byte)b);
            }
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        // A camera on loopback that wants Digest credentials (RFC 2617, no qop) from DESCRIBE on and checks each
        // request's response value against its method and the uri it names.
        private static Thread DigestCamera(TcpListener listener, List<string> requests, List<bool> checks)
        {
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var thread = new Thread(() =>
            {
                try
                {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    string request;
                    while ((request = ReadRequest(stream)) != null)
                    {
                        requests.Add(request);
                        string method = request.Substring(0, request.IndexOf(' '));
                        string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                        var auth = Regex.Match(request, "Authorization: Digest username=\"(.*?)\", realm=\"(.*?)\", nonce=\"(.*?)\", uri=\"(.*?)\", response=\"(.*?)\"");
                        if (method != "OPTIONS")
                        {
                            bool valid = auth.Success && auth.Groups[5].Value ==
                                Md5(Md5("user:cam:secret") + ":n0nce:" + Md5(method + ":" + auth.Groups[4].Value));
                            if (auth.Success)
                                checks.Add(valid);
                            if (!valid)
                            {
                                string refused = head.Replace("200 OK", "401 Unauthorized") + "WWW-Authenticate: Digest realm=\"cam\", nonce=\"n0nce\"\r\n\r\n";
                                stream.Write(Encoding.ASCII.GetBytes(refused), 0, refused.Length);
                                continue;
                            }
                        }
                        string answer;
                        if (method == "OPTIONS")
                            answer = head + "Public: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN\r\n\r\n";
                        else if (method == "DESCRIBE")
                        {
                            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                                         "a=fmtp:96 packetization-mode=1\r\na=control:trackID=1\r\n";
                            answer = head + "Content-Base: rtsp://127.0.0.1:" + port + "/stream1/\r\nContent-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                        }
                        else if (method == "SETUP")
                            answer = head + "Session: 4711;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
                        else
                            answer = head + "Session: 4711\r\n\r\n";
                        stream.Write(Encoding.ASCII.GetBytes(answer), 0, answer.Length);
                        if (method == "PLAY")
                            break;
                    }
                }
                }
                catch (Exception)
                {
                    // the client went away: the test's own asserts tell what went wrong
                }
            }) { IsBackground = true };
            thread.Start();
            return thread;
        }

        [Fact]
        public void RtspTcpSessionAnswersADigestCameraWithTheResponseOfEachRequestsMethod()
        {
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "basic7-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var requests = new List<string>();
            var checks = new List<bool>();
            var camera = DigestCamera(listener, requests, checks);
            try
            {
                int port = ((IPEndPoint)listener.LocalEndpoint).Port;
                var settings = new RtspStreamSettings
                {
                    Host = "127.0.0.1",
                    Port = port,
                    MediaPath = "/stream1",
                    VideoFormat = Gardalor.Config.VideoStreamFormats.H264,
                    StreamType = NetworkStreamType.VideoOnly,
                    Login = "user",
                    Password = "secret",
                };
                var session = new RtspTcpSession(settings, new StandardTcpClientFactory());
                Assert.True(session.Open());
                Assert.Equal(new[] { "OPTIONS", "DESCRIBE", "DESCRIBE", "SETUP", "PLAY" }, requests.Select(r => r.Substring(0, r.IndexOf(' '))));
                Assert.Equal(new[] { true, true, true }, checks);
                Assert.Contains("uri=\"rtsp://127.0.0.1:" + port + "/stream1\"", requests[2]);
                Assert.Contains("Session: 4711", requests[4]);
            }
            finally
            {
                listener.Stop();
                camera.Join(5000);
            }
        }
    }
}
