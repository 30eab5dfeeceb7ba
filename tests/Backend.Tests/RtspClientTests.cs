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
using Basic.Device.MultiChanneling;
using Basic.Exceptions;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Queues;
using CameraStreaming;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Acumen.Basic.RTP.Core;
using MideDor.DevCon.CNB.Basic.Parser;
using MideDor.DevCon.Vivotek.Basic.RTP.Core;
using MideDor.DevCon.ZalraRex.Basic.RTP.Core;
using Xunit;

namespace Backend.Tests
{
    // The RTSP clients of 006's drivers, against stand-in cameras on 127.0.0.1 (RTSP over TCP with interleaved RTP,
    // RTSP tunnelled in HTTP, RTP over UDP): their sources and sessions (Vivotek, EQUIP, Linksys and others' TCP and
    // tunnel sessions, with Basic and Digest logins), the TCP RTSP client's three sources (RtspSourcePlain,
    // RtspSourceWithInit, RtspSourceWithMetadata on RtspStreamClient) and their interleaved reader
    // (CameraStreaming.InterleavedRtpReader), the TCP-interleaved reader of 006_MideDor/src, UdpPacketReceiver (RTP
    // over UDP to a StreamChannel), the RTP packet and header classes, and 006's ZalraRex RTSP clients on their base
    // RTSPScheme (session state RtpMessageProcessorBase, interleaved reading by InterleavedPacketReader3).
    [Collection("LogFacade.LogManager")]
    public class RtspClientTests
    {
        internal static readonly byte[] Sps = { 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0 };

        internal static readonly byte[] Pps = { 0x68, 0xCE, 0x38, 0x80 };

