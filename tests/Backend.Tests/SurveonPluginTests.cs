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
    // The Surveon and Easyn plug-ins (SurveonDevicePlugin, EasynDevicePlugin) loaded by the server's plug-in host; a
    // Surveon CAM-1320 channel made through the registry as the server makes it streams from stand-ins on 127.0.0.1 (its
    // main stream ValidatedMotionStreamProvider over TcpStreamSession: StandInCameras' web server with the Surveon login,
    // and the camera's TCP video port it names). The Surveon drivers made directly: the CAM-1301's RTSP stream and the
    // CAM-1320's built-in motion read off the video's SEI units.
    [Collection("LogFacade.LogManager")]
    public class SurveonPluginTests
    {
        private static readonly Guid Cam1320 = new Guid("0CEB58CB-93CE-4946-8364-28753C23ED9E");

        private static readonly byte[] Idr = { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80, 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        internal static readonly Guid EasynF = new Guid("23F3466F-413E-4ec2-8F99-2F452E0A015C");

        [Fact]
        public void ServersPluginHostRegistersTheSurveonAndEasynTypes()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("Surveon CAM-1320,3351,4311", types[Cam1320].DevTypeBrandName + " " + types[Cam1320].DevTypeModelName);
            Assert.Equal("CAM-1301", types[new Guid("0AB2B291-9068-429C-BB7A-AE0CCE4FB446")].DevTypeModelName);
            Assert.Equal("Easyn F series", types[EasynF].DevTypeBrandName + " " + types[EasynF].DevTypeModelName);
            Assert.Equal(new[] { "F1 series", "H series", "H3 series" }, new[] { "8693F740-5920-40B7-923A-A7D1C9035D41",
                "553ADEA0-FE62-46cb-9EC2-8A70CB1FD262", "654042C2-6E8F-4E13-B5CC-3FAE3D823B74" }.Select(id => types[new Guid(id)].DevTypeModelName));
        }

        // The camera's video port: reads the PLAY line, answers its 512 bytes, then sends the record (64-byte header:
        // 40 00 <channel> 00, frame type 0x10 at byte 4, the payload's length at bytes 10-12) three times and keeps the line open.
        private static TcpListener TcpCamera(byte[] payload, List<string> requests)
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
                        stream.ReadTimeout = 10000;
                        var request = new StringBuilder();
                        while (!request.ToString().EndsWith("password=secret"))
                            request.Append((char)stream.ReadByte());
                        lock (requests) requests.Add(request.ToString());
                        stream.Write(new byte[512], 0, 512);
                        var header = new byte[64];
                        header[0] = 0x40;
                        header[4] = 0x10;
                        header[10] = (byte)payload.Length;
                        for (int i = 0; i < 3; i++)
                        {
                            stream.Write(header, 0, header.Length);
                            stream.Write(payload, 0, payload.Length);
                        }
                        while (stream.ReadByte() >= 0) { }
                    }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // CAM-1320 with an H.264 main stream: the driver logs in, takes the TCP port (field 1 of GetCameraParameter.cgi's
        // answer), asks it for channel 0 with the channel's credentials and hands on the key frame of the records.
        [Fact]
        public void Cam1320ChannelStreamsTheKeyFrameFromTheCamerasTcpPort()
        {
            var videoRequests = new List<string>();
            var video = TcpCamera(Idr, videoRequests);
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/liveview/GetCameraParameter.cgi", "1," + ((IPEndPoint)video.LocalEndpoint).Port + ",554" },
            }, webRequests);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = Cam1320, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(videoRequests)));
                Assert.IsType<ValidatedMotionStreamProvider>(driver);
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                video.Stop();
                web.Stop();
            }
            lock (videoRequests) Assert.Equal(new[] { "PLAY /video?ch=0 user=admin password=secret" }, videoRequests);
            lock (webRequests)
                Assert.Equal(new[] { "POST /cgi-bin/checkLogin.cgi", "POST /cgi-bin/liveview/GetCameraParameter.cgi" },
                    webRequests.Take(2).Select(r => string.Join(" ", r.Split(' ').Take(2))));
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
            var http = StandInCameras.HttpCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/network/network_port.cgi", "<form><input type=\"text\" id=\"strname1\" name=\"strname1\" maxlength=\"16\" value=\"live0\"/></form>" },
                { "/cgi-bin/liveview/GetCameraParameter.cgi", "1,6010," + ((IPEndPoint)rtsp.LocalEndpoint).Port },
            }, requests);
            try
            {
                var driver = new FallbackRtspStreamProvider(AvtechPluginTests.Camera("127.0.0.1:" + ((IPEndPoint)http.LocalEndpoint).Port, new Dictionary<int, ExternalNetworkPortInfo>()),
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

        // The Surveon login form (checkLogin.cgi) is form-encoded: a password with '&' and '=' reaches the camera as one value.
        [Fact]
        public void FallbackRtspStreamProviderLogsInWithAPasswordHoldingFormCharacters()
        {
            var requests = new List<string>();
            var http = StandInCameras.HttpCamera(new Dictionary<string, string>(), requests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "surveon-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)http.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "se&cr=et", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var driver = new FallbackRtspStreamProvider(conParams, new SubStreamParameters(StreamTypes.Primary) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (requests) return requests.Count > 0; }, 10000));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (requests)
                {
                    Assert.StartsWith("POST /cgi-bin/checkLogin.cgi ", requests[0]);
                    Assert.Contains("\r\n\r\nusername=admin&password=se%26cr%3Det&localDate=", requests[0]);
                }
            }
            finally
            {
                http.Stop();
            }
        }

        // An H.264 SEI unit of 32 bytes (header 06), its byte 20 set or not.
        private static byte[] Sei(byte flag)
        {
            var unit = new byte[] { 0, 0, 0, 1, 0x06 }.Concat(Enumerable.Repeat((byte)2, 31)).ToArray();
            unit[4 + 20] = flag;
            return unit;
        }

        // The Surveon CAM-1320's built-in motion (SurveonMotionDetectionHelper = the built MotionDetectionHelper3): the
        // drivers' assembler (SurveonMotionStreamFactory) hands each SEI unit of the video to it; a unit whose byte 20 is set
        // is motion in the default full-frame area, the next one with it 0 ends the motion.
        [Fact]
        public void SurveonSeiUnitsReportTheCamerasMotion()
        {
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:1", 1, Guid.Empty, false, false, false, false, "admin",
                "secret", false, false, true, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            var results = new List<string>();
            var helper = new CameraStreaming.MotionDetectionHelper3(conParams, rects => results.Add("motion " + rects.Length), () => results.Add("none"));
            helper.Initialize();
            var assembler = (VideoStreamDecoder)Activator.CreateInstance(typeof(PtzControllerBase).Assembly.GetType("SurveonMotionStreamFactory", true),
                new BytesMemoryManager(1 << 20, 4096), helper);
            var codec = new H264VideoCodec(false);
            var sps = new byte[] { 0, 0, 0, 1, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0 };
            var pps = new byte[] { 0, 0, 0, 1, 0x68, 0xCE, 0x38, 0x80 };
            var idr = new byte[] { 0, 0, 0, 1, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            assembler.Submit(sps.Concat(pps).Concat(Sei(1)).Concat(idr).ToArray(), true, codec);
            assembler.Submit(Sei(0).Concat(idr).ToArray(), true, codec);
            Assert.Equal(new[] { "motion 1", "none" }, results);
        }
    }
}
