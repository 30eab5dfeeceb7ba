using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Basic.Device.Analysts.Tampering;
using Gardalor;
using Gardalor.CameraAnalytics.Settings;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using MideDor;
using Newtonsoft.Json;
using Xunit;

namespace Backend.Tests
{
    // The Hanwha plug-in loaded by the server's plug-in host: the fuller HanwhaPlugin (Plugin_.cs, id 0820E8F3-...)
    // holds the WiseNet SA and multi-sensor types in place of the built HanwhaWiseNetPlugin. A WiseNet channel made
    // through the registry as the server makes it streams its profile through HanwhaStreamUrlProvider from a stand-in
    // web camera and DevicePluginChannelTests' RTSP camera; the SA channel's built-in analyst stream
    // (CommonAlarmStream) runs against PanasonicPluginTests' multipart camera, the multi-sensor channel's focus/zoom
    // PTZ (FocusZoomPtzController) against a stand-in web camera. The 006 classes beside them (HanwhaCgiClient,
    // HanwhaStreamUrlProvider, PsiaChannelManager, the Samsung camera archive, WiseNetPtzController on 003's
    // PtzControllerBase) are made as their plug-ins make them and asked for their job against stand-in cameras. All
    // cameras are on 127.0.0.1.
    [Collection("LogFacade.LogManager")]
    public class HanwhaPluginTests
    {
        internal static ConnectionParameters Camera(TcpListener camera)
        {
            // As the camera server starts: the plug-in host gives the drivers their memory manager and log.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "hanwha-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            return new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // A stand-in HTTP camera: answers each request (head and body, one a connection) with the body for its path.
        internal static TcpListener HttpCamera(Func<string, string> answer, List<string> requests)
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
                            var text = head.ToString();
                            int at = text.IndexOf("Content-Length:", StringComparison.OrdinalIgnoreCase);
                            if (at >= 0)
                            {
                                int length = int.Parse(text.Substring(at + 15, text.IndexOf('\r', at) - at - 15).Trim());
                                var body = new byte[length];
                                for (int read = 0; read < length;)
                                    read += stream.Read(body, read, length - read);
                                text += Encoding.UTF8.GetString(body);
                            }
                            lock (requests) requests.Add(text);
                            string reply = answer(text.Split(' ')[1]);
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + reply.Length + "\r\nConnection: close\r\n\r\n" + reply);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                }
                catch (Exception) { } // the listener was stopped
            }) { IsBackground = true }.Start();
            return listener;
        }

        // HanwhaCgiClient (the Hanwha cameras' RTSP port and profiles, used by HanwhaStreamUrlProvider): the port from
        // the camera's network page, 554 when the page names none.
        [Theory]
        [InlineData("Port=8554\r\nTimeout=60\r\n", 8554)]
        [InlineData("Error", 554)]
        public void HanwhaCgiClientReadsTheRtspPort(string page, int port)
        {
            var requests = new List<string>();
            var camera = HttpCamera(path => page, requests);
            try
            {
                Assert.Equal(port, new HanwhaCgiClient(Camera(camera)).GetRtspPort());
                lock (requests) Assert.StartsWith("GET /stw-cgi/network.cgi?msubmenu=rtsp&action=view ", requests[requests.Count - 1]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // The WisenetRoadAI plate reply (GetSDK_APP_DATA) lists its events oldest first: every event newer than the
        // parser's start is handed on, not only the newest.
        [Fact]
        public void PlateEventParserHandsOnEveryNewEventOfAReply()
        {
            var parser = new PlateEventParser();
            long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            var reply = new StringBuilder("<Response_GetSDK_APP_DATA><Data>");
            foreach (var plate in new[] { "A111AA", "B222BB", "C333CC" })
            {
                now += 10;
                reply.Append("<event><TS>" + now + "</TS><LPR>" + plate + "</LPR><COUNTRY>RUS</COUNTRY><COLOR_ID>-1</COLOR_ID><TYPE_ID>0</TYPE_ID></event>");
            }
            reply.Append("</Data></Response_GetSDK_APP_DATA>");

            var events = parser.ParseEvents(reply.ToString());

            Assert.Equal(new[] { "A111AA", "B222BB", "C333CC" }, events.Select(e => e.PlateText).OrderBy(p => p).ToArray());
        }

        // HanwhaStreamUrlProvider (the Hanwha WiseNet stream of Plugin_, on the built RtspFrameProvider): started as a
        // channel starts it, it takes the RTSP port and the path of the profile named in the channel's settings from the
        // camera's CGI pages, and hands on the H.264 key frame.
        [Fact]
        public void HanwhaStreamUrlProviderStreamsTheProfileNamedInTheChannelsSettings()
        {
            var stapA = new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, stapA, rtspRequests);
            var requests = new List<string>();
            var camera = HttpCamera(path => path.StartsWith("/stw-cgi/network.cgi")
                ? "Port=" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "\r\n"
                : "Channel.0.Profile.1.Name=MJPEG\r\nChannel.0.Profile.1.EncodingType=MJPEG\r\nChannel.0.Profile.1.Resolution=640x360\r\n" +
                  "Channel.0.Profile.3.Name=Main\r\nChannel.0.Profile.3.EncodingType=H264\r\nChannel.0.Profile.3.Resolution=1920x1080\r\n", requests);
            try
            {
                var driver = new HanwhaStreamUrlProvider(Camera(camera), new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264, Profile = "Main" });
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
                lock (rtspRequests) Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/profile3/media\.smp ", rtspRequests.Find(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
                rtsp.Stop();
            }
        }

        private static readonly Guid WiseNetType = new Guid("C414E4C0-1DA6-49CE-BF16-0EE7D0C84394");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // The server's plug-in host registers the WiseNet type (JPEG, H.264, H.265 over RTSP); the server's main stream
        // of a channel of it reads the RTSP port and the video profiles from the camera, asks for the profile of the
        // channel's format and profile name and hands on the key frame.
        [Fact]
        public void WiseNetChannelStreamsTheCamerasProfileOnTheRtspPortTheCameraGives()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal("Hanwha WiseNet", registry.DevTypes[WiseNetType].DevTypeBrandName + " " + registry.DevTypes[WiseNetType].DevTypeModelName);
            Assert.True(registry.RtfrReferences[WiseNetType].ContainsKey(VideoStreamFormats.H264));

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var pages = new Dictionary<string, string>
            {
                { "/stw-cgi/network.cgi?msubmenu=rtsp&action=view", "Port=" + rtspPort },
                { "/stw-cgi/media.cgi?msubmenu=videoprofile&action=view", "Channel.0.Profile.1.Name=MJPEG\r\nProfile.1.EncodingType=MJPEG\r\nProfile.1.Resolution=640x480\r\n" +
                    "Channel.0.Profile.2.Name=H.264\r\nProfile.2.EncodingType=H264\r\nProfile.2.Resolution=1920x1080\r\n" }
            };
            var webRequests = new List<string>();
            var web = StandInCameras.WebCamera(pages, webRequests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "cam", DevTypeId = WiseNetType, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264, Profile = "H.264" }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(chDef);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    // The fuller HanwhaPlugin's stream (Plugin_.cs), not HanwhaWiseNetPlugin's WiseNetStreamSource.
                    Assert.IsType<HanwhaStreamUrlProvider>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames)
                    {
                        Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    }
                    lock (rtspRequests)
                        Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:" + rtspPort + "/profile2/media.smp ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // PsiaChannelManager: reads the camera's PSIA channels list and takes the second channel for the alternative
        // stream (its RTSP port and path); a channel already on RTP/TCP needs no PUT.
        [Fact]
        public void PsiaChannelManagerTakesTheSecondChannelForTheAlternativeStream()
        {
            const string ns = "xmlns=\"urn:psialliance-org\"";
            var requests = new List<string>();
            var camera = AxisPluginTests.PagesCamera(new Dictionary<string, string>
            {
                { "/PSIA/Streaming/channels", "<?xml version=\"1.0\"?><StreamingChannelList " + ns + ">" +
                    "<StreamingChannel><id>101</id><Transport><rtspPortNo>554</rtspPortNo><Unicast><rtpTransportType>RTP/TCP</rtpTransportType></Unicast></Transport></StreamingChannel>" +
                    "<StreamingChannel><id>102</id><Transport><rtspPortNo>8554</rtspPortNo><Unicast><rtpTransportType>RTP/TCP</rtpTransportType></Unicast></Transport></StreamingChannel>" +
                    "</StreamingChannelList>" }
            }, requests);
            try
            {
                var manager = new PsiaChannelManager(AxisPluginTests.Params(camera), Gardalor.StreamTypes.Alternative);
                manager.LoadChannels();
                Assert.Equal(8554, manager.RtspPort);
                Assert.Equal("/PSIA/Streaming/channels/102", manager.UrlExtension);
                Assert.Equal(new[] { "GET /PSIA/Streaming/channels" }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }

        /// <summary>A stand-in HTTP camera on 127.0.0.1: answers each request (one a connection) with the body for its path.</summary>
        internal static TcpListener HttpCameraOnThread(Func<string, string> answer, List<string> requests, out Thread camera)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            camera = new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var head = new StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n"))
                                head.Append((char)stream.ReadByte());
                            string path = head.ToString().Split(' ')[1];
                            lock (requests) requests.Add(head.ToString());
                            string body = answer(path);
                            var bytes = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                }
                catch (Exception) { } // the listener was stopped
            });
            camera.IsBackground = true;
            camera.Start();
            return listener;
        }

        [Fact]
        public void CameraArchiveAsksTheCameraForItsTimelineInCameraTimeAndGivesTheFragmentsInUtc()
        {
            // A stand-in Samsung WiseNet camera on 127.0.0.1: its clock is UTC+3 (POSIX STWT-3), it has one recording.
            var requests = new List<string>();
            Thread camera;
            var listener = HttpCameraOnThread(path => path.Contains("msubmenu=date") ? "POSIXTimeZone=STWT-3\r\n"
                : path.Contains("msubmenu=timeline") ? "Results.0.StartTime=2026-12-01 13:00:00\r\nResults.0.EndTime=2026-12-01 14:30:00\r\n" : "", requests, out camera);
            try
            {
                var archive = Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType("CameraStreaming.CameraArchive", true),
                    DeviceStreamsTests.CameraAt("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port));
                var fragments = (List<ArchiveFragment>)archive.GetType().GetMethod("GetArchiveFragments").Invoke(archive, new object[] {
                    new DateTime(2026, 12, 1, 9, 0, 0, DateTimeKind.Utc), new DateTime(2026, 12, 1, 12, 0, 0, DateTimeKind.Utc) });
                var fragment = Assert.Single(fragments);
                Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0), fragment.StartTime);
                Assert.Equal(new DateTime(2026, 12, 1, 11, 30, 0), fragment.EndTime);
                lock (requests)
                    Assert.Contains(requests, r => r.StartsWith("GET /stw-cgi/recording.cgi?msubmenu=timeline&action=view&Type=Normal&FromDate=2026-12-01%2012:00:00&ToDate=2026-12-01%2015:00:00 "));
            }
            finally
            {
                listener.Stop();
                camera.Join(5000);
            }
        }

        [Fact]
        public void CameraArchiveGivesTheMinutesOfAZoneWestOfUtcTheSignOfItsHours()
        {
            // A stand-in Samsung WiseNet camera whose clock is UTC-3:30 (POSIX STWT3:30).
            var requests = new List<string>();
            Thread camera;
            var listener = HttpCameraOnThread(path => path.Contains("msubmenu=date") ? "POSIXTimeZone=STWT3:30\r\n"
                : path.Contains("msubmenu=timeline") ? "Results.0.StartTime=2026-12-01 06:30:00\r\nResults.0.EndTime=2026-12-01 07:00:00\r\n" : "", requests, out camera);
            try
            {
                var archive = Activator.CreateInstance(typeof(CameraStreamBase).Assembly.GetType("CameraStreaming.CameraArchive", true),
                    DeviceStreamsTests.CameraAt("127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port));
                var fragments = (List<ArchiveFragment>)archive.GetType().GetMethod("GetArchiveFragments").Invoke(archive, new object[] {
                    new DateTime(2026, 12, 1, 9, 0, 0, DateTimeKind.Utc), new DateTime(2026, 12, 1, 12, 0, 0, DateTimeKind.Utc) });
                var fragment = Assert.Single(fragments);
                Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0), fragment.StartTime);
                Assert.Equal(new DateTime(2026, 12, 1, 10, 30, 0), fragment.EndTime);
            }
            finally
            {
                listener.Stop();
                camera.Join(5000);
            }
        }

        private static readonly Guid WiseNetSA = new Guid("C414E4C0-1DA6-49CE-BF16-0EE7D0C84394");

        private static readonly Guid WiseNetMultiSensor = new Guid("7FB07F5A-9581-4AA1-ABA8-4EC3A929EF16");

        // The host keeps HanwhaPlugin for the id with its two types; an SA channel with the camera's tampering analyst on
        // starts CommonAlarmStream on the camera's eventstatus monitor, whose "Tampering=True" part raises one tampering
        // event through the service.
        [Fact]
        public void HostRegistersBothWiseNetTypesAndTheSaChannelsAnalystRaisesTheMonitorsTamperingEvent()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.IsType<HanwhaPlugin>(Assert.Single(registry.Plugins, p => p.Id == new Guid("0820E8F3-1F42-42BF-8C13-0D1DA96D859E")));
            Assert.Equal("Hanwha WiseNet", registry.DevTypes[WiseNetSA].DevTypeBrandName + " " + registry.DevTypes[WiseNetSA].DevTypeModelName);
            Assert.Equal("Hanwha WiseNet MultiSensor", registry.DevTypes[WiseNetMultiSensor].DevTypeBrandName + " " + registry.DevTypes[WiseNetMultiSensor].DevTypeModelName);

            var tampering = new TamperingAnalystDescription().Id;
            Assert.Contains(registry.DevTypes[WiseNetSA].CameraBuiltInAnalystDescriptions, d => d.Id == tampering);
            var requests = new List<string>();
            var camera = PanasonicPluginTests.Camera(requests, "-", "", "/stw-cgi/eventstatus.cgi?msubmenu=eventstatus&action=monitor",
                new[] { "text/plain", "Channel.0.Tampering=True\r\nChannel.0.Defocus=False\r\n" });
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "sa", DevTypeId = WiseNetSA, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "admin",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                CameraBuiltInAnalystSettingsJson = JsonConvert.SerializeObject(new CameraBuiltInAnalystSettingsHolder
                {
                    CameraBuiltInAnalystsSettings = new List<CameraBuiltInAnalystSettings> { new CameraBuiltInAnalystSettings { Id = tampering, IsAnalystEnabled = true } }
                }, Formatting.Indented, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto })
            };
            IpDevicesCommon.SystemStarted = true;
            var service = (CameraStreamProvider)registry.ConstructCameraService(chDef);
            var events = new List<CameraBuiltInTamperingEvent>();
            service.NewRawEvent += (sender, e) => { lock (events) if (e.Event is CameraBuiltInTamperingEvent ev) events.Add(ev); };
            service.StartCameraBuiltInAnalyst(tampering);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count > 0; }, 10000), string.Join("|", Snapshot(requests)));
            }
            finally
            {
                service.StopCameraBuiltInAnalyst(tampering);
                camera.Stop();
            }
            lock (events) Assert.Equal((int)TamperingType.Tampering, events[0].TamperingType);
            Assert.StartsWith("GET /stw-cgi/eventstatus.cgi?msubmenu=eventstatus&action=monitor ", Snapshot(requests)[0]);
        }

        // The multi-sensor type's PTZ is FocusZoomPtzController: it reports zoom and manual focus without presets, sends
        // zoom and focus steps as image.cgi's focus submenu with the step scaled to tens (near as negative), a pan/tilt move
        // as its ptr submenu, and the stop of that move as Pan=0&Tilt=0, all on the channel's zero-based channel.
        [Fact]
        public void MultiSensorChannelsPtzSendsTheCamerasImageCgiFocusZoomAndPtrRequests()
        {
            const string control = "/stw-cgi/image.cgi?action=control&Channel=0&";
            var expected = new[] { "msubmenu=focus&Zoom=100", "msubmenu=focus&Focus=-30", "msubmenu=ptr&Pan=30&Tilt=-40", "msubmenu=ptr&Pan=0&Tilt=0" };
            var requests = new List<string>();
            var camera = StandInCameras.WebCamera(expected.ToDictionary(r => control + r, r => "OK"), requests);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ms", DevTypeId = WiseNetMultiSensor, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "admin",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                };
                var ptz = ((CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef)).PtzController;
                Assert.IsType<FocusZoomPtzController>(ptz);
                ptz.Reinitialization();
                Assert.True(ptz.GetCapabilities().ZoomSupports && ptz.GetCapabilities().ManualFocusSupports);
                Assert.Empty(ptz.GetPresetsNames());

                ptz.StepZoomIn(100);
                ptz.FocusNear(30);
                ptz.ContiniousMove(30, -40);
                ptz.Stop();
                Assert.Equal(expected.Select(r => "GET " + control + r), Snapshot(requests));
            }
            finally
            {
                camera.Stop();
            }
        }

        private static string[] Snapshot(List<string> requests)
        {
            lock (requests) return requests.ToArray();
        }

        internal static ConnectionParameters Params(TcpListener camera)
        {
            return new ConnectionParameters(Guid.NewGuid(), EverFocusPluginTests.Address(camera), 1, Guid.Empty,
                false, false, false, false, "admin", "admin", false, false, true, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
        }

        // WiseNetPtzController: preset names are read from the camera's preset view.
        [Fact]
        public void WiseNetReadsPresetNamesFromTheCamera()
        {
            var requests = new List<string>();
            var camera = EverFocusPluginTests.Camera(requests, path => "Channel.0.Preset.1.Name=Gate\r\nChannel.0.Preset.2.Name=Yard\r\n");
            try
            {
                var ptz = PtzControllerTests.Make("WiseNetPtzController", Params(camera));
                Assert.Equal(new[] { "Gate", "Yard" }, ptz.GetPresetsNames());
                lock (requests) Assert.Equal(new[] { "GET /stw-cgi/ptzconfig.cgi?msubmenu=preset&action=view" }, requests.ToArray());
            }
            finally { camera.Stop(); }
        }
    }
}