        internal static readonly byte[] Idr = { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private static readonly byte[] StartCode = { 0, 0, 0, 1 };

        // One RTP packet of payload type 96, interleaved on channel 0.
        private static byte[] Rtp(ushort seq, bool marker, byte[] payload)
        {
            int length = 12 + payload.Length;
            var header = new byte[] { 0x24, 0, (byte)(length >> 8), (byte)length, 0x80, (byte)((marker ? 0x80 : 0) | 96), (byte)(seq >> 8), (byte)seq,
                0, 0, 0x0E, 0x10, 0x11, 0x22, 0x33, 0x44 };
            return header.Concat(payload).ToArray();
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

        private static string Answer(string request, string sdp)
        {
            string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: ?(\d+)").Groups[1].Value + "\r\n";
            if (request.StartsWith("OPTIONS"))
                return head + "Public: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN\r\n\r\n";
            if (request.StartsWith("DESCRIBE"))
                return head + "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
            if (request.StartsWith("SETUP"))
                return head + "Session: 4711;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
            return head + "Session: 4711\r\n\r\n";
        }

        // A camera on loopback: answers each RTSP request, the SETUP with interleaved channels 0-1, and after PLAY
        // sends the packets given and closes the connection.
        private static Thread Camera(TcpListener listener, List<string> requests, string sdp, byte[][] packets)
        {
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
                            lock (requests)
                                requests.Add(request);
                            string answer = Answer(request, sdp);
                            var bytes = Encoding.ASCII.GetBytes(answer).ToList();
                            if (request.StartsWith("PLAY"))
                                foreach (var packet in packets)
                                    bytes.AddRange(packet);
                            stream.Write(bytes.ToArray(), 0, bytes.Count);
                            if (request.StartsWith("PLAY"))
                                break;
                        }
                    }
                }
                catch (Exception)
                {
                    // the listener was stopped before the client came
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        // A camera tunnelling RTSP in HTTP on loopback: the GET connection gets the answers and, after PLAY, the packets
        // given; the POST connection carries the requests in Base64.
        private static Thread TunnelCamera(TcpListener listener, List<string> requests, string sdp, byte[][] packets)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    using (var get = listener.AcceptTcpClient())
                    using (var getStream = get.GetStream())
                    {
                        lock (requests)
                            requests.Add(ReadRequest(getStream));
                        var ok = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: application/x-rtsp-tunnelled\r\n\r\n");
                        getStream.Write(ok, 0, ok.Length);
                        using (var post = listener.AcceptTcpClient())
                        using (var postStream = post.GetStream())
                        {
                            lock (requests)
                                requests.Add(ReadRequest(postStream));
                            var text = new StringBuilder();
                            var buffer = new byte[4096];
                            int count;
                            while ((count = postStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                text.Append(Encoding.ASCII.GetString(buffer, 0, count));
                                string request;
                                try
                                {
                                    request = Encoding.ASCII.GetString(Convert.FromBase64String(text.ToString()));
                                }
                                catch (FormatException)
                                {
                                    continue;  // the rest of the request is still on its way
                                }
                                if (!request.EndsWith("\r\n\r\n"))
                                    continue;
                                text.Clear();
                                lock (requests)
                                    requests.Add(request);
                                var bytes = Encoding.ASCII.GetBytes(Answer(request, sdp)).ToList();
                                if (request.StartsWith("PLAY"))
                                    foreach (var packet in packets)
                                        bytes.AddRange(packet);
                                getStream.Write(bytes.ToArray(), 0, bytes.Count);
                                if (request.StartsWith("PLAY"))
                                    break;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // the listener was stopped before the client came
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        private static string[] Methods(List<string> requests)
        {
            lock (requests)
                return requests.Select(r => r.Substring(0, r.IndexOf(' '))).ToArray();
        }

        // Reads until the camera closes the connection (the reader then throws, as it does on a dropped camera).
        private static void Receive(Action run)
        {
            try
            {
                run();
            }
            catch (Exception)
            {
            }
        }

        [Fact]
        public void VivotekTcpSourceSendsTheDescribedParameterSetsThenFramesWithTheStartCode()
        {
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "rtsp-client-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var requests = new List<string>();
            string sdp = "v=0\r\ns=Session\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                         "a=fmtp:96 packetization-mode=1;sprop-parameter-sets=" + Convert.ToBase64String(Sps) + "," + Convert.ToBase64String(Pps) +
                         "\r\na=control:trackID=1\r\n";
            var camera = Camera(listener, requests, sdp, new[] { Rtp(7, true, Idr) });
            var source = new TcpRtspVideoSource("root", "pass", MideDor.DevCon.Vivotek.Basic.RTP.Core.RtspStreamType.VideoOnly, "127.0.0.1", port, "/live.sdp", false, false);
            try
            {
                Assert.True(source.Connect());
                Assert.Equal(new[] { "DESCRIBE", "SETUP", "PLAY" }, Methods(requests));
                Assert.StartsWith("SETUP rtsp://127.0.0.1:" + port + "/live.sdp/trackID=1 ", requests[1]);

                var video = new List<Tuple<byte[], bool>>();
                Receive(() => source.StartReceiving((data, key) => video.Add(Tuple.Create(data, key)), null, CancellationToken.None));

                Assert.Equal(3, video.Count);
                Assert.Equal(StartCode.Concat(Sps).ToArray(), video[0].Item1);
                Assert.Equal(StartCode.Concat(Pps).ToArray(), video[1].Item1);
                Assert.Equal(StartCode.Concat(Idr).ToArray(), video[2].Item1);
                Assert.True(video[2].Item2);
            }
            finally
            {
                source.Stop();
                listener.Stop();
                camera.Join(5000);
            }
        }

        [Fact]
        public void GenericTcpSourcePassesThePayloadsOfItsTrackAsTheyCome()
        {
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "rtsp-client-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var requests = new List<string>();
            string sdp = "v=0\r\ns=Session\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\na=control:trackID=1\r\n";
            byte[] first = { 0x7C, 0x85, 1, 2, 3 }, second = { 0x7C, 0x45, 4, 5 };
            var camera = Camera(listener, requests, sdp, new[] { Rtp(20, false, first), Rtp(21, true, second) });
            var source = new TcpRtspSource("admin", "admin", MideDor.DevCon.Vivotek.Basic.RTP.Core.RtspStreamType.VideoOnly, "127.0.0.1", port, "/h264", false, false);
            try
            {
                Assert.True(source.Connect());
                Assert.Equal(new[] { "DESCRIBE", "SETUP", "PLAY" }, Methods(requests));

                var video = new List<Tuple<byte[], bool>>();
                Receive(() => source.StartReceiving((data, key) => video.Add(Tuple.Create(data, key)), null, CancellationToken.None));

                // No parameter sets and no start code: the generic parser knows no codec.
                Assert.Equal(2, video.Count);
                Assert.Equal(first, video[0].Item1);
                Assert.False(video[0].Item2);
                Assert.Equal(second, video[1].Item1);
                Assert.True(video[1].Item2);
            }
            finally
            {
                source.Stop();
                listener.Stop();
                camera.Join(5000);
            }
        }

        private static RtspStreamSettings Mpeg4Settings(int port)
        {
            return new RtspStreamSettings
            {
                Host = "127.0.0.1",
                Port = port,
                MediaPath = "/mpeg4",
                VideoFormat = Gardalor.Config.VideoStreamFormats.MPEG4,
                StreamType = Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.VideoOnly,
            };
        }

        // An EQUIP camera describes its MPEG-4 track without the config the built MPEG-4 handler asks for.
        private const string EquipSdp = "v=0\r\ns=Session\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 MP4V-ES/90000\r\na=control:trackID=1\r\n";

        [Fact]
        public void EquipInterleavedConnectionPlaysAnMpeg4TrackWithoutConfigThatTheBuiltSessionRefuses()
        {
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "rtsp-client-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var requests = new List<string>();
            var camera = Camera(listener, requests, EquipSdp, new byte[0][]);
            var connection = new EquipRtspConnection(Mpeg4Settings(port), new StandardTcpClientFactory());
            try
            {
                Assert.True(connection.Open());
                Assert.Equal(new[] { "OPTIONS", "DESCRIBE", "SETUP", "PLAY" }, Methods(requests));
                Assert.Contains("interleaved=", requests[2]);
                Assert.Equal(Basic.Protocols.RtspRtp.Rtsp.NetworkStreamType.VideoOnly, connection.StreamType);
            }
            finally
            {
                connection.Teardown();
                listener.Stop();
                camera.Join(5000);
            }

            // The built TCP session with the MPEG-4 handler stops at the same description.
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            requests = new List<string>();
            camera = Camera(listener, requests, EquipSdp, new byte[0][]);
            var session = new RtspTcpSession(Mpeg4Settings(((IPEndPoint)listener.LocalEndpoint).Port), new StandardTcpClientFactory());
            try
            {
                Assert.False(session.Open());
                Assert.DoesNotContain("SETUP", Methods(requests));
            }
            finally
            {
                session.Teardown();
                listener.Stop();
                camera.Join(5000);
            }
        }

        [Fact]
        public void TunnelledMpeg4SourceSendsTheDescribedConfigThenThePayloads()
        {
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "rtsp-client-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var requests = new List<string>();
            byte[] config = { 0x00, 0x00, 0x01, 0xB0, 0x01, 0x00, 0x00, 0x01, 0xB5 };
            string sdp = "v=0\r\ns=Session\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 MP4V-ES/90000\r\n" +
                         "a=fmtp:96 profile-level-id=1;config=" + BitConverter.ToString(config).Replace("-", "") + "\r\na=control:trackID=1\r\n";
            byte[] vop = { 0x00, 0x00, 0x01, 0xB6, 0x10, 0x20, 0x30 };
            var camera = TunnelCamera(listener, requests, sdp, new[] { Rtp(3, true, vop) });
            var source = new UdpRtspSource("user", "secret", MideDor.DevCon.Vivotek.Basic.RTP.Core.RtspStreamType.VideoOnly, "127.0.0.1", port, "/mpeg4/media.amp", false, false);
            try
            {
                Assert.True(source.Connect());
                Assert.Equal(new[] { "GET", "POST", "DESCRIBE", "SETUP", "PLAY" }, Methods(requests));
                Assert.Contains("x-sessioncookie: ", requests[0]);
                Assert.Contains("Authorization: Basic dXNlcjpzZWNyZXQ=", requests[1]);

                var video = new List<Tuple<byte[], bool>>();
                Receive(() => source.StartReceiving((data, key) => video.Add(Tuple.Create(data, key)), null, CancellationToken.None));

                Assert.Equal(2, video.Count);
                // The parser keeps the config in a block of at least 29 bytes, zeros after it.
                Assert.Equal(config.Concat(new byte[29 - config.Length]).ToArray(), video[0].Item1);
                Assert.True(video[0].Item2);
                Assert.Equal(vop, video[1].Item1);
            }
            finally
            {
                source.Stop();
                listener.Stop();
                camera.Join(5000);
            }
        }

        [Fact]
        public void TunnelledGenericSourcePassesThePayloadsOfItsTrack()
        {
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "rtsp-client-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var requests = new List<string>();
            string sdp = "v=0\r\ns=Session\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\na=control:trackID=1\r\n";
            var camera = TunnelCamera(listener, requests, sdp, new[] { Rtp(9, true, Idr) });
            var client = new RtspTunnelClient("admin", "meinsm", MideDor.DevCon.Vivotek.Basic.RTP.Core.RtspStreamType.VideoOnly, "127.0.0.1", port, "/stream", false, false);
            try
            {
                Assert.True(client.Connect());
                Assert.Equal(new[] { "GET", "POST", "DESCRIBE", "SETUP", "PLAY" }, Methods(requests));

                var video = new List<Tuple<byte[], bool>>();
                Receive(() => client.StartReceiving((data, key) => video.Add(Tuple.Create(data, key)), null, CancellationToken.None));

                Assert.Single(video);
                Assert.Equal(Idr, video[0].Item1);
                Assert.True(video[0].Item2);
            }
            finally
            {
                client.Stop();
                listener.Stop();
                camera.Join(5000);
            }
        }

        private static readonly byte[] FragmentedIdr = { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20, 0x30, 0x40, 0x50, 0x60, 0x70 };  // I slice

        private static readonly byte[] Slice = { 0x41, 0x9A, 0x20, 0x11, 0x22, 0x33, 0x44, 0x55 };  // P slice

        // One RTP packet of payload type 96 with the given timestamp, interleaved on channel 0.
        private static byte[] TimedRtp(ushort seq, uint time, bool marker, byte[] payload)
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

        // A camera on loopback that wants Basic credentials for DESCRIBE and, after PLAY, sends an I frame (SPS and
        // PPS as single NAL units, the slice in FU-A fragments), a P frame and RTCP over the RTSP connection.
        private static Thread BasicAuthCamera(TcpListener listener, List<string> requests)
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
                            bytes.AddRange(TimedRtp(seq++, 0, false, Sps));
                            bytes.AddRange(TimedRtp(seq++, 0, false, Pps));
                            var fragments = FuA(FragmentedIdr, 5);
                            for (int i = 0; i < fragments.Count; i++)
                                bytes.AddRange(TimedRtp(seq++, 0, i == fragments.Count - 1, fragments[i]));
                            fragments = FuA(Slice, 4);
                            for (int i = 0; i < fragments.Count; i++)
                                bytes.AddRange(TimedRtp(seq++, 3600, i == fragments.Count - 1, fragments[i]));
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
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "rtsp-client-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var requests = new List<string>();
            var camera = BasicAuthCamera(listener, requests);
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
                Assert.Equal(start.Concat(Sps).Concat(start).Concat(Pps).Concat(start).Concat(FragmentedIdr).ToArray(), Bytes(key.UndecodedRefData));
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
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "rtsp-client-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var requests = new List<string>();
            var camera = BasicAuthCamera(listener, requests);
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

        internal static byte[] Bytes(IReferencedBytes bytes)
        {
            return bytes.Buffer.Skip(bytes.Offset).Take(bytes.Length).ToArray();
        }

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.ASCII.GetBytes(text)).Select(b => b.ToString("x2")));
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
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "rtsp-client-log-" + Guid.NewGuid().ToString("N")), "Cameras");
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

        // The receiver reads 72 bytes ahead of each packet's RTP header (RtspRtpHeader.DefaultPacketSize): slices long
        // enough that the stream holds them before the camera's BYE.
        internal static readonly byte[] LongIdr = new byte[] { 0x65, 0x88, 0x84, 0x00 }.Concat(Enumerable.Range(1, 60).Select(i => (byte)i)).ToArray();  // I slice

        private static readonly byte[] LongSlice = new byte[] { 0x41, 0x9A, 0x20, 0x11 }.Concat(Enumerable.Range(1, 60).Select(i => (byte)(i * 3))).ToArray();  // P slice

        // One RTP packet of payload type 96 and timestamp 0, interleaved on channel 0.
        private static byte[] RtpAtTimeZero(ushort seq, bool marker, byte[] payload)
        {
            int length = 12 + payload.Length;
            return new byte[] { 0x24, 0, (byte)(length >> 8), (byte)length, 0x80, (byte)((marker ? 0x80 : 0) | 96), (byte)(seq >> 8), (byte)seq,
                0, 0, 0, 0, 0x11, 0x22, 0x33, 0x44 }.Concat(payload).ToArray();
        }

        // RTCP BYE on channel 1: the camera ends its stream.
        private static readonly byte[] Bye = { 0x24, 1, 0, 8, 0x81, 203, 0, 1, 0x11, 0x22, 0x33, 0x44 };

        private static string ReadHeader(Stream stream)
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

        // One RTSP request out of the POST body: base64 text, decoded once it holds a whole request.
        private static string ReadTunnelledRequest(Stream stream)
        {
            var text = new StringBuilder();
            var buffer = new byte[4096];
            while (true)
            {
                int count = stream.Read(buffer, 0, buffer.Length);
                if (count <= 0)
                    return null;
                text.Append(Encoding.ASCII.GetString(buffer, 0, count));
                if (text.Length % 4 != 0)
                    continue;
                string request = Encoding.UTF8.GetString(Convert.FromBase64String(text.ToString()));
                if (request.EndsWith("\r\n\r\n"))
                    return request;
            }
        }

        private static void Send(Stream stream, string text, IEnumerable<byte> after = null)
        {
            var bytes = Encoding.ASCII.GetBytes(text).Concat(after ?? new byte[0]).ToArray();
            stream.Write(bytes, 0, bytes.Length);
        }

        [Fact]
        public void RtspOverHttpTunnelAnswersTheGetsBasicChallengeSendsItsRequestsBase64OverThePostAndReadsTheFramesOnTheGet()
        {
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "basicc-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var gets = new List<string>();
            var posts = new List<string>();
            var requests = new List<string>();
            var camera = new Thread(() =>
            {
                try
                {
                    // The first GET has no credentials: 401 with a Basic challenge.
                    using (var first = listener.AcceptTcpClient())
                    using (var stream = first.GetStream())
                    {
                        gets.Add(ReadHeader(stream));
                        Send(stream, "HTTP/1.0 401 Unauthorized\r\nWWW-Authenticate: Basic realm=\"camera\"\r\n\r\n");
                    }
                    using (var get = listener.AcceptTcpClient())
                    using (var getStream = get.GetStream())
                    {
                        gets.Add(ReadHeader(getStream));
                        Send(getStream, "HTTP/1.0 200 OK\r\nContent-Type: application/x-rtsp-tunnelled\r\n\r\n");
                        using (var post = listener.AcceptTcpClient())
                        using (var postStream = post.GetStream())
                        {
                            posts.Add(ReadHeader(postStream));
                            string request;
                            while ((request = ReadTunnelledRequest(postStream)) != null)
                            {
                                requests.Add(request);
                                string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                                if (request.StartsWith("OPTIONS"))
                                    Send(getStream, head + "Public: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN\r\n\r\n");
                                else if (request.StartsWith("DESCRIBE"))
                                {
                                    string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                                                 "a=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
                                    Send(getStream, head + "Content-Base: rtsp://127.0.0.1:" + port + "/stream1/\r\nContent-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp);
                                }
                                else if (request.StartsWith("SETUP"))
                                    Send(getStream, head + "Session: 4711;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n");
                                else if (request.StartsWith("PLAY"))
                                {
                                    Send(getStream, head + "Session: 4711\r\n\r\n",
                                        RtpAtTimeZero(1, false, Sps).Concat(RtpAtTimeZero(2, false, Pps)).Concat(RtpAtTimeZero(3, true, LongIdr)).Concat(RtpAtTimeZero(4, true, LongSlice)).Concat(Bye));
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // the listener was stopped: the client gave up
                }
            });
            camera.Start();
            try
            {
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
                // RtspFrameProvider.CreateHttpTransport: the connection type Http.
                var tunnel = new RtspHttpTunnelClient(settings);
                Assert.True(tunnel.Open());

                Assert.Equal(2, gets.Count);
                Assert.StartsWith("GET /stream1 HTTP/1.1", gets[0]);
                Assert.DoesNotContain("Authorization", gets[0]);
                Assert.Contains("Authorization: Basic dXNlcjpzZWNyZXQ=", gets[1]);
                // The POST is paired to the GET by the session cookie and signs with the scheme the GET was asked for.
                string cookie = Regex.Match(gets[1], @"x-sessioncookie: (\S+)").Groups[1].Value;
                Assert.NotEqual("", cookie);
                Assert.StartsWith("POST /stream1 HTTP/1.1", posts[0]);
                Assert.Contains("x-sessioncookie: " + cookie + "\r\n", posts[0]);
                Assert.Contains("Content-Type: application/x-rtsp-tunnelled", posts[0]);
                Assert.Contains("Authorization: Basic dXNlcjpzZWNyZXQ=", posts[0]);
                Assert.Equal(new[] { "OPTIONS", "DESCRIBE", "SETUP", "PLAY" }, requests.Select(r => r.Substring(0, r.IndexOf(' '))));
                Assert.Contains("Session: 4711", requests[3]);

                var frames = new List<RawH264Frame>();
                using (var memory = new BytesMemoryManager(1 << 20, 4096))
                {
                    var builder = new H264FrameBuilder(memory);
                    ByteDataHandler video = (payload, marker, ms) =>
                    {
                        builder.ProcessNalUnit(payload.Buffer, payload.BeginOffset, payload.Length);
                        if (marker)
                            frames.Add(builder.GetNextFrame());
                    };
                    tunnel.StartReceiving(video, null, null, null, CancellationToken.None);  // returns at the camera's BYE
                }

                byte[] start = H264FrameBuilder.StartCode;
                Assert.Equal(2, frames.Count);
                var key = Assert.IsType<RawH264IFrame>(frames[0]);
                Assert.Equal(start.Concat(Sps).Concat(start).Concat(Pps).ToArray(), key.SpecInitData);
                Assert.Equal(start.Concat(Sps).Concat(start).Concat(Pps).Concat(start).Concat(LongIdr).ToArray(), Bytes(key.UndecodedRefData));
                Assert.IsType<RawH264PFrame>(frames[1]);
            }
            finally
            {
                listener.Stop();
                camera.Join(5000);
            }
        }

        [Fact]
        public void RtspOverHttpTunnelGivesUpAfterItsCredentialsAreRefusedOnce()
        {
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "basicc-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var gets = new List<string>();
            var camera = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            string get = ReadHeader(stream);
                            lock (gets)
                                gets.Add(get);
                            Send(stream, "HTTP/1.1 401 Unauthorized\r\nWWW-Authenticate: Digest realm=\"camera\", nonce=\"5f3a\"\r\n\r\n");
                        }
                    }
                }
                catch (Exception)
                {
                    // the listener was stopped
                }
            });
            camera.Start();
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
                var tunnel = new RtspHttpTunnelClient(settings);
                Assert.False(tunnel.Open());
                lock (gets)
                {
                    // The tunnel's GET and once more with the digest answer: a second 401 ends the handshake.
                    Assert.Equal(2, gets.Count);
                    Assert.All(gets, g => Assert.StartsWith("GET /stream1 HTTP/1.1", g));
                    Assert.DoesNotContain("Authorization", gets[0]);
                    Assert.Contains("Authorization: Digest username=\"user\", realm=\"camera\", nonce=\"5f3a\", uri=\"/stream1\"", gets[1]);
                }
                Assert.Equal(Basic.Protocols.RtspRtp.Rtsp.AuthenticationType.DigestNoneQop, tunnel.CurrentAuthType);
            }
            finally
            {
                listener.Stop();
                camera.Join(5000);
            }
        }

