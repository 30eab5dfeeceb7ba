using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Devices 4 (issue 31): the 006 plug-ins of files P to Z, registered by the server's plug-in host, and their drivers
    // against stand-in cameras on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class MideDorPartPZTests
    {
        // An H.264 key frame (SPS, PPS, IDR slice) as one RTP packet, the units aggregated (STAP-A).
        internal static readonly byte[] H264KeyFrame = StapA(Convert.FromBase64String("AAAAAWdCwAraJaEAAAMAAQAAAwAyjxImoAAAAAFozg/IAAABZYiEOiYoAAjHyYoAAl5V14A="));
        internal const string H264Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n" +
            "a=fmtp:96 packetization-mode=1;profile-level-id=42c00a\r\na=control:trackID=1\r\n";

        private static byte[] StapA(byte[] annexB)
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

        internal static List<NewRawFrameEventArgs> Stream(SecChannel chDef, ChannelStreamTypes driverStream, Type driverType, List<string> requests)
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

        // RTSP: the Valnovan type (ValnovanPlugin) keeps its RTSP ports under its own keys (50010 main, 50020 the
        // alternative); an MPEG-4 main stream asks the camera for /VideoStream3 on the main port.
        [Fact]
        public void ValnovanChannelStreamsTheCamerasMpeg4FromItsMainRtspPort()
        {
            var valnovan = new Guid("D7C56525-FEFB-4E10-8F95-AB13252794A2");
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(new[] { 50010, 50020 }, registry.DevTypes[valnovan].ExternalNetworkPortDescriptors.Select(p => p.PortKey));

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001200086C4;\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, new byte[] { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 }, requests);
            try
            {
                var frames = Stream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = valnovan, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 50010, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                }, ChannelStreamTypes.Primary, typeof(ValnovanRtspStream), requests);
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawMPEG4IFrame>(frames[0].Frame);
                lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/VideoStream3 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
            }
        }

        // RTSP whose port the camera's web page tells: the RaySharp type (RaySharpDevicePlugin) reads the RTSP port from
        // /ini.htm on the channel's address and asks for /0 for the main stream (the RTSP/RTP type's row moved to
        // Generic30Tests: that type streams from the address the user enters); the DiGivi type (MacroscopPlugin10) and the Expert ES type (ExpertPlugin) from its admin network page, asking for /channel1.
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
                var frames = Stream(new SecChannel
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
    
        // Vendor TCP: the motion feed (TcpFrameProvider3, the driver of 006's Apix type) connects to the camera's port
        // 5656 and raises motion over the whole frame when a 1024-byte block differs from the one before, its end when
        // the next block is the same.
        [Fact]
        public void TcpMotionFeedRaisesMotionOnAChangedBlockAndItsEndOnARepeatedOne()
        {
            var camera = new TcpListener(IPAddress.Loopback, 5656);
            camera.Start();
            new Thread(() =>
            {
                try
                {
                    using (var client = camera.AcceptTcpClient())
                    using (var stream = client.GetStream())
                        foreach (byte fill in new byte[] { 1, 2, 2 })
                        {
                            stream.Write(Enumerable.Repeat(fill, 1024).ToArray(), 0, 1024);
                            Thread.Sleep(300);
                        }
                }
                catch (Exception) { } // the driver hung up
            }) { IsBackground = true }.Start();
            IpDevicesCommon.SystemStarted = true;
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, null, null, null, null, false, false, false);
            var stream = new TcpFrameProvider3(conParams, new SubStreamParameters(StreamTypes.Main));
            var events = new List<object>();
            stream.EventReceived += (sender, e) => { lock (events) events.Add(e.Event); };
            try
            {
                stream.StartSessionInternal();
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Any(e => e is Gardalor.IpDevices.Events.NoMotionDetectedDeviceEvent); }, 10000));
                lock (events)
                {
                    var motion = events.OfType<Gardalor.IpDevices.Events.MotionDetectedDeviceEvent>().ToArray();
                    Assert.Single(motion);
                    Assert.True(events.IndexOf(motion[0]) < events.FindIndex(e => e is Gardalor.IpDevices.Events.NoMotionDetectedDeviceEvent));
                }
            }
            finally
            {
                LiveStreamStop.Await(stream.Dispose, stream);
                camera.Stop();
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
            var module = MideDorPartHTests.HttpCamera((line, body) => page, requests);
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
    }
}
