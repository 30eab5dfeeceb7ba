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
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices 2 (issues 29, 24), part devAF4 (session 16): files 0-9 and A-F directly in 006_MideDor/src: the drivers
    // against stand-in cameras on 127.0.0.1.
    [Collection("LogFacade.LogManager")] // the drivers log through the host's log manager
    public class DevAF4Tests
    {
        private static ConnectionParameters Camera(string address, Dictionary<int, ExternalNetworkPortInfo> ports)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "devaf4-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, ports, null, null, null, false, false, false);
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

        // A camera's web server on loopback: pages answered by their path and query (empty for others), the Surveon login
        // form giving the session cookie; one request a connection, each request kept with its body.
        internal static TcpListener HttpCamera(Dictionary<string, string> pages, List<string> requests)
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
                            stream.ReadTimeout = 10000;
                            string request = ReadRequest(stream);
                            if (request == null)
                                continue;
                            var length = Regex.Match(request, @"Content-Length: (\d+)", RegexOptions.IgnoreCase);
                            var content = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
                            for (int read = 0, n; read < content.Length && (n = stream.Read(content, read, content.Length - read)) > 0; read += n) { }
                            request += Encoding.ASCII.GetString(content);
                            lock (requests) requests.Add(request);
                            string path = request.Split(' ')[1];
                            var cookie = path == "/cgi-bin/checkLogin.cgi" ? "Set-Cookie: sessionId=4711; path=/\r\n" : "";
                            string body;
                            pages.TryGetValue(path, out body);
                            body = body ?? string.Empty;
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\n" + cookie + "Content-Length: " + body.Length +
                                "\r\nConnection: close\r\n\r\n" + body);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // FallbackRtspStreamProvider (Surveon CAM-1301): the stream's name and the RTSP port are asked of the camera's web
        // server (each after a login) at each start; the stream is described on that port and hands on the key frame.
        [Fact]
        public void FallbackRtspStreamProviderTakesThePathAndTheRtspPortFromTheCamerasWebServer()
        {
            var sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            byte[] stapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, stapA, rtspRequests);
            var requests = new List<string>();
            var http = HttpCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/network/network_port.cgi", "<form><input type=\"text\" id=\"strname1\" name=\"strname1\" maxlength=\"16\" value=\"live0\"/></form>" },
                { "/cgi-bin/liveview/GetCameraParameter.cgi", "1,6010," + ((IPEndPoint)rtsp.LocalEndpoint).Port },
            }, requests);
            try
            {
                var driver = new FallbackRtspStreamProvider(Camera("127.0.0.1:" + ((IPEndPoint)http.LocalEndpoint).Port, new Dictionary<int, ExternalNetworkPortInfo>()),
                    new SubStreamParameters(StreamTypes.Primary) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", rtspRequests));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (rtspRequests)
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "/live0 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                lock (requests)
                {
                    Assert.Equal(new[] { "POST /cgi-bin/checkLogin.cgi", "GET /cgi-bin/network/network_port.cgi", "POST /cgi-bin/checkLogin.cgi",
                        "POST /cgi-bin/liveview/GetCameraParameter.cgi" }, requests.Take(4).Select(r => string.Join(" ", r.Split(' ').Take(2))));
                    Assert.EndsWith("\r\n\r\ntype=1", requests[3]);
                }
            }
            finally
            {
                http.Stop();
                rtsp.Stop();
            }
        }

        // BoundedResolutionProvider (the Tantos sound channel): the UDP audio uplink with pieces of 750 bytes.
        [Fact]
        public void BoundedResolutionProviderSendsTheSoundToTheCamerasAudioPortInPiecesOf750Bytes()
        {
            // The uplink sends to the camera's port 5432 (fixed by its protocol): the stand-in camera listens on a loopback
            // address of its own, so the port is free.
            var random = new Random();
            var address = new IPAddress(new byte[] { 127, (byte)random.Next(1, 255), (byte)random.Next(1, 255), (byte)random.Next(2, 255) });
            var camera = new UdpClient(new IPEndPoint(address, 5432));
            try
            {
                camera.Client.ReceiveTimeout = 10000;
                var uplink = (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType("BoundedResolutionProvider", true),
                    Camera(address.ToString(), new Dictionary<int, ExternalNetworkPortInfo>()), new SubStreamParameters(StreamTypes.Main));
                var connected = new ManualResetEventSlim();
                uplink.Connected += (sender, args) => connected.Set();
                byte[] sound = Enumerable.Range(0, 1600).Select(i => (byte)i).ToArray();
                try
                {
                    uplink.StartSessionInternal();
                    Assert.True(connected.Wait(20000));
                    using (var memory = new BytesMemoryManager(1 << 20, 4096))
                        uplink.SendSound(new RawG711UFrame(memory.CreateReferencedBytesFrom(sound, 0, sound.Length)));

                    var from = new IPEndPoint(IPAddress.Any, 0);
                    Assert.Equal(sound.Take(750).ToArray(), camera.Receive(ref from));
                    Assert.Equal(sound.Skip(750).Take(750).ToArray(), camera.Receive(ref from));
                }
                finally
                {
                    LiveStreamStop.Await(uplink.StopSessionInternal, uplink);
                }
            }
            finally
            {
                camera.Close();
            }
        }
            // AvtechPtzController: the capabilities read from Capability.cgi (pan and tilt give the eight directions, zoom the
        // continuous zoom); a continuous move and a zoom go to the camera's serial port as the PTZ protocol's packets.
        [Fact]
        public void AvtechPtzControllerReadsItsCapabilitiesAndWritesTheMoveAndZoomPacketsToTheSerialPort()
        {
            var requests = new List<string>();
            var http = HttpCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/nobody/Capability.cgi?action=get", "Capability.PTZ=Pan,Tilt,Zoom\r\n" },
            }, requests);
            try
            {
                var ptz = new AvtechPtzController(Camera("127.0.0.1:" + ((IPEndPoint)http.LocalEndpoint).Port, new Dictionary<int, ExternalNetworkPortInfo>()));
                ptz.Reinitialization();
                Assert.Equal(Gardalor.IpDevices.PTZ.PanTiltDirection.All, ptz.GetCapabilities().SupportedContiniousMoveDirections);
                Assert.True(ptz.GetCapabilities().ContiniousZoomSupports);
                Assert.False(ptz.GetCapabilities().ContiniousFocusSupports);

                ptz.ContiniousMove(0, 40);
                ptz.ContiniousZoomIn(10);

                lock (requests)
                {
                    Assert.Equal(3, requests.Count);
                    Assert.StartsWith("POST /cgi-bin/user/Serial.cgi ", requests[1]);
                    Assert.EndsWith("\r\n\r\naction=write&device=MASTER&channel=1&data=07 D0 01 55 4A EF C8 C8 00 23&profile=1", requests[1]);
                    Assert.StartsWith("POST /cgi-bin/user/Serial.cgi ", requests[2]);
                    Assert.EndsWith("\r\n\r\naction=write&device=MASTER&channel=1&data=07 D0 01 55 4B FE FF 6E 00 23&profile=1", requests[2]);
                }
            }
            finally
            {
                http.Stop();
            }
        }

        // AvtechAudioOutput: the sound to the camera's speaker: one POST head to Audio.cgi with the camera's credentials, then
        // the G.711 bytes on the same connection.
        [Fact]
        public void AvtechAudioOutputPostsToAudioCgiAndWritesTheSoundAfterTheHead()
        {
            var camera = new TcpListener(IPAddress.Loopback, 0);
            camera.Start();
            try
            {
                var output = (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType("AvtechAudioOutput", true),
                    Camera("127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, new Dictionary<int, ExternalNetworkPortInfo>()), new SubStreamParameters(StreamTypes.Main));
                var connected = new ManualResetEventSlim();
                output.Connected += (sender, args) => connected.Set();
                byte[] sound = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
                try
                {
                    output.StartSessionInternal();
                    var accept = camera.AcceptTcpClientAsync();
                    Assert.True(accept.Wait(20000));
                    using (var client = accept.Result)
                    using (var stream = client.GetStream())
                    {
                        stream.ReadTimeout = 10000;
                        string head = ReadRequest(stream);
                        Assert.StartsWith("POST /cgi-bin/supervisor/Audio.cgi HTTP/1.1\r\n", head);
                        Assert.Contains("\r\nAuthorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")) + "\r\n", head);
                        var body = new byte["action=transmit&mode=mono&sample_bits=8&sample_rate=8000".Length];
                        for (int read = 0, n; read < body.Length && (n = stream.Read(body, read, body.Length - read)) > 0; read += n) { }
                        Assert.Equal("action=transmit&mode=mono&sample_bits=8&sample_rate=8000", Encoding.ASCII.GetString(body));

                        Assert.True(connected.Wait(20000));
                        using (var memory = new BytesMemoryManager(1 << 20, 4096))
                            output.SendSound(new RawG711UFrame(memory.CreateReferencedBytesFrom(sound, 0, sound.Length)));
                        var received = new byte[sound.Length];
                        for (int read = 0, n; read < received.Length && (n = stream.Read(received, read, received.Length - read)) > 0; read += n) { }
                        Assert.Equal(sound, received);
                    }
                }
                finally
                {
                    LiveStreamStop.Await(output.StopSessionInternal, output);
                }
            }
            finally
            {
                camera.Stop();
            }
        }
            // CameraPtzController (CameraPtzController.2.cs, the virtual IP camera's simulated PTZ): every control offered, all
        // the move directions, and the fixed list of 25 named presets.
        [Fact]
        public void SimulatedCameraPtzControllerOffersEveryControlAndTwentyFiveNamedPresets()
        {
            var ptz = (PtzControllerBase)Activator.CreateInstance(typeof(PtzControllerBase).Assembly.GetType("CameraPtzController", true),
                Camera("127.0.0.1", new Dictionary<int, ExternalNetworkPortInfo>()));
            ptz.Reinitialization();
            var capabilities = ptz.GetCapabilities();
            Assert.Equal(Gardalor.IpDevices.PTZ.PanTiltDirection.All, capabilities.SupportedContiniousMoveDirections);
            Assert.True(capabilities.ContiniousZoomSupports && capabilities.AreaZoomSupports && capabilities.HomePositionSupports && capabilities.WipersControlSupports);

            var presets = ptz.GetPresetsNames();
            Assert.Equal(25, presets.Length);
            Assert.Equal("Garage", presets[0]);
            Assert.Equal("Store", presets[24]);
        }
    }
}
