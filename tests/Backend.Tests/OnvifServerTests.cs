using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Onvif.ServiceReferences.Event;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Registration;
using Gardalor.RealTimeFrameProviding;
using GardalorServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    // The server's ONVIF side (081's OnvifServer, started by the server's start) as an ONVIF client reaches it:
    // SOAP 1.2 over HTTP on port 80, the operation named by the Content-Type's action (Mono drops the message the
    // body-action selector hands back), the "onvif" account (empty password) in a WS-Security UsernameToken. One
    // running server with one live H.264 channel, an analyst attached, and its RTSP server settings switched on. 006's
    // ONVIF clients (the device client and the generic plug-in's stream provider) are checked against it too.
    [Collection("Environment.ExitCode")]
    public class OnvifServerTests : IClassFixture<OnvifServerTests.RunningServer>
    {
        const string Schema = "http://www.onvif.org/ver10/schema";

        readonly RunningServer _server;

        public OnvifServerTests(RunningServer server)
        {
            _server = server;
        }

        // A plug-in's event the ONVIF subscribers get (its type marked for ONVIF, one field in its notification's Data).
        [EventIsUsedInOnvif("tns1:VideoAnalytics/TestDetected")]
        public class DetectedEvent : RawEvent
        {
            [EventFieldIsUsedInOnvif]
            public int Count = 3;

            public override Gardalor.Events.EventTextDescription GetDescription(IToStringConverter converter)
            {
                return null;
            }
        }

        sealed class Camera : ICameraServiceProvider
        {
            public event NewRawFrameEventHandler NewRawFrame { add { } remove { } }
            public void StartStream(ChannelStreamTypes t) { }
            public void StopStream(ChannelStreamTypes t) { }
            public void Release() { }
            public void SendSound(Gardalor.Frames.Sound.RawSoundFrame frame) { }
            public Gardalor.IpDevices.PTZ.IPtzController GetPtzController() { return null; }
            public Gardalor.IpDevices.IO.IDigitalOutputsController GetDigitalOutputsController() { return null; }
        }

        public sealed class RunningServer : IDisposable
        {
            public readonly ServerHost Host = new ServerHost();
            public readonly SecChannel Channel;
            public readonly Guid Analyst = Guid.NewGuid();
            internal readonly RealTimeChannelManager Channels;
            readonly ServiceRun _run;

            public RunningServer()
            {
                _run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(Host, new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
                _run.Start();
                ServerRuns.WaitForStart(_run);
                // The ONVIF services open one by one on the start's own thread, after the client-server port: port 80
                // listens from the first one on, and a service's path answers (not "400 Invalid host") once it is open.
                for (var i = 0; i < 1200 && !Paths.All(Answers); i++)
                    Thread.Sleep(100);

                var devType = new DevType_RegInfo { DeviceTypeGuid = Guid.NewGuid() };
                devType.GetCameraService = (conParams, subParams) => new Camera();
                PluginFactory.GetDeviceRegistry().RegisterDevType(devType);
                Channel = new SecChannel
                {
                    Name = "cam", DevTypeId = devType.DeviceTypeGuid, Ip = "127.0.0.1:1", AnalyseStreamType = StreamTypes.Main,
                    MainStreamSettings = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264 },
                };
                Channel.AnalyticModules.Add(Analyst);
                var common = Services.Resolve<ICommonConfigController>().GetCommonConfig();
                common.ChannelsConfig.AddChannel(common.ChannelsConfig.RootSecObject, Channel);
                Channels = (RealTimeChannelManager)Services.Resolve<IRtChannelsController>();
                Channels.AddChannelInServer(Channel.Id, ChannelInServerType.Default);
                Channels.StartRtChannel(Channel.Id);
                Host.ServerSettings.RtspServerSettings.IsEnabled = true;
                Host.ServerSettings.RtspServerSettings.Port = 18554;
            }

            public ServiceRegistry2 Services => _run.Services;

            static readonly string[] Paths = { "device_service", "media", "media2", "events", "analytics", "analytics_device", "receiver" };

            static bool Answers(string path)
            {
                try
                {
                    using (var client = new WebClient())
                        client.DownloadString("http://127.0.0.1/onvif/" + path);
                    return true;
                }
                catch (WebException)
                {
                    return false;
                }
            }

            public void Dispose()
            {
                Channels.RemoveRtChannel(Channel.Id);
                Services.Resolve<ICommonConfigController>().GetCommonConfig().ChannelsConfig.RemoveSecChannel(Channel.Id);
                _run.Terminator.Terminate(0, "test");
                _run.Stop();
            }
        }

        // A SOAP 1.2 request to the server's ONVIF service at path; token: the "onvif" account's UsernameToken with password.
        static string Post(string path, string action, string body, string password = "", string header = "")
        {
            var nonce = Guid.NewGuid().ToByteArray();
            var created = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            string digest;
            using (var sha1 = SHA1.Create())
                digest = Convert.ToBase64String(sha1.ComputeHash(nonce.Concat(Encoding.UTF8.GetBytes(created + password)).ToArray()));
            var security = password == null ? "" :
                "<Security xmlns=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\"><UsernameToken><Username>onvif</Username>" +
                "<Password>" + digest + "</Password><Nonce>" + Convert.ToBase64String(nonce) + "</Nonce><Created>" + created + "</Created></UsernameToken></Security>";
            using (var client = new WebClient())
            try
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/soap+xml; charset=utf-8; action=\"" + action + "\"";
                return client.UploadString("http://127.0.0.1" + path, "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">" +
                    "<s:Header>" + security + header + "</s:Header><s:Body>" + body + "</s:Body></s:Envelope>");
            }
            catch (WebException e) when (e.Response != null)
            {
                // A fault (HTTP 500).
                using (var answer = new System.IO.StreamReader(e.Response.GetResponseStream()))
                    return answer.ReadToEnd();
            }
        }

        // The text of the answer's elements (or of their attribute) by local name.
        static string[] Find(string answer, string name, string attribute = null)
        {
            return XDocument.Parse(answer).Descendants().Where(e => e.Name.LocalName == name)
                .Select(e => attribute == null ? e.Value : (string)e.Attribute(attribute)).ToArray();
        }

        [Fact]
        public void DeviceServiceAnswersTheOnvifAccountAndListsTheServices()
        {
            const string device = "http://www.onvif.org/ver10/device/wsdl";
            var information = Post("/onvif/device_service", device + "/GetDeviceInformation", "<GetDeviceInformation xmlns=\"" + device + "\"/>");
            Assert.Equal(new[] { "Brirarel" }, Find(information, "Manufacturer"));
            Assert.Equal(new[] { _server.Host.ChannelId.ToString() }, Find(information, "SerialNumber"));
            // A wrong password is refused (under Mono the refusal is an empty reply: its dispatcher gives an inspector's
            // error no fault), and GetServices needs no account.
            Assert.DoesNotContain("GetDeviceInformationResponse", Post("/onvif/device_service", device + "/GetDeviceInformation", "<GetDeviceInformation xmlns=\"" + device + "\"/>", "wrong"));
            var services = Post("/onvif/device_service", device + "/GetServices", "<GetServices xmlns=\"" + device + "\"><IncludeCapability>false</IncludeCapability></GetServices>", null);
            Assert.Equal(new[] { "device_service", "media", "media2", "events", "analytics", "analytics_device", "receiver" },
                Find(services, "XAddr").Select(address => address.Substring(address.LastIndexOf('/') + 1)));
        }

        // 006's ONVIF device client, as the ONVIF finder asks a found device (OnvifClientFactory over WCF, SOAP 1.2, the
        // account's digest UsernameToken), reads the server's device information.
        [Fact]
        public void OnvifDeviceClientReadsTheServersDeviceInformation()
        {
            var factory = new OnvifClientFactory(new MideDor.DevCon.OnvifEndpoints("127.0.0.1", 80),
                new OnvifSecurity(new NetworkCredential("onvif", ""), ParsecPlugin.Onvif.Clients.SecurityPasswordType.Digest));
            using (var device = factory.CreateDeviceClient())
            {
                string model, firmware, serial, hardware;
                Assert.Equal("Brirarel", device.GetDeviceInformation(out model, out firmware, out serial, out hardware));
                Assert.Equal(_server.Host.ChannelId.ToString(), serial);
            }
        }

        // 006's ONVIF stream provider (the generic plug-in's driver) asks the device's clock and capabilities, takes each
        // service's path from them, picks the channel's profile and its encoder and asks that profile's RTSP URI.
        [Fact]
        public void OnvifStreamProviderTakesTheProfilesRtspPathFromTheServer()
        {
            var stream = new SubStreamParameters(StreamTypes.Main) { StreamFormat = VideoStreamFormats.H264, IsUsingCamResolutionSetting = true,
                IsUsingCamFrameRateSetting = true, IsUsingCamCompressionSetting = true, IsUsingCamProfileSetting = true };
            var provider = new OnvifStreamProvider(new ConnectionParameters(Guid.NewGuid(), "127.0.0.1", 1, Guid.Empty, false, false, false, false, "onvif", "",
                false, false, true, false, new System.Collections.Generic.Dictionary<int, ExternalNetworkPortInfo>(), null, null, null, false, false, false),
                new[] { stream }, false, false);
            provider.Connect(Basic.Protocols.RtspRtp.Rtsp.ConnectionType.Tcp);
            Assert.Equal("/onvif/events", provider.Addresses.EventsEndpoint.Uri.AbsolutePath);
            Assert.True(provider.SupportsPullPointEvents);
            Assert.Equal(18554, provider.Port);
            Assert.Contains("rtsp?channelid=" + _server.Channel.Id + "&login=onvif", provider.StreamPath);
        }

        [Fact]
        public void MediaServicesGiveTheChannelsProfileAndItsRtspUri()
        {
            const string media = "http://www.onvif.org/ver10/media/wsdl", media2 = "http://www.onvif.org/ver20/media/wsdl";
            var token = _server.Channel.Id + "_main";
            var profiles = Post("/onvif/media", media + "/GetProfiles", "<GetProfiles xmlns=\"" + media + "\"/>");
            Assert.Equal(new[] { token }, Find(profiles, "Profiles", "token"));
            Assert.Equal(new[] { "H264" }, Find(profiles, "Encoding"));
            var profiles2 = Post("/onvif/media2", media2 + "/GetProfiles", "<GetProfiles xmlns=\"" + media2 + "\"/>");
            Assert.Equal(new[] { token }, Find(profiles2, "Profiles", "token"));
            Assert.Equal(new[] { "H264" }, Find(profiles2, "Encoding"));

            // The server's RTSP port, the channel, the "onvif" account and its password's hash (empty for none).
            var uri = ":18554/rtsp?channelid=" + _server.Channel.Id + "&login=onvif&password=" + MD5Helper.MD5HashWithCheckEmpty("") + "&";
            Assert.Contains(uri, Find(Post("/onvif/media", media + "/GetStreamUri", "<GetStreamUri xmlns=\"" + media + "\"><StreamSetup><Stream xmlns=\"" + Schema +
                "\">RTP-Unicast</Stream><Transport xmlns=\"" + Schema + "\"><Protocol>RTSP</Protocol></Transport></StreamSetup><ProfileToken>" + token + "</ProfileToken></GetStreamUri>"), "Uri").Single());
            Assert.Contains(uri, Find(Post("/onvif/media2", media2 + "/GetStreamUri", "<GetStreamUri xmlns=\"" + media2 + "\"><Protocol>RTSP</Protocol><ProfileToken>" + token + "</ProfileToken></GetStreamUri>"), "Uri").Single());
            // Multicast is refused (a fault).
            Assert.Contains("Fault", Post("/onvif/media", media + "/GetStreamUri", "<GetStreamUri xmlns=\"" + media + "\"><StreamSetup><Stream xmlns=\"" + Schema +
                "\">RTP-Multicast</Stream></StreamSetup><ProfileToken>" + token + "</ProfileToken></GetStreamUri>"));
        }

        [Fact]
        public void AnalyticsDeviceServiceListsTheChannelsAnalystAsAnEngine()
        {
            const string analytics = "http://www.onvif.org/ver10/analyticsdevice/wsdl";
            var engines = Post("/onvif/analytics_device", analytics + "/GetAnalyticsEngineControls", "<GetAnalyticsEngineControls xmlns=\"" + analytics + "\"/>");
            Assert.Equal(new[] { _server.Analyst.ToString() }, Find(engines, "AnalyticsEngineControls", "token"));
            Assert.Equal(new[] { _server.Channel.Id + "_main" }, Find(engines, "InputToken"));
        }

        [Fact]
        public void ReceiverServiceGivesAReceiverForTheChannelsStream()
        {
            const string receiver = "http://www.onvif.org/ver10/receiver/wsdl";
            var receivers = Post("/onvif/receiver", receiver + "/GetReceivers", "<GetReceivers xmlns=\"" + receiver + "\"/>");
            Assert.Equal(new[] { _server.Channel.Id + "_main" }, Find(receivers, "Token"));
            Assert.StartsWith("rtsp://", Find(receivers, "MediaUri").Single());
        }

        // CreatePullPointSubscription through the event service; PullMessages through the pull point itself, as
        // EventPortService makes it: Mono's WCF runs a Task-returning operation as a synchronous one and writes out the
        // Task, so its answer over HTTP carries no messages.
        [Fact]
        public void PullPointGivesTheChannelsOnvifEvents()
        {
            const string events = "http://www.onvif.org/ver10/events/wsdl";
            var created = Post("/onvif/events", events + "/EventPortType/CreatePullPointSubscriptionRequest",
                "<CreatePullPointSubscription xmlns=\"" + events + "\"><InitialTerminationTime>PT1S</InitialTerminationTime></CreatePullPointSubscription>",
                header: "<a:Action>" + events + "/EventPortType/CreatePullPointSubscriptionRequest</a:Action><a:To>http://127.0.0.1/onvif/events</a:To>");
            var path = System.Text.RegularExpressions.Regex.Match(created, ":80(/onvif/events/[0-9a-f-]{36})</a:Address>").Groups[1].Value;
            // Its manager answers Unsubscribe (an unqualified element under Mono); under Mono, whose operation contexts raise
            // no OperationCompleted, it closes its host at its termination time only (1 s here), and then no longer answers.
            const string unsubscribe = "http://docs.oasis-open.org/wsn/bw-2/SubscriptionManager/UnsubscribeRequest";
            Func<string> unsubscribed = () => Post(path, unsubscribe, "<Unsubscribe/>", header: "<a:Action>" + unsubscribe + "</a:Action><a:To>http://127.0.0.1" + path + "</a:To>");
            Assert.Contains("UnsubscribeResponse", unsubscribed());

            var reader = _server.Services.Resolve<IChannelsConfigReader>();
            var listener = new OnvifEventListener(new H265OnvifServer(reader, _server.Channels, new RTSPServerSettings(), ""), _server.Channels);
            var address = "http://0.0.0.0:80/onvif/events/" + Guid.NewGuid();
            var subscription = new OnvifPullPointSubscription(DateTime.UtcNow.AddMinutes(1), reader, listener);
            subscription.OpenAsync(address, "").Wait();
            var factory = new ChannelFactory<IPullPointSubscription>(OnvifServiceHostFactory.CreateBinding("http", OnvifConstants.Soap12WsAddressing10Version), address);
            try
            {
                using (new OperationContextScope((IContextChannel)factory.CreateChannel()))
                {
                    var pull = (IPullPointSubscription)subscription;
                    Assert.Throws<ArgumentException>(() => pull.PullMessagesAsync(new PullMessagesRequest { MessageLimit = 10 }).GetAwaiter().GetResult());
                    // One pull at a time (the next waits for the service call's end): events are raised until it ends,
                    // as the listener attaches its queue to the channel on its own thread.
                    var pulled = pull.PullMessagesAsync(new PullMessagesRequest { Timeout = "PT10S", MessageLimit = 10 });
                    var receiver = (ServerEventReceiver)_server.Channels.GetRealTimeCameraChannel(_server.Channel.Id).EventReceiver;
                    while (!pulled.Wait(100))
                        receiver.GenerateEvent(CoreEvent.CreateChannelEvent(_server.Channel.Id, new DetectedEvent(), null, EventCategories.None));
                    var answer = pulled.Result;
                    var message = answer.NotificationMessage.First();
                    Assert.Equal("tns1:VideoAnalytics/TestDetected", message.Topic.Any[0].Value);
                    var items = message.Message.GetElementsByTagName("SimpleItem", Schema).Cast<System.Xml.XmlElement>().ToDictionary(e => e.GetAttribute("Name"), e => e.GetAttribute("Value"));
                    Assert.Equal(_server.Channel.Id.ToString(), items["VideoSourceToken"]);
                    Assert.Equal("3", items["Count"]);
                }
            }
            finally
            {
                // Until its host has closed (a request that comes in while it closes finds the connection shut down).
                Func<bool> answers = () => { try { return unsubscribed().Contains("UnsubscribeResponse"); } catch (WebException) { return false; } };
                for (var i = 0; i < 50 && answers(); i++)
                    Thread.Sleep(100);
                ((IAsyncClosable)subscription).CloseAsync().Wait();
                listener.Dispose();
                factory.Abort();
            }
        }

        // 081's ExpiryTimer (an ONVIF subscription's termination timer): moved later, it closes its owner only at the new
        // time, and once. The owner is an IAsyncClosable (internal), answered here through a remoting proxy.
        private sealed class ClosableOwner : System.Runtime.Remoting.Proxies.RealProxy
        {
            public int Closes;
            public ClosableOwner(Type contract) : base(contract) { }
            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
                if (call.MethodName == "CloseAsync")
                    Interlocked.Increment(ref Closes);
                return new System.Runtime.Remoting.Messaging.ReturnMessage(Task.FromResult(0), null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void ARescheduledExpiryTimerClosesItsOwnerOnlyAtTheNewTimeAndOnce()
        {
            var assembly = typeof(ClientServerMgr).Assembly;
            var owner = new ClosableOwner(assembly.GetType("IAsyncClosable", true));
            var timer = (IDisposable)Activator.CreateInstance(assembly.GetType("ExpiryTimer", true),
                owner.GetTransparentProxy(), DateTime.UtcNow.AddMilliseconds(200).Ticks);
            try
            {
                timer.GetType().GetMethod("Reschedule").Invoke(timer, new object[] { DateTime.UtcNow.AddMilliseconds(900).Ticks });
                Thread.Sleep(500);
                Assert.Equal(0, owner.Closes);
                var deadline = DateTime.UtcNow.AddSeconds(60);
                while (owner.Closes == 0 && DateTime.UtcNow < deadline)
                    Thread.Sleep(20);
                Thread.Sleep(300);
                Assert.Equal(1, owner.Closes);
            }
            finally
            {
                timer.Dispose();
            }
        }
    }
}
