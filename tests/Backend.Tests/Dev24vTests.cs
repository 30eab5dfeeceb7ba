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
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Part dev24v (issues 24, 29-31, session 19): the ONVIF plug-in's camera service (006 OnvifFrameProvider) and its live
    // stream (OnvifStreamConnection on 003's RtspFrameProvider, asking the camera's media service over the built
    // OnvifStreamProvider/MediaClient), against a stand-in ONVIF camera and DevicePluginChannelTests' RTSP camera on
    // 127.0.0.1 (ports 0).
    [Collection("LogFacade.LogManager")]
    public class Dev24vTests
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
                new BasicPlugin().Initialize(new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "midedor-24v-log-" + Guid.NewGuid().ToString("N")), "Cameras")));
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

        // With the camera's motion detection on and pull-point events offered, the main stream subscribes (OnvifClient2) at
        // the camera's events service, pulls at the subscription's address, and the camera's motion reaches the service.
        [Fact]
        public void OnvifChannelPullsTheCamerasMotionEvents()
        {
            var answers = new Dictionary<string, string>(Answers)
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
    }
}
