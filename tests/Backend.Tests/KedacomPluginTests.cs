using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Basic.Device.Analysts.Tampering;
using Basic.Device.Analysts.TrackingMetadata;
using Gardalor;
using Gardalor.CameraAnalytics.Settings;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The Kedacom plug-in (KedacomPlugin) loaded by the server's plug-in host, a channel of its IPC type streaming
    // through its live stream (the built MacroscopMediaStream: the RTSP port asked at /kdsapi/network/1/port, then
    // /id=0) from stand-in cameras on 127.0.0.1, and its PTZ controller (KedacomPtzController.cs, PtzCommandBuilder)
    // sending the kdsapi move command. The Kedacom archive (KedacomArchiveStream, an RTSP archive stream on 003's
    // ArchiveFrameSourceBase, and its fragments provider) made as a channel makes it against stand-ins on 127.0.0.1 (a
    // web camera for the fragment search, an RTSP camera).
    [Collection("LogFacade.LogManager")]
    public class KedacomPluginTests
    {
        private static readonly Guid KedacomIpc = new Guid("A608C127-1E8C-4F53-A012-C4FDAFAB4ADD");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // A stand-in camera's HTTP side: one request a connection, answered with reply(path) (null: 404); notes
        // "METHOD path body".
        private static TcpListener HttpCamera(List<string> requests, Func<string, string> reply)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var c = listener.AcceptTcpClient())
                        using (var s = c.GetStream())
                        {
                            c.ReceiveTimeout = 5000;
                            var head = new StringBuilder();
                            while (!head.ToString().Contains("\r\n\r\n"))
                            {
                                int b = s.ReadByte();
                                if (b < 0) break;
                                head.Append((char)b);
                            }
                            var length = System.Text.RegularExpressions.Regex.Match(head.ToString(), "Content-Length: (\\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            var body = new StringBuilder();
                            for (int n = length.Success ? int.Parse(length.Groups[1].Value) : 0; n > 0; n--) body.Append((char)s.ReadByte());
                            string[] parts = head.ToString().Split(' ');
                            lock (requests) requests.Add(parts[0] + " " + parts[1] + " " + body);
                            string answer = reply(parts[1]);
                            byte[] bytes = Encoding.ASCII.GetBytes((answer == null ? "HTTP/1.0 404 Not Found\r\nContent-Length: 0" : "HTTP/1.0 200 OK\r\nContent-Length: " + answer.Length)
                                + "\r\nConnection: close\r\n\r\n" + (answer ?? ""));
                            s.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static int Port(TcpListener listener)
        {
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        [Fact]
        public void ServersPluginHostRegistersTheIpcTypeWithItsStreams()
        {
            var type = PluginFactory.GetDeviceRegistry().DevTypes[KedacomIpc];
            Assert.Equal("Kedacom IPC-Series", type.DevTypeBrandName + " " + type.DevTypeModelName);
            var conParams = new SecChannel { Id = Guid.NewGuid(), DevTypeId = KedacomIpc, Ip = "127.0.0.1" }.ExtractConnectionParameters();
            var one = (CameraService)type.GetCameraService(conParams, new[] { new SubStreamParameters(StreamTypes.Main) });
            Assert.Equal(typeof(MacroscopMediaStream), one.StreamProviderTypes[ChannelStreamTypes.Primary]);
            Assert.Equal(typeof(OnvifLiveStream), one.StreamProviderTypes[ChannelStreamTypes.MdStream]);
            Assert.Null(one.StreamProviderTypes[ChannelStreamTypes.ExtraStream]);
            Assert.IsType<KedacomPtzController>(one.PtzController);
            var two = (CameraService)type.GetCameraService(conParams, new[] { new SubStreamParameters(StreamTypes.Main), new SubStreamParameters(StreamTypes.Extra) });
            Assert.Equal(typeof(MacroscopMediaStream), two.StreamProviderTypes[ChannelStreamTypes.ExtraStream]);
        }

        // The channel as the server starts it (SubStreamA): the live stream asks the camera's kdsapi for its RTSP port,
        // then plays /id=0 there.
        [Fact]
        public void IpcChannelStreamsFromTheRtspPortTheCameraNames()
        {
            var requests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, requests);
            var http = HttpCamera(requests, path => path == "/kdsapi/network/1/port"
                ? "<XVR ver=\"3.2\"><stream id=\"1\"><ip>127.0.0.1</ip><rtspport>" + Port(rtsp) + "</rtspport><type>h264</type></stream></XVR>" : null);
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "kedacom", DevTypeId = KedacomIpc, Ip = "127.0.0.1:" + Port(http), Login = "admin", Password = "admin",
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
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", requests.ToArray()));
                Assert.IsType<MacroscopMediaStream>(driver);
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                lock (requests)
                {
                    Assert.Contains("GET /kdsapi/network/1/port ", requests);
                    Assert.Contains("/id=0 ", requests.First(r => r.StartsWith("DESCRIBE")));
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                http.Stop();
            }
        }

        // The PTZ controller takes the camera's authentication id and presets, then sends a diagonal move as the
        // direction's macro with the speeds' magnitudes, signed with the hashed "login,password,id".
        [Fact]
        public void PtzMoveIsPostedWithTheDirectionMacroAndTheHashedLogin()
        {
            var requests = new List<string>();
            var http = HttpCamera(requests, path =>
                path == "/kdsapi/link/authenticationid" ? "<id>a1b2</id>" :
                path == "/kdsapi/getcap?ptz=true" ? "<CapList><ptz>true</ptz></CapList>" :
                path == "/kdsapi/video/ptz/preset" ? "<root><info><enable>true</enable><presetsn>3</presetsn><name>Gate</name></info>" +
                    "<info><enable>false</enable><presetsn>4</presetsn><name>Off</name></info></root>" :
                path == "/kdsapi/video/ptz" ? "<root>process ok</root>" : null);
            try
            {
                var conParams = new SecChannel { Id = Guid.NewGuid(), DevTypeId = KedacomIpc, Ip = "127.0.0.1:" + Port(http),
                    Login = "admin", Password = "secret" }.ExtractConnectionParameters();
                var ptz = new KedacomPtzController(conParams);
                ptz.Reinitialization();
                Assert.Equal(new[] { "Gate" }, ptz.GetPresetsNames());
                Assert.True(ptz.GetCapabilities().MoveToSupports);

                ptz.ContiniousMove(10, -5);

                string hash;
                using (var md5 = System.Security.Cryptography.MD5.Create())
                    hash = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes("admin,secret,a1b2")).Select(b => b.ToString("x2")));
                string move;
                lock (requests) move = requests.Single(r => r.StartsWith("POST /kdsapi/video/ptz "));
                Assert.Contains("<ptzevent>move_rightdown</ptzevent><panspeed>10</panspeed><tilspeed>5</tilspeed>", move);
                Assert.Contains("<password>" + Convert.ToBase64String(Encoding.ASCII.GetBytes(hash)) + "</password>", move);
            }
            finally
            {
                http.Stop();
            }
        }

        // KedacomArchiveStream (MacroscopPlugin44's OuterCamStream2): the records found through the camera's kdsapi (in its
        // zone, +03:00) are played from the fixed recording path with a clock range of the asked time; the key frame
        // comes out stamped with it.
        [Fact]
        public void KedacomArchivePlaysTheRecordingFromTheAskedTime()
        {
            var asked = new DateTime(2016, 10, 5, 22, 20, 0, DateTimeKind.Utc);
            var rtspRequests = new List<string>();
            var frame = MelnonexPluginTests.FirstFrame(conParams => new KedacomArchiveStream(conParams, new ArchiveSubStreamParameters(asked, DvrSearchMode.Exact, true, 1.0)),
                target => target == "/kdsapi/link/authenticationid" ? "<contentroot><authenticationid>a1b2</authenticationid></contentroot>"
                    : target == "/kdsapi/system/time/info" ? "<contentroot><timezone>+03:00</timezone></contentroot>"
                    : target == "/kdsapi/rec/1/preparegetrecdata" ? "<contentroot><preparerecdatainfo><id>7</id></preparerecdatainfo></contentroot>"
                    : target == "/kdsapi/rec/1/getrecdata" ? "<root><recdata><begintime>2016-10-06T01:14:03</begintime><endtime>2016-10-06T01:29:42</endtime></recdata><isfinished>true</isfinished></root>"
                    : "", rtspRequests);

            Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frame);
            Assert.Equal(asked, frame.TimeStamp);
            lock (rtspRequests)
            {
                Assert.Contains("/realtime?id=0;mode=videoonly;rid=Recording_0;agent=onvif ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                Assert.Contains("\r\nRange: clock=20161005T222000.0000Z-", rtspRequests.First(r => r.StartsWith("PLAY")));
            }
        }

        [Fact]
        public void KedacomArchiveFragmentsAreListedInUtcWithTheHashedLogin()
        {
            // The Kedacom camera (as KedacomArchiveStream makes its provider) gives an authentication id, its zone (+03:00),
            // an id for the prepared search, then the records in camera time, two pages.
            var pages = new Queue<string>(new[]
            {
                "<root><recdata><begintime>2016-10-06T01:14:03</begintime><endtime>2016-10-06T01:29:42</endtime></recdata><isfinished>false</isfinished></root>",
                "<root><recdata><begintime>2016-10-06T01:29:40</begintime><endtime>2016-10-06T01:40:00</endtime></recdata><isfinished>true</isfinished></root>"
            });
            var camera = new ActiPluginTests.CgiCamera(target =>
                target == "/kdsapi/link/authenticationid" ? "<contentroot><authenticationid>a1b2</authenticationid></contentroot>" :
                target == "/kdsapi/system/time/info" ? "<contentroot><timezone>+03:00</timezone></contentroot>" :
                target == "/kdsapi/rec/1/preparegetrecdata" ? "<contentroot><preparerecdatainfo><id>7</id></preparerecdatainfo></contentroot>" :
                target == "/kdsapi/rec/1/getrecdata" ? pages.Dequeue() : "");
            try
            {
                var provider = new ArchiveFragmentsProvider2(ActiPluginTests.CameraOnPort(camera.Port), null);
                var fragments = provider.GetArchiveFragments(new DateTime(2016, 10, 5, 21, 0, 0, DateTimeKind.Utc),
                    new DateTime(2016, 10, 6, 21, 0, 0, DateTimeKind.Utc));

                Assert.Equal(2, fragments.Count);
                Assert.Equal(new DateTime(2016, 10, 5, 22, 14, 3), fragments[0].StartTime);
                Assert.Equal(new DateTime(2016, 10, 5, 22, 29, 43), fragments[1].StartTime); // the overlap is cut off
                string hash;
                using (var md5 = System.Security.Cryptography.MD5.Create())
                    hash = string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes("admin,secret,a1b2")).Select(b => b.ToString("x2")));
                string prepare = camera.Bodies.Single(b => b.Contains("<preparerecdataparam"));
                Assert.Contains("<password>" + Convert.ToBase64String(Encoding.ASCII.GetBytes(hash)) + "</password>", prepare);
                Assert.Contains("<begintime>2016-10-06T00:00:00</begintime>", prepare); // asked for in camera time
            }
            finally
            {
                camera.Stop();
            }
        }

        // A record lying wholly within the one before it (camera time 01:20:00 to 01:25:00 inside 01:14:03 to 01:29:42)
        // adds no fragment; the record after them is listed from its own start.
        [Fact]
        public void KedacomArchiveRecordInsideThePreviousOneIsNotListed()
        {
            var camera = new ActiPluginTests.CgiCamera(target =>
                target == "/kdsapi/link/authenticationid" ? "<contentroot><authenticationid>a1b2</authenticationid></contentroot>" :
                target == "/kdsapi/system/time/info" ? "<contentroot><timezone>+03:00</timezone></contentroot>" :
                target == "/kdsapi/rec/1/preparegetrecdata" ? "<contentroot><preparerecdatainfo><id>7</id></preparerecdatainfo></contentroot>" :
                target == "/kdsapi/rec/1/getrecdata" ? "<root>" +
                    "<recdata><begintime>2016-10-06T01:14:03</begintime><endtime>2016-10-06T01:29:42</endtime></recdata>" +
                    "<recdata><begintime>2016-10-06T01:20:00</begintime><endtime>2016-10-06T01:25:00</endtime></recdata>" +
                    "<recdata><begintime>2016-10-06T05:14:03</begintime><endtime>2016-10-06T05:22:57</endtime></recdata>" +
                    "<isfinished>true</isfinished></root>" : "");
            try
            {
                var provider = new ArchiveFragmentsProvider2(ActiPluginTests.CameraOnPort(camera.Port), null);
                var fragments = provider.GetArchiveFragments(new DateTime(2016, 10, 5, 21, 0, 0, DateTimeKind.Utc),
                    new DateTime(2016, 10, 6, 21, 0, 0, DateTimeKind.Utc));

                Assert.Equal(new[] { new DateTime(2016, 10, 5, 22, 14, 3), new DateTime(2016, 10, 6, 2, 14, 3) }, fragments.Select(f => f.StartTime));
                Assert.Equal(new[] { new DateTime(2016, 10, 5, 22, 29, 42), new DateTime(2016, 10, 6, 2, 22, 57) }, fragments.Select(f => f.EndTime));
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void PtzCommandBuilderWrapsEachMoveInTheSignedXmlRequestAndRefusesAnActionWithoutAMacro()
        {
            var builder = new PtzCommandBuilder("admin", "secret", "http://127.0.0.1/");
            string hash;
            using (var md5 = System.Security.Cryptography.MD5.Create())
                hash = string.Concat(md5.ComputeHash(System.Text.Encoding.ASCII.GetBytes("admin,secret,http://127.0.0.1/")).Select(b => b.ToString("x2")));
            string auth = "<authenticationinfo type=\"7.0\"><username>admin</username><password>" +
                Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(hash)) + "</password><authenticationid>http://127.0.0.1/</authenticationid></authenticationinfo>";

            Assert.Equal("<contentroot>" + auth + "<ptzparam xmlns=\"http://www.kedacom.com/ver10/XMLSchema\" version=\"1.0\">" +
                "<ptzevent>move_leftup</ptzevent><panspeed>5</panspeed><tilspeed>6</tilspeed></ptzparam></contentroot>",
                builder.BuildPanTiltCommand(Basic.Device.Ptz.Enums.PtzAction.MoveLeftUp, 5, 6));
            Assert.Contains("<ptzevent>zoomwide</ptzevent><ispspeed>3</ispspeed>", builder.BuildZoomCommand(Basic.Device.Ptz.Enums.ZoomAction.Wide, 3));
            Assert.Contains("<ptzevent>focusstop</ptzevent>", builder.BuildFocusCommand(Basic.Device.Ptz.Enums.FocusAction.Stop, 1));
            Assert.Throws<KeyNotFoundException>(() => builder.BuildPanTiltCommand(Basic.Device.Ptz.Enums.PtzAction.CallPreset, 1, 1));
        }
    }
}
