using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Gardalor;
using MideDor.DevCon.Vivotek.Basic.RTP.Core;
using Xunit;

namespace Backend.Tests
{
    // Part rtspreq29: the RTSP sources and connections of 006 that came in by joining the built parts.
    [Collection("LogFacade.LogManager")] // the RTSP clients log through the host's log manager
    public class Rtspreq29Tests
    {
        private static readonly byte[] Sps = { 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0 };
        private static readonly byte[] Pps = { 0x68, 0xCE, 0x38, 0x80 };
        private static readonly byte[] Idr = { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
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
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "rtspreq29-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var requests = new List<string>();
            string sdp = "v=0\r\ns=Session\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                         "a=fmtp:96 packetization-mode=1;sprop-parameter-sets=" + Convert.ToBase64String(Sps) + "," + Convert.ToBase64String(Pps) +
                         "\r\na=control:trackID=1\r\n";
            var camera = Camera(listener, requests, sdp, new[] { Rtp(7, true, Idr) });
            var source = new TcpRtspVideoSource("root", "pass", RtspStreamType.VideoOnly, "127.0.0.1", port, "/live.sdp", false, false);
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
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "rtspreq29-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var requests = new List<string>();
            string sdp = "v=0\r\ns=Session\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\na=control:trackID=1\r\n";
            byte[] first = { 0x7C, 0x85, 1, 2, 3 }, second = { 0x7C, 0x45, 4, 5 };
            var camera = Camera(listener, requests, sdp, new[] { Rtp(20, false, first), Rtp(21, true, second) });
            var source = new TcpRtspSource("admin", "admin", RtspStreamType.VideoOnly, "127.0.0.1", port, "/h264", false, false);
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
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "rtspreq29-log-" + Guid.NewGuid().ToString("N")), "Cameras");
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
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "rtspreq29-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var requests = new List<string>();
            byte[] config = { 0x00, 0x00, 0x01, 0xB0, 0x01, 0x00, 0x00, 0x01, 0xB5 };
            string sdp = "v=0\r\ns=Session\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 MP4V-ES/90000\r\n" +
                         "a=fmtp:96 profile-level-id=1;config=" + BitConverter.ToString(config).Replace("-", "") + "\r\na=control:trackID=1\r\n";
            byte[] vop = { 0x00, 0x00, 0x01, 0xB6, 0x10, 0x20, 0x30 };
            var camera = TunnelCamera(listener, requests, sdp, new[] { Rtp(3, true, vop) });
            var source = new UdpRtspSource("user", "secret", RtspStreamType.VideoOnly, "127.0.0.1", port, "/mpeg4/media.amp", false, false);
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
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "rtspreq29-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var requests = new List<string>();
            string sdp = "v=0\r\ns=Session\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\na=control:trackID=1\r\n";
            var camera = TunnelCamera(listener, requests, sdp, new[] { Rtp(9, true, Idr) });
            var client = new RtspTunnelClient("admin", "meinsm", RtspStreamType.VideoOnly, "127.0.0.1", port, "/stream", false, false);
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
    }
}