        [Fact]
        public void RtspOverHttpTunnelWithOnePostACommandSendsEachRequestOnItsOwnPostOfTheRequestsLength()
        {
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "basicc-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var posts = new List<string>();
            var requests = new List<string>();
            var camera = new Thread(() =>
            {
                try
                {
                    using (var get = listener.AcceptTcpClient())
                    using (var getStream = get.GetStream())
                    {
                        ReadHeader(getStream);
                        Send(getStream, "HTTP/1.0 200 OK\r\nContent-Type: application/x-rtsp-tunnelled\r\n\r\n");
                        while (true)
                        {
                            string request;
                            using (var post = listener.AcceptTcpClient())
                            using (var postStream = post.GetStream())
                            {
                                string header = ReadHeader(postStream);
                                posts.Add(header);
                                var body = new byte[int.Parse(Regex.Match(header, @"Content-Length: (\d+)").Groups[1].Value)];
                                for (int read = 0; read < body.Length; )
                                    read += postStream.Read(body, read, body.Length - read);
                                request = Encoding.UTF8.GetString(Convert.FromBase64String(Encoding.ASCII.GetString(body)));
                                requests.Add(request);
                                Send(postStream, "HTTP/1.0 200 OK\r\n\r\n");
                            }
                            string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            if (request.StartsWith("OPTIONS"))
                                Send(getStream, head + "Public: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN\r\n\r\n");
                            else if (request.StartsWith("DESCRIBE"))
                            {
                                string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                                             "a=control:trackID=1\r\n";
                                Send(getStream, head + "Content-Base: rtsp://127.0.0.1:" + port + "/stream1/\r\nContent-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp);
                            }
                            else if (request.StartsWith("SETUP"))
                                Send(getStream, head + "Session: 4711;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n");
                            else
                            {
                                Send(getStream, head + "Session: 4711\r\n\r\n");
                                break;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // the listener was stopped: the client gave up
                }
            });
            camera.Start();
            try
            {
                var settings = new RtspStreamSettings
                {
                    Host = "127.0.0.1",
                    Port = port,
                    MediaPath = "/stream1",
                    VideoFormat = Gardalor.Config.VideoStreamFormats.H264,
                    StreamType = NetworkStreamType.VideoOnly,
                    UseRtspTcp = true,
                };
                var tunnel = new RtspHttpTunnelClient(settings);
                Assert.True(tunnel.Open());

                Assert.Equal(new[] { "OPTIONS", "DESCRIBE", "SETUP", "PLAY" }, requests.Select(r => r.Substring(0, r.IndexOf(' '))));
                Assert.Equal(4, posts.Count);
                Assert.All(posts, p => Assert.StartsWith("POST /stream1 HTTP/1.1", p));
                Assert.All(posts, p => Assert.DoesNotContain("Authorization", p));  // no credentials: none asked for
                Assert.Single(posts.Select(p => Regex.Match(p, @"x-sessioncookie: (\S+)").Groups[1].Value).Distinct());
            }
            finally
            {
                listener.Stop();
                camera.Join(5000);
            }
        }

        // An RTP packet as a camera sends it: V=2, no padding/extension, one CSRC, marker set, PT 96,
        // sequence 0x1234, timestamp 0x01020304, SSRC 0xDEADBEEF.
        private static readonly byte[] RtpPacket =
        {
            0x81, 0xE0, 0x12, 0x34, 0x01, 0x02, 0x03, 0x04, 0xDE, 0xAD, 0xBE, 0xEF, 0x00, 0x00, 0x00, 0x07, 0x65, 0x88,
        };

        [Fact]
        public void RtpHeaderReadsThePacketAndBuildsItBackInterleaved()
        {
            var header = new RtpHeader();
            header.Parse(RtpPacket, 0, RtpPacket.Length);

            Assert.Equal(2, header.Version);
            Assert.Equal(1, header.CsrcCount);
            Assert.Equal(16, header.HeaderLength);
            Assert.True(header.Marker);
            Assert.Equal(96, header.PayloadType);
            Assert.Equal(0x1234, header.SequenceNumber);
            Assert.Equal(0x01020304u, header.Timestamp);
            Assert.Equal(0xDEADBEEFu, header.Ssrc);

            // Sent over the RTSP connection: '$', channel, 16-bit length, then a 12-byte header and the payload.
            var memory = new BytesMemoryManager(1 << 20, 4096);
            using (var payload = memory.CreateReferencedBytesFrom(new byte[] { 0x65, 0x88 }))
            using (var packet = header.BuildPacket(memory, 2, payload))
            {
                Assert.Equal(new byte[] { 0x24, 2, 0, 14 }, new[] { packet[0], packet[1], packet[2], packet[3] });
                var back = new RtpHeader();
                back.Parse(packet.Buffer, packet.Offset + 4, packet.Length - 4);
                Assert.Equal(12, back.HeaderLength);
                Assert.True(back.Marker);
                Assert.Equal(96, back.PayloadType);
                Assert.Equal(0x1234, back.SequenceNumber);
                Assert.Equal(0xDEADBEEFu, back.Ssrc);
                Assert.Equal(0x88, packet[17]);
            }
        }

        private sealed class Session : RtspParserBase7
        {
            public override bool ParseSessionDescription(string sdp, bool bIPv6) { return true; }
            public override bool ParseSetupResponse(string sdpMessage, bool bInterleaved) { return true; }
            public override bool ParseTransportPorts(string sdpMessage, bool bInterleaved) { return true; }
        }

        // One interleaved RTP packet as the camera sends it on the RTSP connection: '$', channel, length, RTP.
        private static byte[] Interleaved(byte channel, ushort seq, bool marker, byte payloadType, params byte[] payload)
        {
            var rtp = new byte[] { 0x80, (byte)((marker ? 0x80 : 0) | payloadType), (byte)(seq >> 8), (byte)seq,
                0, 0, 0x10, 0, 0x12, 0x34, 0x56, 0x78 }.Concat(payload).ToArray();
            return new byte[] { 0x24, channel, (byte)(rtp.Length >> 8), (byte)rtp.Length }.Concat(rtp).ToArray();
        }

        // InterleavedRtpReader on an RTSP-over-TCP stream: each subscribed channel/payload type gets its payloads
        // with the marker; a sequence gap inside a frame is reported as a null payload; an RTSP reply between
        // packets and packets of other channels are skipped; the end of the connection is an error.
        [Fact]
        public void InterleavedRtpReaderDeliversSubscribedPayloads()
        {
            var got = new List<Tuple<byte[], bool>>();
            var subscriptions = new List<SubscriptionInfo>
            {
                new SubscriptionInfo(0, 0, 96, null, false, (data, marker) => got.Add(Tuple.Create(data, marker)), null)
            };
            var bytes = Interleaved(0, 10, false, 96, 1, 2)
                .Concat(Interleaved(0, 11, true, 96, 3))
                .Concat(Encoding.ASCII.GetBytes("RTSP/1.0 200 OK\r\nCSeq: 5\r\n\r\n"))
                .Concat(Interleaved(2, 1, true, 96, 9))
                .Concat(Interleaved(0, 12, false, 96, 4))
                .Concat(Interleaved(0, 14, true, 96, 5))
                .ToArray();
            var reader = new InterleavedRtpReader(new MemoryStream(bytes), new MemoryStream(), subscriptions, new Session());

            Assert.Throws<Exception>(() => reader.ReceiveFrames(CancellationToken.None));
            Assert.Equal(4, got.Count);
            Assert.Equal(new byte[] { 1, 2 }, got[0].Item1);
            Assert.False(got[0].Item2);
            Assert.Equal(new byte[] { 3 }, got[1].Item1);
            Assert.True(got[1].Item2);
            Assert.Equal(new byte[] { 4 }, got[2].Item1);
            Assert.Null(got[3].Item1);
            Assert.True(got[3].Item2);
        }

        // An RTSP reply whose tail fills the whole read chunk without a '$' is skipped by reading on, and the packet
        // after it is still delivered.
        [Fact]
        public void InterleavedRtpReaderReadsOnPastAnRtspReplyThatFillsTheReadChunk()
        {
            var got = new List<Tuple<byte[], bool>>();
            var subscriptions = new List<SubscriptionInfo>
            {
                new SubscriptionInfo(0, 0, 96, null, false, (data, marker) => got.Add(Tuple.Create(data, marker)), null)
            };
            var bytes = Interleaved(0, 10, true, 96, 1)
                .Concat(Encoding.ASCII.GetBytes("RTSP/1.0 200 OK\r\nCSeq: 5\r\n\r\n" + new string('x', 0x19000)))
                .Concat(Interleaved(0, 11, true, 96, 2))
                .ToArray();
            var reader = new InterleavedRtpReader(new MemoryStream(bytes), new MemoryStream(), subscriptions, new Session());

            Assert.Throws<Exception>(() => reader.ReceiveFrames(CancellationToken.None));
            Assert.Equal(2, got.Count);
            Assert.Equal(new byte[] { 2 }, got[1].Item1);
        }

        [Theory]
        [InlineData(typeof(RtspSourcePlain))]
        [InlineData(typeof(RtspSourceWithInit))]
        [InlineData(typeof(RtspSourceWithMetadata))]
        public void RtspSourceConnectsOverTcpAndHandsOnTheInterleavedKeyFrame(Type sourceType)
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var idr = new byte[] { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, idr, requests);
            try
            {
                int port = ((IPEndPoint)camera.LocalEndpoint).Port;
                var source = (RtspStreamClient)Activator.CreateInstance(sourceType, "admin", "secret", MideDor.DevCon.Acumen.Basic.RTP.Core.RtspStreamType.VideoOnly,
                    "127.0.0.1", port, "/stream1", false, false, false, false, false, false, false);
                Assert.True(source.Connect(), string.Join("|", requests.ToArray()));
                var frames = new List<Tuple<byte[], bool>>();
                var cts = new CancellationTokenSource();
                var receiving = new Thread(() =>
                {
                    try
                    {
                        source.StartReceiving((data, marker) => { lock (frames) frames.Add(Tuple.Create(data, marker)); },
                            (data, marker) => { }, (data, marker) => { }, data => { }, cts.Token);
                    }
                    catch (Exception) { } // the connection was closed under the reader
                }) { IsBackground = true };
                receiving.Start();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Any(f => f.Item1 != null && f.Item1.SequenceEqual(new byte[] { 0, 0, 0, 1 }.Concat(idr)) && f.Item2); }, 10000));
                }
                finally
                {
                    cts.Cancel();
                    receiving.Join(5000);
                    source.CloseConnections();
                }
                lock (requests)
                {
                    Assert.Equal(new[] { "OPTIONS", "DESCRIBE", "SETUP", "PLAY" }, requests.Take(4).Select(r => r.Split(' ')[0]));
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + port + "/stream1 ", requests[1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        private static byte[] RtpDatagram(ushort sequence, bool marker, byte[] payload)
        {
            var packet = new byte[12 + payload.Length];
            packet[0] = 0x80;
            packet[1] = (byte)((marker ? 0x80 : 0) | 96);
            packet[2] = (byte)(sequence >> 8);
            packet[3] = (byte)sequence;
            payload.CopyTo(packet, 12);
            return packet;
        }

        // The channel's datagrams in turn: the first of a frame gets the start code, the next in sequence does not; a
        // gap in the numbering is reported as a null payload.
        private static List<Tuple<byte[], bool>> ReceiveDatagrams(params byte[][] datagrams)
        {
            var got = new List<Tuple<byte[], bool>>();
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var sender = new UdpClient())
            {
                var channel = new CameraStreaming.StreamChannel(0, 1, 96, new byte[] { 0, 0, 0, 1 }, true,
                    (data, marker) => { lock (got) got.Add(Tuple.Create(data, marker)); }, null);
                new UdpPacketReceiver(udp, channel).StartReceiveThread();
                foreach (var datagram in datagrams)
                {
                    int count;
                    lock (got) count = got.Count;
                    sender.Send(datagram, datagram.Length, (IPEndPoint)udp.Client.LocalEndPoint);
                    Assert.True(SpinWait.SpinUntil(() => { lock (got) return got.Count > count; }, 10000));
                }
            }
            return got;
        }

        [Fact]
        public void UdpPacketReceiverPrefixesTheFrameStartOnly()
        {
            var got = ReceiveDatagrams(RtpDatagram(7, false, new byte[] { 0x65, 1 }), RtpDatagram(8, true, new byte[] { 2, 3 }));
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0x65, 1 }, got[0].Item1);
            Assert.False(got[0].Item2);
            Assert.Equal(new byte[] { 2, 3 }, got[1].Item1);
            Assert.True(got[1].Item2);
        }

