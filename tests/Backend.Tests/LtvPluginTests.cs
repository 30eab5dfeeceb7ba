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
using Gardalor.ClientServer.Rest.Channels.JsonObjects;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Discovery;
using Gardalor.IpDevices.IO;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The LTV plug-in (006 LtvCameraPlugin.cs) loaded by the server's plug-in host with its 21 types (its own, those of
    // the shared Uniview/ISAPI registrars, and the NVR-E series through 006 NvrTypeRegistration.cs), and the drivers of
    // its series made through the registry as the server's host registers them (a few as the plug-in makes them),
    // driven against stand-ins on 127.0.0.1: HttpAuthenticationTests' web camera, OnvifPluginTests' ONVIF camera,
    // DevicePluginChannelTests' RTSP camera (the channel's 554 mapped to it), a camera FTP server. The L, T and Pro
    // series' streams, PTZ, inputs and outputs (the T series' through LtvCameraClient's set/get or camset/camget CGI),
    // the NVR-M, NVR-E and RNE recorders' live streams and archives (the NVR-M's on ChannelStreamProvider.2.cs and
    // ForwardArchiveStream.cs), the RTM/GTVR recorder's record-mode outputs, and the M series' UDP finder (on 003's
    // UdpDeviceFinderBase, its own port fixed by its code).
    [Collection("LogFacade.LogManager")]
    public class LtvPluginTests
    {
        private static Gardalor.IpDevices.Registration.CameraService Service(string typeId, HttpAuthenticationTests.RawReplyHttpCamera camera)
        {
            return (Gardalor.IpDevices.Registration.CameraService)PluginFactory.GetDeviceRegistry().DevTypes[new Guid(typeId)].GetCameraService(camera.Connection(),
                new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = (VideoStreamFormats)3 } });
        }

        // The RTM-082's PTZ, StreamProviderFactory: the PSIA PTZ controller on the ISAPI root, so the PTZ channel is read
        // from /ISAPI/PTZ/channels/1 and the home position asked under it.
        [Fact]
        public void Rtm082PtzGoesHomeUnderTheIsapiRoot()
        {
            using (var camera = new HttpAuthenticationTests.RawReplyHttpCamera(line => line.StartsWith("GET ") ? "<PTZChannel><id>7</id></PTZChannel>" : "<ResponseStatus/>"))
            {
                var ptz = Service("BD78B69E-CA2B-4D13-BCB3-46CAE29DABB8", camera).PtzController;
                Assert.Equal("StreamProviderFactory", ptz.GetType().Name);
                ptz.Reinitialization();
                ptz.MoveToHome();

                lock (camera.Requests)
                {
                    Assert.StartsWith("GET /ISAPI/PTZ/channels/1 HTTP/1.1", camera.Requests[0]);
                    Assert.StartsWith("POST /ISAPI/PTZ/channels/7/homeposition/goto HTTP/1.1", camera.Requests[camera.Requests.Count - 1]);
                }
            }
        }

        // The Pro series' PTZ, PtzController8: a continuous pan asks action.fcgi's conmove with the speed set off the
        // 18000 centre, and Stop sends the centre on both axes.
        [Fact]
        public void ProSeriesPtzPansThroughActionFcgiAndStopsAtTheCentre()
        {
            using (var camera = new HttpAuthenticationTests.RawReplyHttpCamera(line => "OK"))
            {
                var ptz = Service("2E8EE912-12F6-4CF3-8145-1DCC47D78D38", camera).PtzController;
                Assert.IsType<PtzController8>(ptz);
                ptz.ContiniousMove(100, 0);
                ptz.Stop();

                lock (camera.Requests)
                {
                    Assert.Equal(2, camera.Requests.Count);
                    Assert.StartsWith("GET /cgi-bin/action.fcgi?api=set_setup.ptz.conmove&continue_pan_move=21500&continue_tilt_move=18000 ", camera.Requests[0]);
                    Assert.StartsWith("GET /cgi-bin/action.fcgi?api=set_setup.ptz.conmove&continue_pan_move=18000&continue_tilt_move=18000 ", camera.Requests[1]);
                }
            }
        }

        // The Pro series' MJPEG stream, BasicCameraStreamProvider, as the type's device-parameter hook hands it a
        // format-1 stream: the codec settings read from action.fcgi and posted back with the JPEG quality the
        // compression level gives (50 of 0..100 -> 50), the frame rate (the camera's own, as the channel asks) left.
        [Fact]
        public void ProSeriesSetsTheMjpegQualityInTheCamerasCodecSettings()
        {
            int answered = 0;
            using (var camera = new HttpAuthenticationTests.RawReplyHttpCamera(line => Interlocked.Increment(ref answered) == 1 ? "resolution0=1280x720&fps0=25&jpegqual=80" : "OK"))
            {
                var subParams = new SubStreamParameters(StreamTypes.Main)
                {
                    StreamFormat = (VideoStreamFormats)1, IsUsingCamFrameRateSetting = true, CompressionLevel = 50, CompressionRange = new CompressionRange(0, 100),
                };
                Assert.True(PluginFactory.GetDeviceRegistry().DevTypes[new Guid("2E8EE912-12F6-4CF3-8145-1DCC47D78D38")]
                    .SetDeviceParameters(camera.Connection(), subParams));

                lock (camera.Requests)
                {
                    Assert.Equal(2, camera.Requests.Count);
                    Assert.EndsWith("\r\n\r\naction=get_setup&menu=video.codec", camera.Requests[0]);
                    Assert.EndsWith("\r\n\r\naction=set_setup&menu=video.codec&resolution0=1280x720&fps0=25&jpegqual=50", camera.Requests[1]);
                }
            }
        }

        // The NVR Pro's live stream, RtspLiveStreamProvider (on the built RTSP base): the RTSP port read from the web
        // interface's webra_fcgi.fcgi network.ipsetup, then /live with the channel's masks and stream index played. The
        // camera service makes the stream as the server does, for the plug-in's own format 3 (H.264).
        [Fact]
        public void NvrProLiveStreamPlaysTheChannelMaskOnTheRtspPortTheRecorderNames()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 }, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = StandInCameras.WebCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/webra_fcgi.fcgi?api=get_setup.network.ipsetup", "httpport=80\r\nrtspport=" + rtspPort },
            }, webRequests);
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(),
                null, null, null, false, false, false);
            try
            {
                var service = (Gardalor.IpDevices.Registration.CameraService)PluginFactory.GetDeviceRegistry().DevTypes[new Guid("63CEC9A4-36F3-4FC2-9619-601A4B91CBEE")]
                    .GetCameraService(conParams, new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = (VideoStreamFormats)3 } });
                IpDevicesCommon.SystemStarted = true;
                var stream = service.CreateStream(service.SubStreamTypes[ChannelStreamTypes.Primary], ChannelStreamTypes.Primary);
                Assert.IsType<RtspLiveStreamProvider>(stream);
                var frames = new List<Gardalor.Frames.RawFrame>();
                stream.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                stream.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                }
                finally
                {
                    LiveStreamStop.Await(stream.StopSessionInternal, stream);
                }
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/live?Live_video_channel_mask=0x00000001&Live_audio_channel_mask=0x00000001" +
                        "&Live_iframe_only=0&Live_stream_index=1 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // An rtspport the recorder's web interface leaves empty or gives as no number leaves the NVR Pro's live stream
        // on the recorder's default RTSP port 5554.
        [Fact]
        public void NvrProLiveStreamKeepsTheDefaultRtspPortWhenTheRecorderNamesNoNumber()
        {
            var web = StandInCameras.WebCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/webra_fcgi.fcgi?api=get_setup.network.ipsetup", "httpport=80\r\nrtspport=none" },
            }, new List<string>());
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(),
                null, null, null, false, false, false);
            try
            {
                var service = (Gardalor.IpDevices.Registration.CameraService)PluginFactory.GetDeviceRegistry().DevTypes[new Guid("63CEC9A4-36F3-4FC2-9619-601A4B91CBEE")]
                    .GetCameraService(conParams, new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = (VideoStreamFormats)3 } });
                var stream = Assert.IsType<RtspLiveStreamProvider>(service.CreateStream(service.SubStreamTypes[ChannelStreamTypes.Primary], ChannelStreamTypes.Primary));
                var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
                typeof(RtspLiveStreamProvider).GetMethod("SetServerAndPort", flags).Invoke(stream, new object[] { 80 });
                Assert.Equal(5554, typeof(RtspLiveStreamProvider).GetMethod("GetRtspPort", flags).Invoke(stream, null));
            }
            finally
            {
                web.Stop();
            }
        }

        private static readonly Guid TSeries = new Guid("EE9B2020-0685-4EBF-A6F4-30E8129EF9D5");

        // The T series' one detection stream, which the plug-in maps to both its detection and its alarm-input slots,
        // is the shared ONVIF event stream OnvifLiveStream: started for the inputs slot it pulls the ONVIF camera's
        // messages and raises the input.
        [Fact]
        public void LtvTSeriesInputsSlotRaisesTheCamerasOnvifDigitalInput()
        {
            var answers = new Dictionary<string, string>(OnvifPluginTests.MotionAnswers)
            {
                ["PullMessages"] = "<PullMessagesResponse xmlns=\"http://www.onvif.org/ver10/events/wsdl\"><CurrentTime>2024-05-06T01:02:04Z</CurrentTime>"
                    + "<TerminationTime>2024-05-06T01:12:04Z</TerminationTime><n:NotificationMessage xmlns:n=\"http://docs.oasis-open.org/wsn/b-2\">"
                    + "<n:Topic Dialect=\"http://www.onvif.org/ver10/tev/topicExpression/ConcreteSet\">tns1:Device/Trigger/DigitalInput</n:Topic><n:Message>"
                    + "<tt:Message UtcTime=\"2024-05-06T01:02:04Z\"><tt:Source><tt:SimpleItem Name=\"InputToken\" Value=\"DI_1\"/></tt:Source><tt:Data>"
                    + "<tt:SimpleItem Name=\"LogicalState\" Value=\"true\"/></tt:Data></tt:Message></n:Message></n:NotificationMessage></PullMessagesResponse>",
            };
            var requests = new List<string>();
            var camera = OnvifPluginTests.OnvifCamera(requests, answers, 0);
            try
            {
                var types = ((Gardalor.IpDevices.Registration.CameraService)PluginFactory.GetDeviceRegistry().DevTypes[TSeries].GetCameraService(
                    new SecChannel { Id = Guid.NewGuid(), DevTypeId = TSeries, Ip = "127.0.0.1" }.ExtractConnectionParameters(),
                    new[] { new SubStreamParameters(StreamTypes.Main) })).StreamProviderTypes;
                Assert.Equal(typeof(OnvifLiveStream), types[ChannelStreamTypes.MdStream]);
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ltv-t", DevTypeId = TSeries, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret", IsIOProcessingOn = true, ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>(),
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
                    Assert.IsType<OnvifLiveStream>(stream);
                    Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Any(e => e.Level == 1); }, 15000),
                        string.Join("|", requests.Select(r => r.Split(' ')[0])));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, stream);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // LTV M-series finder: joins the 239.255.255.250 group on UDP 37020 and broadcasts an XML probe there; its own
        // probe, looped back, is no device; a camera's answer is found with the model its DeviceDescription names.
        [Fact]
        public void LtvFinderFindsTheModelACameraDescribes()
        {
            var probes = new List<string>();
            using (var camera = new UdpClient())
            {
                camera.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                camera.ExclusiveAddressUse = false;
                camera.Client.Bind(new IPEndPoint(IPAddress.Broadcast, 37020));
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var from = new IPEndPoint(IPAddress.Any, 0);
                            string probe = Encoding.ASCII.GetString(camera.Receive(ref from));
                            lock (probes) probes.Add(probe);
                            byte[] answer = Encoding.ASCII.GetBytes(
                                "<?xml version=\"1.0\"?><ProbeMatch><DeviceDescription>LTV-CNM-620</DeviceDescription></ProbeMatch>");
                            camera.Send(answer, answer.Length, new IPEndPoint(IPAddress.Loopback, 37020));
                        }
                    }
                    catch (Exception) { } // the test closed the camera
                }) { IsBackground = true }.Start();

                var found = ActiPluginTests.Search(ActiPluginTests.Finder("LtvDeviceFinder"), () => { });
                lock (probes) Assert.Contains("<Types>inquiry</Types></Probe>", probes[0]);
                lock (found)
                    foreach (var device in found)
                    {
                        Assert.Equal("LTV", device.BrandName);
                        Assert.Equal("LTV-CNM-620", device.ModelName);
                        Assert.Equal("127.0.0.1", device.IpAddress);
                        Assert.True(device.SupportsOnvif);
                    }
            }
        }

        private static readonly Guid LSeries = new Guid("D2E39D86-E597-496F-A127-AB15D3CC91D0");

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // The host registers the plug-in's 21 types; an L-series channel's main stream is the LTV RTSP driver
        // LtvStreamProvider, which reads the firmware and the RTSP port from the camera's /ini.htm and plays
        // /Streaming/channels/1 there.
        [Fact]
        public void LtvLSeriesChannelStreamsTheH264OfTheRtspPortTheCameraNames()
        {
            var types = PluginFactory.GetDeviceRegistry().DevTypes;
            Assert.Equal("LTV LTV-L_Series", types[LSeries].DevTypeBrandName + " " + types[LSeries].DevTypeModelName);
            Assert.Equal(21, types.Values.Count(t => t.DevTypeBrandName == "LTV"));
            Assert.Equal("LTV-1RN/3RN", types[new Guid("8ADA93DB-AE02-4969-A541-F50FBDA8CEF3")].DevTypeModelName);
            Assert.Equal("LTV-E_Series", types[new Guid("702C805C-7202-45CB-9A9B-34D7D7C657EC")].DevTypeModelName);

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = StandInCameras.WebCamera(new Dictionary<string, string>
            {
                { "/ini.htm?softwareversion", "softwareversion=IPC_v4.3.0" },
                { "/ini.htm?rtspport", "rtspport=" + rtspPort },
            }, webRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ltv", DevTypeId = LSeries, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret", ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>(),
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.IsType<LtvStreamProvider>(driver);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/Streaming/channels/1 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // The Pro series' device-parameter hook hands a format-3 stream to its ITX driver (CameraStreamProvider2), which reads
        // the codec settings from /cgi-bin/action.fcgi and posts them back with the main stream's resolution replaced,
        // the frame rate (the camera's own, as the channel asks) left.
        [Fact]
        public void ProSeriesSetsTheMainStreamsResolutionInTheCamerasCodecSettings()
        {
            int answered = 0;
            using (var camera = new HttpAuthenticationTests.RawReplyHttpCamera(line => Interlocked.Increment(ref answered) == 1
                ? "resolution0=1920x1080&fps0=25&resolution1=640x360&fps1=15" : "OK"))
            {
                var subParams = new SubStreamParameters(StreamTypes.Main)
                {
                    StreamFormat = (VideoStreamFormats)3, VideoResolution = new System.Drawing.Size(1280, 720), IsUsingCamFrameRateSetting = true,
                };
                Assert.True(PluginFactory.GetDeviceRegistry().DevTypes[new Guid("2E8EE912-12F6-4CF3-8145-1DCC47D78D38")]
                    .SetDeviceParameters(camera.Connection(), subParams));

                lock (camera.Requests)
                {
                    Assert.Equal(2, camera.Requests.Count);
                    Assert.StartsWith("POST /cgi-bin/action.fcgi HTTP/1.1", camera.Requests[0]);
                    Assert.EndsWith("\r\n\r\naction=get_setup&menu=video.codec", camera.Requests[0]);
                    Assert.EndsWith("\r\n\r\naction=set_setup&menu=video.codec&resolution0=1280x720&fps0=25&resolution1=640x360&fps1=15", camera.Requests[1]);
                }
            }
        }

        // The NVR-M series' archive list (DynamicArchiveFragmentProvider): the channel's track is found among the ISAPI
        // record tracks through the SelfExt dynamic streaming channels and video inputs, then searched through the PSIA
        // device client (firmware 5.5: times in UTC).
        [Fact]
        public void NvrMSeriesArchiveListSearchesTheTrackOfTheDynamicStreamingChannel()
        {
            using (var camera = new HttpAuthenticationTests.RawReplyHttpCamera(line =>
                line.StartsWith("GET /ISAPI/Custom/SelfExt/ContentMgmt/DynStreaming/channels ") ? "<List><dynStreamingChannel><id>101</id></dynStreamingChannel></List>"
                : line.StartsWith("GET /ISAPI/ContentMgmt/record/tracks ") ? "<TrackList><Track><id>101</id><SrcChannel>1</SrcChannel></Track></TrackList>"
                : line.StartsWith("GET /ISAPI/Custom/SelfExt/ContentMgmt/DynVideo/inputs ") ? "<List><DynVideoInputChannel><id>1</id></DynVideoInputChannel></List>"
                : line.StartsWith("GET /PSIA/System/deviceInfo ") ? "<DeviceInfo><firmwareVersion>V5.5.0</firmwareVersion></DeviceInfo>"
                : "<CMSearchResult xmlns=\"urn:psialliance-org\"><responseStatusStrg>OK</responseStatusStrg><matchList><searchMatchItem>" +
                  "<timeSpan><startTime>2026-12-01T10:00:00Z</startTime><endTime>2026-12-01T10:30:00Z</endTime></timeSpan>" +
                  "<mediaSegmentDescriptor><playbackURI>rtsp://127.0.0.1/Streaming/tracks/101?starttime=20261201T100000Z&amp;" +
                  "endtime=20261201T103000Z</playbackURI></mediaSegmentDescriptor></searchMatchItem></matchList></CMSearchResult>"))
            {
                var fragments = new DynamicArchiveFragmentProvider(camera.Connection()).GetArchiveFragments(
                    new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2026, 12, 2, 0, 0, 0, DateTimeKind.Utc));

                var fragment = Assert.Single(fragments);
                Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc), fragment.StartTime);
                Assert.Equal(new DateTime(2026, 12, 1, 10, 30, 0, DateTimeKind.Utc), fragment.EndTime);
                lock (camera.Requests)
                    Assert.Contains("<trackID>101</trackID>", Assert.Single(camera.Requests, r => r.StartsWith("POST /PSIA/ContentMgmt/search HTTP/1.1")));
            }
        }

        // AlarmFrameProvider (LtvCameraPlugin's alarm input stream): polls the event status page and reports input 1 on
        // when rise_alarm turns 1 and off when it turns 0, once each.
        [Fact]
        public void AlarmFrameProviderReportsTheAlarmInputOnItsChanges()
        {
            var requests = new List<string>();
            int polls = 0;
            var camera = StandInCameras.HttpCamera((line, body) =>
                "status\r\nmotion=0\r\nvideo_loss=0\r\nrise_alarm=" + (Interlocked.Increment(ref polls) < 4 ? "1" : "0") + " end\r\n", requests);
            IpDevicesCommon.SystemStarted = true;
            var stream = (CameraStreamBase)DigitalOutputsControllerTests.Create("AlarmFrameProvider", DigitalOutputsControllerTests.Params(camera), new SubStreamParameters(StreamTypes.Main));
            var levels = new List<string>();
            stream.EventReceived += (sender, e) =>
            {
                var input = e.Event as Gardalor.IpDevices.Events.InputSignalLevelChangedDeviceEvent;
                if (input != null)
                    lock (levels) levels.Add(input.InputNumber + "=" + input.Level);
            };
            stream.StartSessionInternal();
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (levels) return levels.Count >= 2; }, 10000));
                Assert.True(SpinWait.SpinUntil(() => Volatile.Read(ref polls) >= 6, 10000));
                lock (levels) Assert.Equal(new[] { "1=1", "1=0" }, levels.ToArray());
                Assert.Contains("GET /cgi-bin/action.fcgi?api=get_setup.event.status HTTP/1.1", DigitalOutputsControllerTests.Lines(requests));
            }
            finally
            {
                LiveStreamStop.Await(stream.StopSessionInternal, stream);
                camera.Stop();
            }
        }

        private static readonly Guid NvrMSeries = new Guid("4AEA0EB1-7A39-4480-B0EE-019F571BE290");

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        private static string DynamicChannels(int rtspPort)
        {
            return "<List><dynStreamingChannel><id>102</id><rtspPortNo>1</rtspPortNo></dynStreamingChannel><dynStreamingChannel><id>101</id>" +
                "<rtspPortNo>" + rtspPort + "</rtspPortNo><rtpTransportType>RTP/TCP</rtpTransportType></dynStreamingChannel></List>";
        }

        // The main stream: the dynamic streaming channel "<channel>01" of the SelfExt list, its RTSP port and its path.
        [Fact]
        public void NvrMSeriesMainStreamPlaysTheDynamicStreamingChannelOfItsNumber()
        {
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera((line, body) => line.StartsWith("GET /ISAPI/Custom/SelfExt/ContentMgmt/DynStreaming/channels ")
                ? DynamicChannels(rtspPort) : "<List/>", webRequests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ltv-m", DevTypeId = NvrMSeries, ChannelNum = 1, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                    Login = "admin", Password = "secret", ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>(),
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.Equal("ChannelStreamProvider", driver.GetType().Name);
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                        string.Join("|", webRequests.Concat(rtspRequests)));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
                lock (frames) Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/ISAPI/Custom/SelfExt/ContentMgmt/DynStreaming/channels/101 ",
                        rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // The archive played backward: the channel's track among the record tracks of the dynamic channels, the fragment
        // its PSIA search finds, the track asked over RTSP from the day before the asked day to the asked time at scale -1,
        // the key frame stamped with the asked time.
        [Fact]
        public void NvrMSeriesArchivePlaysBackwardFromTheAskedTime()
        {
            var asked = DateTime.UtcNow.Date.AddDays(-1).AddHours(10).AddSeconds(30);
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera((line, body) =>
                line.StartsWith("GET /ISAPI/Custom/SelfExt/ContentMgmt/DynStreaming/channels ") ? DynamicChannels(rtspPort)
                : line.StartsWith("GET /ISAPI/ContentMgmt/record/tracks ") ? "<TrackList><Track><id>101</id><SrcChannel>1</SrcChannel></Track></TrackList>"
                : line.StartsWith("GET /PSIA/System/deviceInfo ") ? "<DeviceInfo><firmwareVersion>V5.5.0</firmwareVersion></DeviceInfo>"
                : line.StartsWith("POST /PSIA/ContentMgmt/search ") ? "<CMSearchResult><responseStatusStrg>OK</responseStatusStrg><matchList><searchMatchItem><timeSpan>" +
                    "<startTime>" + asked.AddMinutes(-30).ToString("yyyy-MM-ddTHH:mm:ssZ") + "</startTime><endTime>" + asked.AddMinutes(30).ToString("yyyy-MM-ddTHH:mm:ssZ") +
                    "</endTime></timeSpan></searchMatchItem></matchList></CMSearchResult>"
                : "<List/>", webRequests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "ltv-m", DevTypeId = NvrMSeries, ChannelNum = 1, Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port,
                Login = "admin", Password = "secret",
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            ((CameraStreamProvider)cameraService).GetDeviceArchiveController().SetPlayParameters(asked, DvrSearchMode.Exact, false, 1.0);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.PrimaryArchive);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.PrimaryArchive);
            try
            {
                Assert.Equal("ArchiveChannelStreamProvider", driver.GetType().Name);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.Equal(asked, frames[0].Frame.TimeStamp);
                lock (rtspRequests)
                {
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/Streaming/tracks/101?starttime=", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                    var play = rtspRequests.First(r => r.StartsWith("PLAY"));
                    Assert.Contains("Range: clock=" + asked.Date.AddDays(-1).ToString("yyyyMMddTHHmmss"), play);
                    Assert.Contains("Scale: -1.000", play);
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                web.Stop();
            }
        }

        // The RNE recorder's archive (MideDorMultiChanDevice.cs): its list through ArchiveFragmentProxy (the device's time
        // zone, then SearchByTime with the fragment's seconds on its start), its stream ArchiveMainStream asking the
        // recorder's chID/date/time/timelen path over RTSP from npt 1.000 (the RTSP port given for 554 on the channel).
        [Fact]
        public void RneRecorderPlaysTheArchiveItsTimeSearchFinds()
        {
            var asked = DateTime.UtcNow.Date.AddDays(-1).AddHours(10).AddSeconds(30);
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera((line, body) => line.StartsWith("GET /GetDateAndTime ")
                ? "<config xmlns=\"http://www.ipc.com/ver10\"><time><timeZone type=\"string\">GMT+00:00</timeZone></time></config>"
                : "<config xmlns=\"http://www.ipc.com/ver10\"><searchResult><item><starttime type=\"string\" seconds=\"3600\">" +
                  asked.AddSeconds(-30).ToString("yyyy-MM-dd HH:mm:ss") + "</starttime></item></searchResult></config>", webRequests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "ltv-rne", DevTypeId = new Guid("A7739FC3-E09C-497D-A1AF-75ECDC53DB6D"), ChannelNum = 1,
                Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(rtspPort, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            var fragment = Assert.Single(((CameraStreamProvider)cameraService).AnalystControllerSource.GetArchiveFragments(asked.AddHours(-1), asked));
            Assert.Equal(asked.AddSeconds(-30), fragment.StartTime);
            Assert.Equal(asked.AddSeconds(3570), fragment.EndTime);
            ((CameraStreamProvider)cameraService).GetDeviceArchiveController().SetPlayParameters(asked, DvrSearchMode.Exact, true, 1.0);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.PrimaryArchive);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.PrimaryArchive);
            try
            {
                Assert.Equal("ArchiveMainStream", driver.GetType().Name);
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.Equal(asked, frames[0].Frame.TimeStamp);
                lock (webRequests)
                    Assert.Contains("<starttime type=\"string\">" + asked.ToString("yyyy-MM-dd"), webRequests.First(r => r.StartsWith("POST /SearchByTime/1 ")));
                lock (rtspRequests)
                {
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/chID=1&date=" + asked.ToString("yyyy-MM-dd") + "&time=10:00:30&timelen=3570&streamType=main ",
                        rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                    Assert.Contains("Range: npt=1.000-", rtspRequests.First(r => r.StartsWith("PLAY")));
                }
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                web.Stop();
            }
        }

        private const string TSeriesTypeId = "EE9B2020-0685-4EBF-A6F4-30E8129EF9D5";

        // A camera answering no camget gets the set/get commands: the stream's path is asked with get (both key spellings,
        // "ipcamera=test" after them) and the RTSP session plays the path the camera names, on the channel's 554.
        [Fact]
        public void TSeriesStreamPlaysTheMediaPathTheCameraNames()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;sprop-parameter-sets=Z0IAHpWg,aM44gA==\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, new byte[] { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 }, rtspRequests);
            using (var web = new HttpAuthenticationTests.RawReplyHttpCamera(line => line.Contains("/cgi-bin/get?network.rtsp") ? "{\"network.rtsp.stream.1.url\":[\"ok\", \"live/ch00_0\"]}" : ""))
            {
                var ports = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)rtsp.LocalEndpoint).Port, true) } };
                var at = web.Connection();
                var conParams = new ConnectionParameters(Guid.NewGuid(), at.Address, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, ports, null, null, null, false, false, false);
                try
                {
                    var service = (Gardalor.IpDevices.Registration.CameraService)PluginFactory.GetDeviceRegistry().DevTypes[new Guid(TSeriesTypeId)]
                        .GetCameraService(conParams, new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 } });
                    IpDevicesCommon.SystemStarted = true;
                    var stream = service.CreateStream(service.SubStreamTypes[ChannelStreamTypes.Primary], ChannelStreamTypes.Primary);
                    Assert.IsType<LtvHSeriesRtspStream>(stream);
                    var frames = new List<Gardalor.Frames.RawFrame>();
                    stream.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                    stream.StartSessionInternal();
                    try
                    {
                        Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000),
                            string.Join("|", web.Requests.Concat(rtspRequests)));
                    }
                    finally
                    {
                        LiveStreamStop.Await(stream.StopSessionInternal, stream);
                    }
                    lock (web.Requests)
                        Assert.Contains(web.Requests, r => r.StartsWith("GET /cgi-bin/get?network.rtsp.stream.1.url&network.rtsp.stream_1.url&ipcamera=test "));
                    lock (rtspRequests)
                        Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/live/ch00_0 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                }
                finally
                {
                    rtsp.Stop();
                }
            }
        }

        // The camera may answer both key spellings the request asks for on one line: the path is the first entry's.
        [Fact]
        public void TSeriesMediaPathIsTheFirstEntryOfAOneLineReply()
        {
            string path;
            Assert.True(LtvCameraClient.TryParseMediaPath("{\"network.rtsp.stream.1.url\":[\"ok\", \"live/ch00_0\"], \"network.rtsp.stream_1.url\":[\"error\", \"\"]}", out path));
            Assert.Equal("/live/ch00_0", path);
        }

        // A camera answering camget gets camset: a continuous pan at full speed goes out scaled to the camera's 3..63
        // (63, and 0 for the still tilt), and Stop resends the move at 0,0.
        [Fact]
        public void TSeriesPtzPansThroughCamsetAndStopsWithAZeroMove()
        {
            using (var camera = new HttpAuthenticationTests.RawReplyHttpCamera(line => line.Contains("fw_version") ? "{\"system.information.fw_version\":[\"ok\", \"V2.1\"]}" : "OK"))
            {
                var ptz = ((Gardalor.IpDevices.Registration.CameraService)PluginFactory.GetDeviceRegistry().DevTypes[new Guid(TSeriesTypeId)]
                    .GetCameraService(camera.Connection(), new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 } })).PtzController;
                Assert.IsType<LtvPtzController>(ptz);
                ptz.ContiniousMove(100, 0);
                ptz.Stop();

                lock (camera.Requests)
                {
                    Assert.StartsWith("GET /cgi-bin/camget?ipcam.system.information.fw_version ", camera.Requests[0]);
                    Assert.StartsWith("GET /cgi-bin/camset?pt.action.move.continue=63%2C0&ipcamera=test ", camera.Requests[1]);
                    Assert.StartsWith("GET /cgi-bin/camset?pt.action.move.continue=0%2C0&ipcamera=test ", camera.Requests[2]);
                }
            }
        }

        // The LTV Pro series' H.264 stream, CameraStreamProvider2, on its own MotionDetectingStreamBase: with the camera's
        // motion detection on, the base starts the recorder's motion areas (action.fcgi get_setup.event.motion) on the
        // HTTP port before the stream plays from the RTSP port get_setup.network.service names.
        [Fact]
        public void ProSeriesStreamAsksTheMotionAreasOnTheHttpPortAndPlaysTheRtspPort()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, new byte[] { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 }, rtspRequests);
            var webRequests = new List<string>();
            var web = StandInCameras.WebCamera(new Dictionary<string, string>
            {
                { "/cgi-bin/action.fcgi?api=get_setup.network.service", "httpport=80\r\nrtspport=" + ((IPEndPoint)rtsp.LocalEndpoint).Port },
                { "/cgi-bin/action.fcgi?api=get_setup.event.motion", "enable=1\r\nsensitivity=50\r\ncount=0\r\n" },
            }, webRequests);
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "admin", "secret", true, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(),
                null, null, null, false, false, false);
            try
            {
                var service = (Gardalor.IpDevices.Registration.CameraService)PluginFactory.GetDeviceRegistry().DevTypes[new Guid("2E8EE912-12F6-4CF3-8145-1DCC47D78D38")]
                    .GetCameraService(conParams, new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = (VideoStreamFormats)3 } });
                IpDevicesCommon.SystemStarted = true;
                var stream = service.CreateStream(service.SubStreamTypes[ChannelStreamTypes.Primary], ChannelStreamTypes.Primary);
                Assert.IsType<CameraStreamProvider2>(stream);
                var frames = new List<Gardalor.Frames.RawFrame>();
                stream.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                stream.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() =>
                    {
                        lock (frames) lock (webRequests) return frames.Count > 0 && webRequests.Contains("GET /cgi-bin/action.fcgi?api=get_setup.event.motion");
                    }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                }
                finally
                {
                    LiveStreamStop.Await(stream.StopSessionInternal, stream);
                }
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + ((IPEndPoint)rtsp.LocalEndpoint).Port + "/live/main ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                rtsp.Stop();
                web.Stop();
            }
        }

        // The NVR-E series (registered through 006 NvrTypeRegistration.cs): its live video goes to the recorder's RTSP
        // sub-stream, and its archive list comes from the device's time zone, then SearchByTime on the channel, the
        // fragment's start and its seconds element (not the RNE's attribute).
        [Fact]
        public void NvrESeriesListsTheArchiveItsTimeSearchFinds()
        {
            var asked = DateTime.UtcNow.Date.AddDays(-1).AddHours(10);
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera((line, body) => line.StartsWith("GET /GetDateAndTime ")
                ? "<config xmlns=\"http://www.ipc.com/ver10\"><time><timeZone type=\"string\">GMT+00:00</timeZone></time></config>"
                : "<config xmlns=\"http://www.ipc.com/ver10\"><searchResult><item><starttime type=\"string\">" +
                  asked.ToString("yyyy-MM-dd HH:mm:ss") + "</starttime><seconds>600</seconds></item></searchResult></config>", webRequests);
            try
            {
                var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ltv-nvr-e", DevTypeId = new Guid("6AD9A618-FAF4-4E63-B55C-B03CDC1751DD"), ChannelNum = 2,
                    Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                var service = (Gardalor.IpDevices.Registration.CameraService)cameraService;
                Assert.Equal(typeof(NvrLiveSubStream), service.StreamClasses[ChannelStreamTypes.VideoLive]);

                var fragments = service.ArchiveProvider.GetArchiveFragments(asked.AddHours(-1), asked.AddHours(1));
                lock (webRequests) Assert.True(fragments.Count == 1, string.Join("|", webRequests));
                var fragment = fragments[0];
                Assert.Equal(asked, fragment.StartTime);
                Assert.Equal(asked.AddSeconds(600), fragment.EndTime);
                lock (webRequests)
                    Assert.Contains("<starttime type=\"string\">" + asked.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss"),
                        webRequests.First(r => r.StartsWith("POST /SearchByTime/2 ")));
            }
            finally
            {
                web.Stop();
            }
        }

        // The T series' two alarm outputs (006 DigitalOutputsController.cs as LtvTSeriesOutputsController; the built
        // DigitalOutputsController.3.cs is the serial DVR channel's), through LtvCameraClient's camget/camset CGI. A
        // camera answering camget: the idle states (output 1 normally closed, output 2 normally open) give two outputs;
        // the states read open/open report output 1 active (away from its closed idle) and output 2 not; switching the
        // second output on writes trigger=on for the camera's output 2.
        [Fact]
        public void TSeriesOutputsReadIdleStatesAndSwitchTheCamerasOutputTwo()
        {
            using (var camera = new HttpAuthenticationTests.RawReplyHttpCamera(line =>
                line.Contains("fw_version") ? "{\"ipcam.system.information.fw_version\":[\"ok\", \"V2.1\"]}"
                : line.Contains("idle_state") ? "{\"ipcam.event.sink.alarm_out.1.idle_state\":[\"ok\", \"nc\"], \"ipcam.event.sink.alarm_out.2.idle_state\":[\"ok\", \"no\"]}"
                : line.Contains(".status") ? "{\"ipcam.event.sink.alarm_out.1.status\":[\"ok\", \"open\"], \"ipcam.event.sink.alarm_out.2.status\":[\"ok\", \"open\"]}"
                : "{\"ipcam.event.sink.alarm_out.2.trigger\":[\"ok\"]}"))
            {
                Gardalor.IpDevices.IO.IDigitalOutputsController outputs = new LtvTSeriesOutputsController(camera.Connection());
                outputs.Reinitialization();
                var states = outputs.GetOutputsStates();
                outputs.SetOutput(1, 1);

                string[] requests;
                lock (camera.Requests)
                {
                    requests = camera.Requests.ToArray();
                }
                Assert.Equal(2, outputs.GetCapabilities().OutputsCount);
                Assert.Equal(new[] { "0:1", "1:0" }, states.Select(p => p.Index + ":" + p.Value).ToArray());
                Assert.True(requests.Length == 4, string.Join(" | ", requests));
                Assert.StartsWith("GET /cgi-bin/camget?ipcam.system.information.fw_version ", requests[0]);
                Assert.StartsWith("GET /cgi-bin/camget?ipcam.event.sink.alarm_out.1.idle_state&ipcam.event.sink.alarm_out.2.idle_state", requests[1]);
                Assert.StartsWith("GET /cgi-bin/camget?ipcam.event.sink.alarm_out.1.status&ipcam.event.sink.alarm_out.2.status", requests[2]);
                Assert.StartsWith("GET /cgi-bin/camset?ipcam.event.sink.alarm_out.2.trigger=on", requests[3]);
            }
        }

        // The RTM/GTVR recorder's outputs controller, RecordModeController (006 RecordModeController.cs with its
        // RecordModeWriter), takes output ids 1000-1004 as record-mode commands: it reads the channel's PSIA record
        // track from the camera and puts it back with the mode set.
        [Fact]
        public void LtvRecorderOutput1002PutsTheTrackBackInEventRecordMode()
        {
            const string track = "<Track xmlns=\"urn:psialliance-org\"><TrackSchedule><ScheduleBlock><ScheduleAction>" +
                "<Actions><Record>true</Record><ActionRecordingMode>CMR</ActionRecordingMode></Actions></ScheduleAction>" +
                "</ScheduleBlock></TrackSchedule></Track>";
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => track, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var channel = (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ltv", DevTypeId = new Guid("56D85A85-6E77-41CF-B6DC-A2299EEBB5FC"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret", IsIOProcessingOn = true,
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>(),
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                channel.GetDigitalOutputsController().SetOutput(1002, 1);
                lock (requests)
                {
                    Assert.Equal(2, requests.Count);
                    Assert.Matches(@"^GET /PSIA/ContentMgmt/record/track/\d*01 HTTP/", requests[0]);
                    Assert.StartsWith("PUT " + requests[0].Split(' ')[1] + " HTTP/", requests[1]);
                    Assert.Matches("<ActionRecordingMode[^>]*>EDR</ActionRecordingMode>", requests[1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // The record mode is written into the track's own ActionRecordingMode element, in the document's default
        // namespace, so the camera gets back one mode element holding the new mode.
        [Fact]
        public void LtvRecorderOutputReplacesTheModeInTheTracksNamespacedElement()
        {
            const string track = "<Track xmlns=\"urn:psialliance-org\"><TrackSchedule><ScheduleBlock><ScheduleAction>" +
                "<Actions><Record>true</Record><ActionRecordingMode>CMR</ActionRecordingMode></Actions></ScheduleAction>" +
                "</ScheduleBlock></TrackSchedule></Track>";
            var requests = new List<string>();
            var camera = StandInCameras.HttpCamera(path => track, requests);
            try
            {
                IpDevicesCommon.SystemStarted = true;
                var channel = (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "ltv", DevTypeId = new Guid("56D85A85-6E77-41CF-B6DC-A2299EEBB5FC"),
                    Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, Login = "admin", Password = "secret", IsIOProcessingOn = true,
                    ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo>(),
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
                });
                channel.GetDigitalOutputsController().SetOutput(1002, 1);
                lock (requests)
                {
                    Assert.Equal(2, requests.Count);
                    Assert.Single(Regex.Matches(requests[1], "<ActionRecordingMode[ >]"));
                    Assert.Contains("<ActionRecordingMode>EDR</ActionRecordingMode>", requests[1]);
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        // The T series' archive list (ArchiveFragmentsProvider3, on the FTP file lister FtpFileClient), made through
        // the registry and read from a stand-in camera FTP server. The recordings' names hold start and end as local
        // MMddyyHHmmss; names without them are skipped, and only files overlapping the asked range are kept.
        [Fact]
        public void TSeriesArchiveListsTheRecordingsTheCameraNamesOverFtp()
        {
            var commands = new List<string>();
            var ftp = new TcpListener(IPAddress.Loopback, 0);
            ftp.Start();
            Serve(ftp, commands, "031524143000_031524150000.avi\r\nindex.txt\r\n031524160000_031524163000.avi\r\n031424100000_031424103000.avi\r\n");
            try
            {
                var ports = new Dictionary<int, ExternalNetworkPortInfo> { { 21, new ExternalNetworkPortInfo(((IPEndPoint)ftp.LocalEndpoint).Port, true) } };
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, ports, null, null, null, false, false, false);
                var service = (Gardalor.IpDevices.Registration.CameraService)PluginFactory.GetDeviceRegistry().DevTypes[new Guid(TSeriesTypeId)]
                    .GetCameraService(conParams, new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 } });

                var day = new DateTime(2024, 3, 15, 0, 0, 0, DateTimeKind.Local);
                var fragments = service.ArchiveProvider.GetArchiveFragments(day.AddHours(14).ToUniversalTime(), day.AddHours(15.5).ToUniversalTime());

                Assert.Equal(new[] { day.AddHours(14.5).ToUniversalTime() }, fragments.Select(f => f.StartTime).ToArray());
                Assert.Equal(day.AddHours(15).ToUniversalTime(), fragments[0].EndTime);
                lock (commands)
                    Assert.Contains("USER admin", commands);
            }
            finally
            {
                ftp.Stop();
            }
        }

        // A stand-in FTP server in active mode: NLST's listing goes to the address the client's PORT named.
        private static void Serve(TcpListener listener, List<string> commands, string listing)
        {
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        new Thread(() =>
                        {
                            try
                            {
                                using (client)
                                using (var stream = client.GetStream())
                                using (var reader = new StreamReader(stream, Encoding.ASCII))
                                using (var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true })
                                {
                                    IPEndPoint data = null;
                                    writer.Write("220 ready\r\n");
                                    string line;
                                    while ((line = reader.ReadLine()) != null)
                                    {
                                        lock (commands) commands.Add(line);
                                        string verb = line.Split(' ')[0].ToUpperInvariant();
                                        if (verb == "USER") writer.Write("331 password\r\n");
                                        else if (verb == "PASS") writer.Write("230 in\r\n");
                                        else if (verb == "PWD") writer.Write("257 \"/\"\r\n");
                                        else if (verb == "QUIT") { writer.Write("221 bye\r\n"); return; }
                                        else if (verb == "EPSV" || verb == "EPRT" || verb == "PASV") writer.Write("502 no\r\n");
                                        else if (verb == "PORT")
                                        {
                                            var b = line.Substring(5).Split(',').Select(s => Convert.ToInt32(s.Trim())).ToArray();
                                            data = new IPEndPoint(new IPAddress(new[] { (byte)b[0], (byte)b[1], (byte)b[2], (byte)b[3] }), b[4] * 256 + b[5]);
                                            writer.Write("200 ok\r\n");
                                        }
                                        else if (verb == "NLST")
                                        {
                                            writer.Write("150 opening\r\n");
                                            using (var dataClient = new TcpClient())
                                            {
                                                dataClient.Connect(data);
                                                var bytes = Encoding.ASCII.GetBytes(listing);
                                                dataClient.GetStream().Write(bytes, 0, bytes.Length);
                                            }
                                            writer.Write("226 done\r\n");
                                        }
                                        else writer.Write("200 ok\r\n");
                                    }
                                }
                            }
                            catch (Exception) { } // the client hung up
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
        }

        // The L series is registered with the capabilities Video | Ptz | ExternalNetworkPorts (65541, 0x10005), so the
        // configuration's REST connection settings (078 RestConnectionSettingsApplier over ArchiveSupportChecker, the
        // server's plug-in host) take a PTZ channel of that type.
        [Fact]
        public void LtvLSeriesTakesPtzThroughTheRestConnectionSettings()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            Assert.Equal(DevType_Capabilities.Video | DevType_Capabilities.Ptz | DevType_Capabilities.ExternalNetworkPorts,
                registry.DevTypes[LSeries].Capabilities);
            var channel = new SecChannel { Id = Guid.NewGuid(), Name = "ltv", Ip = "127.0.0.1" };
            new RestConnectionSettingsApplier(new ArchiveSupportChecker(registry)).ModifySecChannel(channel,
                new RestConnectionSettings { ModelId = LSeries, Hostname = "127.0.0.1", PtzEnabled = true });
            Assert.Equal(LSeries, channel.DevTypeId);
            Assert.True(channel.IsPTZ);
        }

        // 006's RtspLiveStream3.cs, another driver than the built RtspLiveStream (built as RtspLiveStream3, on the
        // built RtspFrameProvider), asks the camera's fixed /Streaming/Unicast/channels/<channel><01|02> on 554 (the
        // channel's 554 mapped to a stand-in RTSP camera) and streams its key frame.
        [Fact]
        public void UnicastChannelStreamAsksTheChannelsPathAndStreamsTheKeyFrame()
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;sprop-parameter-sets=Z0IAHpWg,aM44gA==\r\na=control:trackID=1\r\n";
            var requests = new List<string>();
            var camera = DevicePluginChannelTests.RtspCamera(sdp, new byte[] { 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 }, requests);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "ltv-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var ports = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(((IPEndPoint)camera.LocalEndpoint).Port, true) } };
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, ports, null, null, null, false, false, false);
                var driver = new RtspLiveStream3(conParams, new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 });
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
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/Streaming/Unicast/channels/" + conParams.ChannelNum + "01 ",
                        requests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                camera.Stop();
            }
        }

        // The LTV NVR-E series (LtvCameraPlugin through NvrTypeRegistration) maps its archive slot to DayArchiveStream,
        // which the server's device archive makes and starts: it plays the recorder, the fragment its plain time search
        // finds (the <seconds> element, as the type's archive list reads it) asked on the chID/date/time/timelen path
        // in the device's zone.
        [Fact]
        public void NvrESeriesArchiveSlotPlaysTheRecordersArchive()
        {
            var asked = DateTime.UtcNow.Date.AddDays(-1).AddHours(10).AddSeconds(30);
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            int rtspPort = ((IPEndPoint)rtsp.LocalEndpoint).Port;
            var webRequests = new List<string>();
            var web = StandInCameras.HttpCamera((line, body) => line.StartsWith("GET /GetDateAndTime ")
                ? "<config xmlns=\"http://www.ipc.com/ver10\"><time><timeZone type=\"string\">GMT+00:00</timeZone></time></config>"
                : "<config xmlns=\"http://www.ipc.com/ver10\"><searchResult><item><starttime type=\"string\">" +
                  asked.AddSeconds(-30).ToString("yyyy-MM-dd HH:mm:ss") + "</starttime><seconds>3600</seconds></item></searchResult></config>", webRequests);
            IpDevicesCommon.SystemStarted = true;
            var cameraService = PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "ltv-nvr-e", DevTypeId = new Guid("6AD9A618-FAF4-4E63-B55C-B03CDC1751DD"), ChannelNum = 1,
                Ip = "127.0.0.1:" + ((IPEndPoint)web.LocalEndpoint).Port, Login = "admin", Password = "secret",
                ExternalNetworkPorts = new Dictionary<int, ExternalNetworkPortInfo> { { 554, new ExternalNetworkPortInfo(rtspPort, true) } },
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 }
            });
            ((CameraStreamProvider)cameraService).GetDeviceArchiveController().SetPlayParameters(asked, DvrSearchMode.Exact, true, 1.0);
            var frames = new List<NewRawFrameEventArgs>();
            cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
            cameraService.StartStream(ChannelStreamTypes.PrimaryArchive);
            var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.PrimaryArchive);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 10000), string.Join("|", webRequests.Concat(rtspRequests)));
                lock (frames) Assert.Equal(asked, frames[0].Frame.TimeStamp);
                lock (rtspRequests)
                    Assert.StartsWith("DESCRIBE rtsp://127.0.0.1:" + rtspPort + "/chID=1&date=" + asked.ToString("yyyy-MM-dd") + "&time=10:00:30&timelen=3570&streamType=main ",
                        rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            }
            finally
            {
                LiveStreamStop.Await(cameraService.Release, driver);
                rtsp.Stop();
                web.Stop();
            }
        }
    }
}
