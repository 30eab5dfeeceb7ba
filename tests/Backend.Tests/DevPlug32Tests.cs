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
    // Issues 24, 29-31 (part devPlug32, session 21): the Elex plug-in (ElexPlugin, a Caldabex 6xxx type) loaded by the
    // server's plug-in host, and its channel's main stream on the built Caldabex Alert type's driver (DefaultSubStream,
    // RTSP) made through the registry as the server makes it, from DevicePluginChannelTests' stand-in RTSP camera (its
    // 554 mapped to the stand-in's port) on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class DevPlug32Tests
    {
        private static readonly Guid Elex = new Guid("EB0E620B-9749-4FF9-9BE2-5EC3750294E3");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // The host registers the type with its 34567 detection port beside the default port; a channel of its H.264 format
        // plays /tcp_live/ch0_0 on the camera's RTSP port and hands on the key frame.
        [Fact]
        public void ElexChannelStreamsTheCamerasMainRtspStream()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var type = registry.DevTypes[Elex];
            Assert.Equal("Elex IP-series", type.DevTypeBrandName + " " + type.DevTypeModelName);
            Assert.Contains(type.ExternalNetworkPortDescriptors, port => port.PortKey == 34567 && port.PortType == Gardalor.IpDevices.NetworkPorts.NetworkPortType.ListenTcp);

            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(Sdp, StapA, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "elex", DevTypeId = Elex, Ip = "127.0.0.1", Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<DefaultSubStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    lock (requests) Assert.Contains("/tcp_live/ch0_0 ", requests.First(r => r.StartsWith("DESCRIBE")));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // The Logipix type (LogipixPlugin): its main stream (RtspSubStream2, on the built RtspFrameProvider) takes its path
        // from the camera's first RTSP Accessname (the built CameraConfig's param.cgi query), then plays it on the RTSP port.
        [Fact]
        public void LogipixChannelPlaysThePathTheCameraNames()
        {
            var logipix = new Guid("2510E78E-47A8-47CF-9C16-6A801C29292D");
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Logipix LPIX2-series", registry.DevTypes[logipix].DevTypeBrandName + " " + registry.DevTypes[logipix].DevTypeModelName);

            var rtspRequests = new List<string>();
            var webRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var web = Dev5moTests.HttpCamera(path => path.StartsWith("/cgi-bin/admin/param.cgi")
                ? "root.Network.RTSP.Stream1.Accessname=live.sdp\r\nroot.Network.RTSP.Stream2.Accessname=live2.sdp\r\n" : "", webRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "logipix", DevTypeId = logipix, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<RtspSubStream2>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (webRequests) Assert.StartsWith("GET /cgi-bin/admin/param.cgi?action=list&group=Network.RTSP ", webRequests[0]);
                lock (rtspRequests) Assert.Contains("/live.sdp ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // The Logipix type's inputs stream (Beward_BD_IO_SubStream = the built DigitalInputMonitor2) takes the first answer
        // of the camera's input.cgi as the inputs' state and raises an input whose value changes in a later answer.
        [Fact]
        public void LogipixInputsStreamRaisesTheInputTheCameraChanges()
        {
            var requests = new List<string>();
            var web = Dev5moTests.HttpCamera(path => { lock (requests) return requests.Count < 2 ? "input1=0\r\n" : "input1=1\r\n"; }, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "logipix-io", DevTypeId = new Guid("2510E78E-47A8-47CF-9C16-6A801C29292D"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret", IsIOProcessingOn = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var events = new List<Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent>();
                ((CameraStreamProvider)cameraService).NewRawEvent += (sender, e) =>
                {
                    var input = e.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                    if (input != null)
                        lock (events) events.Add(input);
                };
                cameraService.StartStream(ChannelStreamTypes.IO);
                var stream = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.IO);
                try
                {
                    Assert.IsType<DigitalInputMonitor2>(stream);
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    lock (events) Assert.Equal("1=1", events[0].InputNumber + "=" + events[0].Level);
                    lock (requests) Assert.StartsWith("GET /cgi-bin/io/input.cgi?check=1 ", requests[0]);
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, stream);
                }
            }
            finally
            {
                web.Stop();
            }
        }

        // The Pelco Spectra IV IP's one stream (MjpegVideoStream, on the built SessionAuthenticator's login): it takes the
        // PHPSESSID of the web interface's first answer, posts the login under it, then asks /jpeg with that session and
        // hands on the picture.
        [Fact]
        public void SpectraChannelStreamsTheJpegOfItsWebSession()
        {
            var spectra = new Guid("A84548CA-5F3F-4E85-BDF0-B20F7E251A56");
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Pelco Spectra IV IP", registry.DevTypes[spectra].DevTypeBrandName + " " + registry.DevTypes[spectra].DevTypeModelName);
            byte[] jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 0xFF, 0xD9 };
            var requests = new List<string>();
            var web = OmnyCamera(jpeg, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "spectra", DevTypeId = spectra, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret", UseAlternativeStream = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG },
                    AlternativeStreamSettings = new SubStreamParameters(StreamTypes.Extra) { StreamFormat = VideoStreamFormats.MJPEG }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamB);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.ExtraStream);
                try
                {
                    Assert.IsType<MjpegVideoStream>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                    Gardalor.Frames.RawFrame frame;
                    lock (frames) frame = frames[0].Frame;
                    Assert.Equal(jpeg, frame.UndecodedRefData.Buffer.Skip(frame.UndecodedRefData.Offset).Take(frame.UndecodedRefData.Length).ToArray());
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (requests)
                {
                    Assert.Equal(new[] { "POST /||", "POST /content/login.php|PHPSESSID=5f2c9a|username=admin&password=secret" }, requests.Take(2));
                    Assert.StartsWith("GET /jpeg|mjpeg_opts=0; vidfmt=mjpeg; PHPSESSID=5f2c9a", requests[2]);
                }
            }
            finally
            {
                web.Stop();
            }
        }

        // The Spectra's PTZ (PtzDriverIp) logs in to the web interface once, then posts each command to its PTZ script under
        // that session: a pan left as the camera's fixed left move, a stop as ptzstop, a zoom start once until
        // the stop (lensstop).
        [Fact]
        public void SpectraPtzPostsItsCommandsUnderTheWebSession()
        {
            var requests = new List<string>();
            var web = OmnyCamera(new byte[0], requests);
            try
            {
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "spectra-ptz", DevTypeId = new Guid("A84548CA-5F3F-4E85-BDF0-B20F7E251A56"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret", IsPTZ = true,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.MJPEG }
                });
                var ptz = ((CameraStreamProvider)cameraService).GetPtzController();
                Assert.IsType<PtzDriverIp>(ptz);
                ptz.Reinitialization();
                ptz.ContiniousMove(-50, 0);
                ptz.ContiniousMove(0, 0);
                ptz.ContiniousZoomIn(30);
                ptz.ContiniousZoomIn(60);
                ptz.Stop();
                lock (requests)
                    Assert.Equal(new[]
                    {
                        "POST /||", "POST /content/login.php|PHPSESSID=5f2c9a|username=admin&password=secret",
                        "POST /content/ptz/inc.ptz.php|PHPSESSID=5f2c9a|action=ptzmove&xaxis=-12000&yaxis=0",
                        "POST /content/ptz/inc.ptz.php|PHPSESSID=5f2c9a|action=ptzstop",
                        "POST /content/ptz/inc.ptz.php|PHPSESSID=5f2c9a|action=lenszoom&zoom=2",
                        "POST /content/ptz/inc.ptz.php|PHPSESSID=5f2c9a|action=lensstop",
                    }, requests);
            }
            finally
            {
                web.Stop();
            }
        }

        // The Omny web interface on loopback: "/" sets the PHP session, "/jpeg" gives the picture, other paths an empty
        // page; each request is kept as "METHOD path|Cookie header|body".
        private static TcpListener OmnyCamera(byte[] jpeg, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            stream.ReadTimeout = 5000;
                            var head = new StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n"))
                                head.Append((char)stream.ReadByte());
                            var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.None);
                            var length = lines.Where(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)).Select(l => int.Parse(l.Substring(15).Trim())).FirstOrDefault();
                            var content = new StringBuilder();
                            for (int read = 0; read < length; read++)
                                content.Append((char)stream.ReadByte());
                            var path = lines[0].Split(' ')[1];
                            lock (requests)
                                requests.Add(lines[0].Split(' ')[0] + " " + path + "|" + lines.Where(l => l.StartsWith("Cookie:")).Select(l => l.Substring(7).Trim()).FirstOrDefault() + "|" + content);
                            var body = path == "/jpeg" ? jpeg : new byte[0];
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\n" + (path == "/" ? "Set-Cookie: PHPSESSID=5f2c9a; path=/\r\n" : "") +
                                "Content-Type: " + (path == "/jpeg" ? "image/jpeg" : "text/html") + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                            stream.Write(bytes, 0, bytes.Length);
                            stream.Write(body, 0, body.Length);
                        }
                }
                catch (Exception) { } // the listener was stopped
            }) { IsBackground = true }.Start();
            return listener;
        }
    }
}