        [Fact]
        public void UdpPacketReceiverReportsASequenceGapAsNull()
        {
            var got = ReceiveDatagrams(RtpDatagram(7, false, new byte[] { 0x65, 1 }), RtpDatagram(9, true, new byte[] { 2, 3 }));
            Assert.Null(got[1].Item1);
            Assert.True(got[1].Item2);
        }

        // RtpSourceStatistics at clock rate 1: marked packets taken in one go, each RTP timestamp 10 ahead of the last,
        // differ in transit by 10 units, and the jitter estimate comes close to 10.
        [Fact]
        public void RtpSourceStatisticsJitterFollowsASmallSteadyTransitVariation()
        {
            var statistics = new RtpSourceStatistics(1);
            for (ushort seq = 1; seq <= 100; seq++)
                statistics.ProcessPacket(seq, 10u * seq, 1, true);
            Assert.InRange(statistics.Jitter, 8u, 11u);
        }

        // A TCP-interleaved packet as InterleavedReader reads it: '$', the channel, four bytes, the 16-bit length, the
        // RTP packet.
        private static byte[] InterleavedReaderPacket(byte channel, byte payloadType, ushort seq, uint timestamp, bool marker, params byte[] payload)
        {
            int length = 12 + payload.Length;
            return new byte[] { 0x24, channel, 0, 0, 0, 0, (byte)(length >> 8), (byte)length,
                0x80, (byte)((marker ? 0x80 : 0) | payloadType), (byte)(seq >> 8), (byte)seq,
                (byte)(timestamp >> 24), (byte)(timestamp >> 16), (byte)(timestamp >> 8), (byte)timestamp, 1, 2, 3, 4 }.Concat(payload).ToArray();
        }

