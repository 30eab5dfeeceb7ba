using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ServerUpdate;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Frames.Sound;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.RealTimeFrameProviding;
using Gardalor.ServerUpdate;
using Gardalor.ServerUpdate.Exceptions;
using Gardalor.ServerUpdate.Requests;
using GardalorServer;
using MideDor;
using Xunit;

namespace Backend.Tests
{
    // A channel's sound: the two-way audio controllers and sound senders of 006_MideDor/src against stand-in cameras on
    // 127.0.0.1; 081's sound requests answered by the running main server (the output sound codec through its processor
    // locator, as over the wire it needs the licence: 403 without a key; "sendsound" by the raw (HTTP) request
    // processor ConnectionModule registers); and a channel's live sound. The server's channel manager
    // (RealTimeChannelManager.InitOneChannel) wires a channel's sound only when the type's media stream supports
    // SoundMainStream; the plug-ins name the main stream's sound PrimarySecondary (the map CameraService starts it
    // through), a few fill the map under SoundMainStream itself. A sound channel of either kind of built type runs the
    // plug-in's sound driver once the channel manager starts it.
    public class ChannelSoundTests
    {
        private static ConnectionParameters Camera(string address)
        {
            return new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // The camera's web server on loopback: answers each request by its path (404 for others), reading the body a
        // request gives; every request is kept as "METHOD path".
        private static TcpListener HttpCamera(Dictionary<string, string> pages, List<string> requests)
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
                            for (int i = 0; i < length; i++)
                                stream.ReadByte();
                            var parts = lines[0].Split(' ');
                            lock (requests) requests.Add(parts[0] + " " + parts[1]);
                            string body;
                            var status = pages.TryGetValue(parts[1], out body) ? "200 OK" : "404 Not Found";
                            body = body ?? string.Empty;
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: application/xml\r\nContent-Length: " +
                                body.Length + "\r\nConnection: close\r\n\r\n" + body);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void TwoWayAudioControllerReadsTheCamerasChannelAndCodecAndOpensTheChannelOnlyWhenItIsOff()
        {
            const string channels = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><TwoWayAudioChannelList version=\"1.0\" " +
                "xmlns=\"http://www.psialliance.org/ver10.0\"><TwoWayAudioChannel><id>2</id><enabled>false</enabled>" +
                "<audioCompressionType>G.726</audioCompressionType></TwoWayAudioChannel></TwoWayAudioChannelList>";
            const string channel = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><TwoWayAudioChannel version=\"1.0\" " +
                "xmlns=\"http://www.psialliance.org/ver10.0\"><id>2</id><enabled>false</enabled>" +
                "<audioCompressionType>G.726</audioCompressionType></TwoWayAudioChannel>";
            var pages = new Dictionary<string, string>
            {
                { "/PSIA/Custom/SelfExt/TwoWayAudio/channels", channels },
                { "/PSIA/Custom/SelfExt/TwoWayAudio/channels/2", channel },
                { "/PSIA/Custom/SelfExt/TwoWayAudio/channels/2/open", "<ResponseStatus/>" },
            };
            var requests = new List<string>();
            var camera = HttpCamera(pages, requests);
            try
            {
                var controller = new TwoWayAudioController(Camera("127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port));

                var codec = Assert.IsType<G726OutputSoundCodec>(controller.GetOutputSoundCodec());
                Assert.Equal(GBitOrder.BigEndian, codec.BitOrder);
                Assert.Equal("2", controller.ChannelId);

                controller.SetAudioEnabled(false); // already off: only read
                controller.SetAudioEnabled(true);

                lock (requests)
                    Assert.Equal(new[]
                    {
                        "GET /PSIA/Custom/SelfExt/TwoWayAudio/channels",
                        "GET /PSIA/Custom/SelfExt/TwoWayAudio/channels",
                        "GET /PSIA/Custom/SelfExt/TwoWayAudio/channels/2",
                        "GET /PSIA/Custom/SelfExt/TwoWayAudio/channels/2",
                        "POST /PSIA/Custom/SelfExt/TwoWayAudio/channels/2/open",
                    }, requests);
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void UdpAudioUplinkSendsTheSoundToTheCamerasAudioPortInPiecesOfTwoHundredBytes()
        {
            // The uplink sends to the camera's port 5432 (fixed by its protocol): the stand-in camera listens on a loopback
            // address of its own, so the port is free.
            var random = new Random();
            var address = new IPAddress(new byte[] { 127, (byte)random.Next(1, 255), (byte)random.Next(1, 255), (byte)random.Next(2, 255) });
            var camera = new UdpClient(new IPEndPoint(address, 5432));
            try
            {
                camera.Client.ReceiveTimeout = 10000;
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "channel-sound-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                Gardalor.IpDevices.IpDevicesCommon.SystemStarted = true;
                var uplink = (CameraStreamBase)Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType("UdpAudioUplink", true),
                    Camera(address.ToString()), new SubStreamParameters(StreamTypes.Main));
                var connected = new ManualResetEventSlim();
                uplink.Connected += (sender, args) => connected.Set();
                byte[] sound = Enumerable.Range(0, 500).Select(i => (byte)i).ToArray();
                try
                {
                    uplink.StartSessionInternal();
                    Assert.True(connected.Wait(20000));
                    using (var memory = new BytesMemoryManager(1 << 20, 4096))
                        uplink.SendSound(new RawG711UFrame(memory.CreateReferencedBytesFrom(sound, 0, sound.Length)));

                    var from = new IPEndPoint(IPAddress.Any, 0);
                    Assert.Equal(sound.Take(200).ToArray(), camera.Receive(ref from));
                    Assert.Equal(sound.Skip(200).Take(200).ToArray(), camera.Receive(ref from));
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

        // ConnectionModule registers GetOutputSoundCodecRequestProcessor; the codec is asked of the channel's device
        // type as the plug-ins registered it (PluginFactory's registry), and only for a channel this server holds.
        [Fact]
        public void TheOutputSoundCodecIsRefusedForAChannelTheServerDoesNotHold()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.AddUser(new User { Name = "op", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Operators" } });
                var op = AuthInfo.CreateFromStrings("op", MD5Helper.MD5Hash("pass"));
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";

                var locator = run.Services.Resolve<IRequestProcessorLocator>();
                var client = new ClientConnection(new IPEndPoint(IPAddress.Loopback, 50127), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);
                var request = new GetOutputSoundCodecRequest(new ServerUrls(url), Guid.NewGuid(), op);
                var processor = locator.ProcessRequest(request, new RequestParameters(client, null, null, null, null, op, null));
                Assert.IsType<GetOutputSoundCodecRequestProcessor>(processor);
                Assert.Throws<GardalorException>(() => processor.Process(request).Cast<object>().ToList());
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // GardalorRtspSoundProvider (sound to the camera): one long POST to /sendaudio, its headers sent on connect, then
        // the client's sound in whole 4096-byte chunks as the body.
        [Fact]
        public void GardalorRtspSoundProviderPostsTheClientsSoundToTheCamera()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string head = null;
            var body = new byte[4096];
            var received = new ManualResetEventSlim();
            var connected = new ManualResetEventSlim();
            new Thread(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        stream.ReadTimeout = 10000;
                        var text = new StringBuilder();
                        while (!text.ToString().EndsWith("\r\n\r\n"))
                            text.Append((char)stream.ReadByte());
                        head = text.ToString();
                        connected.Set();
                        for (int read = 0; read < body.Length;)
                            read += stream.Read(body, read, body.Length - read);
                        received.Set();
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            var driver = new GardalorRtspSoundProvider(HanwhaPluginTests.Camera(listener), new SubStreamParameters(StreamTypes.Main));
            driver.StartSessionInternal();
            try
            {
                Assert.True(connected.Wait(10000));
                var sound = new byte[4096];
                for (int i = 0; i < sound.Length; i++) sound[i] = (byte)i;
                driver.SendSound(new Gardalor.Frames.Sound.RawG711UFrame(new BytesMemoryManager(1024 * 1024, 64 * 1024).CreateReferencedBytesFrom(sound, 0, sound.Length)));
                Assert.True(received.Wait(10000));
                Assert.StartsWith("POST /sendaudio HTTP/1.1\r\n", head);
                Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:secret")), head);
                Assert.Equal(sound, body);
            }
            finally
            {
                LiveStreamStop.Await(driver.StopSessionInternal, driver);
                listener.Stop();
            }
        }

        [Fact]
        public void DuplexAudioSenderWritesTheHostsSoundToTheCameraInHeadedChunksOf800Bytes()
        {
            var camera = new TcpListener(IPAddress.Loopback, 0);
            camera.Start();
            DuplexAudioSender sender = null;
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, ((IPEndPoint)camera.LocalEndpoint).Port);
                    using (var accepted = camera.AcceptTcpClient())
                    using (var received = accepted.GetStream())
                    {
                        received.ReadTimeout = 10000;
                        sender = new DuplexAudioSender(client.GetStream(), new object());
                        sender.Start();
                        var sound = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();

                        sender.SendAudioFrame(new Gardalor.Frames.Sound.RawG711UFrame(new ByteArrayReference(sound)));

                        // One chunk: the 800 whole bytes behind the header ($, channel 1, 804, 0x0F0F, 800); the rest waits.
                        var chunk = new byte[808];
                        for (int read = 0, n; read < chunk.Length; read += n)
                            Assert.True((n = received.Read(chunk, read, chunk.Length - read)) > 0);
                        Assert.Equal(new byte[] { 0x24, 0x01, 0x03, 0x24, 0x0F, 0x0F, 0x03, 0x20 }, chunk.Take(8));
                        Assert.Equal(sound.Take(800), chunk.Skip(8));
                    }
                }
            }
            finally
            {
                sender?.Stop();
                camera.Stop();
            }
        }

        // A client's sound for a channel's loudspeaker ("sendsound"): only for a signed-in user whose group may send
        // sound, and only to a channel the server has; each refusal is answered 400 with its reason as JSON.
        [Fact]
        public void SoundIsTakenOnlyFromAUserWhoMaySendItToAKnownChannel()
        {
            ServerUpdateTests.WithServer((url, services) =>
            {
                var config = services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.AddUser(new User { Name = "speaker", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Speakers", CanTransmitSound = true } });
                var pcm = new byte[320];
                var query = "sendsound?channelid=" + Guid.NewGuid() + "&clientid=" + Guid.NewGuid();
                Assert.Equal(HttpStatusCode.Unauthorized, HttpProcessorsTests.Post(url + query, null, pcm).Item1);
                var refused = HttpProcessorsTests.Post(url + query, "viewer", pcm);
                Assert.Equal(HttpStatusCode.BadRequest, refused.Item1);
                Assert.Contains("\"error_message\": \"No rights to transmit sound\"", refused.Item2);
                var unknown = HttpProcessorsTests.Post(url + query, "speaker", pcm);
                Assert.Equal(HttpStatusCode.BadRequest, unknown.Item1);
                Assert.Contains("\"error_message\": \"Channel is not found\"", unknown.Item2);
                Assert.Contains("Parsing \\\"channelid\\\" parameter is failed", HttpProcessorsTests.Post(url + "sendsound?channelid=x", "speaker", pcm).Item2);
            });
        }

        [Theory]
        [InlineData("ACTi", "Axxx, Cxxx, Kxxx, Txxx", VideoStreamFormats.H264Rtsp, ChannelStreamTypes.PrimarySecondary)]
        [InlineData("VIVOTEK", "IZ-7151", VideoStreamFormats.Mpeg4, ChannelStreamTypes.SoundMainStream)]
        public void SoundChannelOfABuiltTypeRunsThePluginsSoundDriver(string brand, string model, VideoStreamFormats format, ChannelStreamTypes pluginSoundStream)
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            RealTimeChannelManager channels = null;
            SecChannel channel = null;
            try
            {
                ServerRuns.WaitForStart(run);
                var registry = PluginFactory.GetDeviceRegistry();
                var devType = registry.DevTypes.Values.Single(t => t.DevTypeBrandName == brand && t.DevTypeModelName == model);
                channel = new SecChannel
                {
                    Name = "cam", DevTypeId = devType.DeviceTypeGuid, Ip = "127.0.0.1:1", IsSoundOn = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = format }
                };
                var common = run.Services.Resolve<ICommonConfigController>().GetCommonConfig();
                common.ChannelsConfig.AddChannel(common.ChannelsConfig.RootSecObject, channel);
                channels = (RealTimeChannelManager)run.Services.Resolve<IRtChannelsController>();
                channels.AddChannelInServer(channel.Id, ChannelInServerType.Default);
                channels.StartRtChannel(channel.Id);

                var cameraService = Assert.IsAssignableFrom<CameraStreamProvider>(channels.GetRealTimeCameraChannel(channel.Id).CameraService);
                var soundDriver = cameraService.GetStream(pluginSoundStream);
                Assert.NotNull(soundDriver);
                Assert.Equal(cameraService.StreamClasses[pluginSoundStream], soundDriver.GetType());
            }
            finally
            {
                if (channels != null && channel != null)
                    channels.RemoveRtChannel(channel.Id);
                if (channel != null)
                    run.Services.Resolve<ICommonConfigController>().GetCommonConfig().ChannelsConfig.RemoveSecChannel(channel.Id);
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
