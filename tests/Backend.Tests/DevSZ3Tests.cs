using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices 4 (issues 24, 31), part devSZ3 (session 16): files S-Z and other signs directly in 006_MideDor/src: the
    // discovery verifier on a device's discovery answer, the web login against a stand-in camera on 127.0.0.1.
    [Collection("LogFacade.LogManager")] // the camera's HTTP client logs a refused query through the host's log manager
    public class DevSZ3Tests
    {
        private static ConnectionParameters Camera(string address)
        {
            return new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // The camera's web interface on loopback: answers each request by its path with the given extra header lines
        // and body ("ok" when none is given; 404 for other paths); every request is kept as "METHOD path|Cookie header|body".
        private static TcpListener HttpCamera(Dictionary<string, string> headersByPath, List<string> requests,
            Dictionary<string, string> bodiesByPath = null)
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
                            client.ReceiveTimeout = 10000;
                            var head = new List<byte>();
                            while (head.Count < 4 || !head.Skip(head.Count - 4).SequenceEqual(new byte[] { 13, 10, 13, 10 }))
                            {
                                int b = stream.ReadByte();
                                if (b < 0)
                                    break;
                                head.Add((byte)b);
                            }
                            var lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None);
                            var length = lines.Where(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                                .Select(l => int.Parse(l.Substring(15).Trim())).FirstOrDefault();
                            var body = new byte[length];
                            for (int read = 0; read < length;)
                            {
                                int n = stream.Read(body, read, length - read);
                                if (n <= 0)
                                    break;
                                read += n;
                            }
                            var cookie = lines.Where(l => l.StartsWith("Cookie:", StringComparison.OrdinalIgnoreCase))
                                .Select(l => l.Substring(7).Trim()).FirstOrDefault();
                            var parts = lines[0].Split(' ');
                            lock (requests) requests.Add(parts[0] + " " + parts[1] + "|" + cookie + "|" + Encoding.ASCII.GetString(body));
                            string extra;
                            var status = headersByPath.TryGetValue(parts[1], out extra) ? "200 OK" : "404 Not Found";
                            string page = null;
                            if (bodiesByPath == null || !bodiesByPath.TryGetValue(parts[1], out page))
                                page = "ok";
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\n" + (extra ?? string.Empty) +
                                "Content-Type: text/html\r\nContent-Length: " + page.Length + "\r\nConnection: close\r\n\r\n" + page);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void TorvizoVerifierAllowsOnlyADeviceWhoseDiscoveryAnswerNamesATorvizoXSeriesHost()
        {
            IDeviceVerificator verifier = new TorvizoVerifier();
            Func<string, DeviceInformation> found = answer =>
            {
                var device = new DeviceInformation { IpAddress = "127.0.0.1" };
                if (answer != null)
                    device.AdditionalParameters["CaldabexDiscoveryResponseKey"] = answer;
                return device;
            };

            Assert.Equal(VerificationType.Allowed, verifier.IdentifyDevice(found("{\"HostName\" : \"Torvizo X Series\", \"Port\": 80}")));
            Assert.Equal(VerificationType.Allowed, verifier.IdentifyDevice(found("{\"HostName\":\"x-series\"}")));
            Assert.Equal(VerificationType.Denied, verifier.IdentifyDevice(found("{\"HostName\":\"IPCAM\"}")));
            Assert.Equal(VerificationType.Denied, verifier.IdentifyDevice(found(null)));
        }

        [Fact]
        public void SessionAuthenticatorTakesThePhpSessionOfTheFirstAnswerAndPostsTheLoginUnderIt()
        {
            var pages = new Dictionary<string, string>
            {
                { "/", "Set-Cookie: PHPSESSID=5f2c9a; path=/\r\n" },
                { "/content/login.php", string.Empty },
            };
            var requests = new List<string>();
            var camera = HttpCamera(pages, requests);
            try
            {
                var type = typeof(RequestSettings).Assembly.GetType("SessionAuthenticator", true);
                var authenticator = Activator.CreateInstance(type, Camera("127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port));
                var arguments = new object[] { null };

                Assert.True((bool)type.GetMethod("TryLogin").Invoke(authenticator, arguments));

                Assert.Equal("5f2c9a", arguments[0]);
                lock (requests)
                    Assert.Equal(new[]
                    {
                        "POST /||",
                        "POST /content/login.php|PHPSESSID=5f2c9a|username=admin&password=secret",
                    }, requests);
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void SessionAuthenticatorFailsWithoutPostingTheLoginWhenTheFirstAnswerGivesNoSession()
        {
            var pages = new Dictionary<string, string> { { "/", "Set-Cookie: lang=en; path=/\r\n" } };
            var requests = new List<string>();
            var camera = HttpCamera(pages, requests);
            try
            {
                var type = typeof(RequestSettings).Assembly.GetType("SessionAuthenticator", true);
                var authenticator = Activator.CreateInstance(type, Camera("127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port));
                var arguments = new object[] { null };

                Assert.False((bool)type.GetMethod("TryLogin").Invoke(authenticator, arguments));

                Assert.Equal(string.Empty, arguments[0]);
                lock (requests)
                    Assert.Equal(new[] { "POST /||" }, requests);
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
            var camera = HttpCamera(new Dictionary<string, string> { { path, string.Empty } }, requests,
                new Dictionary<string, string> { { path, answer } });
            try
            {
                var address = Camera("127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port);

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
            LogFacade.LogManager = new McLogMgr(Path.Combine(Path.GetTempPath(), "devsz3-log-" + Guid.NewGuid().ToString("N")), "Cameras");
            var requests = new List<string>();
            var camera = HttpCamera(new Dictionary<string, string>(), requests);
            try
            {
                Assert.Equal(new[] { "0", "1", "2" }, StreamInfoReader.GetStreamIds(Camera("127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port)));
                lock (requests)
                    Assert.Equal(new[] { "GET /LAPI/V1.0/Channel/0/Media/VideoEncode||" }, requests);
            }
            finally
            {
                camera.Stop();
            }
        }

        // The RTSP driver of the SightCtrl API (RtspStreamProvider4), mapped to the channel's main video as its plug-ins
        // (CameraDevicePlugin3, BewardDevicePlugin, out) map it: before connecting it reads the camera's RTSP parameters
        // page and asks for the media path and on the port the page gives.
        [Fact]
        public void RtspStreamProvider4StreamsTheH264OfThePathAndPortTheCamerasRtspParametersGive()
        {
            const string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;profile-level-id=42c00a\r\na=control:trackID=1\r\n";
            var annexB = Convert.FromBase64String("AAAAAWdCwAraJaEAAAMAAQAAAwAyjxImoAAAAAFozg/IAAABZYiEOiYoAAjHyYoAAl5V14A=");
            var units = new[] { annexB.Skip(4).Take(21), annexB.Skip(29).Take(4), annexB.Skip(36) }.Select(u => u.ToArray());
            var keyFrame = new byte[] { 0x78 }.Concat(units.SelectMany(u => new[] { (byte)(u.Length >> 8), (byte)u.Length }.Concat(u))).ToArray();
            const string page = "/cgi-bin/operator/param?action=list&group=General.Network.RTSP";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, keyFrame, rtspRequests);
            var webRequests = new List<string>();
            var web = HttpCamera(new Dictionary<string, string> { { page, string.Empty } }, webRequests, new Dictionary<string, string>
            {
                { page, "root.General.Network.RTSP.Port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\nroot.General.Network.RTSP.R0.UMEDIA=live/ch00_0\r\n" },
            });
            try
            {
                IpDevicesCommon.SystemStarted = true;
                PluginFactory.GetDeviceRegistry(); // the plug-in host the streams take their memory from
                var service = new CameraService(Camera("127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port),
                    new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 } });
                service.StreamClasses[ChannelStreamTypes.Primary] = typeof(RtspStreamProvider4);
                var frames = new List<NewRawFrameEventArgs>();
                service.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                service.StartStream(ChannelStreamTypes.Primary);
                var driver = service.GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<RtspStreamProvider4>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                }
                finally
                {
                    LiveStreamStop.Await(service.Release, driver);
                }
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (webRequests) Assert.Equal("GET " + page + "||", webRequests[0]);
                lock (rtspRequests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/live/ch00_0 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        [Fact]
        public void RtspUrlBuilderTakesTheFixedProPathsWithoutAskingTheCameraOnAFastConnect()
        {
            var main = new RtspUrlBuilder(Camera("127.0.0.1:1"), new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264, AdditionalParams = "fastconnect = true" });
            var extra = new RtspUrlBuilder(Camera("127.0.0.1:1"), new SubStreamParameters(StreamTypes.Extra) { StreamFormat = VideoStreamFormats.H264, AdditionalParams = "fastconnect=true" });

            main.LoadRtspSettings();
            extra.LoadRtspSettings();

            Assert.True(main.IsFastConnect);
            Assert.Equal("/video.pro1", main.Path());
            Assert.Equal("/video.pro2", extra.Path());
            Assert.Equal(554, main.GetServerRtspPort());
        }

        // An H.264 camera's DESCRIBE answer with G.726 sound (the GarvoLix RTSP server's track names), then its SETUP
        // answer over TCP.
        [Fact]
        public void XH264ReadsTheTracksAndTheG726SoundOfTheDescribeAndTheSessionAndChannelsOfTheSetup()
        {
            var parser = new XH264 { RequestedStreamType = MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio };

            Assert.True(parser.ParseSessionDescription(
                "RTSP/1.0 200 OK\r\nCSeq: 2\r\nContent-Base: rtsp://127.0.0.1/h264/\r\nContent-Type: application/sdp\r\n\r\n" +
                "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=H.264 Stream\r\nt=0 0\r\n" +
                "m=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\na=control:track1\r\n" +
                "m=audio 0 RTP/AVP 97\r\na=rtpmap:97 G726-32/8000\r\na=control:track2\r\n", false));

            Assert.Equal("rtsp://127.0.0.1/h264/", parser.ContentBase);
            Assert.Equal(96, parser.VideoPayloadType);
            Assert.Equal("track1", parser.VideoTrackId);
            Assert.Equal(97, parser.AudioPayloadType);
            Assert.Equal("track2", parser.AudioTrackId);
            // The audio decoder's descriptor: the codec name's length, the name, then the bit rate after "726-".
            Assert.Equal(BitConverter.GetBytes(4).Concat(Encoding.UTF8.GetBytes("G726" + "32")).ToArray(), parser.AudioSpecificConfig);
            Assert.Equal(MideDor.DevCon.Caldabex.Basic.RTP.Core.RtspStreamType.VideoAndAudio, parser.StreamType);

            Assert.True(parser.ParseSetupResponse("RTSP/1.0 200 OK\r\nCSeq: 3\r\nSession: 12345678;timeout=60\r\n" +
                "Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n", true));

            Assert.Equal(" 12345678", parser.SessionId); // what follows the colon, as the answer gives it
            Assert.Equal(60, parser.SessionTimeout);
            Assert.Equal("0", parser.RtpChannel);
            Assert.Equal("1", parser.RtcpChannel);
        }

        // An MPEG-4 camera's DESCRIBE answer with AAC sound (the Melradex RTSP server's track names), then its SETUP
        // answer over UDP.
        [Fact]
        public void SdpMediaParser4ReadsTheTracksAndTheAacModeOfTheDescribeAndThePortsOfTheSetup()
        {
            var parser = new SdpMediaParser4 { RequestedStreamType = MideDor.DevCon.Melradex.Basic.RTP.Core.RtspStreamType.VideoAndAudio };

            Assert.True(parser.ParseMediaDescription(
                "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=MPEG-4 Stream\r\nt=0 0\r\n" +
                "m=video 0 RTP/AVP 96\r\na=rtpmap:96 MP4V-ES/90000\r\na=control:track1\r\n" +
                "m=audio 0 RTP/AVP 97\r\na=rtpmap:97 mpeg4-generic/16000/1\r\n" +
                "a=fmtp:97 streamtype=5;mode=AAC-hbr;config=1408\r\na=control:track2\r\n", false));

            Assert.Equal(96, parser.VideoPayloadType);
            Assert.Equal("track1", parser.TrackIdVideo);
            Assert.Equal(97, parser.AudioPayloadType);
            Assert.Equal("track2", parser.TrackIdAudio);
            // The audio decoder's descriptor: the codec name's length, the name, then what follows the AAC mode.
            Assert.Equal(BitConverter.GetBytes(3).Concat(Encoding.ASCII.GetBytes("AAC" + "config=1408")).ToArray(), parser.AudioConfigBlob);
            Assert.Equal(MideDor.DevCon.Melradex.Basic.RTP.Core.RtspStreamType.VideoAndAudio, parser.StreamType);

            Assert.True(parser.ParseSessionHeaders("RTSP/1.0 200 OK\r\nCSeq: 3\r\nSession: 87654321\r\n" +
                "Transport: RTP/AVP;unicast;client_port=5000-5001;server_port=6970-6971\r\n\r\n", false));

            Assert.Equal(" 87654321", parser.SessionId); // what follows the colon, as the answer gives it
            Assert.Equal("5000", parser.SessionRtpChannels);
            Assert.Equal(5000, parser.SessionClientRtpPort);
            Assert.Equal(6971, parser.SessionServerRtcpPort);
        }
    }
}
