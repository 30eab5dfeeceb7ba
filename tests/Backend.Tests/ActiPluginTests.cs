using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // ACTi cameras, each test against a stand-in camera on 127.0.0.1: ACTi's plug-in (006 ActiPlugin.cs) loaded by the
    // server's plug-in host, a channel of its RTSP type streaming and its archive playing (ports 0); the drivers' parts of
    // 006_MideDor/src's subfolders (the alarm stream's motion and inputs helpers, the archive fragment provider over the
    // camera's system CGI); the UDP device finder on 003's UdpDeviceFinderBase (on the finders' own ports, fixed by their
    // code); AudioPushStream on AudioStreamBase (the base of the 006 talk-back streams, on 003's SoundQueueStreamBase) as a
    // channel's loudspeaker stream (a CameraService's SendSound); the PTZ controller on 003's PtzControllerBase.
    // The stand-in cameras and helpers declared here serve other plug-ins' tests too.
    [Collection("LogFacade.LogManager")]
    public class ActiPluginTests
    {
        internal static ConnectionParameters Camera(int port)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "acti-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        internal static string ReadRequest(Stream stream)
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

        // The camera's web server on loopback: answers each GET with what the given function makes of its request line,
        // one request a connection; every request line is kept.
        internal static TcpListener HttpCamera(Func<string, string> answer, List<string> requests)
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
                            string request = ReadRequest(stream);
                            if (request == null)
                                continue;
                            string line = request.Substring(0, request.IndexOf("\r\n", StringComparison.Ordinal));
                            lock (requests) requests.Add(line);
                            string body = answer(line);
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

        // As ACTi's alarm stream makes its helper: with the channel's connection, what to do with the areas in motion
        // and what to do when none is.
        private static object ActiHelper(ConnectionParameters conParams, Action<Rect[]> motion, Action noMotion)
        {
            var type = typeof(CameraStreamBase).Assembly.GetType("CameraStreaming.ActiMotionDetectionHelper", true);
            return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new object[] { conParams, motion, noMotion }, null);
        }

        private static void Process(object helper, byte[] packet)
        {
            helper.GetType().GetMethod("ProcessDetectionData").Invoke(helper, new object[] { packet });
        }

        private static void FreeResources(object helper)
        {
            helper.GetType().GetMethod("FreeResources").Invoke(helper, null);
        }

        // An ACTi event packet: the "ACTi9" tag, then the motion bits of the areas in byte 12.
        private static byte[] ActiPacket(byte motionBits)
        {
            var packet = new byte[16];
            Encoding.ASCII.GetBytes("ACTi9").CopyTo(packet, 0);
            packet[12] = motionBits;
            return packet;
        }

        // An ACTi media packet: the 12-byte head (start code 00 00 01 B2, the type, flags, two bytes, then the length of
        // all that follows the head, low byte first), the type's header extension (32 bytes for video, 16 for sound), the data.
        private static byte[] ActiMediaPacket(byte type, int extension, byte[] data)
        {
            int length = extension + data.Length;
            var packet = new byte[12 + length];
            new byte[] { 0, 0, 1, 0xB2, type, 0, 0, 0, (byte)length, (byte)(length >> 8), 0, 0 }.CopyTo(packet, 0);
            data.CopyTo(packet, 12 + extension);
            return packet;
        }

        // An H.264 packet, then a G.711 sound packet, read as ActiStreamProvider reads its stream: each packet's whole
        // data is handed on, and the second packet is found right after the first.
        [Fact]
        public void ActiMediaHeaderHandsOnEachPacketsWholeDataThroughTheCustomHeaderParser()
        {
            var video = new byte[] { 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x21 };
            var sound = Enumerable.Range(1, 20).Select(i => (byte)i).ToArray();
            var bytes = ActiMediaPacket(5, 32, video).Concat(ActiMediaPacket(7, 16, sound)).ToArray();
            var parser = new ParserFactoryImpl().CreateParser<SingleParser>(new CustomStreamParser(new MemoryStream(bytes)));
            var types = new List<MideDor.DevCon.ACTi.Models.ActiCxxKxxTxx.Video.B2type>();
            var payloads = new List<byte[]>();
            parser.PacketHandler = (header, data) =>
            {
                types.Add(((ActiMediaHeader)header).VideoType);
                var copy = new byte[data.Length];
                Buffer.BlockCopy(data.Buffer, data.BeginOffset, copy, 0, data.Length);
                payloads.Add(copy);
            };

            Assert.Throws<EndOfStreamException>(() => parser.ProcessPackets<ActiMediaHeader>(CancellationToken.None));

            Assert.Equal("H264,G711U", string.Join(",", types));
            Assert.Equal(video, payloads[0]);
            Assert.Equal(sound, payloads[1]);
        }

        [Fact]
        public void ActiMotionHelperReadsTheCamerasAreasAndReportsTheAreaWhoseBitIsSet()
        {
            var requests = new List<string>();
            var http = HttpCamera(line => line.Contains("VIDEO_RESOLUTION") ? "VIDEO_RESOLUTION='N640x480'\r\n"
                : line.Contains("MOTION_CONFIG") ? "MOTION_CONFIG='1,1,64,48,320,240,80,2,6'\r\nMOTION_CONFIG='2,0,0,0,639,479,80,2,6'\r\n" : "", requests);
            object helper = null;
            try
            {
                var reported = new List<Rect[]>();
                int cleared = 0;
                helper = ActiHelper(Camera(((IPEndPoint)http.LocalEndpoint).Port), rects => reported.Add(rects), () => cleared++);
                helper.GetType().GetMethod("Initialize").Invoke(helper, null);

                lock (requests)
                {
                    Assert.Contains("GET /cgi-bin/encoder?USER=admin&PWD=secret&CHANNEL=1&MOTION_CONFIG HTTP/1.1", requests);
                    Assert.Contains("GET /cgi-bin/encoder?USER=admin&PWD=secret&CHANNEL=1&VIDEO_RESOLUTION HTTP/1.1", requests);
                }

                // Area 1 (enabled) is bit 1 of byte 12; area 2 is off on the camera and not watched.
                Process(helper, ActiPacket(0x02));
                var rect = Assert.Single(Assert.Single(reported));
                Assert.Equal(new Rect(0.1, 0.1, 0.4, 0.4), rect);

                Process(helper, ActiPacket(0x00));
                Assert.Equal(1, cleared);

                // A packet of another kind says nothing: the area keeps its state, nothing is reported again at once.
                Process(helper, Encoding.ASCII.GetBytes("something else"));
                Assert.Single(reported);
                Assert.Equal(1, cleared);
            }
            finally
            {
                if (helper != null)
                    FreeResources(helper);
                http.Stop();
            }
        }

        [Fact]
        public void ActiMotionHelperSetsTheWholeFrameAsAreaOnACameraWithNoneEnabled()
        {
            var requests = new List<string>();
            var http = HttpCamera(line => line.Contains("VIDEO_RESOLUTION") ? "VIDEO_RESOLUTION='N1280x720'\r\n"
                : line.Contains("MOTION_CONFIG=") ? "OK\r\n" : "MOTION_CONFIG='1,0,0,0,100,100,80,2,6'\r\n", requests);
            object helper = null;
            try
            {
                var reported = new List<Rect[]>();
                helper = ActiHelper(Camera(((IPEndPoint)http.LocalEndpoint).Port), rects => reported.Add(rects), () => { });
                helper.GetType().GetMethod("Initialize").Invoke(helper, null);

                lock (requests)
                    Assert.Contains("GET /cgi-bin/encoder?USER=admin&PWD=secret&CHANNEL=1&MOTION_CONFIG=1,1,0,0,1279,719,80,2,6 HTTP/1.1", requests);

                Process(helper, ActiPacket(0x02));
                Assert.Equal(new Rect(0, 0, 1, 1), Assert.Single(Assert.Single(reported)));
            }
            finally
            {
                if (helper != null)
                    FreeResources(helper);
                http.Stop();
            }
        }

        internal static FinderBase Finder(string name) =>
            (FinderBase)Activator.CreateInstance(typeof(UdpDeviceFinderBase).Assembly.GetType(name, true), true);

        internal static List<DeviceInformation> Search(FinderBase finder, Action whileSearching)
        {
            var found = new List<DeviceInformation>();
            finder.DeviceFound += (sender, e) => { lock (found) found.Add(e.DeviceInformation); };
            finder.StartSearch();
            try
            {
                whileSearching();
                Assert.True(SpinWait.SpinUntil(() => { lock (found) return found.Count > 0; }, 10000));
            }
            finally
            {
                finder.StopSearch();
            }
            return found;
        }

        // ACTi finder: broadcasts its probe to UDP 6005 and listens there; a camera answering with its 184-byte
        // record naming "ACTi" is found as an ONVIF device at the answer's address.
        [Fact]
        public void ActiFinderFindsACameraAnsweringItsBroadcastProbe()
        {
            var probes = new List<string>();
            using (var camera = new UdpClient())
            {
                camera.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                camera.ExclusiveAddressUse = false;
                // Bound to the broadcast address: it hears the probe, while the answer sent to 127.0.0.1:6005 reaches only the finder.
                camera.Client.Bind(new IPEndPoint(IPAddress.Broadcast, 6005));
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var from = new IPEndPoint(IPAddress.Any, 0);
                            byte[] probe = camera.Receive(ref from);
                            lock (probes) probes.Add(Encoding.ASCII.GetString(probe));
                            byte[] answer = new byte[200];
                            Encoding.ASCII.GetBytes("ACTi KCM-5311").CopyTo(answer, 40);
                            camera.Send(answer, answer.Length, new IPEndPoint(IPAddress.Loopback, 6005));
                        }
                    }
                    catch (Exception) { } // the test closed the camera
                }) { IsBackground = true }.Start();

                var found = Search(Finder("AcTiDeviceFinder"), () => { });
                lock (probes) Assert.Equal("80503736", probes[0]);
                Assert.Equal("ACTi", found[0].BrandName);
                Assert.Equal("127.0.0.1", found[0].IpAddress);
                Assert.True(found[0].SupportsOnvif);
                Assert.Equal("ACTi_DeviceFinder", found[0].FinderName);
            }
        }

        internal static CameraService Loudspeaker(Type streamType, string address, Dictionary<int, ExternalNetworkPortInfo> ports = null)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "acti-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var camera = new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false, "admin", "secret",
                false, false, false, false, ports ?? new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var service = new CameraService(camera, new[] { new SubStreamParameters(ChannelStreamTypes.AudioDirect.ToStreamType()) });
            service.SubStreamTypes[ChannelStreamTypes.AudioDirect] = streamType;
            return service;
        }

        internal static byte[] Read(Stream stream, int count)
        {
            var bytes = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = stream.Read(bytes, read, count - read)) <= 0)
                    throw new EndOfStreamException();
            return bytes;
        }

        // The camera: each connection on its own thread, handed to serve.
        internal static TcpListener ServingCamera(Action<Stream> serve)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        new Thread(() =>
                        {
                            try
                            {
                                using (client)
                                using (var stream = client.GetStream())
                                    serve(stream);
                            }
                            catch (Exception) { } // the stream hung up
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        internal static string Address(TcpListener camera) => "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port;

        // AudioPushStream: one POST with Basic credentials, sent ahead of the first frame only; each frame behind its
        // multipart header.
        [Fact]
        public void AudioPushStreamPostsOnceThenSendsEachFrameBehindItsPartHeader()
        {
            var part = "----------AoutBoundary\r\nContent-Type: audio/pcm\r\nContent-Length: 1024\r\n";
            var head = "POST /cgi-bin/cmd/encoder?SEND_AUDIO HTTP/1.1\r\nContent-Type: multipart/x-mixed-replace;boundary=----------AoutBoundary\r\n" +
                "Connection: Keep-Alive\r\nCache-Control: no-cache\r\nAuthorization: Basic YWRtaW46c2VjcmV0\r\n\r\n";
            var received = new List<string>();
            var done = new ManualResetEventSlim();
            var camera = ServingCamera(stream =>
            {
                lock (received) received.Add(Encoding.ASCII.GetString(Read(stream, head.Length + part.Length + 3)));
                lock (received) received.Add(Encoding.ASCII.GetString(Read(stream, part.Length + 2)));
                done.Set();
            });
            var service = Loudspeaker(typeof(AudioPushStream), Address(camera));
            try
            {
                service.SendSound(new RawG711UFrame(new ByteArrayReference(Encoding.ASCII.GetBytes("abc"))));
                service.SendSound(new RawG711UFrame(new ByteArrayReference(Encoding.ASCII.GetBytes("de"))));
                Assert.True(done.Wait(10000));
                lock (received)
                    Assert.Equal(new[] { head + part + "abc", part + "de" }, received);
            }
            finally
            {
                LiveStreamStop.Await(service.Release, service.GetStream(ChannelStreamTypes.AudioDirect));
                camera.Stop();
            }
        }

        // A camera's CGI pages on loopback: each GET is answered with what the page function gives for its path and query.
        internal sealed class CgiCamera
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

        internal static ConnectionParameters CameraOnPort(int port)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "acti-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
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
                var provider = new ArchiveFragmentProvider6(CameraOnPort(camera.Port));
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

        private static readonly Guid ActiLegacy = new Guid("22428C05-097B-48EE-998C-6A0BF9C848D2");

        private static readonly Guid ActiRtsp = new Guid("483EF6BF-94F1-4C8F-8B1A-72284A7C9251");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // The plug-in registers the C/K/T type (MJPEG, MPEG-4, H.264 over the vendor's ports) and the A/E/I/Q type (RTSP);
        // a channel of the RTSP type made by the registry as the server makes it asks the camera its RTSP port and plays
        // /stream1 there to the key frame under the main stream.
        [Fact]
        public void ServersPluginHostRegistersActisTypesAndTheRtspTypesChannelPlaysStream1()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("ACTi Axxx, Cxxx, Kxxx, Txxx", registry.DevTypes[ActiLegacy].DevTypeBrandName + " " + registry.DevTypes[ActiLegacy].DevTypeModelName);
            Assert.Equal("ACTi Axx, Exx, Ixx, Qxx", registry.DevTypes[ActiRtsp].DevTypeBrandName + " " + registry.DevTypes[ActiRtsp].DevTypeModelName);
            Assert.Equal(new[] { VideoStreamFormats.H264, VideoStreamFormats.MJPEG, VideoStreamFormats.MPEG4 }.OrderBy(f => f),
                registry.RtfrReferences[ActiLegacy].Keys.OrderBy(f => f));
            Assert.Equal(new[] { VideoStreamFormats.H264, VideoStreamFormats.H265, VideoStreamFormats.MJPEG }.OrderBy(f => f),
                registry.RtfrReferences[ActiRtsp].Keys.OrderBy(f => f));

            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var webRequests = new List<string>();
            var web = StandInCameras.WebCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/cmd/system?user=admin&pwd=secret&V2_PORT_RTSP", "V2_PORT_RTSP='" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "'" }
            }, webRequests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "acti", DevTypeId = ActiRtsp, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(chDef);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", webRequests.Concat(rtspRequests)));
                    Assert.Equal("DefaultSubStream2", driver.GetType().Name);
                    lock (frames)
                    {
                        Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    }
                    lock (rtspRequests)
                        Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/stream1 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // The A/E/I/Q type's archive (RtspArchiveStream, on 003's ArchiveFrameSourceBase): the camera's records listed through
        // V2_QUERYLS, its encoder asked, the playback path of the asked time (seconds since 1970, UTC) played on the RTSP
        // port the camera gives; the key frame comes out stamped with the asked time.
        [Fact]
        public void RtspTypesArchivePlaysThePlaybackPathOfTheAskedTime()
        {
            var asked = new DateTime(2016, 10, 5, 22, 20, 0, DateTimeKind.Utc);
            uint seconds = (uint)(asked - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera(query => query.Contains("V2_PORT_RTSP") ? "V2_PORT_RTSP='" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "'"
                : query.Contains("VIDEO_ENCODER") ? "VIDEO_ENCODER='H264'"
                : query.Contains("V2_QUERYLS") ? "StartUTC=\"" + (seconds - 600) + "\" StopUTC=\"" + (seconds + 600) + "\"" : "", webRequests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "acti-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var driver = new RtspArchiveStream(conParams, new ArchiveSubStreamParameters(asked, DvrSearchMode.Exact, true, 1.0));
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames)
                    {
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                        Assert.Equal(asked, frames[0].TimeStamp);
                    }
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (rtspRequests)
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/playback/video1&timestamp=" + seconds + " ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        [Fact]
        public void ActiInputsHelperReadsEachDiAndItsLevel()
        {
            var signals = new List<string>();
            var helper = DLinkPluginTests.InputsHelper<string>("MideDor.DevCon.ACTi.Models.ActiCxxKxxTxx.IO.ACTi_InputsHelper", signals);
            helper.ProcessAlarmInData("DI=1;level=0\r\nDI=2;level=1\r\n");
            Assert.Equal(new[] { "0=0", "1=1" }, signals);
        }

        // DigitalOutputController4 (ACTi's outputs): output 0 on is SET_DO=1,1 of the encoder CGI; a password with an
        // ampersand goes escaped, as one value.
        [Fact]
        public void ActiOutputSendsAPasswordWithAnAmpersandAsOneValue()
        {
            var requests = new List<string>();
            var http = HttpCamera(line => "OK", requests);
            try
            {
                var conParams = Camera(((IPEndPoint)http.LocalEndpoint).Port);
                conParams.Password = "se&cret";
                new DigitalOutputController4(conParams).SetOutput(0, 1);
                lock (requests) Assert.Equal(new[] { "GET /cgi-bin/encoder?USER=admin&PWD=se%26cret&SET_DO=1,1 HTTP/1.1" }, requests.ToArray());
            }
            finally { http.Stop(); }
        }

        // ActiPtzController: a continuous zoom sends the TELE command with the speed mapped to 1..7; Stop after a zoom
        // stops the zoom, not the pan.
        [Fact]
        public void ActiStopsTheZoomItStarted()
        {
            var requests = new List<string>();
            var camera = EverFocusPluginTests.Camera(requests);
            try
            {
                var ptz = new ActiPtzController(HanwhaPluginTests.Params(camera));
                ptz.ContiniousZoomIn(50);
                ptz.Stop();
                lock (requests) Assert.Equal(new[]
                {
                    "GET /cgi-bin/encoder?USER=admin&PWD=admin&ZOOM=TELE,0x4", "GET /cgi-bin/encoder?USER=admin&PWD=admin&ZOOM=STOP"
                }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }
    }
}
