using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Caldabex.Basic.RTP.Core;
using Xunit;

namespace Backend.Tests
{
    // The Uniview plug-in (UniviewDeviceRegistrar.cs: UniviewPlugin, its camera registrar and its recorder registrar)
    // loaded by the server's plug-in host, its channels made through the registry as the server makes them: a recorder
    // channel's live stream (NvrMainStreamFrameSource: UnicastStream) and archive (its driver CgiArchiveStream.cs, in
    // place of an alias to the camera's LazyArchiveStream), a camera channel's LAPI PTZ controller and its loudspeaker's
    // RTSP back channel. The Uniview drivers of 006_MideDor/src made directly, as a channel starts them: the live stream
    // drivers of the Hillo/Uniview registrars (SubStreamSource, on 003's RtspFrameProvider with the built Uniview LAPI
    // path reader, and RtspStreamSource on it, RTSP over TCP), the recorder's archive search, the PTZ drivers on
    // PtzDeviceBase (on 003's PtzControllerBase), the LAPI camera's PTZ preset controller, stream configurator
    // and video configurator, the web login's digest answer, and the readers of the camera's stream ids. All against
    // stand-ins on 127.0.0.1 (web cameras, DevicePluginChannelTests' RTSP camera with its 554 mapped to the stand-in's
    // port) or a camera's own text.
    [Collection("LogFacade.LogManager")]
    public class UniviewPluginTests
    {
        private static readonly Guid Camera = new Guid("201CF032-843B-45FE-A4B4-CF2A3772A93F");

        private static readonly Guid Recorder = new Guid("28FAB698-8D64-4C58-8B70-D7B21EA2C334");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        [Fact]
        public void ServersPluginHostRegistersTheUniviewCameraAndRecorder()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Uniview UniviewCam", types[Camera].DevTypeBrandName + " " + types[Camera].DevTypeModelName);
            Assert.Equal(DeviceStorageType.OnDevice, types[Camera].StorageType);
            Assert.Equal("Uniview UniviewNvr", types[Recorder].DevTypeBrandName + " " + types[Recorder].DevTypeModelName);
            Assert.Equal(DeviceStorageType.DVR, types[Recorder].StorageType);
        }

        // The recorder's second channel's main stream asks the recorder's unicast path of that channel and stream 0 and hands
        // on the H.264 key frame under the server's main stream.
        [Fact]
        public void RecorderChannelStreamsItsUnicastLivePath()
        {
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "uniview-nvr", DevTypeId = Recorder, ChannelNum = 2, IsMultiChannelServer = true, Ip = "127.0.0.1",
                Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                Assert.IsType<UnicastStream>(driver);
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                lock (rtspRequests)
                    Assert.Contains("/unicast/c2/s0/live ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
            }
        }

