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
    public class BasicPartCTests
    {
        private static readonly byte[] Sps = { 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0 };
        private static readonly byte[] Pps = { 0x68, 0xCE, 0x38, 0x80 };
        // The receiver reads 72 bytes ahead of each packet's RTP header (RtspRtpHeader.DefaultPacketSize): slices long
        // enough that the stream holds them before the camera's BYE.
        private static readonly byte[] Idr = new byte[] { 0x65, 0x88, 0x84, 0x00 }.Concat(Enumerable.Range(1, 60).Select(i => (byte)i)).ToArray();  // I slice
        private static readonly byte[] Slice = new byte[] { 0x41, 0x9A, 0x20, 0x11 }.Concat(Enumerable.Range(1, 60).Select(i => (byte)(i * 3))).ToArray();  // P slice

        private static byte[] Rtp(ushort seq, bool marker, byte[] payload)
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
                                        Rtp(1, false, Sps).Concat(Rtp(2, false, Pps)).Concat(Rtp(3, true, Idr)).Concat(Rtp(4, true, Slice)).Concat(Bye));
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
                Assert.Equal(start.Concat(Sps).Concat(start).Concat(Pps).Concat(start).Concat(Idr).ToArray(), Bytes(key.UndecodedRefData));
                Assert.IsType<RawH264PFrame>(frames[1]);
            }
            finally
            {
                listener.Stop();
                camera.Join(5000);
            }
        }

        [Fact]
        public void RateLimitedLoggerWritesAKeyOncePerIntervalWithTheCountItHeldBack()
        {
            string folder = Path.Combine(Path.GetTempPath(), "basicc-log-" + Guid.NewGuid().ToString("N"));
            LogFacade.LogManager = new McLogMgr(folder, "Cameras");

            // One message a key in ten seconds (a new key counts as last written at tick 0, so the machine has been up longer).
            var logger = new RateLimitedLogger(10000, false);
            logger.ThrottledError("RtpSequenceFailure", "gap 1");
            logger.ThrottledError("RtpSequenceFailure", "gap 2");
            logger.ThrottledError("BadBodySize", "size 0");
            logger.ThrottledError("RtpSequenceFailure", "gap 3");
            logger.ThrottledError("RtpSequenceFailure", "gap 4", true);
            logger.ThrottledError("RtpSequenceFailure", "gap 5");
            // With the partial flag a key's first message waits a whole interval too.
            new RateLimitedLogger(10000, true).ThrottledError("Partial", "first");

            string log = File.ReadAllText(Path.Combine(folder, "Cameras.log"));
            Assert.Contains("RtpSequenceFailure\tgap 1 (0)", log);
            Assert.Contains("BadBodySize\tsize 0 (0)", log);
            Assert.Contains("RtpSequenceFailure\tgap 4 (2)", log);  // always written, with the two held back
            Assert.DoesNotContain("gap 2", log);
            Assert.DoesNotContain("gap 3", log);
            Assert.DoesNotContain("gap 5", log);
            Assert.DoesNotContain("Partial", log);
        }

        // A plug-in's loudspeaker stream over the sound queue (SoundQueueStreamBase): it plays one frame at a time.
        private class QueuedSpeakerStream : SoundQueueStreamBase
        {
            public static readonly List<Gardalor.Frames.Sound.RawSoundFrame> Played = new List<Gardalor.Frames.Sound.RawSoundFrame>();
            public static readonly ManualResetEventSlim Playing = new ManualResetEventSlim();
            public static readonly ManualResetEventSlim Speaker = new ManualResetEventSlim();
            public static readonly ManualResetEventSlim SecondPlayed = new ManualResetEventSlim();

            // Serving all the channel's substreams, as the loudspeaker's plug-in classes take them.
            public QueuedSpeakerStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters[] subParams)
                : base(conParams, subParams[0])
            {
            }

            protected override bool OpenStream(CancellationToken token) => true;

            protected override void ClearSources()
            {
            }

            protected override void ProcessSoundFrame(Gardalor.Frames.Sound.RawSoundFrame frame)
            {
                lock (Played)
                    Played.Add(frame);
                Playing.Set();
                Speaker.Wait(5000);  // the speaker is busy with this frame
                if (Played.Count == 2)
                    SecondPlayed.Set();
            }
        }

        [Fact]
        public void SoundSentFasterThanTheSpeakerPlaysIsDroppedAtOnceWhenItsQueueOverflows()
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "basicc-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            Gardalor.IpDevices.IpDevicesCommon.SystemStarted = true;
            var camera = new Gardalor.RealTimeFrameProviding.ConnectionParameters(Guid.NewGuid(), "127.0.0.1:80", 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false,
                new Dictionary<int, Gardalor.RealTimeFrameProviding.ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var service = new Gardalor.IpDevices.Registration.CameraService(camera, new[] { new Gardalor.RealTimeFrameProviding.SubStreamParameters(StreamTypes.Primary) });
            service.SubStreamTypes[Gardalor.IpDevices.ChannelStreamTypes.AudioDirect] = typeof(QueuedSpeakerStream);
            var frames = Enumerable.Range(0, 5).Select(i => new Gardalor.Frames.Sound.RawG711UFrame()).ToArray();
            try
            {
                service.SendSound(frames[0]);
                Assert.True(QueuedSpeakerStream.Playing.Wait(10000));
                // Two frames wait; the third is one too many: the queue (OutputSoundQueue of 2) is emptied.
                service.SendSound(frames[1]);
                service.SendSound(frames[2]);
                service.SendSound(frames[3]);
                service.SendSound(frames[4]);
                QueuedSpeakerStream.Speaker.Set();
                Assert.True(QueuedSpeakerStream.SecondPlayed.Wait(10000));
                lock (QueuedSpeakerStream.Played)
                    Assert.Equal(new[] { frames[0], frames[4] }, QueuedSpeakerStream.Played);
            }
            finally
            {
                QueuedSpeakerStream.Speaker.Set();
                LiveStreamStop.Await(service.Release, service.GetStream(Gardalor.IpDevices.ChannelStreamTypes.AudioDirect));
            }
        }

        [Fact]
        public void H264FrameOverTheBuffersTenMegabytesIsRefusedAndTheBuilderGoesOnAfterItsReset()
        {
            var slice = new byte[4 << 20];  // 4 MB of one I slice, in the frame builder's byte buffer (ByteStreamBuffer of 10 MB)
            for (int i = 0; i < slice.Length; i++)
                slice[i] = 0x55;
            slice[0] = 0x65;
            slice[1] = 0x88;
            using (var memory = new BytesMemoryManager(1 << 20, 4096))
            {
                var builder = new H264FrameBuilder(memory);
                builder.ProcessNalUnit(Sps, 0, Sps.Length);
                builder.ProcessNalUnit(Pps, 0, Pps.Length);
                builder.ProcessNalUnit(slice, 0, slice.Length);
                builder.ProcessNalUnit(slice, 0, slice.Length);
                Assert.Throws<Basic.Exceptions.DataSizeOutOfRangeException>(() => builder.ProcessNalUnit(slice, 0, slice.Length));

                // As the stream does on an error: the builder starts over and takes the next frame.
                builder.Reset();
                builder.ProcessNalUnit(Idr, 0, Idr.Length);
                var key = Assert.IsType<RawH264IFrame>(builder.GetNextFrame());
                var start = H264FrameBuilder.StartCode;
                Assert.Equal(start.Concat(Sps).Concat(start).Concat(Pps).Concat(start).Concat(Idr).ToArray(), Bytes(key.UndecodedRefData));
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
                Assert.Equal(AuthenticationType.DigestNoneQop, tunnel.CurrentAuthType);
            }
            finally
            {
                listener.Stop();
                camera.Join(5000);
            }
        }

        // A PTZ driver that sends its moves as single HTTP commands (a plug-in's class over PtzEmulationController):
        // the commands sent are recorded in order.
        private class RepeatedCommandPtz : Basic.Device.Ptz.PtzEmulationController<string>
        {
            public readonly List<string> Sent = new List<string>();

            protected override int TimeToSleepMilliseconds => 20;

            protected override void _SendPtzCommand(string command)
            {
                lock (Sent)
                    Sent.Add(command);
            }

            public override string[] GetPresetsNames() => new string[0];

            public void Move(string command) => StartCommandSending(command);

            public void Stop(string command) => StopCommandSending(command);

            public int Count(string command)
            {
                lock (Sent)
                    return Sent.Count(c => c == command);
            }
        }

        [Fact]
        public void PtzEmulationRepeatsTheHeldMoveUntilTheStopWhichComesOnceAfterTheLastRepeat()
        {
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "basicc-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var ptz = new RepeatedCommandPtz();
            ptz.Reinitialization();
            try
            {
                ptz.Move("left");
                Assert.True(SpinWait.SpinUntil(() => ptz.Count("left") >= 3, 5000));
                ptz.Move("right");  // a newer move replaces the one repeated
                Assert.True(SpinWait.SpinUntil(() => ptz.Count("right") >= 2, 5000));
                ptz.Stop("stop");
                Thread.Sleep(100);  // the sender's thread sends nothing more
                lock (ptz.Sent)
                {
                    Assert.Equal("stop", ptz.Sent.Last());
                    Assert.Equal(1, ptz.Count("stop"));
                    int firstRight = ptz.Sent.IndexOf("right");
                    Assert.True(ptz.Sent.Skip(firstRight).Take(ptz.Sent.Count - firstRight - 1).All(c => c == "right"));
                }
            }
            finally
            {
                ptz.CleanUp();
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

        private static byte[] Bytes(IReferencedBytes bytes)
        {
            return bytes.Buffer.Skip(bytes.Offset).Take(bytes.Length).ToArray();
        }
    }
}
