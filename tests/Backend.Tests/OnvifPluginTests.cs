using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Basic.Device.MediaStreaming.Codecs;
using Basic.Device.Storage.Archive;
using Basic.Parsing.TransportLevel.Pattern;
using Basic.Protocols.RtspRtp.Rtsp;
using Gardalor;
using Gardalor.Config;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.IpDevices.PTZ;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using MideDor;
using Xunit;

namespace Backend.Tests
{
    // The generic ONVIF camera plug-in (006 OnvifPlugin.cs) and the ONVIF clients under it, against the stand-in ONVIF
    // cameras below and DevicePluginChannelTests' RTSP camera on 127.0.0.1 (ports 0). The plug-in, loaded by the
    // server's plug-in host: its camera service (006 OnvifFrameProvider), its channel's live stream
    // (OnvifStreamConnection on 003's RtspFrameProvider, asking the camera's media service over OnvifStreamProvider and
    // MediaClient), its events, outputs, sound and metadata slots, and its archive (OnvifArchiveStream, the ONVIF
    // replay over RTSP). Its recording information provider (OnvifArchiveFragmentSource, 006's
    // ArchiveFragmentSource.cs) on its device client ArchiveWatcher, its capability probe (OnvifCapabilityProbe) and
    // its stream names provider on the profile T client. The Dynacolor/ProxisCctv plug-ins' ONVIF PTZ controller (006
    // OnvifPtzController.3.cs) and its PTZ session (006 OnvifPtzFrameProvider.cs) over the WCF PTZ/imaging clients of
    // OnvifClients.cs. The ONVIF device client (006 OnvifClients.cs DeviceClient) asks the capability categories of
    // GetCapabilities and GetServices' IncludeCapability (an element the ONVIF schema requires).
    [Collection("LogFacade.LogManager")]
    public class OnvifPluginTests
    {
        private const string Tt = "http://www.onvif.org/ver10/schema";

