using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor;
using Gardalor.Frames.Video;
using Xunit;

namespace Backend.Tests
{
    [Collection("LogFacade.LogManager")] // the RTSP client logs through the host's log manager
    public class Basic5Tests
    {
        private static readonly byte[] Sps = { 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0 };
        private static readonly byte[] Pps = { 0x68, 0xCE, 0x38, 0x80 };
        private static readonly byte[] Idr = { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20, 0x30, 0x40, 0x50, 0x60, 0x70 };  // I slice
        private static readonly byte[] Slice = { 0x41, 0x9A, 0x20, 0x11, 0x22, 0x33, 0x44, 0x55 };  // P slice

        // One RTP packet of payload type 96, interleaved on channel 0.
        private static byte[] Rtp(ushort seq, uint time, bool marker, byte[] payload)
        {
            int length = 12 + payload.Length;
            var header = new byte[] { 0x24, 0, (byte)(length >> 8), (byte)length, 0x80, (byte)((marker ? 0x80 : 0) | 96), (byte)(seq >> 8), (byte)seq,
                (byte)(time >> 24), (byte)(time >> 16), (byte)(time >> 8), (byte)time, 0x11, 0x22, 0x33, 0x44 };
            return header.Concat(payload).ToArray();
        }

        // On the RTCP channel 1: a sender report with one report block, then BYE, which ends the camera's stream.
        private static readonly byte[] Rtcp = new byte[] { 0x24, 1, 0, 60, 0x81, 200, 0, 12, 0x11, 0x22, 0x33, 0x44 }
            .Concat(new byte[44]).Concat(new byte[] { 0x81, 203, 0, 1, 0x11, 0x22, 0x33, 0x44 }).ToArray();

        // A NAL unit cut into FU-A fragments (RFC 6184) of at most size bytes of its body.
        private static List<byte[]> FuA(byte[] nal, int size)
        {
            var result = new List<byte[]>();
            for (int at = 1; at < nal.Length; at += size)
            {
                int count = Math.Min(size, nal.Length - at);
                byte fuHeader = (byte)((nal[0] & 0x1F) | (at == 1 ? 0x80 : 0) | (at + count == nal.Length ? 0x40 : 0));
                result.Add(new[] { (byte)((nal[0] & 0xE0) | 28), fuHeader }.Concat(nal.Skip(at).Take(count)).ToArray());
            }
            return result;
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

        // A camera on loopback that wants Basic credentials for DESCRIBE and, after PLAY, sends an I frame (SPS and
        // PPS as single NAL units, the slice in FU-A fragments), a P frame and RTCP over the RTSP connection.
        private static Thread Camera(TcpListener listener, List<string> requests)
        {
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var thread = new Thread(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    string request;
                    while ((request = ReadRequest(stream)) != null)
                    {
                        requests.Add(request);
                        string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                        string answer;
                        if (request.StartsWith("OPTIONS"))
                            answer = head + "Public: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN\r\n\r\n";
                        else if (request.StartsWith("DESCRIBE") && !request.Contains("Authorization: Basic dXNlcjpzZWNyZXQ="))
                            answer = head.Replace("200 OK", "401 Unauthorized") + "WWW-Authenticate: Basic realm=\"camera\"\r\n\r\n";
                        else if (request.StartsWith("DESCRIBE"))
                        {
                            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                                         "a=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
                            answer = head + "Content-Base: rtsp://127.0.0.1:" + port + "/stream1/\r\nContent-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                        }
                        else if (request.StartsWith("SETUP"))
                            answer = head + "Session: 66334873;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
                        else
                            answer = head + "Session: 66334873\r\n\r\n";
                        var bytes = Encoding.ASCII.GetBytes(answer).ToList();
                        if (request.StartsWith("PLAY"))
                        {
                            ushort seq = 1000;
                            bytes.AddRange(Rtp(seq++, 0, false, Sps));
                            bytes.AddRange(Rtp(seq++, 0, false, Pps));
                            var fragments = FuA(Idr, 5);
                            for (int i = 0; i < fragments.Count; i++)
                                bytes.AddRange(Rtp(seq++, 0, i == fragments.Count - 1, fragments[i]));
                            fragments = FuA(Slice, 4);
                            for (int i = 0; i < fragments.Count; i++)
                                bytes.AddRange(Rtp(seq++, 3600, i == fragments.Count - 1, fragments[i]));
                            bytes.AddRange(Rtcp);
                        }
                        stream.Write(bytes.ToArray(), 0, bytes.Count);
                        if (request.StartsWith("PLAY"))
                            break;
                    }
                }
            });
            thread.Start();
            return thread;
        }

