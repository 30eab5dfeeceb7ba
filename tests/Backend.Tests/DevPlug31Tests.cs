using System;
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
    // Issues 24, 29-31 (part devPlug31, session 21): the GallaDor plug-in (GallaDorPlugin) loaded by the server's plug-in
    // host, and its SimpleIP channel's main stream (PrimaryRtspStreamSource on 003's RtspFrameProvider) made through the
    // registry as the server makes it: the RTSP port read from Dev5moTests' stand-in web camera's settings page, the
    // video from DevicePluginChannelTests' stand-in RTSP camera, both on 127.0.0.1; the NAVIGARD plug-in
    // (CaldabexDevicePlugin) and its 30A0801's stream (FrameStreamProvider over DvripSession) from a stand-in device of
    // that protocol on 127.0.0.1; the Honeywell plug-in (MacroscopPlugin40).
    [Collection("LogFacade.LogManager")]
    public class DevPlug31Tests
    {
        private static readonly Guid SimpleIp = new Guid("D426DF8B-FD76-4CD5-8A16-E02EC608C3EB");
        private static readonly Guid IrIp2 = new Guid("6BA8F16C-F863-453D-A83D-9D72D63D941F");

        [Fact]
        public void ServersPluginHostRegistersTheGallaDorTypes()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("GallaDor V06.00.18.02", registry.DevTypes[SimpleIp].DevTypeBrandName + " " + registry.DevTypes[SimpleIp].DevTypeModelName);
            Assert.Equal("GallaDor IR-IP2", registry.DevTypes[IrIp2].DevTypeBrandName + " " + registry.DevTypes[IrIp2].DevTypeModelName);
            Assert.NotNull(registry.DevTypes[SimpleIp].GetDiscoveryKit());
        }

        private const string Mpeg4Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 MP4V-ES/90000\r\na=fmtp:96 profile-level-id=1;config=000001200086C4;\r\na=control:trackID=1\r\n";
        private static readonly byte[] Vop = { 0, 0, 1, 0xB6, 0x10, 0x20, 0x30, 0x40, 0x50 };

        private static void Stream(SecChannel chDef, Type driverType, List<string> requests, Type frameType)
        {
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.Primary);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType(driverType, driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                lock (frames) Assert.IsType(frameType, frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
            }
        }

        // The SimpleIP's MPEG-4 main stream reads the camera's RTSP port from /content/advc.asp, then plays
        // /0/<login>:<password>/main on it and hands on the key frame.
        [Fact]
        public void SimpleIpChannelPlaysTheMainPathOnThePortOfTheCamerasSettingsPage()
        {
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Mpeg4Sdp, Vop, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var camera = Dev5moTests.HttpCamera(path => path == "/content/advc.asp" ? "var httpport = 80;\r\nvar rtspport = " + rtspPort + ";\r\n" : "", webRequests);
            try
            {
                Stream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "gallador", DevTypeId = SimpleIp, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret", ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>(),
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 }
                }, typeof(PrimaryRtspStreamSource), rtspRequests, typeof(Gardalor.Frames.Video.RawMPEG4IFrame));
            }
            finally
            {
                rtsp.Stop();
                camera.Stop();
            }
            lock (webRequests) Assert.StartsWith("GET /content/advc.asp ", webRequests[0]);
            lock (rtspRequests)
                Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/0/admin:secret/main ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }

        // The IR-IP2's MPEG-4 stream (GallaDorFormatThreeHandler, written) plays the format's path /3 on the camera's
        // RTSP port 554, mapped to the stand-in's port as a user maps it.
        [Fact]
        public void IrIp2ChannelPlaysItsFormatsPath()
        {
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Mpeg4Sdp, Vop, requests);
            try
            {
                Stream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "irip2", DevTypeId = IrIp2, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } },
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MPEG4 }
                }, typeof(GallaDorFormatThreeHandler), requests, typeof(Gardalor.Frames.Video.RawMPEG4IFrame));
            }
            finally
            {
                rtsp.Stop();
            }
            lock (requests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/3 ", requests.First(r => r.StartsWith("DESCRIBE")));
        }
    
        private static readonly Guid Navigard = new Guid("F38D2F89-C805-485C-AF24-445992EB3BDE");

        // A packet of the device's protocol: its 20-byte header (0x1ff, session 0x0B, sequence, command, length).
        private static byte[] Packet(int sequence, ushort command, byte[] body)
        {
            return new byte[] { 0xFF, 1, 0, 0, 0x0B, 0, 0, 0 }.Concat(BitConverter.GetBytes(sequence)).Concat(new byte[] { 0, 0 })
                .Concat(BitConverter.GetBytes(command)).Concat(BitConverter.GetBytes(body.Length)).Concat(body).ToArray();
        }

        private static void Answer(NetworkStream stream, List<ushort> commands, string reply)
        {
            var header = new byte[20];
            StreamExtensions.ReadFully(stream, header, 0, 20);
            var body = new byte[BitConverter.ToInt32(header, 16)];
            StreamExtensions.ReadFully(stream, body, 0, body.Length);
            lock (commands) commands.Add(BitConverter.ToUInt16(header, 14));
            var answer = Packet(0, 0, Encoding.ASCII.GetBytes(reply));
            stream.Write(answer, 0, answer.Length);
        }

        // The device on loopback: answers the login (session 0x0B, keep-alive every 20 s), the keep-alive, the media
        // connection's claim and the command connection's start, then sends the frame on the media connection as
        // numbered packets every 50 ms until the driver hangs up.
        internal static TcpListener DvripDevice(byte[] frame, List<ushort> commands)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    using (var main = listener.AcceptTcpClient())
                    using (var mainStream = main.GetStream())
                    {
                        Answer(mainStream, commands, "{ \"Ret\" : 100, \"AliveInterval\" : 20, \"SessionID\" : \"0x0000000B\" }\n");
                        Answer(mainStream, commands, "{ \"Ret\" : 100 }\n");
                        using (var media = listener.AcceptTcpClient())
                        using (var mediaStream = media.GetStream())
                        {
                            Answer(mediaStream, commands, "{ \"Ret\" : 100 }\n");
                            Answer(mainStream, commands, "{ \"Ret\" : 100 }\n");
                            for (int sequence = 1; ; sequence++)
                            {
                                var packet = Packet(sequence, 0, frame);
                                mediaStream.Write(packet, 0, packet.Length);
                                Thread.Sleep(50);
                            }
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The 30A0801 (HTTP type) streams over the device's own protocol on port 34567 (mapped to the stand-in's port):
        // login, keep-alive, the media connection's claim and the start, then each I-frame (00 00 01 FC, its 12-byte
        // header with the length) handed on as H.264 when the next one begins.
        [Fact]
        public void NavigardChannelLogsInClaimsTheMediaConnectionAndHandsOnTheKeyFrame()
        {
            Assert.Equal("NAVIGARD", PluginFactory.GetDeviceRegistry().DevTypes[Navigard].DevTypeBrandName);
            var h264 = new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            int time = (24 << 26) | (1 << 22) | (1 << 17);
            var frame = new byte[] { 0, 0, 1, 0xFC, 2, 25, 80, 45, (byte)(time >> 24), (byte)(time >> 16), (byte)(time >> 8), (byte)time, 0, 0, 0, (byte)h264.Length }
                .Concat(h264).ToArray();
            var commands = new List<ushort>();
            var device = DvripDevice(frame, commands);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "navigard", DevTypeId = Navigard, Ip = "127.0.0.1", Login = "admin", Password = "",
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 34567, new ExternalNetworkPortInfo(((IPEndPoint)device.LocalEndpoint).Port, true) } },
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.Mjpeg }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.Primary);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<FrameStreamProvider>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join(",", commands));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (commands) Assert.Equal(new ushort[] { 1000, 1006, 1413, 1410 }, commands.ToArray());
            }
            finally
            {
                device.Stop();
            }
        }

        // The 30A0801's RTSP type (LG_RtspProcessingHandler = the L-series handler VH_RealTimeFrameProviding_dH265) with the camera's profiles in use plays
        // /Master-0?profile=Master-0 on the RTSP port the camera's SOAP service gives (GetRTSPPort).
        [Fact]
        public void NavigardRtspChannelPlaysTheMasterProfileOnThePortTheSoapServiceGives()
        {
            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera("v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 JPEG/90000\r\na=control:trackID=1\r\n", new byte[] { 0, 0, 0, 0, 1, 50, 8, 6, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 }, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var camera = MideDorPartHTests.HttpCamera((line, body) => "<s:Envelope><s:Body><GetRTSPPortResult>" + rtspPort + "</GetRTSPPortResult></s:Body></s:Envelope>", webRequests);
            try
            {
                Stream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "navigard-rtsp", DevTypeId = new Guid("2171D7A3-0885-4771-8E40-D9D6E731BED6"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>(),
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.Mjpeg, IsUsingCamProfileSetting = true }
                }, typeof(VH_RealTimeFrameProviding_dH265), rtspRequests, typeof(Gardalor.Frames.Video.RawMJPEGFrame));
            }
            finally
            {
                rtsp.Stop();
                camera.Stop();
            }
            lock (webRequests) Assert.StartsWith("POST /soap ", webRequests[0]);
            lock (rtspRequests)
                Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/Master-0?profile=Master-0 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
        }

        // The Honeywell plug-in (MacroscopPlugin40): the CAIPSD334T-OW's PTZ is the built vb.htm controller (its
        // HoneywellPtzWorker repeats it); the HISD-2201-WE's MJPEG stream (GoformMediaStream, = the built MjpegStream6)
        // plays the page its channel's address names.
        [Fact]
        public void HoneywellGoformChannelStreamsThePicturesOfItsAddressesPage()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var goform = new Guid("8CD0D73B-9F5D-41FB-9011-21D78247F1FE");
            Assert.Equal("Honeywell HISD-2201-WE", registry.DevTypes[goform].DevTypeBrandName + " " + registry.DevTypes[goform].DevTypeModelName);
            Assert.IsType<GetRequestPtzController>(((CameraStreamProvider)registry.ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "vb", DevTypeId = new Guid("EA6BA82F-FBC1-4E8F-8CCA-05B92F79E83B"), Ip = "127.0.0.1",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
            })).PtzController);
            var requests = new List<string>();
            var camera = MideDorPartGOTests.MjpegCamera(new byte[] { 0xFF, 0xD8, 1, 2, 3, 0xFF, 0xD9 }, requests);
            try
            {
                Stream(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "goform", DevTypeId = goform, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port + "/mjpeg.cgi",
                    Login = "admin", Password = "admin", ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>(),
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
                }, typeof(MjpegStream6), requests, typeof(Gardalor.Frames.Video.RawMJPEGFrame));
            }
            finally
            {
                camera.Stop();
            }
            lock (requests) Assert.StartsWith("GET /mjpeg.cgi ", requests[0]);
        }
    }
}
