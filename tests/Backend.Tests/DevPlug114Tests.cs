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
    // Devices (issues 24, 29-31), part aviosys25 (session 25): the Aviosys plug-in (006 AviosysDevicePlugin) loaded by the
    // server's plug-in host, and its two drivers of EnotevoRawCamDevCon.cs made through the registry as the server makes
    // them against a stand-in camera on 127.0.0.1: the 9360's VideoDataReader (/vdata.v, the 16-byte packet headers) and
    // the 9100's FrameStreamReader3 (/GetData.cgi, multipart parts); the AVTech plug-in (006 AvtechDevicePlugin) and its
    // AvtechRtspStream against Dev5moTests' web camera and DevicePluginChannelTests' RTSP camera (its 554 mapped).
    [Collection("LogFacade.LogManager")]
    public class DevPlug114Tests
    {
        private static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 4, 1, 2, 3, 4, 5, 6, 7, 8, 9, 0xFF, 0xD9 };

        // A camera on loopback: notes the request, sends the head and then the body again every 50 ms until the driver
        // hangs up.
        private static TcpListener Camera(string head, byte[] body, List<string> requests)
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
                        var request = new StringBuilder();
                        while (!request.ToString().EndsWith("\r\n\r\n"))
                            request.Append((char)stream.ReadByte());
                        lock (requests) requests.Add(request.ToString());
                        var bytes = Encoding.ASCII.GetBytes(head);
                        stream.Write(bytes, 0, bytes.Length);
                        for (;; Thread.Sleep(50))
                            stream.Write(body, 0, body.Length);
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // Starts the main stream of a channel of the type as the server does; gives the driver and the first frame that
        // carries bytes.
        private static byte[] FirstFrame(Guid type, VideoStreamFormats format, TcpListener camera, List<string> requests, out CameraStreamBase driver)
        {
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "aviosys", DevTypeId = type, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = format }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.Primary);
            driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Any(f => f.Frame.UndecodedRefData.Length > 0); }, 10000),
                    string.Join("|", requests.ToArray()));
                NewRawFrameEventArgs frame;
                lock (frames) frame = frames.First(f => f.Frame.UndecodedRefData.Length > 0);
                Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frame.Frame);
                var data = frame.Frame.UndecodedRefData;
                return data.Buffer.Skip(data.Offset).Take(data.Length).ToArray();
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }

        [Fact]
        public void ServersPluginHostRegistersTheFiveAviosysModels()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            var names = new[] { AviosysDevicePlugin.Model9070Guid, AviosysDevicePlugin.Model9060Guid, AviosysDevicePlugin.Model9100Guid,
                AviosysDevicePlugin.Model9360Guid, AviosysDevicePlugin.Model9212Guid }
                .Select(g => types[new Guid(g)].DevTypeBrandName + " " + types[new Guid(g)].DevTypeModelName);
            Assert.Equal(new[] { "Aviosys 9070", "Aviosys 9060", "Aviosys 9100", "Aviosys 9360", "Aviosys 9212" }, names.ToArray());
        }

        // One 9360 packet: the signature, the payload type (0, video), the payload's length in bytes 5-7, the frame's
        // first packet marked by bit 6 of byte 9.
        private static byte[] Packet(byte[] payload, bool first)
        {
            var header = new byte[16];
            header[2] = 1;
            header[3] = 0xA5;
            header[5] = (byte)(payload.Length >> 8);
            header[6] = (byte)payload.Length;
            header[7] = (byte)(payload.Length >> 16);
            header[9] = (byte)(first ? 0x40 : 0);
            return header.Concat(payload).ToArray();
        }

        // The 9360's stream gathers the payloads of a frame's packets and hands them on as one JPEG when the next frame's
        // first packet comes.
        [Fact]
        public void Aviosys9360ChannelJoinsThePacketsOfVdataIntoAJpeg()
        {
            var requests = new List<string>();
            var body = Packet(Jpeg.Take(6).ToArray(), true).Concat(Packet(Jpeg.Skip(6).ToArray(), false)).ToArray();
            var camera = Camera("HTTP/1.0 200 OK\r\nContent-Type: application/octet-stream\r\n\r\n", body, requests);
            CameraStreamBase driver;
            var jpeg = FirstFrame(new Guid(AviosysDevicePlugin.Model9360Guid), VideoStreamFormats.JPEG, camera, requests, out driver);
            Assert.IsType<VideoDataReader>(driver);
            Assert.Equal(Jpeg, jpeg);
            lock (requests) Assert.StartsWith("GET /vdata.v ", requests[0]);
        }

        // The 9100's stream reads the multipart parts of /GetData.cgi and hands each on as a JPEG.
        [Fact]
        public void Aviosys9100ChannelStreamsThePartsOfGetData()
        {
            var requests = new List<string>();
            var part = Encoding.ASCII.GetBytes("--frame\r\nContent-Type: image/jpeg\r\nContent-Length: " + Jpeg.Length + "\r\n\r\n")
                .Concat(Jpeg).Concat(new byte[] { 13, 10 }).ToArray();
            var camera = Camera("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=frame\r\n\r\n", part, requests);
            CameraStreamBase driver;
            var jpeg = FirstFrame(new Guid(AviosysDevicePlugin.Model9100Guid), VideoStreamFormats.MJPEG, camera, requests, out driver);
            Assert.IsType<FrameStreamReader3>(driver);
            Assert.Equal(Jpeg, jpeg);
            lock (requests) Assert.StartsWith("GET /GetData.cgi ", requests[0]);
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
            var web = Dev5moTests.HttpCamera(path => path == "/cgi-bin/nobody/Capability.cgi?action=get" ? "Video.Profile.Count=2\r\n" : "", webRequests);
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
    }
}