        // A stand-in ONVIF camera (SOAP 1.2 over HTTP, one request a connection): notes "operation body" of each request
        // and answers the operation from the table ({0} = its own address, {1} = the RTSP port).
        internal static TcpListener OnvifCamera(List<string> requests, Dictionary<string, string> answers, int rtspPort)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string self = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var c = listener.AcceptTcpClient())
                        using (var s = c.GetStream())
                        {
                            var head = new StringBuilder();
                            while (!head.ToString().EndsWith("\r\n\r\n"))
                                head.Append((char)s.ReadByte());
                            var body = new byte[int.Parse(Regex.Match(head.ToString(), @"Content-Length: (\d+)", RegexOptions.IgnoreCase).Groups[1].Value)];
                            for (int n = 0; n < body.Length; ) n += s.Read(body, n, body.Length - n);
                            string text = Encoding.UTF8.GetString(body);
                            string operation = Regex.Match(text, @"<(?:\w+:)?Body[^>]*><(?:\w+:)?(\w+)").Groups[1].Value;
                            lock (requests) requests.Add(operation + " " + text);
                            string answer;
                            answers.TryGetValue(operation, out answer);
                            byte[] reply = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:tt=\"" + Tt + "\"><s:Body>"
                                + string.Format(answer ?? "<{2}Response/>", self, rtspPort, operation) + "</s:Body></s:Envelope>");
                            byte[] headers = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/soap+xml; charset=utf-8\r\nContent-Length: "
                                + reply.Length + "\r\nConnection: close\r\n\r\n");
                            s.Write(headers, 0, headers.Length);
                            s.Write(reply, 0, reply.Length);
                        }
                }
                catch (Exception) { } // the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        internal static readonly Dictionary<string, string> Answers = new Dictionary<string, string>
        {
            { "GetSystemDateAndTime", "<GetSystemDateAndTimeResponse xmlns=\"http://www.onvif.org/ver10/device/wsdl\"><SystemDateAndTime>"
                + "<tt:DateTimeType>NTP</tt:DateTimeType><tt:DaylightSavings>false</tt:DaylightSavings><tt:UTCDateTime><tt:Time><tt:Hour>1</tt:Hour>"
                + "<tt:Minute>2</tt:Minute><tt:Second>3</tt:Second></tt:Time><tt:Date><tt:Year>2024</tt:Year><tt:Month>5</tt:Month><tt:Day>6</tt:Day></tt:Date>"
                + "</tt:UTCDateTime></SystemDateAndTime></GetSystemDateAndTimeResponse>" },
            { "GetCapabilities", "<GetCapabilitiesResponse xmlns=\"http://www.onvif.org/ver10/device/wsdl\"><Capabilities>"
                + "<tt:Media><tt:XAddr>{0}/onvif/media</tt:XAddr></tt:Media></Capabilities></GetCapabilitiesResponse>" },
            { "GetProfiles", "<GetProfilesResponse xmlns=\"http://www.onvif.org/ver10/media/wsdl\"><Profiles token=\"p1\"><tt:Name>main</tt:Name>"
                + "<tt:VideoSourceConfiguration token=\"vsc\"><tt:Name>vs</tt:Name><tt:UseCount>1</tt:UseCount><tt:SourceToken>vs1</tt:SourceToken>"
                + "<tt:Bounds x=\"0\" y=\"0\" width=\"640\" height=\"480\"/></tt:VideoSourceConfiguration><tt:VideoEncoderConfiguration token=\"ve1\">"
                + "<tt:Name>ve</tt:Name><tt:UseCount>1</tt:UseCount><tt:Encoding>H264</tt:Encoding><tt:Resolution><tt:Width>640</tt:Width>"
                + "<tt:Height>480</tt:Height></tt:Resolution><tt:Quality>5</tt:Quality></tt:VideoEncoderConfiguration></Profiles></GetProfilesResponse>" },
            { "GetStreamUri", "<GetStreamUriResponse xmlns=\"http://www.onvif.org/ver10/media/wsdl\"><MediaUri><tt:Uri>rtsp://192.168.0.13:{1}/live/main</tt:Uri>"
                + "<tt:InvalidAfterConnect>false</tt:InvalidAfterConnect><tt:InvalidAfterReboot>false</tt:InvalidAfterReboot><tt:Timeout>PT0S</tt:Timeout>"
                + "</MediaUri></GetStreamUriResponse>" },
        };

        private static readonly byte[] StapA = { 0x18, 0, 6, 0x67, 0x42, 0x00, 0x1E, 0x95, 0xA0, 0, 4, 0x68, 0xCE, 0x38, 0x80, 0, 8, 0x65, 0x88, 0x84, 0x00, 0x33, 0xFF, 0x10, 0x20 };

        // As OnvifPlugin.cs's GetCameraService makes the service (its live streams on OnvifStreamConnection), the server's
        // main stream (SubStreamA) starts the connection against the stand-ins; check runs once the first frame came.
        private static void RunMainStream(Dictionary<string, string> answers, bool cameraMotion, Action<List<string>, List<string>, List<NewRawFrameEventArgs>, List<RawEvent>> check)
        {
            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
                "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";
            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(sdp, StapA, rtspRequests);
            var requests = new List<string>();
            var camera = OnvifCamera(requests, answers, ((IPEndPoint)rtsp.LocalEndpoint).Port);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "onvif-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", cameraMotion, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var subParams = new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264, IsUsingCamResolutionSetting = true,
                    IsUsingCamFrameRateSetting = true, IsUsingCamCompressionSetting = true, IsUsingCamProfileSetting = true } };
                var library = typeof(CameraService).Assembly;
                var service = (CameraService)Activator.CreateInstance(library.GetType("OnvifFrameProvider", true), conParams, subParams);
                service.StreamProviderTypes[ChannelStreamTypes.Primary] = library.GetType("OnvifStreamConnection", true);
                var frames = new List<NewRawFrameEventArgs>();
                var events = new List<RawEvent>();
                ICameraServiceProvider provider = service;
                provider.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                service.NewRawEvent += (sender, args) => { lock (events) events.Add(args.Event); };
                provider.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = service.GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", requests.Concat(rtspRequests)));
                    check(requests, rtspRequests, frames, events);
                }
                finally
                {
                    LiveStreamStop.Await(service.Release, driver);
                }
            }
            finally
            {
                rtsp.Stop();
                camera.Stop();
            }
        }

        // The connection asks the camera's clock, capabilities and profiles, the H.264 profile's RTSP URI over TCP, and
        // reads that path on the URI's port (at the camera's own address) to the key frame, under the server's main stream.
        [Fact]
        public void OnvifChannelAsksTheProfilesStreamUriAndHandsOnTheKeyFrame()
        {
            RunMainStream(Answers, false, (requests, rtspRequests, frames, events) =>
            {
                lock (frames)
                {
                    Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                    Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                }
                lock (requests)
                {
                    var uri = requests.Single(r => r.StartsWith("GetStreamUri "));
                    Assert.Contains("<ProfileToken>p1</ProfileToken>", uri);
                    Assert.Matches(">RTP-Unicast<.*>RTSP<", uri);
                }
                lock (rtspRequests)
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/live/main ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
            });
        }

        // A camera offering pull-point events whose pull brings its motion (the video source's MotionAlarm, State true).
        internal static readonly Dictionary<string, string> MotionAnswers = new Dictionary<string, string>(Answers)
        {
            ["GetCapabilities"] = "<GetCapabilitiesResponse xmlns=\"http://www.onvif.org/ver10/device/wsdl\"><Capabilities><tt:Events><tt:XAddr>{0}/onvif/events</tt:XAddr>"
                + "<tt:WSSubscriptionPolicySupport>false</tt:WSSubscriptionPolicySupport><tt:WSPullPointSupport>true</tt:WSPullPointSupport>"
                + "<tt:WSPausableSubscriptionManagerInterfaceSupport>false</tt:WSPausableSubscriptionManagerInterfaceSupport></tt:Events>"
                + "<tt:Media><tt:XAddr>{0}/onvif/media</tt:XAddr></tt:Media></Capabilities></GetCapabilitiesResponse>",
            ["CreatePullPointSubscription"] = "<CreatePullPointSubscriptionResponse xmlns=\"http://www.onvif.org/ver10/events/wsdl\"><SubscriptionReference>"
                + "<Address xmlns=\"http://www.w3.org/2005/08/addressing\">http://192.168.0.13/onvif/pullpoint7</Address></SubscriptionReference>"
                + "<CurrentTime xmlns=\"http://docs.oasis-open.org/wsn/b-2\">2024-05-06T01:02:03Z</CurrentTime>"
                + "<TerminationTime xmlns=\"http://docs.oasis-open.org/wsn/b-2\">2024-05-06T01:12:03Z</TerminationTime></CreatePullPointSubscriptionResponse>",
            ["PullMessages"] = "<PullMessagesResponse xmlns=\"http://www.onvif.org/ver10/events/wsdl\"><CurrentTime>2024-05-06T01:02:04Z</CurrentTime>"
                + "<TerminationTime>2024-05-06T01:12:04Z</TerminationTime><n:NotificationMessage xmlns:n=\"http://docs.oasis-open.org/wsn/b-2\">"
                + "<n:Topic Dialect=\"http://www.onvif.org/ver10/tev/topicExpression/ConcreteSet\">tns1:VideoSource/MotionAlarm</n:Topic><n:Message>"
                + "<tt:Message UtcTime=\"2024-05-06T01:02:04Z\"><tt:Source><tt:SimpleItem Name=\"Source\" Value=\"vs1\"/></tt:Source><tt:Data>"
                + "<tt:SimpleItem Name=\"State\" Value=\"true\"/></tt:Data></tt:Message></n:Message></n:NotificationMessage></PullMessagesResponse>",
        };

        // With the camera's motion detection on and pull-point events offered, the main stream subscribes (OnvifClient2) at
        // the camera's events service, pulls at the subscription's address, and the camera's motion reaches the service.
        [Fact]
        public void OnvifChannelPullsTheCamerasMotionEvents()
        {
            var answers = MotionAnswers;
            RunMainStream(answers, true, (requests, rtspRequests, frames, events) =>
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.OfType<Gardalor.IpDevices.Events.MotionDetectedDeviceEvent>().Any(); }, 15000),
                    string.Join("|", requests.Select(r => r.Split(' ')[0])));
                lock (requests)
                {
                    Assert.Contains(requests, r => r.StartsWith("CreatePullPointSubscription ") && r.Contains(">PT600S<"));
                    Assert.Contains(requests, r => r.StartsWith("PullMessages ") && r.Contains(">PT14S<"));
                }
            });
        }

        // The plug-in's digital outputs (DigitalOutputsAdapter2 on RelayOutputCamera, made as its GetCameraService makes
        // it): the start reads the camera's relays, switches a pulse-mode (monostable) one to latching; output 0 set to 1
        // makes that relay active.
        [Fact]
        public void OnvifOutputsSwitchTheCamerasRelayToLatchingAndSetIt()
        {
            var requests = new List<string>();
            var answers = new Dictionary<string, string>(Answers)
            {
                ["GetCapabilities"] = "<GetCapabilitiesResponse xmlns=\"http://www.onvif.org/ver10/device/wsdl\"><Capabilities><tt:Device>"
                    + "<tt:XAddr>{0}/onvif/device_service</tt:XAddr><tt:IO><tt:InputConnectors>2</tt:InputConnectors><tt:RelayOutputs>1</tt:RelayOutputs></tt:IO>"
                    + "</tt:Device><tt:Media><tt:XAddr>{0}/onvif/media</tt:XAddr></tt:Media></Capabilities></GetCapabilitiesResponse>",
                ["GetRelayOutputs"] = "<GetRelayOutputsResponse xmlns=\"http://www.onvif.org/ver10/device/wsdl\"><RelayOutputs token=\"relay1\"><tt:Properties>"
                    + "<tt:Mode>Monostable</tt:Mode><tt:DelayTime>PT1S</tt:DelayTime><tt:IdleState>open</tt:IdleState></tt:Properties></RelayOutputs></GetRelayOutputsResponse>",
            };
            var camera = OnvifCamera(requests, answers, 0);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, true, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var outputs = (Gardalor.IpDevices.IO.IDigitalOutputsController)Activator.CreateInstance(
                    typeof(CameraService).Assembly.GetType("DigitalOutputsAdapter2", true), conParams, null);
                outputs.Reinitialization();
                outputs.SetOutput(0, 1);

                lock (requests)
                {
                    var settings = requests.Single(r => r.StartsWith("SetRelayOutputSettings "));
                    Assert.Matches("<RelayOutputToken>relay1</RelayOutputToken>.*>Bistable<", settings);
                    Assert.Matches("<RelayOutputToken>relay1</RelayOutputToken>.*>active<", requests.Last());
                    Assert.StartsWith("SetRelayOutputState ", requests.Last());
                }
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void MotionStateIsReadFromTheCamerasEventText()
        {
            Assert.True(MotionStateParser.IsLaneBusy("motion: <SimpleItem Name=\"IsMotion\" Value=\"true\"/>"));
            Assert.False(MotionStateParser.IsLaneBusy("Motion <SimpleItem Name=\"State\" Value=\"0\"/>"));
            Assert.Null(MotionStateParser.IsLaneBusy("Tamper <SimpleItem Name=\"State\" Value=\"1\"/>"));
            Assert.Null(MotionStateParser.IsLaneBusy("Motion <SimpleItem Name=\"State\" Value=\"maybe\"/>"));
        }

        private const string Search = "http://www.onvif.org/ver10/search/wsdl";

        private const string Media = "http://www.onvif.org/ver10/media/wsdl";

        private static string Encoder(string token, string encoding, int width, int height) =>
            "<Configurations token=\"" + token + "\"><tt:Name>" + token + "</tt:Name><tt:UseCount>1</tt:UseCount><tt:Encoding>" + encoding + "</tt:Encoding>"
            + "<tt:Resolution><tt:Width>" + width + "</tt:Width><tt:Height>" + height + "</tt:Height></tt:Resolution><tt:Quality>5</tt:Quality></Configurations>";

        private static string Resolution(int width, int height) =>
            "<tt:ResolutionsAvailable><tt:Width>" + width + "</tt:Width><tt:Height>" + height + "</tt:Height></tt:ResolutionsAvailable>";

        private static string Range(string name, int min, int max) => "<tt:" + name + "><tt:Min>" + min + "</tt:Min><tt:Max>" + max + "</tt:Max></tt:" + name + ">";

        // The probe the plug-in registers for a channel's added capabilities: the H.264 encoder of profile p1 has its
        // options read with p1, the JPEG encoder no profile holds is first added to the last profile; each encoder takes
        // only the options of the codec its token names (both answers carry JPEG and H.264 options); two configurations of
        // one video source make one channel; an audio source and a PTZ configuration give sound and PTZ.
        [Fact]
        public void OnvifCapabilityProbeReadsEachEncodersOptionsOfTheCodecItsTokenNames()
        {
            var answers = new Dictionary<string, string>(OnvifPluginTests.Answers)
            {
                ["GetCapabilities"] = "<GetCapabilitiesResponse xmlns=\"http://www.onvif.org/ver10/device/wsdl\"><Capabilities><tt:Media><tt:XAddr>{0}/onvif/media</tt:XAddr>"
                    + "</tt:Media><tt:PTZ><tt:XAddr>{0}/onvif/ptz</tt:XAddr></tt:PTZ></Capabilities></GetCapabilitiesResponse>",
                ["GetProfiles"] = "<GetProfilesResponse xmlns=\"" + Media + "\"><Profiles token=\"p1\"><tt:Name>main</tt:Name>"
                    + Encoder("H264_1", "H264", 1920, 1080).Replace("Configurations", "tt:VideoEncoderConfiguration") + "</Profiles></GetProfilesResponse>",
                ["GetVideoEncoderConfigurations"] = "<GetVideoEncoderConfigurationsResponse xmlns=\"" + Media + "\">" + Encoder("H264_1", "H264", 1920, 1080)
                    + Encoder("JPEG_1", "JPEG", 640, 480) + "</GetVideoEncoderConfigurationsResponse>",
                ["AddVideoEncoderConfiguration"] = "<AddVideoEncoderConfigurationResponse xmlns=\"" + Media + "\"/>",
                ["GetVideoEncoderConfigurationOptions"] = "<GetVideoEncoderConfigurationOptionsResponse xmlns=\"" + Media + "\"><Options><tt:QualityRange><tt:Min>1</tt:Min>"
                    + "<tt:Max>10</tt:Max></tt:QualityRange><tt:JPEG>" + Resolution(640, 480) + Range("FrameRateRange", 1, 15) + "</tt:JPEG><tt:H264>" + Resolution(1920, 1080)
                    + Resolution(1280, 720) + Range("GovLengthRange", 1, 100) + Range("FrameRateRange", 1, 30) + "</tt:H264></Options></GetVideoEncoderConfigurationOptionsResponse>",
                ["GetVideoSourceConfigurations"] = "<GetVideoSourceConfigurationsResponse xmlns=\"" + Media + "\"><Configurations token=\"vsc1\"><tt:Name>a</tt:Name>"
                    + "<tt:UseCount>1</tt:UseCount><tt:SourceToken>vs1</tt:SourceToken></Configurations><Configurations token=\"vsc2\"><tt:Name>b</tt:Name><tt:UseCount>1</tt:UseCount>"
                    + "<tt:SourceToken>vs1</tt:SourceToken></Configurations></GetVideoSourceConfigurationsResponse>",
                ["GetAudioSourceConfigurations"] = "<GetAudioSourceConfigurationsResponse xmlns=\"" + Media + "\"><Configurations token=\"asc1\"><tt:Name>a</tt:Name>"
                    + "<tt:UseCount>1</tt:UseCount><tt:SourceToken>as1</tt:SourceToken></Configurations></GetAudioSourceConfigurationsResponse>",
                ["GetConfigurations"] = "<GetConfigurationsResponse xmlns=\"http://www.onvif.org/ver20/ptz/wsdl\"><PTZConfiguration token=\"ptz1\"><tt:Name>ptz</tt:Name>"
                    + "</PTZConfiguration></GetConfigurationsResponse>",
            };
            var requests = new List<string>();
            var camera = OnvifPluginTests.OnvifCamera(requests, answers, 0);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty, false, false, false, false,
                    "admin", "secret", false, false, false, false, new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var probe = typeof(Gardalor.IpDevices.Registration.CameraService).Assembly.GetType("OnvifCapabilityProbe", true).GetMethod("Get");

                var caps = (OnvifDeviceCapabilities)probe.Invoke(null, new object[] { conParams });

                Func<OnvifVideoConfiguration, string> text = c => string.Join(";", c.VideoEncoderResolutionsMap.Select(e => e.Key + "=" + string.Join(",",
                    e.Value.Select(r => r.Wdith + "x" + r.Height)))) + " fps " + c.FrameRateRange?.Min + "-" + c.FrameRateRange?.Max + " gov " + c.GovLengthRange?.Min + "-" + c.GovLengthRange?.Max;
                Assert.Equal("H264_1=1920x1080,1280x720 fps 1-30 gov 1-100", text(caps.H264Configuration));
                Assert.Equal("JPEG_1=640x480 fps 1-15 gov -", text(caps.MjpegConfiguration));
                Assert.Null(caps.Mpeg4Configuration);
                Assert.Equal(1, caps.ChannelsCount);
                Assert.True(caps.AlternativeStreamInMultiChannelMode && caps.SupportsAudio && caps.SupportPtz);
                var add = Assert.Single(requests, r => r.StartsWith("AddVideoEncoderConfiguration "));
                Assert.Contains(">p1<", add);
                Assert.Contains(">JPEG_1<", add);
            }
            finally
            {
                camera.Stop();
            }
        }

        // The plug-in's stream names provider (DeviceCapabilitiesProvider.2.cs), asked with no stream type, asks the H.265
        // main stream's profiles over the profile T client (OnvifProfileConfigurator, chosen by the static selector of
        // OnvifClientFactory.cs): the camera's clock, capabilities and services (the Media2 address), then the Media2
        // profiles, whose names are the streams'.
        [Fact]
        public void OnvifH265StreamNamesAreTheCamerasMedia2ProfileNames()
        {
            var answers = new Dictionary<string, string>(OnvifPluginTests.Answers)
            {
                ["GetServices"] = "<GetServicesResponse xmlns=\"http://www.onvif.org/ver10/device/wsdl\"><Service><Namespace>http://www.onvif.org/ver20/media/wsdl"
                    + "</Namespace><XAddr>{0}/onvif/media2</XAddr></Service></GetServicesResponse>",
                ["GetProfiles"] = "<GetProfilesResponse xmlns=\"http://www.onvif.org/ver20/media/wsdl\"><Profiles token=\"m1\"><Name>main265</Name></Profiles>"
                    + "<Profiles token=\"m2\"><Name>sub265</Name></Profiles></GetProfilesResponse>",
            };
            var requests = new List<string>();
            var camera = OnvifPluginTests.OnvifCamera(requests, answers, 0);
            try
            {
                int port = ((IPEndPoint)camera.LocalEndpoint).Port;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false, "admin", "secret", false, false,
                    false, false, new Dictionary<int, ExternalNetworkPortInfo> { [80] = new ExternalNetworkPortInfo(port, true) }, null, null, null, false, false, false);
                var subParams = new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H265 } };
                var provider = (NetworkDeviceBase)Activator.CreateInstance(typeof(NetworkDeviceBase).Assembly.GetType("DeviceCapabilitiesProvider", true), conParams, subParams);

                var capabilities = provider.EndGetCapabilities(provider.BeginGetCapabilities(null, null));

                Assert.Equal(new[] { "main265", "sub265" }, capabilities.StreamNames);
                Assert.Equal(new[] { "GetSystemDateAndTime", "GetCapabilities", "GetServices", "GetProfiles" }, requests.Select(r => r.Split(' ')[0]));
                Assert.Contains("<GetProfiles xmlns=\"http://www.onvif.org/ver20/media/wsdl\"", requests[3]);
            }
            finally
            {
                camera.Stop();
            }
        }

        private static string Event(string time, string recording) =>
            "<tt:Result><tt:RecordingToken>rec1</tt:RecordingToken><tt:TrackToken>v1</tt:TrackToken><tt:Time>" + time + "</tt:Time>"
            + "<tt:Event><wsnt:Topic Dialect=\"http://www.onvif.org/ver10/tev/topicExpression/ConcreteSet\">tns1:RecordingHistory/Recording/State</wsnt:Topic>"
            + "<wsnt:Message><tt:Message UtcTime=\"" + time + "\"><tt:Source><tt:SimpleItem Name=\"RecordingToken\" Value=\"rec1\"/></tt:Source>"
            + "<tt:Data><tt:SimpleItem Name=\"IsRecording\" Value=\"" + recording + "\"/></tt:Data></tt:Message></wsnt:Message></tt:Event></tt:Result>";

        // The recording's span (00:00-12:00) bounds the events' sessions: IsRecording true at 01:00, false at 01:30 and
        // true at 02:00 (never stopped) give 01:00-01:30 and 02:00-12:00, each played from the recording's replay URI
        // (asked once), its path and the URI's port.
        [Fact]
        public void OnvifArchiveFragmentsPairTheCamerasRecordingEventsAndPlayFromTheReplayUri()
        {
            var answers = new Dictionary<string, string>(OnvifPluginTests.Answers)
            {
                ["GetCapabilities"] = "<GetCapabilitiesResponse xmlns=\"http://www.onvif.org/ver10/device/wsdl\"><Capabilities><tt:Media><tt:XAddr>{0}/onvif/media</tt:XAddr>"
                    + "</tt:Media><tt:Extension><tt:Search><tt:XAddr>{0}/onvif/search</tt:XAddr><tt:MetadataSearch>false</tt:MetadataSearch></tt:Search>"
                    + "<tt:Replay><tt:XAddr>{0}/onvif/replay</tt:XAddr></tt:Replay></tt:Extension></Capabilities></GetCapabilitiesResponse>",
                ["FindRecordings"] = "<FindRecordingsResponse xmlns=\"" + Search + "\"><SearchToken>s1</SearchToken></FindRecordingsResponse>",
                ["GetRecordingSearchResults"] = "<GetRecordingSearchResultsResponse xmlns=\"" + Search + "\"><ResultList><tt:SearchState>Completed</tt:SearchState>"
                    + "<tt:RecordingInformation><tt:RecordingToken>rec1</tt:RecordingToken><tt:EarliestRecording>2024-05-06T00:00:00Z</tt:EarliestRecording>"
                    + "<tt:LatestRecording>2024-05-06T12:00:00Z</tt:LatestRecording></tt:RecordingInformation></ResultList></GetRecordingSearchResultsResponse>",
                ["FindEvents"] = "<FindEventsResponse xmlns=\"" + Search + "\"><SearchToken>s2</SearchToken></FindEventsResponse>",
                ["GetEventSearchResults"] = "<GetEventSearchResultsResponse xmlns=\"" + Search + "\" xmlns:wsnt=\"http://docs.oasis-open.org/wsn/b-2\"><ResultList>"
                    + "<tt:SearchState>Completed</tt:SearchState>" + Event("2024-05-06T01:30:00Z", "false") + Event("2024-05-06T01:00:00Z", "true")
                    + Event("2024-05-06T02:00:00Z", "true") + "</ResultList></GetEventSearchResultsResponse>",
                ["GetReplayUri"] = "<GetReplayUriResponse xmlns=\"http://www.onvif.org/ver10/replay/wsdl\"><Uri>rtsp://192.168.0.13:8554/onvif/replay/rec1</Uri></GetReplayUriResponse>",
            };
            var requests = new List<string>();
            var camera = OnvifPluginTests.OnvifCamera(requests, answers, 0);
            try
            {
                // The archive client takes the ONVIF port (key 80) as the channel's port setting gives it.
                int port = ((IPEndPoint)camera.LocalEndpoint).Port;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false, "admin", "secret", false, false,
                    false, false, new Dictionary<int, ExternalNetworkPortInfo> { [80] = new ExternalNetworkPortInfo(port, true) }, null, null, null, false, false, false);
                var subParams = new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H264 } };
                var source = (IArchiveProvider)Activator.CreateInstance(typeof(Gardalor.IpDevices.Registration.CameraService).Assembly.GetType("OnvifArchiveFragmentSource", true), conParams, subParams);

                var fragments = source.GetArchiveFragments(new DateTime(2024, 5, 6, 0, 0, 0, DateTimeKind.Utc), new DateTime(2024, 5, 7, 0, 0, 0, DateTimeKind.Utc));

                Assert.Equal(new[] { "01:00-01:30", "02:00-12:00" }, fragments.Select(f => f.StartTime.ToUniversalTime().ToString("HH:mm") + "-" + f.EndTime.ToUniversalTime().ToString("HH:mm")));
                Assert.All(fragments.Cast<ArchiveFragmentWithMediaPathAndPort>(), f => Assert.Equal("/onvif/replay/rec1 8554", f.MediaPath + " " + f.RtspPort));
                var replay = Assert.Single(requests, r => r.StartsWith("GetReplayUri "));
                Assert.Contains(">RTP-Unicast<", replay);
                Assert.Contains(">rec1<", replay);
                Assert.Contains(requests, r => r.StartsWith("FindEvents ") && r.Contains(">true</") && r.Contains("2024-05-06T00:00:00"));
            }
            finally
            {
                camera.Stop();
            }
        }

        // OnvifAuthenticator (the ONVIF clients' binding and WS-Security set-up of OnvifDeviceContext/OnvifCapabilityProbe):
        // Text credentials travel only in the WS-Security header (HTTP authentication off), CredentialsOnly only in HTTP
        // Basic (no header).
        [Theory]
        [InlineData(ParsecPlugin.Onvif.Clients.SecurityPasswordType.Text, System.Net.AuthenticationSchemes.Anonymous, 1)]
        [InlineData(ParsecPlugin.Onvif.Clients.SecurityPasswordType.CredentialsOnly, System.Net.AuthenticationSchemes.Basic, 0)]
        public void OnvifAuthenticatorPutsTheCredentialsWhereThePasswordTypeSays(ParsecPlugin.Onvif.Clients.SecurityPasswordType type, System.Net.AuthenticationSchemes scheme, int headers)
        {
            var authenticator = new OnvifAuthenticator(new NetworkCredential("admin", "secret"), false, type);
            var transport = authenticator.CreateBinding().Elements.Find<System.ServiceModel.Channels.HttpTransportBindingElement>();
            Assert.Equal(scheme, transport.AuthenticationScheme);
            var behaviors = new System.Collections.ObjectModel.Collection<System.ServiceModel.Description.IEndpointBehavior>();
            authenticator.AddWsSecurityBehavior(behaviors);
            Assert.Equal(headers, behaviors.Count);
        }

        private static readonly Guid OnvifCameraType = new Guid("D25F9C3D-FF11-4EA3-9049-532B0F4757AB");

        private const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=Session\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\n" +
            "a=rtpmap:96 H264/90000\r\na=fmtp:96 packetization-mode=1;profile-level-id=42001e\r\na=control:trackID=1\r\n";

        // The plug-in registers the ONVIF type with its formats; a channel of the type made by the registry as the server
        // makes it streams the H.264 profile's RTSP URI (OnvifStreamConnection) to the key frame under the main stream.
        [Fact]
        public void ServersPluginHostRegistersTheOnvifTypeAndItsChannelStreamsTheProfilesUri()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var type = registry.DevTypes[OnvifCameraType];
            Assert.Equal("ONVIF Compatible device", type.DevTypeBrandName + " " + type.DevTypeModelName);
            Assert.Equal(new[] { 1d }, type.ArchivePlaybackSpeeds);
            Assert.NotNull(type.GetAdditionalCapabilities);
            Assert.Equal(new[] { VideoStreamFormats.H264, VideoStreamFormats.MJPEG, VideoStreamFormats.MPEG4, VideoStreamFormats.MPEG4_ISO }.OrderBy(f => f),
                registry.RtfrReferences[OnvifCameraType].Keys.OrderBy(f => f));

            var rtspRequests = new List<string>();
            var rtsp = DevicePluginChannelTests.RtspCamera(Sdp, StapA, rtspRequests);
            var requests = new List<string>();
            var camera = OnvifPluginTests.OnvifCamera(requests, OnvifPluginTests.Answers, ((IPEndPoint)rtsp.LocalEndpoint).Port);
            try
            {
                var chDef = new SecChannel
                {
                    Id = Guid.NewGuid(), Name = "onvif", DevTypeId = OnvifCameraType, Ip = "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port,
                    Login = "admin", Password = "secret",
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264, IsUsingCamResolutionSetting = true,
                        IsUsingCamFrameRateSetting = true, IsUsingCamCompressionSetting = true, IsUsingCamProfileSetting = true }
                };
                IpDevicesCommon.SystemStarted = true;
                var cameraService = registry.ConstructCameraService(chDef);
                var frames = new List<NewRawFrameEventArgs>();
                cameraService.NewRawFrame += (sender, args) => { lock (frames) frames.Add(args); };
                cameraService.StartStream(ChannelStreamTypes.SubStreamA);
                var driver = ((CameraStreamProvider)cameraService).GetStream(ChannelStreamTypes.Primary);
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", requests.Concat(rtspRequests)));
                    Assert.Equal("OnvifStreamConnection", driver.GetType().Name);
                    lock (frames)
                    {
                        Assert.Equal(ChannelStreamTypes.SubStreamA, frames[0].StreamType);
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0].Frame);
                    }
                    lock (rtspRequests)
                        Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/live/main ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                }
                finally
                {
                    LiveStreamStop.Await(cameraService.Release, driver);
                }
            }
            finally
            {
                rtsp.Stop();
                camera.Stop();
            }
        }

        // A replay server: answers DESCRIBE/SETUP/PLAY and after PLAY sends the key frame in RTP packets carrying the
        // ONVIF replay header extension (0xABAC, 3 words: the NTP time of the frame, then flags) every 50 ms.
        private static TcpListener ReplayCamera(uint ntpSeconds, List<string> requests)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    // A connection whose first request is no RTSP one (a late client of another test) is closed and the next taken.
                    for (bool served = false; !served; )
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                        while (true)
                        {
                            var head = new StringBuilder();
                            for (int b; !head.ToString().EndsWith("\r\n\r\n") && (b = stream.ReadByte()) >= 0; )
                                head.Append((char)b);
                            string request = head.ToString();
                            if (!request.EndsWith("\r\n\r\n") || !(served || request.Split('\n')[0].Contains(" RTSP/")))
                                break;
                            served = true;
                            lock (requests) requests.Add(request);
                            string cseq = "RTSP/1.0 200 OK\r\nCSeq: " + Regex.Match(request, @"CSeq: (\d+)").Groups[1].Value + "\r\n";
                            string answer = request.StartsWith("DESCRIBE") ? cseq + "Content-Type: application/sdp\r\nContent-Length: " + Sdp.Length + "\r\n\r\n" + Sdp
                                : request.StartsWith("SETUP") ? cseq + "Session: 7;timeout=60\r\nTransport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n\r\n"
                                : cseq + "Session: 7\r\n\r\n";
                            var bytes = Encoding.ASCII.GetBytes(answer);
                            stream.Write(bytes, 0, bytes.Length);
                            for (ushort seq = 1; request.StartsWith("PLAY"); seq++)
                            {
                                var extension = new byte[] { 0xAB, 0xAC, 0, 3, (byte)(ntpSeconds >> 24), (byte)(ntpSeconds >> 16), (byte)(ntpSeconds >> 8), (byte)ntpSeconds,
                                    0, 0, 0, 0, 0xA0, 0, 0, 0 };
                                int length = 12 + extension.Length + StapA.Length;
                                bytes = new byte[] { 0x24, 0, (byte)(length >> 8), (byte)length, 0x90, 0x80 | 96, (byte)(seq >> 8), (byte)seq,
                                    0, 0, 0, 0, 0x11, 0x22, 0x33, 0x44 }.Concat(extension).Concat(StapA).ToArray();
                                stream.Write(bytes, 0, bytes.Length);
                                Thread.Sleep(50);
                            }
                        }
                }
                catch (Exception) { } // the driver hung up or the test stopped the listener
            }) { IsBackground = true }.Start();
            return listener;
        }

        // The archive made as the camera service makes an archive stream (connection, play parameters, sub-streams): it
        // finds the recording's sessions through the camera's search service (the test's answers: 01:00-01:30 and
        // 02:00-12:00), SETUPs the replay URI's path on its port with "Require: onvif-replay", PLAYs from the asked time,
        // and stamps the key frame with the NTP time of the replay header extension.
        [Fact]
        public void OnvifArchiveReplaysTheRecordingsReplayUriStampedWithTheReplayExtensionsTime()
        {
            var frameTime = new DateTime(2024, 5, 6, 1, 10, 5, DateTimeKind.Utc);
            var rtspRequests = new List<string>();
            var rtsp = ReplayCamera((uint)(frameTime - new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds, rtspRequests);
            var answers = new Dictionary<string, string>(OnvifPluginTests.Answers)
            {
                ["GetCapabilities"] = "<GetCapabilitiesResponse xmlns=\"http://www.onvif.org/ver10/device/wsdl\"><Capabilities><tt:Media><tt:XAddr>{0}/onvif/media</tt:XAddr>"
                    + "</tt:Media><tt:Extension><tt:Search><tt:XAddr>{0}/onvif/search</tt:XAddr><tt:MetadataSearch>false</tt:MetadataSearch></tt:Search>"
                    + "<tt:Replay><tt:XAddr>{0}/onvif/replay</tt:XAddr></tt:Replay></tt:Extension></Capabilities></GetCapabilitiesResponse>",
                ["FindRecordings"] = "<FindRecordingsResponse xmlns=\"http://www.onvif.org/ver10/search/wsdl\"><SearchToken>s1</SearchToken></FindRecordingsResponse>",
                ["GetRecordingSearchResults"] = "<GetRecordingSearchResultsResponse xmlns=\"http://www.onvif.org/ver10/search/wsdl\"><ResultList><tt:SearchState>Completed</tt:SearchState>"
                    + "<tt:RecordingInformation><tt:RecordingToken>rec1</tt:RecordingToken><tt:EarliestRecording>2024-05-06T00:00:00Z</tt:EarliestRecording>"
                    + "<tt:LatestRecording>2024-05-06T12:00:00Z</tt:LatestRecording></tt:RecordingInformation></ResultList></GetRecordingSearchResultsResponse>",
                ["FindEvents"] = "<FindEventsResponse xmlns=\"http://www.onvif.org/ver10/search/wsdl\"><SearchToken>s2</SearchToken></FindEventsResponse>",
                ["GetEventSearchResults"] = "<GetEventSearchResultsResponse xmlns=\"http://www.onvif.org/ver10/search/wsdl\" xmlns:wsnt=\"http://docs.oasis-open.org/wsn/b-2\"><ResultList>"
                    + "<tt:SearchState>Completed</tt:SearchState>" + Event("2024-05-06T01:30:00Z", "false") + Event("2024-05-06T01:00:00Z", "true")
                    + Event("2024-05-06T02:00:00Z", "true") + "</ResultList></GetEventSearchResultsResponse>",
                ["GetReplayUri"] = "<GetReplayUriResponse xmlns=\"http://www.onvif.org/ver10/replay/wsdl\"><Uri>rtsp://192.168.0.13:{1}/onvif/replay/rec1</Uri></GetReplayUriResponse>",
            };
            var requests = new List<string>();
            var camera = OnvifPluginTests.OnvifCamera(requests, answers, ((IPEndPoint)rtsp.LocalEndpoint).Port);
            try
            {
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "onvif-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
                IpDevicesCommon.SystemStarted = true;
                int port = ((IPEndPoint)camera.LocalEndpoint).Port;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false, "admin", "secret", false, false,
                    false, false, new Dictionary<int, ExternalNetworkPortInfo> { [80] = new ExternalNetworkPortInfo(port, true) }, null, null, null, false, false, false);
                var subParams = new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 } };
                var asked = new DateTime(2024, 5, 6, 1, 10, 0, DateTimeKind.Utc);
                var driver = (CameraStreamBase)Activator.CreateInstance(typeof(CameraService).Assembly.GetType("OnvifArchiveStream", true), conParams,
                    new ArchiveSubStreamParameters(asked, DvrSearchMode.Exact, true, 1.0), subParams);
                var frames = new List<Gardalor.Frames.RawFrame>();
                driver.RawFrameReceived += (sender, args) => { lock (frames) frames.Add(args.Frame); };
                driver.StartSessionInternal();
                try
                {
                    Assert.True(SpinWait.SpinUntil(() => { lock (frames) return frames.Count > 0; }, 15000), string.Join("|", requests.Select(r => r.Split(' ')[0]).Concat(rtspRequests)));
                    lock (frames)
                    {
                        Assert.IsType<Gardalor.Frames.Video.RawH264IFrame>(frames[0]);
                        Assert.Equal(frameTime, frames[0].TimeStamp);
                    }
                }
                finally
                {
                    LiveStreamStop.Await(driver.StopSessionInternal, driver);
                }
                lock (rtspRequests)
                {
                    Assert.Matches(@"^DESCRIBE rtsp://127\.0\.0\.1:\d+/onvif/replay/rec1 ", rtspRequests.First(r => r.StartsWith("DESCRIBE")));
                    Assert.Contains("\r\nRequire: onvif-replay\r\n", rtspRequests.First(r => r.StartsWith("SETUP")));
                    Assert.Contains("\r\nRange: clock=20240506T011000", rtspRequests.First(r => r.StartsWith("PLAY")));
                }
            }
            finally
            {
                rtsp.Stop();
                camera.Stop();
            }
        }

        // A stand-in ONVIF camera: notes "path operation body" of each SOAP request (one a connection) and answers the
        // operation from a table ({0} = its own address), an empty response otherwise.
        internal static TcpListener Camera(List<string> requests, Dictionary<string, string> answers)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string self = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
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
                            var length = Regex.Match(head.ToString(), "Content-Length: (\\d+)", RegexOptions.IgnoreCase);
                            var body = new byte[length.Success ? int.Parse(length.Groups[1].Value) : 0];
                            for (int n = 0; n < body.Length; ) n += s.Read(body, n, body.Length - n);
                            string text = Encoding.UTF8.GetString(body);
                            string operation = Regex.Match(text, "<(?:\\w+:)?Body[^>]*><(?:\\w+:)?(\\w+)").Groups[1].Value;
                            lock (requests) requests.Add(head.ToString().Split(' ')[1] + " " + operation + " " + Regex.Match(text, "<(?:\\w+:)?Body[^>]*>(.*)</(?:\\w+:)?Body>").Groups[1].Value);
                            string answer;
                            answers.TryGetValue(operation, out answer);
                            byte[] reply = Encoding.UTF8.GetBytes(
                                "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:tt=\"http://www.onvif.org/ver10/schema\"><s:Body>"
                                + string.Format(answer ?? "<{1}Response/>", self, operation) + "</s:Body></s:Envelope>");
                            byte[] headers = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: application/soap+xml\r\nContent-Length: "
                                + reply.Length + "\r\nConnection: close\r\n\r\n");
                            s.Write(headers, 0, headers.Length);
                            s.Write(reply, 0, reply.Length);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        internal static readonly Dictionary<string, string> ImagingAnswers = new Dictionary<string, string>
        {
            { "GetCapabilities", "<GetCapabilitiesResponse xmlns=\"http://www.onvif.org/ver10/device/wsdl\"><Capabilities>"
                + "<tt:Imaging><tt:XAddr>{0}/onvif/imaging</tt:XAddr></tt:Imaging><tt:Media><tt:XAddr>{0}/onvif/media</tt:XAddr></tt:Media>"
                + "<tt:PTZ><tt:XAddr>{0}/onvif/ptz</tt:XAddr></tt:PTZ></Capabilities></GetCapabilitiesResponse>" },
            { "GetProfiles", "<GetProfilesResponse xmlns=\"http://www.onvif.org/ver10/media/wsdl\"><Profiles token=\"prof1\">"
                + "<tt:VideoSourceConfiguration token=\"vsc\"><tt:SourceToken>vs1</tt:SourceToken></tt:VideoSourceConfiguration></Profiles>"
                + "<Profiles token=\"prof2\"/></GetProfilesResponse>" },
            { "GetImagingSettings", "<GetImagingSettingsResponse xmlns=\"http://www.onvif.org/ver20/imaging/wsdl\"><ImagingSettings>"
                + "<tt:Focus><tt:AutoFocusMode>AUTO</tt:AutoFocusMode><tt:DefaultSpeed>1</tt:DefaultSpeed><tt:NearLimit>0</tt:NearLimit>"
                + "<tt:FarLimit>1</tt:FarLimit></tt:Focus></ImagingSettings></GetImagingSettingsResponse>" },
            { "GetMoveOptions", "<GetMoveOptionsResponse xmlns=\"http://www.onvif.org/ver20/imaging/wsdl\"><MoveOptions>"
                + "<tt:Continuous><tt:Speed><tt:Min>-1</tt:Min><tt:Max>1</tt:Max></tt:Speed></tt:Continuous></MoveOptions></GetMoveOptionsResponse>" },
            { "GetPresets", "<GetPresetsResponse xmlns=\"http://www.onvif.org/ver20/ptz/wsdl\"><Preset token=\"p1\"><tt:Name>Gate</tt:Name></Preset>"
                + "<Preset token=\"p2\"/><Preset><tt:Name>no token</tt:Name></Preset></GetPresetsResponse>" },
        };

        private static IPtzController Controller(TcpListener camera)
        {
            var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty,
                false, false, false, false, "admin", "secret", false, false, true, false,
                new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
            // As the Dynacolor EVC-DN registration makes it for a channel (the camera API accessor).
            return (IPtzController)Activator.CreateInstance(
                typeof(PtzControllerBase).Assembly.GetType("OnvifPtzController", true), conParams, false);
        }

        // The controller's start reads the camera's clock, service addresses, its first profile (no PTZ configuration
        // there; the camera lists none either) and its focus support (manual and auto, autofocus on); presets are named by
        // name or token (one without a token left out), a preset and home go to the profile; a continuous zoom is a
        // ContinuousMove of the zoom axis at speed/100, the stop a PTZ Stop of the zoom only; the first manual focus
        // switches autofocus off (settings read again and written back), then moves the focus (near +, far -).
        [Fact]
        public void OnvifPtzControllerSendsItsOnvifCallsToTheCamera()
        {
            var requests = new List<string>();
            var camera = Camera(requests, ImagingAnswers);
            try
            {
                var ptz = Controller(camera);
                ptz.Reinitialization();
                Assert.True(ptz.GetCapabilities().ManualFocusSupports);
                Assert.True(ptz.GetCapabilities().AutoFocusSupports);
                Assert.Equal(new[] { "Gate", "p2" }, ptz.GetPresetsNames());
                ptz.SetPresetPosition(1);
                ptz.MoveToHome();
                ptz.ContiniousZoomIn(50);
                ptz.Stop();
                ptz.ContiniousFocusFar(30);
                ptz.ContiniousFocusNear(30);

                Assert.Equal(new[] { "/onvif/device_service GetSystemDateAndTime", "/onvif/device_service GetCapabilities", "/onvif/media GetProfiles",
                    "/onvif/ptz GetConfigurations", "/onvif/imaging GetImagingSettings",
                    "/onvif/imaging GetMoveOptions", "/onvif/ptz GetPresets", "/onvif/ptz GotoPreset", "/onvif/ptz GotoHomePosition",
                    "/onvif/ptz ContinuousMove", "/onvif/ptz Stop", "/onvif/imaging GetImagingSettings", "/onvif/imaging SetImagingSettings",
                    "/onvif/imaging Move", "/onvif/imaging Move" }, requests.ConvertAll(r => string.Join(" ", r.Split(' '), 0, 2)));
                Assert.Contains("<PresetToken>p2</PresetToken>", requests[7]);
                Assert.Contains("<ProfileToken>prof1</ProfileToken>", requests[8]);
                Assert.Matches("<Zoom [^>]*x=\"0.5\"", requests[9]);
                Assert.Matches("<PanTilt>false</PanTilt><Zoom>true</Zoom>", requests[10]);
                Assert.Contains(">MANUAL<", requests[12]);
                Assert.Contains(">-0.3<", requests[13]);
                Assert.Contains(">0.3<", requests[14]);
                Assert.Contains("<VideoSourceToken>vs1</VideoSourceToken>", requests[14]);
            }
            finally
            {
                camera.Stop();
            }
        }

        // A stop after a continuous focus is the imaging service's Stop for the profile's video source.
        [Fact]
        public void OnvifPtzControllerStopsAContinuousFocusWithTheImagingServicesStop()
        {
            var requests = new List<string>();
            var camera = Camera(requests, ImagingAnswers);
            try
            {
                var ptz = Controller(camera);
                ptz.Reinitialization();
                ptz.ContiniousFocusNear(30);
                ptz.Stop();

                string[] seen;
                lock (requests) seen = requests.ToArray();
                Assert.StartsWith("/onvif/imaging Stop ", seen.Last());
                Assert.Contains("<VideoSourceToken>vs1</VideoSourceToken>", seen.Last());
            }
            finally
            {
                camera.Stop();
            }
        }

        // No profile carries a PTZ configuration, so the session takes the camera's first one and attaches it to the first
        // profile (media AddPTZConfiguration); its velocity space and timeout go with a continuous pan/tilt move (a
        // timeout of 10 s or more is kept), its default speed with a preset call.
        [Fact]
        public void OnvifPtzSessionAttachesTheCamerasPtzConfigurationAndMovesInItsSpace()
        {
            var answers = new Dictionary<string, string>(OnvifPluginTests.ImagingAnswers)
            {
                { "GetConfigurations", "<GetConfigurationsResponse xmlns=\"http://www.onvif.org/ver20/ptz/wsdl\"><PTZConfiguration token=\"ptz7\">"
                    + "<tt:Name>ptz</tt:Name><tt:DefaultContinuousPanTiltVelocitySpace>http://127.0.0.1/own-space</tt:DefaultContinuousPanTiltVelocitySpace>"
                    + "<tt:DefaultPTZSpeed><tt:PanTilt x=\"0.25\" y=\"0.75\"/></tt:DefaultPTZSpeed><tt:DefaultPTZTimeout>PT30S</tt:DefaultPTZTimeout>"
                    + "</PTZConfiguration></GetConfigurationsResponse>" },
            };
            var requests = new List<string>();
            var camera = OnvifPluginTests.Camera(requests, answers);
            try
            {
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1:" + ((IPEndPoint)camera.LocalEndpoint).Port, 1, Guid.Empty,
                    false, false, false, false, "admin", "secret", false, false, true, false,
                    new Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false);
                var ptz = (IPtzController)Activator.CreateInstance(
                    typeof(PtzControllerBase).Assembly.GetType("OnvifPtzController", true), conParams, false);
                ptz.Reinitialization();
                ptz.GetPresetsNames();
                ptz.SetPresetPosition(0);
                ptz.ContiniousMove(40, -60);

                string[] seen;
                lock (requests) seen = requests.ToArray();
                string Request(string operation) => seen.FirstOrDefault(r => r.Split(' ')[1] == operation) ?? string.Join(" | ", seen);
                Assert.Contains("<ConfigurationToken>ptz7</ConfigurationToken>", Request("AddPTZConfiguration"));
                Assert.Contains("<ProfileToken>prof1</ProfileToken>", Request("AddPTZConfiguration"));
                Assert.Matches("<PanTilt [^>]*x=\"0.25\"", Request("GotoPreset"));
                string move = Request("ContinuousMove");
                Assert.Matches("<PanTilt [^>]*x=\"0.4\"", move);
                Assert.Matches("<PanTilt [^>]*y=\"-0.6\"", move);
                Assert.Contains("space=\"http://127.0.0.1/own-space\"", move);
                Assert.Contains(">PT30S<", move);
            }
            finally
            {
                camera.Stop();
            }
        }

        // The sound and metadata slots of a channel of the plug-in's type (main and alternative stream) made through
        // the server's registry: its camera service makes the slot's driver as the slot's start does (CreateStream of
        // the registered class). OnvifStreamConnection takes (ConnectionParameters, SubStreamParameters[], bool) only.
        [Fact]
        public void OnvifSoundAndMotionSlotsMakeTheStreamConnection()
        {
            var service = (CameraStreamProvider)PluginFactory.GetDeviceRegistry().ConstructCameraService(new SecChannel
            {
                Id = Guid.NewGuid(), Name = "cam", DevTypeId = new Guid("D25F9C3D-FF11-4EA3-9049-532B0F4757AB"), Ip = "127.0.0.1",
                Login = "admin", Password = "secret", UseAlternativeStream = true,
                MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                AlternativeStreamSettings = new SubStreamParameters(StreamTypes.Alternative) { StreamFormat = VideoStreamFormats.H264 }
            });
            foreach (var slot in new[] { ChannelStreamTypes.PrimarySecondary, ChannelStreamTypes.ExtraArchiveStream, ChannelStreamTypes.MdStream, ChannelStreamTypes.Event })
            {
                var driver = service.CreateStream(service.StreamClasses[slot], slot);
                Assert.Equal("OnvifStreamConnection", driver.GetType().Name);
                Assert.True((driver.StreamTypes & slot) != 0, slot.ToString());
            }
        }

        internal static string Body(List<string> requests, string operation)
        {
            lock (requests)
                return requests.FirstOrDefault(r => r.StartsWith(operation + " ")) ?? string.Join(" | ", requests.ToArray());
        }

        // OnvifCameraBase (the profile T client under DeviceCapabilitiesProvider) asks all categories and the services
        // without their capabilities.
        [Fact]
        public void OnvifCameraBaseAsksAllCategoriesAndServicesWithoutCapabilities()
        {
            var answers = new Dictionary<string, string>(OnvifPluginTests.Answers)
            {
                ["GetServices"] = "<GetServicesResponse xmlns=\"http://www.onvif.org/ver10/device/wsdl\"><Service><Namespace>http://www.onvif.org/ver20/media/wsdl"
                    + "</Namespace><XAddr>{0}/onvif/media2</XAddr></Service></GetServicesResponse>",
                ["GetProfiles"] = "<GetProfilesResponse xmlns=\"http://www.onvif.org/ver20/media/wsdl\"><Profiles token=\"m1\"><Name>main265</Name></Profiles></GetProfilesResponse>",
            };
            var requests = new List<string>();
            var camera = OnvifPluginTests.OnvifCamera(requests, answers, 0);
            try
            {
                int port = ((IPEndPoint)camera.LocalEndpoint).Port;
                var conParams = new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false, "admin", "secret", false, false,
                    false, false, new Dictionary<int, ExternalNetworkPortInfo> { [80] = new ExternalNetworkPortInfo(port, true) }, null, null, null, false, false, false);
                var subParams = new[] { new SubStreamParameters(StreamTypes.Main) { StreamFormat = Gardalor.Config.VideoStreamFormats.H265 } };
                var provider = (NetworkDeviceBase)Activator.CreateInstance(typeof(NetworkDeviceBase).Assembly.GetType("DeviceCapabilitiesProvider", true), conParams, subParams);

                provider.EndGetCapabilities(provider.BeginGetCapabilities(null, null));

                string capabilities = Body(requests, "GetCapabilities");
                Assert.True(Regex.IsMatch(capabilities, @"<(\w+:)?Category[^>]*>All</"), capabilities);
                string services = Body(requests, "GetServices");
                Assert.True(Regex.IsMatch(services, @"<(\w+:)?IncludeCapability[^>]*>false</"), services);
            }
            finally
            {
                camera.Stop();
            }
        }
    }
}
