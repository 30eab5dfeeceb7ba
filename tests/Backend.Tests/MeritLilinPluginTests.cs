using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Merit Lilin plug-in (006 AxisPlugin.cs) loaded by the server's plug-in host, and its DALTENIA channel's MJPEG
    // stream (HttpCameraStream3 on MjpegSubStreamBase6) made through the registry as the server makes it, against a
    // stand-in web camera on 127.0.0.1. Its drivers made as the plug-in makes them, each against a stand-in on
    // 127.0.0.1: RtspH264SubStream on 003's RtspFrameProvider, the DVR's PTZ controller DvrPtzController on 003's
    // PtzControllerBase, and the DVR types' HTTP binary video (CgiVideoConnection).
    [Collection("LogFacade.LogManager")]
    public class MeritLilinPluginTests
    {
        public MeritLilinPluginTests()
        {
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "merit-lilin-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
        }

        private static ConnectionParameters Camera(string address, Dictionary<int, ExternalNetworkPortInfo> ports)
        {
            return new ConnectionParameters(Guid.NewGuid(), address, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, ports, null, null, null, false, false, false);
        }

        // The DALTENIA's H.264 stream: /rtsph264 on the camera's fixed RTSP port 554, mapped to the stand-in's port as
        // a user maps it; the camera's key frame is handed on.
        [Fact]
        public void RtspH264SubStreamAsksForRtsph264OnItsPortAndHandsOnTheKeyFrame()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, stapA, requests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var conParams = Camera("127.0.0.1", new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(rtspPort, true) } });
                var driver = new RtspH264SubStream(conParams, new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 });
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/rtsph264 ", requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
            }
        }

        // The DVR's PTZ capabilities load asks the channel's presets and speed limits: the presets' names come from the
        // answer's CDATA in its order, and the moves the controller offers include the diagonals.
        [Fact]
        public void DvrPtzControllerLoadsTheChannelsPresetsAndCapabilities()
        {
            var pages = new Dictionary<string, string>
            {
                { "/PtzGetPresets/1", "<presets>\n<item id=\"3\"><![CDATA[Gate]]></item>\n<item id=\"7\"><![CDATA[Yard]]></item>\n</presets>" },
                { "/PtzGetCaps/1", "<caps><controlMinSpeed type=\"uint32\">1</controlMinSpeed><controlMaxSpeed type=\"uint32\">15</controlMaxSpeed></caps>" }
            };
            var requests = new List<string>();
            var web = StandInCameras.WebCamera(pages, requests);
            try
            {
                var ptz = new DvrPtzController(Camera("127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, new Dictionary<int, ExternalNetworkPortInfo>()));
                ptz.Reinitialization();

                Assert.Equal(new[] { "Gate", "Yard" }, ptz.GetPresetsNames());
                Assert.True(ptz.GetCapabilities().ContiniousZoomSupports);
                Assert.Equal(PanTiltDirection.UpLeft, ptz.GetCapabilities().SupportedContiniousMoveDirections & PanTiltDirection.UpLeft);
                lock (requests) Assert.Equal(new[] { "GET /PtzGetPresets/1", "GET /PtzGetCaps/1" }, requests.ToArray());
            }
            finally
            {
                web.Stop();
            }
        }

        // A DVR's binary video page on loopback: after the request it sends, as an application/octet-stream part of a
        // multipart answer every 50 ms, a 288-byte block, then one record (a 44-byte header whose last four bytes hold
        // the payload's length, highest byte first) and the payload.
        private static TcpListener BinaryVideoCamera(byte[] payload, List<string> requests)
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
                        var head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: multipart/x-mixed-replace; boundary=b\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        var header = new byte[44];
                        header[40] = (byte)(payload.Length >> 24); header[41] = (byte)(payload.Length >> 16);
                        header[42] = (byte)(payload.Length >> 8); header[43] = (byte)payload.Length;
                        var body = new byte[288].Concat(header).Concat(payload).ToArray();
                        while (true)
                        {
                            var part = Encoding.ASCII.GetBytes("--b\r\nContent-Type: application/octet-stream\r\nContent-Length: " + body.Length + "\r\n\r\n")
                                .Concat(body).Concat(new byte[] { 13, 10 }).ToArray();
                            stream.Write(part, 0, part.Length);
                            Thread.Sleep(50);
                        }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // HTTP binary video: AxisPlugin's driver of its DVR types (CgiVideoConnection) asks for net_video.cgi of the
        // channel's bit (channel 1: 1) in high quality for the main stream and hands on the H.264 key frame each record
        // of the octet-stream parts carries.
        [Fact]
        public void CgiVideoConnectionAsksForTheChannelsVideoAndHandsOnTheRecordsKeyFrame()
        {
            var idr = new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            var requests = new List<string>();
            var camera = BinaryVideoCamera(idr, requests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "merit-lilin-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var driver = new CgiVideoConnection(ComproPluginTests.Camera(camera), new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 });
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests) Assert.StartsWith("GET /cgi-bin/net_video.cgi?hq=1&iframe=1&pframe=1&audio=0 ", requests[0]);
            }
            finally
            {
                camera.Stop();
            }
        }

        private static readonly Guid Daltenia = new Guid(AxisPlugin.DalteniaDeviceTypeGuid);

        [Fact]
        public void ServersPluginHostRegistersTheDalteniaAndTheDhd()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Merit Lilin DALTENIA-xxxx", types[Daltenia].DevTypeBrandName + " " + types[Daltenia].DevTypeModelName);
            Assert.Equal("DHD-xxx", types[new Guid(AxisPlugin.DhdDeviceTypeGuid)].DevTypeModelName);
        }

        // The DALTENIA's MJPEG main stream asks the camera for /getimage and hands on the JPEG cut from FF D8 to FF D9.
        [Fact]
        public void DalteniaMjpegChannelStreamsTheJpegOfGetimage()
        {
            byte[] jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => path == "/getimage" ? jpeg : new byte[0], requests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "daltenia", DevTypeId = Daltenia, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.Primary);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                Assert.IsType<HttpCameraStream3>(driver);
                Gardalor.Frames.RawFrame frame;
                lock (frames) frame = frames[0].Frame;
                Assert.IsType<Gardalor.Frames.Video.RawMJPEGFrame>(frame);
                Assert.Equal(jpeg, frame.UndecodedRefData.Buffer.Skip(frame.UndecodedRefData.Offset).Take(frame.UndecodedRefData.Length).ToArray());
                lock (requests) Assert.StartsWith("GET /getimage ", requests.First(r => r.Contains("/getimage")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                camera.Stop();
            }
        }
    }
}
