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
using Gardalor.Config;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // AVTech cameras, against stand-in cameras on 127.0.0.1: the AVTech plug-in (006 AvtechDevicePlugin) loaded by the
    // server's plug-in host and a channel of its type made through the registry as the server makes it
    // (AvtechRtspStream, against DeviceStreamsTests' web camera and DevicePluginChannelTests' RTSP camera, its 554
    // mapped); the drivers of 006_MideDor/src: the PTZ controller, the audio output and the digital outputs.
    [Collection("LogFacade.LogManager")]
    public class AvtechPluginTests
    {
        internal static ConnectionParameters Camera(string address, Dictionary<int, ExternalNetworkPortInfo> ports)
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "avtech-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, ports, null, null, null, false, false, false);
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

        // AvtechPtzController: the capabilities read from Capability.cgi (pan and tilt give the eight directions, zoom the
        // continuous zoom); a continuous move and a zoom go to the camera's serial port as the PTZ protocol's packets.
        [Fact]
        public void AvtechPtzControllerReadsItsCapabilitiesAndWritesTheMoveAndZoomPacketsToTheSerialPort()
        {
            var requests = new List<string>();
            var http = StandInCameras.HttpCamera(new Dictionary<string, string>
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

        // CameraCapabilitiesProvider (the AVTech type's capabilities source): the capability page is posted "action=get" and
        // its profile count gives the profile names; asked again, the same provider gives the names of that answer alone.
        [Fact]
        public void CameraCapabilitiesProviderGivesTheProfilesOfEachAnswerAlone()
        {
            var requests = new List<string>();
            var http = StandInCameras.HttpCamera(path => path == "/cgi-bin/nobody/Capability.cgi" ? "Video.Profile.Count=2\r\n" : "", requests);
            try
            {
                var provider = new CameraCapabilitiesProvider(Camera("127.0.0.1:" + ((IPEndPoint)http.LocalEndpoint).Port, new Dictionary<int, ExternalNetworkPortInfo>()));
                Assert.Equal(new[] { "profile1", "profile2" }, provider.EndGetCapabilities(provider.BeginGetCapabilities(null, null)).StreamNames);
                Assert.Equal(new[] { "profile1", "profile2" }, provider.EndGetCapabilities(provider.BeginGetCapabilities(null, null)).StreamNames);
                lock (requests)
                {
                    Assert.Equal(2, requests.Count);
                    Assert.StartsWith("POST /cgi-bin/nobody/Capability.cgi ", requests[1]);
                    Assert.EndsWith("\r\n\r\naction=get", requests[1]);
                }
            }
            finally
            {
                http.Stop();
            }
        }

        private static readonly Guid Avtech = new Guid(AvtechDevicePlugin.DeviceTypeGuidString);

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // The AVTech type: a camera whose capability page gives a profile count is of the newer kind, whose main stream is
        // played from /live/video/profile1; its H.264 key frame is handed on.
        [Fact]
        public void AvtechChannelAsksTheCapabilityPageAndPlaysProfile1()
        {
            var type = PluginFactory.GetDeviceRegistry().DevTypes[Avtech];
            Assert.Equal("AVTech AVxxxx", type.DevTypeBrandName + " " + type.DevTypeModelName);
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera(path => path == "/cgi-bin/nobody/Capability.cgi?action=get" ? "Video.Profile.Count=2\r\n" : "", webRequests);
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "avtech", DevTypeId = Avtech, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264, IsUsingCamProfileSetting = true }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.Primary);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                Assert.IsType<AvtechRtspStream>(driver);
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (webRequests) Assert.StartsWith("GET /cgi-bin/nobody/Capability.cgi?action=get ", webRequests[0]);
                lock (rtspRequests) Assert.Contains("/live/video/profile1 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                web.Stop();
                rtsp.Stop();
            }
        }

        // A camera's IO CGI on loopback: notes each request's method, path and body, and answers with the output's state.
        private static TcpListener IoCamera(List<string> requests, string answer, out int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var reader = new StreamReader(stream, Encoding.ASCII);
                            var requestLine = reader.ReadLine();
                            int length = 0;
                            string header;
                            while (!string.IsNullOrEmpty(header = reader.ReadLine()))
                                if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                                    length = int.Parse(header.Substring(15).Trim());
                            var body = new char[length];
                            for (int read = 0; read < length; )
                                read += reader.Read(body, read, length - read);
                            lock (requests) requests.Add(requestLine.Split(' ')[0] + " " + requestLine.Split(' ')[1] + " " + new string(body));
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + answer.Length + "\r\n\r\n" + answer);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    // The test ended first.
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void AvtechDigitalOutputsPostTheOutputsNewStateAndReadItBack()
        {
            var requests = new List<string>();
            int port;
            var listener = IoCamera(requests, "Output=1\r\n", out port);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false,
                    new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                Gardalor.IpDevices.IO.IDigitalOutputsController outputs = new AvtechDigitalOutputs(conParams);

                outputs.SetOutput(0, 1);
                var states = outputs.GetOutputsStates();

                Assert.True(outputs.GetCapabilities().OutputsStatesRequestSupported);
                Assert.Single(states);
                Assert.Equal(1, states[0].Value);
                lock (requests)
                    Assert.Equal(new[]
                    {
                        "POST /cgi-bin/user/IO.cgi action=set&command=output&number=1&value=1",
                        "GET /cgi-bin/user/IO.cgi?action=query&command=status ",
                    }, requests);
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