        // The camera's PTZ is the LAPI controller: a zoom in is PTZ command 772 with the speed, its stop the command one
        // lower, each a JSON body to /LAPI/V1.0/Channel/0/PTZ/PTZCtrl that the camera answers "Succeed".
        [Fact]
        public void CameraZoomsAndStopsThroughTheLapiPtzCommands()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => "{\"Response\": {\"ResponseURL\": \"" + path + "\", \"StatusCode\": 0, \"StatusString\": \"Succeed\", \"Data\": \"null\"}}", requests);
            try
            {
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "uniview", DevTypeId = Camera, ChannelNum = 1, IsPTZ = true, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var ptz = ((ICameraServiceProvider)cameraService).GetPtzController();
                Assert.IsType<MideDor.HttpPtzController2>(ptz);
                ptz.Reinitialization();
                ptz.ContiniousZoomIn(5);
                ptz.Stop();
                lock (requests)
                {
                    Assert.Equal(2, requests.Count(r => r.StartsWith("POST /LAPI/V1.0/Channel/0/PTZ/PTZCtrl ")));
                    Assert.EndsWith("Json={\"PTZCmd\": 772, \"Para1\": 5, \"Para2\": 0, \"Para3\": 0 }", requests[0]);
                    Assert.EndsWith("Json={\"PTZCmd\": 771, \"Para1\": 0, \"Para2\": 0, \"Para3\": 0 }", requests[1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // The camera's loudspeaker stream is the RTSP back channel: DESCRIBE, SETUP and PLAY carry the ONVIF back-channel
        // header, the SETUP takes interleaved channels 0-1, and a sound frame goes out as one RTP packet on channel 0 with
        // the payload type of the camera's sendonly track.
        [Fact]
        public void CameraSendsSoundOverTheRtspBackChannel()
        {
            var rtspRequests = new List<string>();
            var packet = new byte[0];
            var sent = new ManualResetEventSlim();
            var rtsp = new TcpListener(IPAddress.Loopback, 0);
            rtsp.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = rtsp.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        stream.ReadTimeout = 10000;
                        while (true)
                        {
                            int first = stream.ReadByte();
                            if (first == '$')
                            {
                                var head = new byte[3];
                                for (int read = 0; read < 3;) read += stream.Read(head, read, 3 - read);
                                var body = new byte[head[1] << 8 | head[2]];
                                for (int read = 0; read < body.Length;) read += stream.Read(body, read, body.Length - read);
                                packet = new[] { (byte)'$', head[0] }.Concat(body).ToArray();
                                sent.Set();
                                continue;
                            }
                            var text = new StringBuilder().Append((char)first);
                            while (!text.ToString().EndsWith("\r\n\r\n")) text.Append((char)stream.ReadByte());
                            var request = text.ToString();
                            lock (rtspRequests) rtspRequests.Add(request);
                            var reply = "RTSP/1.0 200 OK\r\nCSeq: " + System.Text.RegularExpressions.Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            if (request.StartsWith("OPTIONS"))
                                reply += "Public: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN\r\n\r\n";
                            else if (request.StartsWith("DESCRIBE"))
                            {
                                var sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=audio 0 RTP/AVP 0\r\na=control:trackID=3\r\n" +
                                    "a=rtpmap:0 PCMU/8000\r\na=sendonly\r\n";
                                reply += "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                            }
                            else if (request.StartsWith("SETUP"))
                                reply += "Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\nSession: 12345678\r\n\r\n";
                            else
                                reply += "Session: 12345678\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(reply);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { } // the stream hung up
            }) { IsBackground = true }.Start();
            var webRequests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => "", webRequests);
            var cameraService = (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "uniview", DevTypeId = Camera, ChannelNum = 1, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            IpDevicesCommon.SystemStarted = true;
            try
            {
                cameraService.SendSound(new RawG711UFrame(new ByteArrayReference(Encoding.ASCII.GetBytes("abc"))));
                Assert.True(sent.Wait(10000), string.Join("|", rtspRequests));
                Assert.IsType<MideDor.RtspSoundStream>(cameraService.GetStream(ChannelStreamTypes.AudioDirect));
                lock (rtspRequests)
                {
                    Assert.All(rtspRequests.Where(r => !r.StartsWith("OPTIONS") && !r.StartsWith("SETUP")), r => Assert.Contains("\r\nRequire: www.onvif.org/ver20/backchannel", r));
                    Assert.Contains("/media/video1", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                    Assert.Contains("Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n", rtspRequests.First(r => r.StartsWith("SETUP")));
                }
                Assert.Equal(new byte[] { (byte)'$', 0 }, packet.Take(2));
                Assert.Equal(0, packet[3] & 0x7F);
                Assert.Equal("abc", Encoding.ASCII.GetString(packet, packet.Length - 3, 3));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, cameraService.GetStream(ChannelStreamTypes.AudioDirect));
                rtsp.Stop();
                camera.Stop();
            }
        }

        // A stand-in camera: answers each HTTP request (head and body read) with reply(body, path), one request a
        // connection, and notes "METHOD path body".
        private static TcpListener ArchiveSearchCamera(List<string> requests, Func<string, string, string> reply)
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
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "uniview-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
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
            var camera = ArchiveSearchCamera(requests, (body, path) =>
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

        // A stand-in camera: notes "METHOD path [body]" (path unescaped) of each request, one request a connection, answers 200 OK.
        internal static TcpListener CountingCamera(List<string> requests, CountdownEvent seen)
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
                            string[] parts = head.ToString().Split(' ');
                            var length = System.Text.RegularExpressions.Regex.Match(head.ToString(), "Content-Length: (\\d+)");
                            var body = new StringBuilder();
                            for (int n = length.Success ? int.Parse(length.Groups[1].Value) : 0; n > 0; n--) body.Append((char)s.ReadByte());
                            lock (requests) requests.Add(parts[0] + " " + Uri.UnescapeDataString(parts[1]) + (body.Length > 0 ? " " + body : ""));
                            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nOK");
                            s.Write(reply, 0, reply.Length);
                        }
                        if (seen.CurrentCount > 0) seen.Signal();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        internal static ConnectionParameters CameraParams(TcpListener camera)
        {
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "admin", "admin", false, false, true, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // HttpPtzController2 (IP+Zoom/Focus cameras, made by the Uniview registrar with the channel's connection parameters):
        // its capabilities are zoom and focus without pan/tilt; a continuous zoom through IPtzController is the driver's own
        // (the base's virtual ContiniousZoomIn): the speed request, then the zoom command; the stop is its own command.
        [Fact]
        public void HttpPtzController2ZoomsWithSpeedThenCommandAndStops()
        {
            var requests = new List<string>();
            var seen = new CountdownEvent(3);
            var camera = CountingCamera(requests, seen);
            try
            {
                var ptz = (IPtzController)Activator.CreateInstance(
                    typeof(PtzControllerBase).Assembly.GetType("HttpPtzController2", true), CameraParams(camera));
                ptz.Reinitialization();
                Assert.True(ptz.GetCapabilities().ContiniousZoomSupports);
                Assert.Equal(PanTiltDirection.None, ptz.GetCapabilities().SupportedContiniousMoveDirections);
                ptz.ContiniousZoomIn(3);
                ptz.Stop();
                Assert.True(seen.Wait(10000));
                lock (requests)
                    Assert.Equal(new[] { "GET /vb.htm?language=ie&ptzspeed=3", "GET /vb.htm?language=ie&ipncptz=zoomin",
                        "GET /vb.htm?language=ie&ipncptz=stop" }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        // A speed outside the camera's 0..4 is checked with the check's throw off: it is logged and sent as given, and the
        // focus command follows (the driver's spelling "fosucin" goes as written).
        [Fact]
        public void HttpPtzController2SendsAnOutOfRangeSpeedAsGiven()
        {
            var requests = new List<string>();
            var seen = new CountdownEvent(2);
            var camera = CountingCamera(requests, seen);
            try
            {
                var ptz = (IPtzController)Activator.CreateInstance(
                    typeof(PtzControllerBase).Assembly.GetType("HttpPtzController2", true), CameraParams(camera));
                ptz.ContiniousFocusFar(50);
                Assert.True(seen.Wait(10000));
                lock (requests)
                    Assert.Equal(new[] { "GET /vb.htm?language=ie&ptzspeed=50", "GET /vb.htm?language=ie&ipncptz=fosucin" },
                        requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        [Fact]
        public void RecordStreamPathIsReadFromTheCamerasLapiReply()
        {
            // The camera answers the LAPI record stream request with its RTSP address; the archive stream takes its path.
            var camera = new ActiPluginTests.CgiCamera(target => "{\"Response\": {\"Data\": {\"URL\": \"rtsp://127.0.0.1:554/media/video1/record\"}}}");
            try
            {
                string mediaPath;
                Assert.True(CameraMedia.TryGetMediaPath(ActiPluginTests.CameraOnPort(camera.Port), out mediaPath));
                Assert.Equal("/LAPI/V1.0/Channel/0/Media/RecordStream", camera.Requests.Single());
                Assert.Equal("/media/video1/record", mediaPath);
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void CameraVideoConfiguratorSetsTheSecondStreamToTheNearestResolutionAndTheChannelsFrameRate()
        {
            string caps = "<?xml version=\"1.0\"?><DeviceCap xmlns=\"http://www.uniview.com/ver10/schema\"><VinMode>1920*1080*30,1280*720*60</VinMode>" +
                          "<Resolution1>1280*720,704*576,640*360</Resolution1></DeviceCap>";
            string encode = "{ \"StreamNum\": 3, \"VideoEncoderCfg\": [ { \"StreamID\": 0, \"VideoStreamCfg\": { \"IsEnable\": 1, \"Resolution\": " +
                            "{ \"Width\": 1920, \"Height\": 1080 }, \"FrameRate\": 25 } }, { \"StreamID\": 1, \"VideoStreamCfg\": { \"IsEnable\": 1, " +
                            "\"Resolution\": { \"Width\": 1280, \"Height\": 720 }, \"FrameRate\": 25 } } ] }";
            using (var camera = new HttpAuthenticationTests.HttpCamera(line => line.StartsWith("GET /device_cap.xml ") ? caps
                : line.StartsWith("GET ") ? encode : "{ \"Response\": { \"StatusString\": \"Succeed\" } }"))
            {
                var subParams = new SubStreamParameters(StreamTypes.Extra) { VideoResolution = new System.Drawing.Size(720, 480), LiveFrameRate = 12 };

                new CameraVideoConfigurator(camera.Connection(), subParams).ApplyVideoSettings();

                lock (camera.Requests)
                {
                    Assert.Equal(3, camera.Requests.Count);
                    Assert.StartsWith("GET /LAPI/V1.0/Channel/0/Media/VideoEncode HTTP/1.1", camera.Requests[1]);
                    Assert.StartsWith("POST /LAPI/V1.0/Channel/0/Media/VideoEncode HTTP/1.1", camera.Requests[2]);
                    // The first stream keeps what the camera has; the second takes 704x576, the nearest of its list, at 12 fps.
                    Assert.Contains("\"StreamID\":0,\"VideoStreamCfg\":{\"IsEnable\":1,\"EncodeFmt\":6,\"Resolution\":{\"Width\":1920,\"Height\":1080},\"BitRate\":5120,\"FrameRate\":25,", camera.Requests[2]);
                    Assert.Contains("\"StreamID\":1,\"VideoStreamCfg\":{\"IsEnable\":1,\"EncodeFmt\":6,\"Resolution\":{\"Width\":704,\"Height\":576},\"BitRate\":2048,\"FrameRate\":12,", camera.Requests[2]);
                }
            }
        }

        [Fact]
        public void DeviceHttpClientAnswersTheDigestChallengeAndSearchesTheRecordsUnderIt()
        {
            bool challenged = false;
            using (var camera = new HttpAuthenticationTests.RawReplyHttpCamera(line =>
            {
                if (!challenged)
                {
                    challenged = true;
                    return "HTTP/1.1 401 Unauthorized\r\nWWW-Authenticate: Digest realm=\"LAPI\", nonce=\"6b1f0c\", qop=\"auth\"\r\n" +
                           "Content-Length: 0\r\nConnection: close\r\n\r\n";
                }
                return line.StartsWith("POST ") ? "{\"Response\":{\"ResponseCode\":0}}" : "";
            }))
            {
                var client = new DeviceHttpClient(camera.Connection());

                Assert.Equal("6b1f0c", client.GetLoginNonce());
                string found = client.SearchRecords("/cgi-bin/main-cgi", new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc),
                    new DateTime(2026, 12, 1, 1, 0, 0, DateTimeKind.Utc), "5", "3");

                Assert.Equal("{\"Response\":{\"ResponseCode\":0}}", found);
                lock (camera.Requests)
                {
                    Assert.Equal(3, camera.Requests.Count);
                    Assert.StartsWith("PUT /LAPI/V1.0/System/Security/Login HTTP/1.1", camera.Requests[0]);
                    Assert.Null(HttpAuthenticationTests.Header(camera.Requests[0], "Authorization"));
                    // The challenge is answered on the repeated request and on those after it.
                    Assert.StartsWith("PUT /LAPI/V1.0/System/Security/Login HTTP/1.1", camera.Requests[1]);
                    Assert.StartsWith("Digest ", HttpAuthenticationTests.Header(camera.Requests[1], "Authorization"));
                    Assert.Contains("nonce=\"6b1f0c\"", HttpAuthenticationTests.Header(camera.Requests[1], "Authorization"));
                    Assert.StartsWith("POST /cgi-bin/main-cgi HTTP/1.1", camera.Requests[2]);
                    Assert.Contains("nonce=\"6b1f0c\"", HttpAuthenticationTests.Header(camera.Requests[2], "Authorization"));
                    // Channel 1's package header, the task number, the range in Unix seconds, the user and the login handle.
                    Assert.EndsWith("json={\"cmd\":78,\"astResourceCode\":[\"1100010001000001\"],\"focusCamCode\":\"1100010001000001\"," +
                        "\"u32RecordType\":0,\"u32StoretypeCount\":0,\"u32Task_No\":3,\"u32Begin\":1796083200,\"u32End\":1796086800," +
                        "\"u32StorStream\":0,\"szUserName\":\"admin\",\"u32UserLoginHandle\":5}", camera.Requests[2]);
                }
            }
        }

        internal static ConnectionParameters HttpCameraParams(TcpListener http)
        {
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)http.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "admin", "secret", false, false, false, false, null, null, null, null, false, false, false);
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

        // The camera's web server on loopback: answers each request with the text given for its path (404 for another
        // path), one request a connection, with the given extra header lines; the request line, headers and body are kept.
        internal static TcpListener HttpCamera(Dictionary<string, string> pages, List<string> requests, string extraHeaders = "")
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
                            var length = Regex.Match(request, @"Content-Length: (\d+)", RegexOptions.IgnoreCase);
                            var content = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
                            for (int read = 0, n; read < content.Length && (n = stream.Read(content, read, content.Length - read)) > 0; read += n) { }
                            request += Encoding.ASCII.GetString(content);
                            lock (requests) requests.Add(request);
                            string path = request.Split(' ')[1];
                            string body;
                            string status = pages.TryGetValue(path, out body) ? "200 OK" : "404 Not Found";
                            body = body ?? "";
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: application/json\r\nContent-Length: " +
                                body.Length + "\r\n" + extraHeaders + "Connection: close\r\n\r\n" + body);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void PresetController_ReadsTheCamerasPresetListAndSendsTheChosenPresetsId()
        {
            var requests = new List<string>();
            var http = HttpCamera(new Dictionary<string, string>
            {
                { "/LAPI/PTZ/PresetList", "{\"Response\":{\"StatusString\":\"Succeed\",\"Data\":{\"PresetNum\":2,\"Presets\":[{\"ID\":3,\"Name\":\"Door\"},{\"ID\":7,\"Name\":\"Gate\"}]}}}" },
                { "/LAPI/V1.0/PTZ/GoPreset", "{\"Response\":{\"StatusString\":\"Succeed\"}}" },
            }, requests);
            try
            {
                var controller = new PtzPresetController(HttpCameraParams(http));

                Assert.Equal(new[] { "Door", "Gate" }, controller.GetPresets());
                controller.GotoPreset(1);

                lock (requests)
                {
                    // the older API answered, so the list is read from it (once to probe, once for the list)
                    Assert.Equal(3, requests.Count);
                    Assert.StartsWith("GET /LAPI/PTZ/PresetList ", requests[0]);
                    Assert.StartsWith("GET /LAPI/PTZ/PresetList ", requests[1]);
                    Assert.StartsWith("PUT /LAPI/V1.0/PTZ/GoPreset ", requests[2]);
                    Assert.EndsWith("{\"ID\":7}", requests[2]); // the second entry's camera id, not its index
                }
            }
            finally
            {
                http.Stop();
            }
        }

        [Fact]
        public void PresetController_WithoutAnAnsweringPresetApi_RefusesToGoToAPreset()
        {
            var requests = new List<string>();
            var http = HttpCamera(new Dictionary<string, string>
            {
                { "/LAPI/PTZ/PresetList", "{\"Response\":{\"StatusString\":\"Failed\"}}" },
                { "/LAPI/V1.0/Channels/0/PTZ/Presets", "{\"Response\":{\"StatusString\":\"NotSupport\"}}" },
            }, requests);
            try
            {
                var controller = new PtzPresetController(HttpCameraParams(http));

                Assert.Throws<NotSupportedException>(() => controller.GetPresets());
                Assert.Throws<InvalidOperationException>(() => controller.GotoPreset(0));
                lock (requests) Assert.Equal(2, requests.Count);
            }
            finally
            {
                http.Stop();
            }
        }

        [Fact]
        public void StreamConfigurator_AsksTheCameraForTheProfilesRtspPathAndPort()
        {
            var requests = new List<string>();
            var http = HttpCamera(new Dictionary<string, string>
            {
                { "/LAPI/V1.0/Channel/0/Media/LivingStream/2", "{\"Response\":{\"Data\": \"rtsp://192.168.0.9:554/media/video2/sub\"}}" },
                { "/LAPI/V1.0/NetWork/Port", "{\"Response\":{\"Data\":{\"HttpPort\":80,\"RtspPort\" : 8554}}}" },
            }, requests);
            try
            {
                var conParams = HttpCameraParams(http);
                var configurator = new RtspStreamConfigurator(conParams,
                    new SubStreamParameters(StreamTypes.Extra) { IsUsingCamProfileSetting = true });

                Assert.Equal("/media/video2/sub", configurator.GetRtspMediaPath()); // the extra stream is profile 2
                Assert.Equal(8554, configurator.GetRtspPort());

                // a camera that does not answer the profile gives the default path of the stream
                var main = new RtspStreamConfigurator(conParams, new SubStreamParameters(StreamTypes.Main) { IsUsingCamProfileSetting = true });
                Assert.Equal("/media/video1", main.GetRtspMediaPath());
                lock (requests) Assert.StartsWith("GET /LAPI/V1.0/Channel/0/Media/LivingStream/1 ", requests.Last());
            }
            finally
            {
                http.Stop();
            }
        }

        // The path is the one the camera's LAPI LivingStream answer gives (host part dropped); without that page the
        // fixed /media/video<n> (n = 1 for the main stream).
        [Theory]
        [InlineData("SubStreamSource", "{\"Response\": {\"Data\": \"rtsp://192.168.0.13:554/unicast/c1/s0/live\"}}", "/unicast/c1/s0/live")]
        [InlineData("RtspStreamSource", null, "/media/video1")]
        public void DriverAsksForTheLapiPathOnPort554AndHandsOnTheKeyFrame(string driverName, string lapiAnswer, string path)
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var pages = new Dictionary<string, string>();
            if (lapiAnswer != null)
                pages["/LAPI/V1.0/Channel/0/Media/LivingStream/0"] = lapiAnswer;
            var webRequests = new List<string>();
            var web = StandInCameras.WebCamera(pages, webRequests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "uniview-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var ports = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(rtspPort, true) } };
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, ports, null, null, null, false, false, false);
                var subParams = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 };
                var driver = (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType(driverName, true), conParams, subParams);
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (webRequests)
                    Assert.Contains("GET /LAPI/V1.0/Channel/0/Media/LivingStream/0", webRequests);
                lock (rtspRequests)
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:" + rtspPort + Regex.Escape(path) + " ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // MideDor's DeviceCapabilitiesProvider2 (set on the camera service by PluginRegistrar.cs, left out of the build): the capabilities
        // are the ids of the streams the camera's LAPI answer has enabled, read off the caller's thread.
        [Fact]
        public void DeviceCapabilitiesProvider2GivesTheIdsOfTheCamerasEnabledStreams()
        {
            const string path = "/LAPI/V1.0/Channel/0/Media/VideoEncode";
            const string answer = "{\"Response\":{\"ResponseURL\":\"/LAPI/V1.0/Channel/0/Media/VideoEncode\",\"ResponseCode\":0," +
                "\"ResponseString\":\"Succeed\",\"Data\":{\"Num\":3,\"VideoEncoderCfg\":[" +
                "{\"StreamID\":0,\"VideoStreamCfg\":{\"IsEnable\":1,\"EncodeFmt\":13,\"Resolution\":{\"Width\":2560,\"Height\":1440}}}," +
                "{\"StreamID\":1,\"VideoStreamCfg\":{\"IsEnable\":0,\"EncodeFmt\":6,\"Resolution\":{\"Width\":720,\"Height\":576}}}," +
                "{\"StreamID\":2,\"VideoStreamCfg\":{\"IsEnable\":1,\"EncodeFmt\":3,\"Resolution\":{\"Width\":352,\"Height\":288}}}]}}}";
            var requests = new List<string>();
            var camera = StandInCameras.WebCamera(new Dictionary<string, string> { { path, answer } }, requests);
            try
            {
                var conParams = ZavioPluginTests.Camera(((IPEndPoint)camera.LocalEndpoint).Port);
                var service = new CameraService(conParams, new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 } });
                service.CapabilitiesProvider = new MideDor.DeviceCapabilitiesProvider2(conParams);
                DeviceCapabilities capabilities = null;
                Exception failure = null;
                using (var done = new ManualResetEventSlim())
                {
                    service.CapabilitiesProvider.BeginGetCapabilities(result =>
                    {
                        try { capabilities = service.CapabilitiesProvider.EndGetCapabilities(result); }
                        catch (Exception ex) { failure = ex; }
                        done.Set();
                    }, null);
                    Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
                }

                Assert.Null(failure);
                Assert.Equal(new[] { "0", "2" }, capabilities.StreamNames);
                lock (requests) Assert.Equal(new[] { "GET " + path }, requests);
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void StreamInfoReaderGivesTheIdsAndFormatsOfTheStreamsTheUniviewCameraHasEnabled()
        {
            const string path = "/LAPI/V1.0/Channel/0/Media/VideoEncode";
            const string answer = "{\"Response\":{\"ResponseURL\":\"/LAPI/V1.0/Channel/0/Media/VideoEncode\",\"ResponseCode\":0," +
                "\"ResponseString\":\"Succeed\",\"Data\":{\"Num\":3,\"VideoEncoderCfg\":[" +
                "{\"StreamID\":0,\"VideoStreamCfg\":{\"IsEnable\":1,\"EncodeFmt\":13,\"Resolution\":{\"Width\":2560,\"Height\":1440}}}," +
                "{\"StreamID\":1,\"VideoStreamCfg\":{\"IsEnable\":1,\"EncodeFmt\":6,\"Resolution\":{\"Width\":720,\"Height\":576}}}," +
                "{\"StreamID\":2,\"VideoStreamCfg\":{\"IsEnable\":0,\"EncodeFmt\":3,\"Resolution\":{\"Width\":352,\"Height\":288}}}]}}}";
            var requests = new List<string>();
            var camera = HttpAuthenticationTests.HeaderPagesCamera(new Dictionary<string, string> { { path, string.Empty } }, requests,
                new Dictionary<string, string> { { path, answer } });
            try
            {
                var address = HttpAuthenticationTests.Camera("127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port);

                Assert.Equal(new[] { "0", "1" }, StreamInfoReader.GetStreamIds(address));
                Assert.Equal(new[] { new StreamInfo(0, Gardalor.Config.VideoStreamFormats.H265), new StreamInfo(1, Gardalor.Config.VideoStreamFormats.H264) },
                    StreamInfoReader.GetStreamsInfo(address));
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void StreamInfoReaderFallsBackToTheThreeStandardStreamsWhenTheCameraRefusesTheQuery()
        {
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "uniview-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var requests = new List<string>();
            var camera = HttpAuthenticationTests.HeaderPagesCamera(new Dictionary<string, string>(), requests);
            try
            {
                Assert.Equal(new[] { "0", "1", "2" }, StreamInfoReader.GetStreamIds(HttpAuthenticationTests.Camera("127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port)));
                lock (requests)
                    Assert.Equal(new[] { "GET /LAPI/V1.0/Channel/0/Media/VideoEncode||" }, requests);
            }
            finally
            {
                camera.Stop();
            }
        }

            // A camera's HTTP page on loopback that answers one request with the body given.
        internal static TcpListener HttpPage(string body, List<string> requests)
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
                        var request = new byte[4096];
                        int read = stream.Read(request, 0, request.Length);
                        lock (requests) requests.Add(Encoding.ASCII.GetString(request, 0, read));
                        var answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: application/json\r\nContent-Length: " +
                            body.Length + "\r\n\r\n" + body);
                        stream.Write(answer, 0, answer.Length);
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // IdsHelper.cs's StreamInfoProvider (its VideoStreamInfo renamed CameraVideoStreamInfo beside 003's built one): the
        // stream ids and formats of the camera's LAPI encoder list; a reply it cannot read gives the three default ids.
        [Theory]
        [InlineData("{\"Response\":{\"Data\":{\"VideoEncoderCfg\":[{\"StreamID\":0,\"VideoStreamCfg\":{\"EncodeFmt\":6}},{\"StreamID\":5,\"VideoStreamCfg\":{\"EncodeFmt\":3}}]}}}", "0,5")]
        [InlineData("not json", "0,1,2")]
        [InlineData("{\"Response\":{\"Data\":{}}}", "0,1,2")]
        public void StreamInfoProviderReadsTheStreamIdsOfTheCamerasEncoderList(string reply, string ids)
        {
            var requests = new List<string>();
            var camera = HttpPage(reply, requests);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                Assert.Equal(ids, string.Join(",", StreamInfoProvider.GetStreamIds(conParams)));
                lock (requests) Assert.StartsWith("GET /LAPI/V1.0/Channel/0/Media/VideoEncode ", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // The recorder's archive list is its main-cgi record search (login, task number 88, search 78); the stream asks the
        // replay path of the found fragment's seconds on the channel over RTSP.
        [Fact]
        public void UniviewRecorderReplaysTheFragmentItsCgiSearchFinds()
        {
            var asked = DateTime.UtcNow.Date.AddDays(-1).AddHours(10).AddSeconds(30);
            long begin = (long)(asked.AddSeconds(-30) - new DateTime(1970, 1, 1)).TotalSeconds;
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera((line, body) => body.StartsWith("lLan=1") ? "{\"u32UserLoginHandle\":77,\"x\":0}"
                : body.Contains("\"cmd\":88") ? "{\"u32Task_No\": 5,\"x\":0}"
                : body.Contains("\"cmd\":78") ? "{\"recordListV2\":\t[{\"u32Begin\":\t" + begin + ",\"u32End\":\t" + (begin + 3600) + "}]}" : "", webRequests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "uniview-nvr", DevTypeId = Recorder, ChannelNum = 2, IsMultiChannelServer = true,
                Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            ((CameraStreamProvider)cameraService).GetDeviceArchiveController().SetPlayParameters(asked, DvrSearchMode.Exact, true, 1.0);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.PrimaryArchive);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.PrimaryArchive);
            try
            {
                Assert.Equal("CgiArchiveStream", driver.GetType().Name);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.Equal(asked, frames[0].Frame.TimeStamp);
                lock (webRequests)
                    Assert.Contains("\"focusCamCode\":\"1100020001000002\"", webRequests.First(r => r.Contains("\"cmd\":78")));
                lock (rtspRequests)
                    Assert.Contains("/c2/b" + begin + "/e" + (begin + 3600) + "/replay/ ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                web.Stop();
            }
        }
    }
}
