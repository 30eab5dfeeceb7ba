using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MideDor.DevCon.ZalraRex.Basic.RTP.Core;
using Xunit;

namespace Backend.Tests
{
    // Issues 29-31 (part icamera29, session 29): 006's ZalraRex RTSP clients on their base RTSPScheme (session state the
    // built RtpMessageProcessorBase, interleaved reading by the built InterleavedPacketReader3), against a stand-in
    // camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")] // the RTSP exchange logs through the host's log manager
    public class Icamera29Tests
    {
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

        private static byte[] Rtp(ushort seq, bool marker, byte[] payload)
        {
            int length = 12 + payload.Length;
            return new byte[] { 0x24, 0, (byte)(length >> 8), (byte)length, 0x80, (byte)((marker ? 0x80 : 0) | 96), (byte)(seq >> 8), (byte)seq,
                0, 0, 0, 0, 0x11, 0x22, 0x33, 0x44 }.Concat(payload).ToArray();
        }

        private const string Mpeg4Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001B001\r\na=control:track1\r\n";

        private static readonly byte[] Part1 = { 0x00, 0x00, 0x01, 0xB6, 0x10, 0x20 };
        private static readonly byte[] Part2 = { 0x30, 0x40, 0x50 };

        // The camera's RTSP server on loopback: answers DESCRIBE with the SDP, SETUP with interleaved channels 0-1 and,
        // after answering PLAY, sends one frame in two RTP packets on channel 0 and hangs up.
        private static TcpListener RtspCamera(List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        string request;
                        while ((request = ReadRequest(stream)) != null)
                        {
                            lock (requests) requests.Add(request);
                            string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            string answer = head + "Session: 7\r\n\r\n";
                            if (request.StartsWith("DESCRIBE"))
                                answer = head + "Content-Type: application/sdp\r\nContent-Length: " + Mpeg4Sdp.Length + "\r\n\r\n" + Mpeg4Sdp;
                            else if (request.StartsWith("SETUP"))
                                answer = head + "Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\nSession: 7;timeout=60\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                            if (request.StartsWith("PLAY"))
                            {
                                bytes = Rtp(1, false, Part1).Concat(Rtp(2, true, Part2)).ToArray();
                                stream.Write(bytes, 0, bytes.Length);
                                break;
                            }
                        }
                    }
                }
                catch (Exception) { } // the client hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The camera's RTSP-over-HTTP tunnel on loopback: a GET connection answered 200 that carries every answer back,
        // then a POST connection whose body is the base64 RTSP requests; the RTSP answers are those of RtspCamera, and
        // after answering PLAY it sends the frame's two RTP packets on the GET connection and hangs up.
        private static TcpListener TunnelCamera(List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (var get = listener.AcceptTcpClient())
                    using (var getStream = get.GetStream())
                    {
                        lock (requests) requests.Add(ReadRequest(getStream));
                        var bytes = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: application/x-rtsp-tunnelled\r\n\r\n");
                        getStream.Write(bytes, 0, bytes.Length);
                        using (var post = listener.AcceptTcpClient())
                        using (var postStream = post.GetStream())
                        {
                            lock (requests) requests.Add(ReadRequest(postStream));
                            var text = new StringBuilder();
                            var buffer = new byte[4096];
                            int read;
                            while ((read = postStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                text.Append(Encoding.ASCII.GetString(buffer, 0, read));
                                if (text.Length % 4 != 0)
                                    continue;
                                string request = Encoding.ASCII.GetString(Convert.FromBase64String(text.ToString()));
                                if (!request.EndsWith("\r\n\r\n"))
                                    continue;
                                text.Clear();
                                lock (requests) requests.Add(request);
                                string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                                string answer = head + "Session: 7\r\n\r\n";
                                if (request.StartsWith("DESCRIBE"))
                                    answer = head + "Content-Type: application/sdp\r\nContent-Length: " + Mpeg4Sdp.Length + "\r\n\r\n" + Mpeg4Sdp;
                                else if (request.StartsWith("SETUP"))
                                    answer = head + "Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\nSession: 7;timeout=60\r\n\r\n";
                                bytes = Encoding.ASCII.GetBytes(answer);
                                getStream.Write(bytes, 0, bytes.Length);
                                if (request.StartsWith("PLAY"))
                                {
                                    bytes = Rtp(1, false, Part1).Concat(Rtp(2, true, Part2)).ToArray();
                                    getStream.Write(bytes, 0, bytes.Length);
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception) { } // the client hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // Reads the frames SetFrameCallbacks delivers until the camera hangs up (the built reader reports that end of the
        // stream as its socket error, as the clients' callers expect).
        private static List<Tuple<byte[], bool>> ReadFrames(RTSPScheme client)
        {
            var video = new List<Tuple<byte[], bool>>();
            Exception failure = null;
            var reader = new Thread(() =>
            {
                try { client.SetFrameCallbacks((data, marker) => { lock (video) video.Add(Tuple.Create(data, marker)); }, (data, marker) => { }); }
                catch (Exception ex) { failure = ex; }
            }) { IsBackground = true };
            reader.Start();
            Assert.True(reader.Join(10000), "the reader did not end when the camera hung up");
            Assert.NotNull(failure);
            Assert.Equal("Ошибка чтения из сокета 3", failure.Message);
            lock (video) return video.ToList();
        }

        // The SDP's config first, then each RTP payload of channel 0 with its marker.
        private static void AssertFrames(List<Tuple<byte[], bool>> video)
        {
            Assert.Equal(3, video.Count);
            Assert.Equal(new byte[] { 0x00, 0x00, 0x01, 0xB0, 0x01 }, video[0].Item1.Take(5).ToArray());
            Assert.Equal(Part1, video[1].Item1);
            Assert.False(video[1].Item2);
            Assert.Equal(Part2, video[2].Item1);
            Assert.True(video[2].Item2);
        }

        // RtspStreamSession2 (RTSP over TCP with the MPEG-4 SDP parser SdpTrackParser2): the handshake asks the camera for
        // the path with the login as Basic authorization, sets up the video track interleaved and plays; the frame
        // callback gets the SDP's config first, then each RTP payload of channel 0 with its marker, until the camera
        // hangs up (which ends the reading with the reader's socket error).
        [Fact]
        public void RtspStreamSession2PlaysTheCamerasVideoInterleaved()
        {
            var requests = new List<string>();
            var camera = RtspCamera(requests);
            int port = ((IPEndPoint)camera.LocalEndpoint).Port;
            var session = new RtspStreamSession2("admin", "secret", RtspStreamType.VideoOnly, "127.0.0.1", port, "/live/ch0", false, false);
            try
            {
                Assert.True(session.RunHandshake(), string.Join("|", requests.ToArray()));
                Assert.Equal(RtspStreamType.VideoOnly, session.StreamType);

                AssertFrames(ReadFrames(session));
                string[] sent;
                lock (requests) sent = requests.ToArray();
                Assert.Equal(new[] { "DESCRIBE", "SETUP", "PLAY" }, sent.Select(r => r.Split(' ')[0]).ToArray());
                Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + port + "/live/ch0 RTSP/1.0\r\n", sent[0]);
                Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")) + "\r\n", sent[0]);
                Assert.StartsWith("SETUP rtsp://127.0.0.1:" + port + "/live/ch0/track1 RTSP/1.0\r\n", sent[1]);
                Assert.Contains("Transport: RTP/AVP/TCP;unicast\r\n", sent[1]);
                Assert.Matches(@"\r\nSession: +7\r\n", sent[2]); // the session id the SETUP answer gave
            }
            finally
            {
                session.Stop();
                camera.Stop();
            }
        }
        // RtspHttpTunnelCamera (RTSP tunnelled through HTTP, the same MPEG-4 SDP parser): the GET connection asks for the
        // path with a session cookie and the login as Basic authorization, the POST connection carries the same cookie
        // and then each RTSP request base64-encoded; answers and the interleaved RTP come back on the GET connection.
        [Fact]
        public void RtspHttpTunnelCameraPlaysTheCamerasVideoThroughTheHttpTunnel()
        {
            var requests = new List<string>();
            var camera = TunnelCamera(requests);
            int port = ((IPEndPoint)camera.LocalEndpoint).Port;
            var session = new RtspHttpTunnelCamera("admin", "secret", RtspStreamType.VideoOnly, "127.0.0.1", port, "/live/ch0", false, false);
            try
            {
                Assert.True(session.RunHandshake(), string.Join("|", requests.ToArray()));
                AssertFrames(ReadFrames(session));

                string[] sent;
                lock (requests) sent = requests.ToArray();
                Assert.Equal(new[] { "GET", "POST", "DESCRIBE", "SETUP", "PLAY" }, sent.Select(r => r.Split(' ')[0]).ToArray());
                string auth = "Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")) + "\r\n";
                Assert.StartsWith("GET /live/ch0 HTTP/1.1\r\n", sent[0]);
                Assert.Contains("Host: 127.0.0.1:" + port + "\r\n", sent[0]);
                Assert.Contains(auth, sent[0]);
                string cookie = Regex.Match(sent[0], @"x-sessioncookie: (\w+)").Groups[1].Value;
                Assert.NotEmpty(cookie);
                Assert.StartsWith("POST /live/ch0 HTTP/1.1\r\nContent-Type: application/x-rtsp-tunnelled\r\nx-sessioncookie: " + cookie + "\r\n", sent[1]);
                Assert.StartsWith("DESCRIBE rtsp://127.0.0.1/live/ch0 RTSP/1.0\r\n", sent[2]);
                Assert.Contains(auth, sent[2]);
                Assert.Matches(@"\r\nSession: +7\r\n", sent[4]); // the session id the SETUP answer gave
            }
            finally
            {
                session.Stop();
                camera.Stop();
            }
        }
    }
}