        [Fact]
        public void InterleavedReaderHandsEachChannelItsPayloadsAndANullForAMissingPacket()
        {
            // The video port (channel 0, payload type 96) with the start code its caller puts before each payload;
            // packet 2 is missing; a packet of channel 5, which no port reads, is passed over.
            var got = new List<Tuple<byte[], bool>>();
            var ports = new List<SendRequest> { new SendRequest(0, 1, 96, new byte[] { 0, 0, 0, 1 }, false, (data, mark) => got.Add(Tuple.Create(data, mark))) };
            var bytes = InterleavedReaderPacket(0, 96, 1, 1000, false, 0x65, 1)
                .Concat(InterleavedReaderPacket(5, 96, 7, 1000, false, 9, 9))
                .Concat(InterleavedReaderPacket(0, 96, 3, 1000, false, 0x65, 3))
                .Concat(InterleavedReaderPacket(0, 96, 4, 1000, true, 0x65, 4))
                .ToArray();

            // The stream's end is an error to the reader ("socket read error 3").
            Assert.Throws<Exception>(() => new InterleavedReader(new MemoryStream(bytes), ports, new SdpTrackParser3()).ReadTimer(CancellationToken.None));

            Assert.Equal(3, got.Count);
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0x65, 1 }, got[0].Item1);
            Assert.False(got[0].Item2);
            Assert.Null(got[1].Item1);
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0x65, 4 }, got[2].Item1);
            Assert.True(got[2].Item2);
            Assert.Equal((ushort)4, ports[0].SequenceNumber);
        }

        [Fact]
        public void InterleavedReaderSendsTheMetadataPortAnIdleByteAfterTenVideoFramesWithoutIt()
        {
            var video = new List<byte[]>();
            var metadata = new List<byte[]>();
            var ports = new List<SendRequest>
            {
                new SendRequest(0, 1, 96, null, false, (data, mark) => video.Add(data)),
                new SendRequest(2, 3, 100, null, false, (data, mark) => metadata.Add(data)),
            };
            var bytes = new List<byte>(InterleavedReaderPacket(2, 100, 1, 500, true, 7, 7));
            for (ushort seq = 1; seq <= 10; seq++)
                bytes.AddRange(InterleavedReaderPacket(0, 96, seq, 1000u * seq, true, 0x65, (byte)seq));

            Assert.Throws<Exception>(() => new InterleavedReader(new MemoryStream(bytes.ToArray()), ports, new SdpTrackParser3()).ReadTimer(CancellationToken.None));

            Assert.Equal(10, video.Count);
            Assert.Equal(2, metadata.Count);
            Assert.Equal(new byte[] { 7, 7 }, metadata[0]);
            Assert.Equal(new byte[] { 0 }, metadata[1]);
        }

        // The camera's RTSP server on loopback: answers with the given SDP and, after PLAY, sends the given RTP payloads
        // interleaved on channel 0 (the last one of each round with the marker) every 50 ms until the driver hangs up.
        internal static TcpListener RtspCamera(string sdp, byte[][] frame, List<string> requests)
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
                                answer = head + "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                            else if (request.StartsWith("SETUP"))
                                answer = head + "Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\nSession: 7;timeout=60\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                            for (ushort seq = 1; request.StartsWith("PLAY"); seq += (ushort)frame.Length)
                            {
                                bytes = frame.SelectMany((payload, i) => RtpAtTimeZero((ushort)(seq + i), i == frame.Length - 1, payload)).ToArray();
                                stream.Write(bytes, 0, bytes.Length);
                                Thread.Sleep(50);
                            }
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // RtspClientBase12 (with its session state RtspParserBase3): the reply to PLAY is read byte by byte up to the
        // end of its headers, so the camera's interleaved RTP sent right behind it stays in the stream for the receiver;
        // TEARDOWN reads no reply.
        [Fact]
        public void RtspClientBase12ReadsThePlayReplyUpToItsHeadersEndAndLeavesTheRtpBehindIt()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
                    using (var camera = listener.AcceptTcpClient())
                    using (var cameraStream = camera.GetStream())
                    using (var stream = client.GetStream())
                    {
                        const string reply = "RTSP/1.0 200 OK\r\nCSeq: 4\r\nSession: 7\r\n\r\n";
                        var bytes = Encoding.ASCII.GetBytes(reply).Concat(RtpAtTimeZero(1, true, Idr)).ToArray();
                        cameraStream.Write(bytes, 0, bytes.Length);

                        var tail = Encoding.ASCII.GetBytes("\r\n\r\n");
                        Assert.Equal(reply, RtspClientBase12.ReadFromStream(stream, tail, 200, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType.Play));
                        Assert.Equal(0x24, stream.ReadByte()); // the interleaved packet's '$'
                        Assert.Null(RtspClientBase12.ReadFromStream(stream, tail, 200, MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspCommandType.Teardown));
                    }
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        // RtspStreamSession (the Linksys cameras' RTSP session over TCP, with its SDP parser RtspSdpParser2): on a new
        // connection DESCRIBE, SETUP of the described video track and PLAY on the camera's address and path with the
        // login as Basic authorization; streaming hands on the MPEG-4 configuration the SDP gives (flagged as
        // configuration), then the payloads of the camera's interleaved RTP packets with their marker.
        [Fact]
        public void RtspStreamSessionPlaysTheDescribedVideoTrackAndHandsOnItsConfigurationThenItsPayloads()
        {
            const string config = "000001B001000001B50900000100000001200086C400670C281E0A21";
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 MP4V-ES/90000\r\n" +
                "a=fmtp:96 profile-level-id=1;config=" + config + "\r\na=control:trackID=1\r\n";
            var vop = new byte[] { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30 };
            var requests = new List<string>();
            var camera = RtspCamera(sdp, new[] { vop }, requests);
            var session = new RtspStreamSession("admin", "secret", MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly, "127.0.0.1",
                ((IPEndPoint)camera.LocalEndpoint).Port, "/img/media.sav", false, false, false);
            var received = new List<Tuple<byte[], bool>>();
            var cancel = new CancellationTokenSource();
            Thread streaming = null;
            try
            {
                Assert.True(session.StartSession());
                streaming = new Thread(() =>
                {
                    try { session.StartStreaming((data, flag) => { lock (received) received.Add(Tuple.Create(data, flag)); }, (data, flag) => { }, cancel.Token); }
                    catch (Exception) { } // the session was stopped under the reader
                }) { IsBackground = true };
                streaming.Start();
                Assert.True(SpinWait.SpinUntil(() => { lock (received) return received.Count > 1; }, 10000));
                lock (received)
                {
                    Assert.True(received[0].Item2);
                    Assert.Equal(Enumerable.Range(0, config.Length / 2).Select(i => Convert.ToByte(config.Substring(i * 2, 2), 16)), received[0].Item1.Take(config.Length / 2));
                    Assert.Equal(vop, received[1].Item1);
                    Assert.True(received[1].Item2);
                }
                lock (requests)
                {
                    Assert.Equal(new[] { "DESCRIBE", "SETUP", "PLAY" }, requests.Select(r => r.Split(' ')[0]));
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1/img/media.sav RTSP/1.0", requests[0]);
                    Assert.StartsWith("SETUP rtsp://127.0.0.1/img/media.sav/trackID=1 RTSP/1.0", requests[1]);
                    Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")), requests[0]);
                }
            }
            finally
            {
                cancel.Cancel();
                session.StopSession();
                camera.Stop();
                if (streaming != null)
                    Assert.True(streaming.Join(10000));
            }
        }

    
        [Fact]
        public void RtpPacketWithCsrcExtensionAndPaddingGivesItsPayload()
        {
            byte[] b = {
                0xB1, 0xE0, 0x01, 0x02,              // V=2, padding, extension, 1 CSRC; marker, PT 96; seq 258
                0x00, 0x00, 0x10, 0x00,              // timestamp 4096
                0xDE, 0xAD, 0xBE, 0xEF,              // SSRC
                0x00, 0x00, 0x00, 0x01,              // CSRC
                0xAB, 0xAC, 0x00, 0x01, 9, 9, 9, 9,  // extension: profile, 1 word
                0xFF, 0xD8, 0x42,                    // payload
                0x00, 0x02 };                        // padding, its last byte the count
            byte[] framed = new byte[b.Length + 3];
            Buffer.BlockCopy(b, 0, framed, 3, b.Length);

            var p = new CameraStreaming.RtpPacket(framed, 3, b.Length);
            Assert.True(p.Marker);
            Assert.Equal(96, p.PayloadType);
            Assert.Equal(258, p.SequenceNumber);
            Assert.Equal(4096u, p.Timestamp);
            Assert.Equal(0xDEADBEEFu, p.Ssrc);
            Assert.Equal(0xABAC, p.ExtensionProfile);
            Assert.Equal(new byte[] { 9, 9, 9, 9 }, p.ExtensionData);
            Assert.Equal(3 + 24, p.PayloadOffset);
            Assert.Equal(3, p.PayloadLength);

            b[19] = 0x05; // an extension longer than the packet is refused
            Assert.ThrowsAny<Exception>(() => new CameraStreaming.RtpPacket(b, 0, b.Length));
        }

        [Fact]
        public void RtpPacket21SkipsTheHeaderExtensionBeforeThePayload()
        {
            byte[] b = {
                0x90, 0x60, 0x00, 0x07,              // V=2, extension, no CSRC; PT 96; seq 7
                0x00, 0x00, 0x10, 0x00,              // timestamp 4096
                0xDE, 0xAD, 0xBE, 0xEF,              // SSRC
                0xAB, 0xAC, 0x00, 0x01, 9, 9, 9, 9,  // extension: profile, 1 word
                0x65, 0x88, 0x84 };                  // payload

            var p = new RtpPacket21(b, 0, b.Length);
            Assert.Equal(0xABAC, p.ExtensionProfile);
            Assert.Equal(new byte[] { 9, 9, 9, 9 }, p.ExtensionData);
            Assert.Equal(20, p.PayloadOffset);
            Assert.Equal(3, p.PayloadLength);
        }

        private const string Mpeg4Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001B001\r\na=control:track1\r\n";

        private static readonly byte[] Part1 = { 0x00, 0x00, 0x01, 0xB6, 0x10, 0x20 };

        private static readonly byte[] Part2 = { 0x30, 0x40, 0x50 };

        // The camera's RTSP server on loopback: answers DESCRIBE with the SDP, SETUP with interleaved channels 0-1 and,
        // after answering PLAY, sends one frame in two RTP packets on channel 0 and hangs up.
        private static TcpListener Mpeg4Camera(List<string> requests)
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
                                bytes = RtpAtTimeZero(1, false, Part1).Concat(RtpAtTimeZero(2, true, Part2)).ToArray();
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
        // then a POST connection whose body is the base64 RTSP requests; the RTSP answers are those of Mpeg4Camera, and
        // after answering PLAY it sends the frame's two RTP packets on the GET connection and hangs up.
        private static TcpListener Mpeg4TunnelCamera(List<string> requests)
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
                                    bytes = RtpAtTimeZero(1, false, Part1).Concat(RtpAtTimeZero(2, true, Part2)).ToArray();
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
            var camera = Mpeg4Camera(requests);
            int port = ((IPEndPoint)camera.LocalEndpoint).Port;
            var session = new RtspStreamSession2("admin", "secret", MideDor.DevCon.ZalraRex.Basic.RTP.Core.RtspStreamType.VideoOnly, "127.0.0.1", port, "/live/ch0", false, false);
            try
            {
                Assert.True(session.RunHandshake(), string.Join("|", requests.ToArray()));
                Assert.Equal(MideDor.DevCon.ZalraRex.Basic.RTP.Core.RtspStreamType.VideoOnly, session.StreamType);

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

        // RtspStreamSession2's audio SETUP names the camera's host with its RTSP port and the path, as its DESCRIBE and
        // video SETUP do.
        [Fact]
        public void RtspStreamSession2SetsUpTheAudioTrackOnTheCamerasRtspPort()
        {
            var session = new AudioSetupProbe("admin", "secret", "127.0.0.1", 8554, "/live/ch0");

            Assert.StartsWith("SETUP rtsp://127.0.0.1:8554/live/ch0/", session.AudioSetupRequest());
        }

        private sealed class AudioSetupProbe : RtspStreamSession2
        {
            public AudioSetupProbe(string login, string password, string host, int port, string path)
                : base(login, password, MideDor.DevCon.ZalraRex.Basic.RTP.Core.RtspStreamType.VideoAndAudio, host, port, path, false, false)
            {
            }

            public string AudioSetupRequest()
            {
                return BuildSetupAudioRequest();
            }
        }

        // RtspHttpTunnelCamera (RTSP tunnelled through HTTP, the same MPEG-4 SDP parser): the GET connection asks for the
        // path with a session cookie and the login as Basic authorization, the POST connection carries the same cookie
        // and then each RTSP request base64-encoded; answers and the interleaved RTP come back on the GET connection.
        [Fact]
        public void RtspHttpTunnelCameraPlaysTheCamerasVideoThroughTheHttpTunnel()
        {
            var requests = new List<string>();
            var camera = Mpeg4TunnelCamera(requests);
            int port = ((IPEndPoint)camera.LocalEndpoint).Port;
            var session = new RtspHttpTunnelCamera("admin", "secret", MideDor.DevCon.ZalraRex.Basic.RTP.Core.RtspStreamType.VideoOnly, "127.0.0.1", port, "/live/ch0", false, false);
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

        [Fact]
        public void RtspClientBase2SessionOverTcpSetsUpThePlayAndHandsOnTheParameterSetsAndTheKeyFrame()
        {
            // An RtspClientBase2 client (RtspSessionPrimary on TcpRtspClient2, H264SdpParser) against a stand-in camera:
            // DESCRIBE (SDP with the parameter sets), SETUP (interleaved 0-1), PLAY, then one interleaved RTP packet.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var requests = new List<string>();
            var camera = new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        string request;
                        while ((request = PsiaPluginTests.ReadRequest(stream)) != null)
                        {
                            lock (requests) requests.Add(request);
                            string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            string answer = head + "Session: 9\r\n\r\n";
                            if (request.StartsWith("DESCRIBE"))
                            {
                                string sdp = "v=0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;sprop-parameter-sets="
                                    + Convert.ToBase64String(PsiaPluginTests.Sps) + "," + Convert.ToBase64String(PsiaPluginTests.Pps) + "\r\na=control:trackID=1\r\n";
                                answer = head + "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                            }
                            else if (request.StartsWith("SETUP"))
                                answer = head + "Session: 9;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            if (request.StartsWith("PLAY"))
                                bytes = bytes.Concat(PsiaPluginTests.Rtp(1, true, PsiaPluginTests.Idr)).ToArray();
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { } // the client closed the connection
            });
            camera.IsBackground = true;
            camera.Start();

            var rtsp = new RtspSessionPrimary("", "", MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoOnly, "127.0.0.1", port, "/live", false, false, false, false, false, false);
            var frames = new List<byte[]>();
            var cancel = new CancellationTokenSource();
            Thread reader = null;
            try
            {
                Assert.True(rtsp.StartSession());
                reader = new Thread(() =>
                {
                    try { rtsp.StartStreaming((data, flag) => { lock (frames) frames.Add(data); }, null, null, cancel.Token); }
                    catch (Exception) { } // the session was stopped under the blocking read
                }) { IsBackground = true };
                reader.Start();
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count >= 3; }, 10000));
                lock (requests) Assert.StartsWith("SETUP rtsp://127.0.0.1/live", requests.First(r => r.StartsWith("SETUP")));
                var startCode = new byte[] { 0, 0, 0, 1 };
                lock (frames)
                {
                    Assert.Equal(startCode.Concat(PsiaPluginTests.Sps), frames[0]);
                    Assert.Equal(startCode.Concat(PsiaPluginTests.Pps), frames[1]);
                    Assert.Equal(startCode.Concat(PsiaPluginTests.Idr), frames[2]);
                }
            }
            finally
            {
                cancel.Cancel();
                rtsp.StopSession();
                reader?.Join(5000);
                listener.Stop();
            }
        }
    }
}
