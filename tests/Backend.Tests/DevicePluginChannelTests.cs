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
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The camera plug-ins of 006 built into the server's library (such as the Colin CL-xxxx type of
    // MacroscopPlugin.2.cs), registered by the server's plug-in host, and their drivers against stand-in cameras on
    // 127.0.0.1: a channel of each type started as the server's RealTimeChannelManager starts it, streaming from the
    // camera through 006's driver. The stand-in cameras (RtspCamera, RtspUnitsCamera) and the channel helpers (Stream,
    // DriverStream, Channel, FirstMainFrame) serve the plug-ins' own test classes.
    [Collection("LogFacade.LogManager")]
    public class DevicePluginChannelTests
    {
        private static readonly Guid ColinDeviceType = new Guid("C33DF6E7-DA65-4BAD-A6A8-5A433DB952DF");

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

        // A camera's RTSP server on loopback: answers with the SDP and, after PLAY, sends the payload interleaved on
        // channel 0 (with the marker) every 50 ms until the driver hangs up.
        internal static TcpListener RtspCamera(string sdp, byte[] payload, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    // A connection whose first request is no RTSP one (another test's HTTP client, late, on a port the
                    // system gave out again) is not the driver's: it is closed and the next one taken.
                    for (bool served = false; !served; )
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        string request;
                        while ((request = ReadRequest(stream)) != null && (served || request.Split('\n')[0].Contains(" RTSP/")))
                        {
                            served = true;
                            lock (requests) requests.Add(request);
                            string head = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            string answer = head + "Session: 7\r\n\r\n";
                            if (request.StartsWith("DESCRIBE"))
                                answer = head + "Content-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                            else if (request.StartsWith("SETUP"))
                                answer = head + "Session: 7;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                            for (ushort seq = 1; request.StartsWith("PLAY"); seq++)
                            {
                                int length = 12 + payload.Length;
                                bytes = new byte[] { 0x24, 0, (byte)(length >> 8), (byte)length, 0x80, 0x80 | 96, (byte)(seq >> 8), (byte)seq,
                                    0, 0, 0, 0, 0x11, 0x22, 0x33, 0x44 }.Concat(payload).ToArray();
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

        [Fact]
        public void ServersPluginHostRegistersTheColinTypeAndItsChannelStreamsTheCamerasMpeg4IntoTheArchiveQueue()
        {
            // The server's plug-in host (ServerHost.Construct makes it) loads the plug-ins built into the library.
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.True(registry.DevTypes.ContainsKey(ColinDeviceType));
            Assert.Equal("Colin", registry.DevTypes[ColinDeviceType].DevTypeBrandName);
            Assert.Equal("CL-xxxx", registry.DevTypes[ColinDeviceType].DevTypeModelName);
            // The plug-in's main and extra slots, answered also as the server's channel streams A and B.
            Assert.Equal(ChannelStreamTypes.Primary | ChannelStreamTypes.ExtraStream | ChannelStreamTypes.SubStreamA | ChannelStreamTypes.SubStreamB,
                registry.RtfrReferences[ColinDeviceType][VideoStreamFormats.MPEG4].Capabilities.SupportedStreamTypes);
            Assert.Equal(554, Assert.Single(registry.DevTypes[ColinDeviceType].ExternalNetworkPortDescriptors).PortKey);

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001200086C4;\r\na=control:trackID=1\r\n";
            var vop = new byte[] { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 };
            var requests = new List<string>();
            var camera = RtspCamera(sdp, vop, requests);
            try
            {
                // The channel's settings keep the camera's RTSP port (key 554) as set for the channel.
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = ColinDeviceType, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    ArchiveEnabled = true, ArchiveStreamType = StreamTypes.MainStream,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                };

                // The server's start (ServerHost.InitializeServices) lets the camera streams connect once it has started.
                IpDevicesCommon.SystemStarted = true;
                // As RealTimeChannelManager.InitOneChannel and StartRtChannel wire the channel (with no licence key the
                // running server adds no channel, so the test wires it as they do).
                var analyser = ChannelAnalyser.CreateAnalyser(chDef, null, null, null, null, false, null, null, null, null);
                var cameraService = registry.ConstructCameraService(chDef);
                var rawFrames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (rawFrames) rawFrames.Add(args); };
                var channel = new RealTimeCameraChannel(true, true) { ChannelId = chDef.Id, CameraService = cameraService, ChDef = chDef };
                channel.DisableAutoStart(ChannelStreamTypes.SubStreamA);
                var streams = analyser.GetChannelStreams();
                channel.AttachFrameQueue(ChannelStreamTypes.SubStreamA, streams.GetMainArchiveQueueId(), streams.MainArchVideoFrameQueue);
                analyser.StartAllProcessing();
                channel.EnableAutoStart(ChannelStreamTypes.SubStreamA);

                // The server's main stream (SubStreamA) runs the plug-in's driver for the main stream (Primary).
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<PsiaMpeg4Stream2>(driver);
                    Assert.True(SpinWait.SpinUntil(() => analyser.ArchivedFrameCount > 0, 10000));
                    lock (rawFrames)
                    {
                        Assert.Equal(ChannelStreamTypes.SubStreamA, rawFrames[0].StreamType);
                        Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(rawFrames[0].Frame);
                    }
                    lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/mpeg4 ", requests.First(r => r.StartsWith("DESCRIBE")));
                }
                finally
                {
                    LiveStreamStop.Await(channel.Dispose, driver);
                    analyser.Dispose();
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // The Sigrand IPcam type (006 XiDevicePlugin), registered by the server's plug-in host, gives each of its three
        // formats its PSIA driver; a channel of the type set to MPEG-4 streams the camera's key frame to the server
        // under its main stream.
        [Fact]
        public void SigrandChannelStreamsTheCamerasMpeg4ThroughThePsiaDriverOfItsFormat()
        {
            var sigrand = new Guid("6358A4FD-9B1B-49D8-9BCE-E45FCE3E4D0F");
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("IPcam-1,2/DM368/MT9M034/(D,E)", registry.DevTypes[sigrand].DevTypeModelName);
            Assert.Equal(new[] { VideoStreamFormats.MJPEG, VideoStreamFormats.MPEG4, VideoStreamFormats.H264 },
                registry.RtfrReferences[sigrand].Keys.OrderBy(f => f).ToArray());

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001200086C4;\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = RtspCamera(sdp, new byte[] { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 }, requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = sigrand, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 },
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = registry.ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<PsiaMpeg4Stream>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frames[0].Frame);
                }
                lock (requests) Assert.Contains("/PSIA/Streaming/channels/1?videoCodecType=MPEG4 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        // The Colin type gives a driver only to an MPEG-4 stream: a channel whose main stream is H.264 gets a camera
        // service on which the server's main stream starts nothing.
        [Fact]
        public void ColinChannelOfAnotherFormatStartsNoDriver()
        {
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = ColinDeviceType, Ip = "127.0.0.1",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);

            Assert.Null(((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary));
            cameraService.Release();
        }

        // The ports saved for a channel go with it through the configuration store's files (CycledFileKeeper writes
        // the configuration with BinarySerializer) and read back.
        [Fact]
        public void ChannelsSavedPortsReadBackFromTheStoredConfiguration()
        {
            var config = new CommonConfig("system");
            var channel = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = ColinDeviceType, Ip = "127.0.0.1",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(8554, true) } }
            };
            config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);

            var read = BinarySerializer.Deserialize<CommonConfig>(BinarySerializer.Serialize(config));

            var port = read.ChannelsConfig.GetChannel(channel.Id).ExtractConnectionParameters().ExternalNetworkPortStorage[554];
            Assert.Equal(8554, port.PortValue);
            Assert.True(port.IsExternallyDefined);
        }

        // An H.264 key frame's SPS, PPS and IDR slice in one aggregation packet (STAP-A).
        internal static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        internal static List<NewRawFrameEventArgs> Stream(SecChannel chDef, Type driverType, Func<string> requests)
        {
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType(driverType, driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), requests());
                lock (frames) Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
            }
            return frames;
        }

        // RTSP: the NESS "Cameras" type (NessPlugin.cs, its class renamed NessPlugin beside the built Colin
        // plug-in of that name) asks its camera for /ch00/0 (Ch00Stream, as CamerasPlugin.cs) on the RTSP port for the
        // main stream; the MSB MP736 type (MacroscopPlugin37) gives an H.264 main stream to its MacroscopSubStream
        // driver, the Qihan type (QihanPlugin) and the Proto-X type (MacroscopPlugin4.2.cs) to their DefaultSubStream
        // driver, the MBK Light type (MbkLightPlugin) to its StanderLiveStream driver, the XVI type (XviDevicePlugin)
        // to PsiaMpeg4Stream2.
        [Theory]
        [InlineData("5BB19BCD-223B-4AF9-99D6-DF11F8743598", "NESS", typeof(Ch00Stream), "/ch00/0")]
        [InlineData("7FC5BF1D-C768-4B1D-ACD9-2032AB348795", "MSB", typeof(MacroscopSubStream), "/ch0_0.h264")]
        [InlineData("45D6D21E-89DA-4F17-8AD6-18CE0C3DDBD9", "Qihan", typeof(DefaultSubStream), "/tcp_live/ch0_0")]
        [InlineData("4ACEA5C8-E338-4446-8215-74B1046387E3", "Green", typeof(RtspPathStream), "/0")]
        [InlineData("74578FD5-C363-487C-998A-0B4F2F143E01", "Proto-X", typeof(DefaultSubStream), "/tcp_live/ch0_0")]
        [InlineData("05FFCE34-421B-4A4B-82EF-081B2A473BF7", "MBKLight", typeof(StanderLiveStream), "/stander/livestream/0/0")]
        [InlineData("9275CCA3-7E75-484B-AED9-9575F84A6B6F", "XVI", typeof(PsiaMpeg4Stream2), "/mpeg4")]
        public void RtspChannelStreamsTheCamerasMainRtspStream(string type, string brand, Type driverType, string path)
        {
            var typeId = new Guid(type);
            Assert.Equal(brand, PluginFactory.GetDeviceRegistry().DevTypes[typeId].DevTypeBrandName);
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, StapA, requests);
            try
            {
                var frames = Stream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = typeId, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                }, driverType, () => { lock (requests) return string.Join("|", requests); });
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+" + Regex.Escape(path) + " ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
            }
        }

        // An H.264 key frame (SPS, PPS, IDR slice) as one RTP packet, the units aggregated (STAP-A); ToStapA aggregates
        // the units of an Annex B key frame.
        internal static readonly byte[] H264KeyFrame = ToStapA(Convert.FromBase64String("AAAAAWdCwAraJaEAAAMAAQAAAwAyjxImoAAAAAFozg/IAAABZYiEOiYoAAjHyYoAAl5V14A="));

        internal const string H264Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
            "a=fmtp:96 packetization-mode=1;profile-level-id=42c00a\r\na=control:trackID=1\r\n";

        private static byte[] ToStapA(byte[] annexB)
        {
            var units = new[] { annexB.Skip(4).Take(21), annexB.Skip(29).Take(4), annexB.Skip(36) }.Select(u => u.ToArray());
            return new byte[] { 0x78 }.Concat(units.SelectMany(u => new[] { (byte)(u.Length >> 8), (byte)u.Length }.Concat(u))).ToArray();
        }

        // A camera's web server on loopback: answers each request with the page the path asks for, notes the requests.
        private static TcpListener WebCamera(Func<string, string> page, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    for (;;)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var request = new StreamReader(stream).ReadLine();
                            lock (requests) requests.Add(request);
                            var body = page(request.Split(' ')[1]);
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/html\r\nContent-Length: " + body.Length + "\r\n\r\n" + body);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        internal static List<NewRawFrameEventArgs> DriverStream(SecChannel chDef, ChannelStreamTypes driverStream, Type driverType, List<string> requests)
        {
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(driverStream);
            try
            {
                Assert.IsType(driverType, driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
            }
            return frames;
        }

        // RTSP whose port the camera's web page tells: the RaySharp type (RaySharpDevicePlugin) reads the RTSP port
        // from /ini.htm on the channel's address and asks for /0 for the main stream (the RTSP/RTP type, which streams
        // from the address the user enters, is tested in GenericDevicePluginTests); the DiGivi type (MacroscopPlugin10)
        // and the Expert ES type (ExpertPlugin) from its admin network page, asking for /channel1.
        [Theory]
        [InlineData("33F32704-83E0-4991-B5E8-9654F374642B", typeof(PortDiscoveryStream2), "/ini.htm", "<html>rtspport={0}<br></html>", "/0")]
        [InlineData("5919C131-7955-4E2D-9CEA-AAF77600F86C", typeof(PortDiscoveryStream), "/cgi-bin/admin/network.cgi?msubmenu=ip&action=view", "rtsp_port={0}\r\ncontrol_port=7777\r\n", "/channel1")]
        [InlineData("730E8BB9-7B1C-4C19-8AE0-853D93CD1BA6", typeof(PortDiscoveryStream), "/cgi-bin/admin/network.cgi?msubmenu=ip&action=view", "rtsp_port={0}\r\ncontrol_port=7777\r\n", "/channel1")]
        public void ChannelAsksTheCamerasPageForItsRtspPortAndStreamsItsH264(string type, Type driverType, string page, string body, string path)
        {
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(H264Sdp, H264KeyFrame, requests);
            var pages = new List<string>();
            var web = WebCamera(p => p == page ? string.Format(body, ((IPEndPoint)camera.LocalEndpoint).Port) : "", pages);
            try
            {
                var frames = DriverStream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid(type), Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                }, ChannelStreamTypes.Primary, driverType, requests);
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (pages) Assert.Contains("GET " + page + " HTTP/1.1", pages);
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+" + path.Replace(".", "\\.") + " ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
                web.Stop();
            }
        }

        // A channel of the Quido ETH type (006 QuidoEthPlugin, registered by the server's plug-in host) runs the type's
        // alarm stream for the server's main stream: it polls the module's /fresh.xml page and raises its inputs' states;
        // the NetPing type's (NetPingPlugin) polls its ports' pages (/c1io_get.cgi, a module of no known type) alike.
        [Theory]
        [InlineData("0A505E36-4A90-4807-8AEF-5988A5C34B0E", typeof(MideDor.DevCon.Quido.DigitalInputs.Quido_ETH_AlarmSubStream), "/fresh.xml",
            "<status><din id=\"1\" val=\"1\"/><din id=\"2\" val=\"0\"/><dout id=\"1\" val=\"1\"/></status>")]
        [InlineData("0A1D2838-3BEF-436C-8A48-FA4D830D6B7B", typeof(MideDor.DevCon.NetPing.NetPing_Device.DigitalInputs.NetPing_AlarmSubStream), "/c1io_get.cgi",
            "{direction:0,level_out:0,level_in:1}{direction:0,level_out:0,level_in:0}{direction:1,level_out:1,level_in:0}")]
        public void IoModuleAlarmStreamPollsTheModulesPageAndRaisesItsInputs(string type, Type streamType, string path, string page)
        {
            var requests = new List<string>();
            var module = StandInCameras.HttpCamera((line, body) => page, requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "io", DevTypeId = new Guid(type),
                Ip = "127.0.0.1:" + ((IPEndPoint)module.LocalEndpoint).Port, Login = "admin", Password = "secret", IsIOProcessingOn = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main)
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var events = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
            ((CameraStreamProvider)cameraService).NewRawEvent += (sender, e) =>
            {
                var input = e.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                if (input != null)
                    lock (events) events.Add(input);
            };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var stream = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType(streamType, stream);
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count >= 2; }, 10000));
                lock (events)
                    Assert.Equal(new[] { "1=1", "2=0" }, events.Take(2).Select(e => e.InputNumber + "=" + e.Level).OrderBy(x => x));
                lock (requests) Assert.Contains(requests, r => r.StartsWith("GET " + path + " "));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, stream);
                module.Stop();
            }
        }

        // A camera's RTSP server on loopback: answers with the SDP and, after PLAY, sends a frame every 50 ms, each of
        // its units (such as H.264's SPS, PPS and slice) an RTP packet interleaved on channel 0, the marker on the last.
        internal static TcpListener RtspUnitsCamera(string sdp, List<string> requests, params byte[][] units)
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
                                answer = head + "Session: 7;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                            for (ushort seq = 1; request.StartsWith("PLAY"); Thread.Sleep(50))
                                foreach (var unit in units)
                                {
                                    int length = 12 + unit.Length;
                                    byte marker = (byte)(unit == units.Last() ? 0x80 : 0);
                                    bytes = new byte[] { 0x24, 0, (byte)(length >> 8), (byte)length, 0x80, (byte)(marker | 96), (byte)(seq >> 8), (byte)seq++,
                                        0, 0, 0, 0, 0x11, 0x22, 0x33, 0x44 }.Concat(unit).ToArray();
                                    stream.Write(bytes, 0, bytes.Length);
                                }
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // A channel of the type whose main stream (the server's SubStreamA) has the given format, its ports as saved.
        internal static ICameraServiceProvider Channel(Guid deviceType, VideoStreamFormats format, Dictionary<int, int> ports, string address = "127.0.0.1", bool ptz = false)
        {
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = deviceType, Ip = address, Login = "admin", Password = "secret", IsPTZ = ptz,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = format },
                ExternalNetworkPorts = ports.ToDictionary(p => p.Key, p => new ExternalNetworkPortInfo(p.Value, true))
            };
            IpDevicesCommon.SystemStarted = true;
            return PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
        }

        // Starts the server's main stream and waits for its first frame from the camera.
        internal static NewRawFrameEventArgs FirstMainFrame(ICameraServiceProvider cameraService, out CameraStreamBase driver)
        {
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
            lock (frames) return frames[0];
        }

        [Fact]
        public void ServersPluginHostRegistersTheTypesOfThePlugins()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            var expected = new Dictionary<string, string>
            {
                { "5BB19BCD-223B-4AF9-99D6-DF11F8743598", "NESS Cameras" },
                { "D827694F-8627-4E47-BBC6-CA668BF7A151", "AK Technology AK-series " },
                { "8BA2B67E-0F43-47F8-BE05-73EE9CCB039C", "AXX JASxxx, LIRDxxx, LBFxxx, LBDxxx" },
                { "2B21342C-B656-4CB4-BCE5-12E4DFE5EF62", "Anfrax AFX-IP-xxx xxx (xxx)" },
                { "CF451146-535D-4577-AC8C-4995A824D571", "Avigilon xxx-H3-xxx" },
                { "F6CBC668-8411-41AC-817B-A063CAA79027", "Foscam FI-8909W" },
                { "281A57C5-77B5-49C0-8607-23D06626053E", "CCTV Discover HD-730QPI" },
                { "87F95420-0481-4E24-93E0-79F32A43CC73", "Appro LC (7311, 7317S)" },
                { "221A9FF6-2B80-497F-A04A-60CDF907DA5F", "Appro Speed Dome" },
                { "4031AA1C-A23D-4661-97E2-CCE18FD4CE85", "Alteron Type 1" },
                { "943D9B8D-8788-4863-8A1C-AD9F4B3F1650", "Alteron Type 2" },
                { "823A6734-826F-4C4A-947C-B720137A9830", "Alteron Type 3" },
                { "70D55B5C-EF96-4B78-AC49-961F27D02F13", "BCSEE BP10X-S70E" },
                { "AD42B1E2-346E-45FF-96CF-312857F679CF", "Alert APD-xxxx IPC" },
                { "43BA3BAC-0546-4CFB-A067-41824A2AB02D", "VIDSTAR VSx-xxxxxx" }, // MacroscopPlugin29
                { "9CB0B0DC-396D-489A-BF01-CCE7FA9AFE61", "Grandstream GXVxxxx" },
                { "9E66BE22-586B-4B30-A478-C5C66823A30A", "Jassun JSI-C,D,DV,DPV,XV-200,300IR" },
                { "4062655A-DB43-4F1D-AAEC-6695966511A5", "Heivision BL-xxxx" },
                { "1E78B09D-AEEF-4443-A834-2DE3659A27F5", "Grundig GCI-K1526T" },
                { "730E8BB9-7B1C-4C19-8AE0-853D93CD1BA6", "Expert ES,ENS-241Z12N" },
                { "90F46A71-9E10-4652-96B6-907B8ACDFCA0", "Shany SNC-series" }, // ShanyPlugin, DiscoveryRegistrar
                { "46C6C1E3-E00F-4C84-8E06-44738C79BD93", "Osiris I-BENxx" }, // OsirisPlugin, DiscoveryRegistrar
                { "317D484A-05E5-42D2-AD03-C5F14F6D714B", "SOWA K-series" }, // SowaDevicePlugin: loaded with an id of its own
                { "848377AF-DD9C-451B-984E-F3BE44C43F40", "SOWA S-series" },
            };
            foreach (var type in expected)
            {
                var info = types[new Guid(type.Key)];
                Assert.Equal(type.Value, info.DevTypeBrandName + " " + info.DevTypeModelName);
            }
        }

        // RTSP: the Jassun type's driver (VidigiRtspStreamProvider) and the Grundig type's (CameraStreamProvider3) ask the
        // camera's parameter page on its HTTP port for the RTSP port, then ask that port for the main stream's path and hand
        // the key frame to the server's main stream.
        [Theory]
        [InlineData("9E66BE22-586B-4B30-A478-C5C66823A30A", typeof(VidigiRtspStreamProvider), "/cgi-bin/param.cgi?action=list&group=Network.Streaming.RTSP.Port", "/stream.sdp1")]
        [InlineData("1E78B09D-AEEF-4443-A834-2DE3659A27F5", typeof(CameraStreamProvider3), "/cgi-bin/admin/param.cgi?action=list&group=Network.RTSP.Port", "/h264")]
        public void ChannelAsksTheCameraForItsRtspPortAndStreamsItsMainStream(string type, Type driverType, string portPage, string path)
        {
            var keyFrame = Convert.FromBase64String("AAAAAWdCwAraJaEAAAMAAQAAAwAyjxImoAAAAAFozg/IAAABZYiEOiYoAAjHyYoAAl5V14A=");
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
                "a=fmtp:96 packetization-mode=1;profile-level-id=42c00a\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = RtspUnitsCamera(sdp, requests, keyFrame.Skip(4).Take(21).ToArray(),
                keyFrame.Skip(29).Take(4).ToArray(), keyFrame.Skip(36).ToArray());
            var web = new TcpListener(IPAddress.Loopback, 0);
            web.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = web.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            lock (requests) requests.Add(ReadRequest(stream));
                            var answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\n\r\nroot.Network.Streaming.RTSP.Port=" +
                                ((IPEndPoint)camera.LocalEndpoint).Port + "\r\n");
                            stream.Write(answer, 0, answer.Length);
                        }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            var cameraService = Channel(new Guid(type), VideoStreamFormats.H264,
                new Dictionary<int, int>(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port);
            CameraStreamBase driver = null;
            try
            {
                var frame = FirstMainFrame(cameraService, out driver);
                Assert.IsType(driverType, driver);
                Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frame.Frame);
                lock (requests)
                {
                    Assert.StartsWith("GET " + portPage + " ", requests[0]);
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+" + Regex.Escape(path) + " ", requests.First(r => r.StartsWith("DESCRIBE")));
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
                web.Stop();
            }
        }
    }
}
