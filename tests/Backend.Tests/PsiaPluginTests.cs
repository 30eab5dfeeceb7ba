using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Basic.Device.Analysts.Events;
using Gardalor;
using Gardalor.Config;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The PSIA cameras, against stand-ins on 127.0.0.1. The PSIA plug-in (PsiaCameraPlugin) loaded by the server's
    // plug-in host; a channel of its type made through the registry as the server makes it, against
    // DigitalOutputsControllerTests' web camera and DevicePluginChannelTests' RTSP camera: its video
    // (PsiaStreamProvider), its inputs (Psia_AlarmSubStream) and its PTZ (PsiaPtzControl). PsiaStreamProvider, the PSIA
    // cameras' RTSP video stream, on 003's RtspFrameProvider, mapped as the PSIA plug-ins map it in a CameraService:
    // its path and RTSP port are the ones the camera's /PSIA/Streaming/channels list gives for the channel (stand-in
    // web camera of ZavioPluginTests). The motion alert stream on 003's HttpStreamProviderBase (the camera's multipart
    // event stream opened with HttpStreamClient, cut by HttpMultipartParser); the sub stream, the inputs helper, the
    // output controller and the H.264 driver; and the PSIA/ISAPI device client of the ISAPI registrar's archive
    // (PsiaDeviceClient.cs, 006 CameraRegistrar.2.cs left out) with its archive searcher.
    [Collection("LogFacade.LogManager")]
    public class PsiaPluginTests
    {
        private static readonly Guid PsiaCamera = new Guid(PsiaCameraPlugin.PsiaDeviceTypeGuid);

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        private static ICameraServiceProvider Channel(TcpListener camera, bool io, bool ptz)
        {
            var chDef = new SecChannel
            {
                Id = Guid.NewGuid(), Name = "psia", DevTypeId = PsiaCamera, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                Login = "admin", Password = "secret", IsIOProcessingOn = io, IsPTZ = ptz,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            };
            IpDevicesCommon.SystemStarted = true;
            return PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
        }

        // The type the plug-in registers, and its channel's main stream: the channel's RTSP path and port from the camera's
        // streaming channel list, the key frame handed to the server's stream.
        [Fact]
        public void PluginHostRegistersThePsiaTypeWhoseChannelStreamsItsPsiaChannel()
        {
            var type = PluginFactory.GetDeviceRegistry().DevTypes[PsiaCamera];
            Assert.Equal("PSIA PSIA camera", type.DevTypeBrandName + " " + type.DevTypeModelName);
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera((line, body) => "<StreamingChannelList xmlns=\"urn:psialliance-org\"><StreamingChannel><id>101</id>" +
                "<Transport><rtspPortNo>" + rtspPort + "</rtspPortNo></Transport></StreamingChannel></StreamingChannelList>", webRequests);
            var cameraService = Channel(web, false, false);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.SubStreamA);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
            try
            {
                Assert.IsType<PsiaStreamProvider>(driver);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/PSIA/Streaming/channels/101 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                web.Stop();
            }
        }

        // The channel's inputs stream polls the camera's IO status list and raises its inputs' levels (outputs skipped).
        [Fact]
        public void InputsStreamPollsTheIoStatusAndRaisesTheInputs()
        {
            var requests = new List<string>();
            var web = StandInCameras.HttpCamera((line, body) => "<IOPortStatusList xmlns=\"urn:psialliance-org\">" +
                "<IOPortStatus><id>1</id><ioPortType>input</ioPortType><ioState>active</ioState></IOPortStatus>" +
                "<IOPortStatus><id>9</id><ioPortType>output</ioPortType><ioState>active</ioState></IOPortStatus>" +
                "<IOPortStatus><id>2</id><ioPortType>input</ioPortType><ioState>inactive</ioState></IOPortStatus></IOPortStatusList>", requests);
            var cameraService = Channel(web, true, false);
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
                Assert.IsType<MideDor.DevCon.PSIA.IO.Psia_AlarmSubStream>(stream);
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count >= 2; }, 10000), string.Join("|", requests.ToArray()));
                lock (events)
                    Assert.Equal(new[] { "1=1", "2=0" }, events.Take(2).Select(e => e.InputNumber + "=" + e.Level).OrderBy(x => x));
                lock (requests) Assert.StartsWith("GET /PSIA/System/IO/status ", requests[0]);
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, stream);
                web.Stop();
            }
        }

        // The channel's PTZ asks the camera for its PTZ channel's id, then posts each continuous move to that channel with
        // the speed scaled to the camera's 12..60, the axis at rest left 0.
        [Fact]
        public void PtzPostsTheMoveToThePtzChannelTheCameraNames()
        {
            var requests = new List<string>();
            var web = StandInCameras.HttpCamera((line, body) => line.StartsWith("GET /PSIA/PTZ/channels/1 ")
                ? "<PTZChannel xmlns=\"urn:psialliance-org\"><id>3</id></PTZChannel>" : "<ResponseStatus><statusCode>1</statusCode></ResponseStatus>", requests);
            try
            {
                var ptz = ((CameraStreamProvider)Channel(web, false, true)).GetPtzController();
                Assert.IsType<PsiaPtzControl>(ptz);
                ptz.Reinitialization();
                ptz.ContiniousMove(100, 0);
                lock (requests)
                {
                    Assert.Equal(new[] { "GET /PSIA/PTZ/channels/1 ", "POST /PSIA/PTZ/channels/3/continuous " },
                        requests.Select(r => r.Substring(0, r.IndexOf("HTTP/", StringComparison.Ordinal))));
                    Assert.EndsWith("<PTZData><pan>60</pan><tilt>0</tilt><zoom>0</zoom></PTZData>", requests[1]);
                }
            }
            finally
            {
                web.Stop();
            }
        }

        // AlertStreamFrameProvider (the PSIA cameras' motion stream, registered by PsiaCameraPlugin and 8 other plug-ins),
        // with the camera's motion detection on: the channel's motion detector id from PsiaChannelProvider, then the alert
        // stream, whose VMD alert is motion over the frame and the next other alert its end.
        [Fact]
        public void AlertStreamFrameProviderReportsTheCameraMotionOfTheAlertStream()
        {
            var requests = new List<string>();
            var camera = PanasonicPluginTests.Camera(requests, "/PSIA/Custom/MotionDetection/1", "<MotionDetection xmlns=\"urn:psialliance-org\"><id>1</id></MotionDetection>",
                "/PSIA/Custom/Event/notification/alertStream",
                new[] { "application/xml", "<EventNotificationAlert xmlns=\"urn:psialliance-org\"><eventType>VMD</eventType><eventState>active</eventState></EventNotificationAlert>" },
                new[] { "application/xml", "<EventNotificationAlert xmlns=\"urn:psialliance-org\"><eventType>videoloss</eventType><eventState>inactive</eventState></EventNotificationAlert>" });
            var motion = PanasonicPluginTests.Run("AlertStreamFrameProvider", camera, e => e.OfType<Gardalor.IpDevices.Events.NoMotionDetectedDeviceEvent>().Any(), true)
                .Where(e => e is Gardalor.IpDevices.Events.MotionDetectedDeviceEvent || e is Gardalor.IpDevices.Events.NoMotionDetectedDeviceEvent).ToList();
            Assert.IsType<Gardalor.IpDevices.Events.NoMotionDetectedDeviceEvent>(motion[1]);
            Assert.Equal(new System.Windows.Rect(0, 0, 1, 1), ((Gardalor.IpDevices.Events.MotionDetectedDeviceEvent)motion[0]).Rects.Single());
            lock (requests) Assert.Equal(new[] { "GET /PSIA/Custom/MotionDetection/1 HTTP/1.1", "GET /PSIA/Custom/Event/notification/alertStream HTTP/1.1" }, requests.Take(2).ToArray());
        }

        [Fact]
        public void MainStreamAsksForThePsiaChannelPathOnItsRtspPortAndHandsOnTheKeyFrame()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            // Channel 1's main stream is id 101 (channel, "0", stream index); 102 is its sub stream on another port.
            var pages = new Dictionary<string, string>
            {
                ["/PSIA/Streaming/channels"] = "<StreamingChannelList xmlns=\"urn:psialliance-org\">" +
                    "<StreamingChannel><id>102</id><Transport><rtspPortNo>1</rtspPortNo></Transport></StreamingChannel>" +
                    "<StreamingChannel><id>101</id><Transport><rtspPortNo>" + rtspPort + "</rtspPortNo></Transport></StreamingChannel>" +
                    "</StreamingChannelList>"
            };
            var webRequests = new List<string>();
            var web = StandInCameras.WebCamera(pages, webRequests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "psia-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var subParams = new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 } };
                var cameraService = new CameraService(conParams, subParams);
                cameraService.StreamProviderTypes[StreamTypeExtensions.ToPrimaryChannelType(StreamTypes.Main)] = typeof(PsiaStreamProvider);
                cameraService.StreamProviderTypes[StreamTypeExtensions.ToSecondaryChannelType(StreamTypes.Main)] = typeof(PsiaStreamProvider);
                var frames = new List<NewRawFrameEventArgs>();
                var server = (ICameraServiceProvider)cameraService;
                server.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                server.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = cameraService.GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<PsiaStreamProvider>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                    lock (frames)
                    {
                        Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    }
                }
                finally
                {
                    LiveStreamStop.Await(server.Release, driver);
                }
                lock (webRequests)
                    Assert.Equal("GET /PSIA/Streaming/channels", webRequests[0]);
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/PSIA/Streaming/channels/101 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // PsiaSubStream (as the built PortDiscoveryStream2): the RTSP port from the camera's /ini.htm on its web port, then
        // the sub channel's path /1 on that port, whatever stream the channel asks for.
        [Fact]
        public void PsiaSubStreamReadsTheRtspPortFromTheCamerasIniPageAndAsksForTheSubChannel()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, UbiquitiPluginTests.StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = UbiquitiPluginTests.WebCamera(request => Tuple.Create("Content-Type: text/html\r\n", "httpport=80<br>\r\nrtspport=" + rtspPort + "<br>\r\n"), webRequests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "psia-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var driver = new PsiaSubStream(conParams, new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 });
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (webRequests) Assert.StartsWith("GET /ini.htm ", webRequests[0]);
                lock (rtspRequests) Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/1 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        [Fact]
        public void ArchiveSearcherPagesThroughTheSearchUnderOneSearchIdUntilTheCameraSaysOk()
        {
            int searches = 0;
            using (var camera = new HttpAuthenticationTests.RawReplyHttpCamera(line =>
            {
                if (line.StartsWith("GET /PSIA/System/deviceInfo "))
                    return "<DeviceInfo><firmwareVersion>V5.5.0</firmwareVersion></DeviceInfo>";
                if (++searches == 1)
                    return "<CMSearchResult xmlns=\"urn:psialliance-org\"><responseStatusStrg>MORE</responseStatusStrg><matchList>" +
                           Item("2026-12-01T10:00:00Z", "2026-12-01T10:30:00Z") + Item("2026-12-01T11:00:00Z", "2026-12-01T11:30:00Z") +
                           "</matchList></CMSearchResult>";
                return "<CMSearchResult xmlns=\"urn:psialliance-org\"><responseStatusStrg>OK</responseStatusStrg><matchList>" +
                       Item("2026-12-01T12:00:00Z", "2026-12-01T12:15:00Z") + "</matchList></CMSearchResult>";
            }))
            {
                var fragments = new ArchiveSearcher(camera.Connection(), "101")
                    .GetArchiveFragments(new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2026, 12, 2, 0, 0, 0, DateTimeKind.Utc));

                // Firmware 5.5 gives its times in UTC.
                Assert.Equal(new[] { 10, 11, 12 }, fragments.Select(f => f.StartTime.Hour));
                Assert.Equal(new DateTime(2026, 12, 1, 12, 15, 0, DateTimeKind.Utc), fragments[2].EndTime);
                lock (camera.Requests)
                {
                    var posts = camera.Requests.Where(r => r.StartsWith("POST /PSIA/ContentMgmt/search HTTP/1.1")).ToList();
                    Assert.Equal(2, posts.Count);
                    Assert.Contains("<trackID>101</trackID>", posts[0]);
                    Assert.Contains("<searchResultPosition>0</searchResultPosition>", posts[0]);
                    // The second page starts after the two fragments received, under the same search id.
                    Assert.Contains("<searchResultPosition>2</searchResultPosition>", posts[1]);
                    Assert.Equal(SearchId(posts[0]), SearchId(posts[1]));
                }
            }
        }

        [Fact]
        public void ArchiveSearcherAsksTheNextPageAfterEveryItemOfThePageIncludingOnesWithoutTimes()
        {
            int searches = 0;
            using (var camera = new HttpAuthenticationTests.RawReplyHttpCamera(line =>
            {
                if (line.StartsWith("GET /PSIA/System/deviceInfo "))
                    return "<DeviceInfo><firmwareVersion>V5.5.0</firmwareVersion></DeviceInfo>";
                if (++searches == 1)
                    return "<CMSearchResult xmlns=\"urn:psialliance-org\"><responseStatusStrg>MORE</responseStatusStrg><matchList>" +
                           Item("2026-12-01T10:00:00Z", "2026-12-01T10:30:00Z") +
                           "<searchMatchItem><timeSpan><startTime>2026-12-01T11:00:00Z</startTime></timeSpan></searchMatchItem>" +
                           "</matchList></CMSearchResult>";
                return "<CMSearchResult xmlns=\"urn:psialliance-org\"><responseStatusStrg>OK</responseStatusStrg><matchList>" +
                       Item("2026-12-01T12:00:00Z", "2026-12-01T12:15:00Z") + "</matchList></CMSearchResult>";
            }))
            {
                var fragments = new ArchiveSearcher(camera.Connection(), "101")
                    .GetArchiveFragments(new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2026, 12, 2, 0, 0, 0, DateTimeKind.Utc));

                Assert.Equal(new[] { 10, 12 }, fragments.Select(f => f.StartTime.Hour));
                lock (camera.Requests)
                {
                    var posts = camera.Requests.Where(r => r.StartsWith("POST /PSIA/ContentMgmt/search HTTP/1.1")).ToList();
                    Assert.Equal(2, posts.Count);
                    // The item without an end time is not a fragment, but the camera counted it on the first page.
                    Assert.Contains("<searchResultPosition>2</searchResultPosition>", posts[1]);
                }
            }
        }

        private static string Item(string start, string end)
        {
            return "<searchMatchItem><timeSpan><startTime>" + start + "</startTime><endTime>" + end + "</endTime></timeSpan></searchMatchItem>";
        }

        private static string SearchId(string request)
        {
            int at = request.IndexOf("<searchID>", StringComparison.Ordinal);
            return request.Substring(at, request.IndexOf("</searchID>", StringComparison.Ordinal) - at);
        }

        // PsiaDeviceClient's search bounds keep the yyyy-MM-ddTHH:mm:ssZ form when the process runs under a culture whose
        // time separator is a dot.
        [Fact]
        public void PsiaDeviceClientSendsTheSearchBoundsWithColonsUnderAnyCulture()
        {
            var culture = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.GetCultureInfo("en-US").Clone();
            culture.DateTimeFormat.TimeSeparator = ".";
            var oldCulture = Thread.CurrentThread.CurrentCulture;
            using (var camera = new HttpAuthenticationTests.RawReplyHttpCamera(line =>
                line.StartsWith("GET /PSIA/System/deviceInfo ") ? "<DeviceInfo><firmwareVersion>V5.3.0</firmwareVersion></DeviceInfo>"
                : line.StartsWith("GET /PSIA/System/time/timeZone ") ? "<TimeZone>CST-8:00:00</TimeZone>"
                : "<CMSearchResult xmlns=\"urn:psialliance-org\"><responseStatusStrg>OK</responseStatusStrg><matchList></matchList></CMSearchResult>"))
            {
                var client = new PsiaDeviceClient(camera.Connection());
                var track = new ServiceEndpoint2("101", "127.0.0.1", "/PSIA/Streaming/tracks/101", 554);
                try
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                    client.SearchArchiveFragments(track,
                        new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2026, 12, 2, 0, 0, 0, DateTimeKind.Utc));
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = oldCulture;
                }

                lock (camera.Requests)
                {
                    string search = Assert.Single(camera.Requests, r => r.StartsWith("POST /PSIA/ContentMgmt/search HTTP/1.1"));
                    Assert.Contains("<startTime>2026-12-01T08:00:00Z</startTime>", search);
                    Assert.Contains("<endTime>2026-12-02T08:00:00Z</endTime>", search);
                }
            }
        }

        [Fact]
        public void PsiaDeviceClientSearchesAnOldFirmwareInItsTimeZoneAndKeepsTheFragmentsPlaybackPath()
        {
            using (var camera = new HttpAuthenticationTests.RawReplyHttpCamera(line =>
                line.StartsWith("GET /PSIA/System/deviceInfo ") ? "<DeviceInfo><firmwareVersion>V5.3.0</firmwareVersion></DeviceInfo>"
                : line.StartsWith("GET /PSIA/System/time/timeZone ") ? "<TimeZone>CST-8:00:00</TimeZone>"
                : "<CMSearchResult xmlns=\"urn:psialliance-org\"><responseStatusStrg>OK</responseStatusStrg><matchList><searchMatchItem>" +
                  "<timeSpan><startTime>2026-12-01T10:00:00Z</startTime><endTime>2026-12-01T10:30:00Z</endTime></timeSpan>" +
                  "<mediaSegmentDescriptor><playbackURI>rtsp://127.0.0.1/PSIA/Streaming/tracks/101?starttime=20261201T100000Z&amp;" +
                  "endtime=20261201T103000Z</playbackURI></mediaSegmentDescriptor></searchMatchItem></matchList></CMSearchResult>"))
            {
                var client = new PsiaDeviceClient(camera.Connection());
                var track = new ServiceEndpoint2("101", "127.0.0.1", "/PSIA/Streaming/tracks/101", 554);

                var fragments = client.SearchArchiveFragments(track,
                    new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2026, 12, 2, 0, 0, 0, DateTimeKind.Utc));

                // Firmware before 5.4 keeps its times in its own zone (CST-8 = UTC+8): asked and answered in it.
                var fragment = Assert.Single(fragments);
                Assert.Equal(new DateTime(2026, 12, 1, 2, 0, 0, DateTimeKind.Utc), fragment.StartTime);
                Assert.Equal(new DateTime(2026, 12, 1, 2, 30, 0, DateTimeKind.Utc), fragment.EndTime);
                Assert.Equal("/PSIA/Streaming/tracks/101?starttime=20261201T100000Z&endtime=20261201T103000Z",
                    fragment.GetMediaPath(fragment.StartTime, fragment.EndTime));
                lock (camera.Requests)
                {
                    string search = Assert.Single(camera.Requests, r => r.StartsWith("POST /PSIA/ContentMgmt/search HTTP/1.1"));
                    Assert.Contains("<trackID>101</trackID>", search);
                    Assert.Contains("<startTime>2026-12-01T08:00:00Z</startTime>", search);
                    Assert.Contains("<endTime>2026-12-02T08:00:00Z</endTime>", search);
                }
            }
        }

        [Fact]
        public void PsiaInputsHelperCountsOnlyTheInputPortsOfTheIoPortStatus()
        {
            var signals = new List<string>();
            var helper = DLinkPluginTests.InputsHelper<string>("CameraStreaming.PsiaDigitalInputsHelper", signals);
            helper.ProcessAlarmInData("<IOPortStatus version=\"1.0\" xmlns=\"urn:psialliance-org\">" +
                "<IOPort><id>1</id><ioPortType>output</ioPortType><ioState>active</ioState></IOPort>" +
                "<IOPort><id>2</id><ioPortType>input</ioPortType><ioState>inactive</ioState></IOPort>" +
                "<IOPort><id>3</id><ioPortType>input</ioPortType><ioState>active</ioState></IOPort></IOPortStatus>");
            Assert.Equal(new[] { "0=0", "1=1" }, signals);
        }

        [Fact]
        public void PsiaOutputControllerTriggersTheListedOutputAndReadsTheOutputStates()
        {
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera((line, body) =>
            {
                if (line.StartsWith("GET /PSIA/System/IO/outputs "))
                    return "<IOPorts version=\"1.0\" xmlns=\"urn:psialliance-org\"><IOPort><id>7</id></IOPort><IOPort><id>9</id></IOPort></IOPorts>";
                if (line.StartsWith("GET /PSIA/System/IO/status "))
                    return "<IOPortStatusList xmlns=\"urn:psialliance-org\">" +
                        "<IOPortStatus><id>1</id><ioPortType>input</ioPortType><ioState>active</ioState></IOPortStatus>" +
                        "<IOPortStatus><id>7</id><ioPortType>output</ioPortType><ioState>inactive</ioState></IOPortStatus>" +
                        "<IOPortStatus><id>9</id><ioPortType>output</ioPortType><ioState>active</ioState></IOPortStatus></IOPortStatusList>";
                return "<ResponseStatus><statusCode>1</statusCode></ResponseStatus>";
            }, requests);
            try
            {
                var controller = DigitalOutputsControllerTests.OutputController("CameraStreaming.PsiaOutputController", camera);
                controller.Reinitialization();
                controller.SetOutput(1, 1);
                var states = controller.GetOutputsStates();

                lock (requests)
                {
                    var trigger = Assert.Single(requests, r => r.StartsWith("PUT "));
                    Assert.StartsWith("PUT /PSIA/System/IO/outputs/9/trigger ", trigger);
                    Assert.Contains("<outputState>high</outputState><pulseDuration>15000</pulseDuration>", trigger);
                }
                // The states are numbered among the outputs only.
                Assert.Equal(new[] { "0=0", "1=1" }, states.Select(p => p.Index + "=" + p.Value));
            }
            finally
            {
                camera.Stop();
            }
        }

        internal static readonly byte[] Sps = { 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0 };

        internal static readonly byte[] Pps = { 0x68, 0xCE, 0x38, 0x80 };

        internal static readonly byte[] Idr = { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        internal static byte[] Rtp(ushort seq, bool marker, byte[] payload)
        {
            int length = 12 + payload.Length;
            return new byte[] { 0x24, 0, (byte)(length >> 8), (byte)length, 0x80, (byte)((marker ? 0x80 : 0) | 96), (byte)(seq >> 8), (byte)seq,
                0, 0, 0, 0, 0x11, 0x22, 0x33, 0x44 }.Concat(payload).ToArray();
        }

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

        [Fact]
        public void PsiaH264DriverOpensItsRtspPathOnTheCameraAndPushesTheH264KeyFrame()
        {
            // As the camera server starts: the plug-in host gives the streams their memory manager and log.
            new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "rtspprov-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
            IpDevicesCommon.SystemStarted = true;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var requests = new List<string>();
            var camera = new Thread(() =>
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
                            {
                                string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
                                answer = head + "Content-Base: rtsp://127.0.0.1:" + port + "/PSIA/\r\nContent-Type: application/sdp\r\nContent-Length: " + sdp.Length + "\r\n\r\n" + sdp;
                            }
                            else if (request.StartsWith("SETUP"))
                                answer = head + "Session: 7;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                            // After PLAY the camera streams key frames (SPS, PPS, IDR) until the driver hangs up.
                            for (ushort seq = 1; request.StartsWith("PLAY"); seq += 3)
                            {
                                bytes = Rtp(seq, false, Sps).Concat(Rtp((ushort)(seq + 1), false, Pps)).Concat(Rtp((ushort)(seq + 2), true, Idr)).ToArray();
                                stream.Write(bytes, 0, bytes.Length);
                                Thread.Sleep(50);
                            }
                        }
                    }
                }
                catch (Exception) { } // the driver closed the connection or the listener was stopped
            });
            camera.IsBackground = true;
            camera.Start();

            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + port, 1, Guid.Empty, false, false, false, false,
                "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(554, false) } }, null, null, null, false, false, false);
            var driver = new PsiaH264Stream(conParams, new SubStreamParameters(Gardalor.StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
            var frames = new List<Gardalor.Frames.RawFrame>();
            driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
            driver.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000));
                lock (requests) Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + port + "/PSIA/Streaming/channels/2?videoCodecType=H.264 ", requests.First(r => r.StartsWith("DESCRIBE")));
                lock (frames) Assert.IsType<RawH264IFrame>(frames[0]);
            }
            finally
            {
                // The live stop runs on a task of its own: the test ends only when the worker has ended, or the
                // runner's domain unload waits on that task for good.
                LiveStreamStop.Await(driver.StopSessionInternal, driver);
                listener.Stop();
            }
        }
    }
}