        [Fact]
        public void RtspTcpSessionLogsInPlaysAndItsInterleavedFuAPacketsGiveWholeH264Frames()
        {
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "basic5-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var requests = new List<string>();
            var camera = Camera(listener, requests);
            try
            {
                var settings = new RtspStreamSettings
                {
                    Host = "127.0.0.1",
                    Port = ((IPEndPoint)listener.LocalEndpoint).Port,
                    MediaPath = "/stream1",
                    VideoFormat = Gardalor.Config.VideoStreamFormats.H264,
                    StreamType = NetworkStreamType.VideoOnly,
                    Login = "user",
                    Password = "secret",
                };
                var session = new RtspTcpSession(settings, new StandardTcpClientFactory());
                Assert.True(session.Open());
                Assert.Equal(new[] { "OPTIONS", "DESCRIBE", "DESCRIBE", "SETUP", "PLAY" }, requests.Select(r => r.Substring(0, r.IndexOf(' '))));
                Assert.Contains("Session: 66334873", requests[4]);

                var frames = new List<RawH264Frame>();
                using (var memory = new BytesMemoryManager(1 << 20, 4096))
                {
                    // As the stream decoder joins them: every payload goes to the frame builder, a marked one ends the frame.
                    var builder = new H264FrameBuilder(memory);
                    ByteDataHandler video = (payload, marker, ms) =>
                    {
                        builder.ProcessNalUnit(payload.Buffer, payload.BeginOffset, payload.Length);
                        if (marker)
                            frames.Add(builder.GetNextFrame());
                    };
                    session.StartReceiving(video, null, null, null, CancellationToken.None);  // returns at the camera's BYE
                }

                byte[] start = H264FrameBuilder.StartCode;
                Assert.Equal(2, frames.Count);
                var key = Assert.IsType<RawH264IFrame>(frames[0]);
                Assert.Equal(start.Concat(Sps).Concat(start).Concat(Pps).ToArray(), key.SpecInitData);
                // The key frame leads with the parameter sets (a frame read on its own decodes); the next one does not.
                Assert.Equal(start.Concat(Sps).Concat(start).Concat(Pps).Concat(start).Concat(Idr).ToArray(), Bytes(key.UndecodedRefData));
                Assert.Equal(start.Concat(Slice).ToArray(), Bytes(Assert.IsType<RawH264PFrame>(frames[1]).UndecodedRefData));
            }
            finally
            {
                listener.Stop();
                camera.Join(5000);
            }
        }

        [Fact]
        public void RtspTcpSessionGivesUpWhenTheCameraRefusesItsBasicCredentials()
        {
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "basic5-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var requests = new List<string>();
            var camera = Camera(listener, requests);
            try
            {
                var settings = new RtspStreamSettings
                {
                    Host = "127.0.0.1",
                    Port = ((IPEndPoint)listener.LocalEndpoint).Port,
                    MediaPath = "/stream1",
                    VideoFormat = Gardalor.Config.VideoStreamFormats.H264,
                    StreamType = NetworkStreamType.VideoOnly,
                    Login = "user",
                    Password = "wrong",
                };
                var session = new RtspTcpSession(settings, new StandardTcpClientFactory());
                Assert.Throws<Gardalor.IpDevices.Exceptions.UnauthorizedException>(() => session.Open());
                Assert.Equal(3, requests.Count);  // OPTIONS, DESCRIBE, DESCRIBE with the refused credentials: no third try
                Assert.Contains("Authorization: Basic dXNlcjp3cm9uZw==", requests[2]);
                session.Teardown();
            }
            finally
            {
                listener.Stop();
                camera.Join(5000);
            }
        }

        private static byte[] Bytes(IReferencedBytes bytes)
        {
            return bytes.Buffer.Skip(bytes.Offset).Take(bytes.Length).ToArray();
        }
    }
}
