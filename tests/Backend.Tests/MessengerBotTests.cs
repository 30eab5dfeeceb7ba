using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ConfigStorage.StorageProviding;
using Gardalor;
using Gardalor.Analysis.FaceRecognition;
using Gardalor.Archiving;
using Gardalor.Client;
using Gardalor.ClientServer;
using Gardalor.ClientServer.SelfDiagnostics;
using Gardalor.ClientServer.WebSockets;
using Gardalor.CloudIntegration;
using Gardalor.CloudIntegration.DataTransferObjects;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.MessengerBotIntegration;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using Gardalor.MessengerBotIntegration.Responses;
using Gardalor.MessengerBotIntegrationDTO;
using Gardalor.MobilePush;
using Gardalor.NewArchive;
using Gardalor.SelfDiagnostics.Issues;
using MessengerBotIntegration;
using MessengerBotIntegration.SmartAssistant;
using MessengerBotIntegration.SmartAssistant.RequestProcessors;
using MessengerBotIntegration.SmartAssistant.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs.FaceModule;
using Xunit;

namespace Backend.Tests
{
    // The messenger bot plug-in (090, MessengerBotPlugin) loaded by the running server (SingleServerConfigModule): its
    // request router, built by the server's container, answers the bot's "getserverinfo" with this server's info, and
    // the processors the plug-in registers are answered by the running server. Its smart assistant:
    // SmartAssistantService picks the processor of a request by its type, and the processors answer the assistant's
    // requests through a video server's face module REST API (its stand-in on 127.0.0.1). The running server's one
    // self-diagnostics store (078's SelfDiagnostics2) hands the issues it adds to the bot's channel monitor (090's
    // MessengerChannelsMonitor, through its SelfDiagnostics view). The bot service's users: BotUserService over
    // BotServiceClient3 and BotServiceClient2 against a bot service stand-in on 127.0.0.1.
    [Collection("Environment.ExitCode")]
    public class MessengerBotTests
    {
        private sealed class Assistant : ISmartAssistantClient
        {
            public readonly List<ServerResponse> Responses = new List<ServerResponse>();
            public readonly System.Threading.ManualResetEventSlim Started = new System.Threading.ManualResetEventSlim();
            public Task StartAsync() { Started.Set(); return Task.FromResult(0); }
            public Task DisconnectAsync() { return Task.FromResult(0); }
            public Task SendCommandAsync<T>(SmartAssistantMethod method, T data) { return Task.FromResult(0); }
            public Task SendServerResponseAsync(ServerResponse serverResponse) { Responses.Add(serverResponse); return Task.FromResult(0); }
        }

        private sealed class FaceClients : IFaceClientProvider
        {
            public IFacesClient Client;
            public IFacesClient GetFaceClient() { return Client; }
        }

        private static SmartAssistantRequest Request(string type, string password, string parameters)
        {
            return new SmartAssistantRequest { Type = type, RequestId = Guid.NewGuid(), Login = "root", Password = MD5Helper.MD5Hash(password), Parameters = JToken.Parse(parameters) };
        }

        [Fact]
        public void PersonsRequestsAreAnsweredFromTheFaceModule()
        {
            using (var faceModule = new FaceModuleServer("root", "pass", "light"))
            using (var http = new HttpClient())
            {
                var url = "http://127.0.0.1:" + faceModule.Port + "/";
                var id = Guid.NewGuid();
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("root:" + MD5Helper.MD5Hash("pass"))));
                http.PostAsync(url + "api/faces?module=light", new StringContent(new JObject { ["id"] = id, ["first_name"] = "Ann" }.ToString())).Wait();
                var assistant = new Assistant();
                var faces = new FaceClients { Client = new SmartAssistantFaceApiClient(new ServerUrls(url)) };

                var request = Request("getfaces", "pass", "{\"Portion\":10,\"Module\":\"light\"}");
                new GetPersonsRequestProcessor(faces, request, assistant).ProcessRequestAsync().Wait();
                var answer = JsonConvert.DeserializeObject<PayloadWrapper<MessengerBotIntegration.SmartAssistant.Types.RestTypes.FacesPortion>>(assistant.Responses[0].ResponsePayload);
                Assert.Equal(request.RequestId, assistant.Responses[0].RequestId);
                Assert.Equal(HttpStatusCode.OK, answer.Code);
                Assert.Equal(id, Assert.Single(answer.Payload.Faces).Id);

                // A user the module does not know is answered with its code; parameters of another shape with 400.
                new GetPersonsRequestProcessor(faces, Request("getfaces", "wrong", "{\"Portion\":10,\"Module\":\"light\"}"), assistant).ProcessRequestAsync().Wait();
                Assert.Equal(HttpStatusCode.Unauthorized, JsonConvert.DeserializeObject<PayloadWrapper>(assistant.Responses[1].ResponsePayload).Code);
                new GetPersonsRequestProcessor(faces, Request("getfaces", "pass", "{\"Portion\":\"ten\"}"), assistant).ProcessRequestAsync().Wait();
                Assert.Equal(HttpStatusCode.BadRequest, JsonConvert.DeserializeObject<PayloadWrapper>(assistant.Responses[2].ResponsePayload).Code);
            }
        }

        private sealed class Subscriptions : IFrameEventSink
        {
            public readonly Dictionary<PersonSubscriptionKey, Guid> Faces = new Dictionary<PersonSubscriptionKey, Guid>();
            public ISmartAssistantClient Notifier { get; set; }
            public void SubscribeUserNotificationToFace(PersonSubscriptionKey key, Guid faceId) { Faces[key] = faceId; }
        }

        // "notifywhen/facecome": the user is subscribed to the person, and a phone of a known platform is kept in the
        // server's mobile push devices (MobileDeviceStorage) for the asking user; a phone of another platform is not.
        [Fact]
        public void PersonNotificationSubscribesTheUserAndRegistersTheUsersPhone()
        {
            var file = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MobilePush\\PushConfig.xml");
            try
            {
                var assistant = new Assistant();
                var sink = new Subscriptions();
                var devices = new MobileDeviceStorage();
                var person = Guid.NewGuid();
                var user = Guid.NewGuid();
                Func<string, string, SmartAssistantRequest> request = (login, platform) => new SmartAssistantRequest
                {
                    Type = "notifywhen/facecome", RequestId = Guid.NewGuid(), Login = login, Password = MD5Helper.MD5Hash("pass"),
                    Parameters = JToken.Parse("{\"PersonId\":\"" + person + "\",\"SmartAssistantUserId\":\"" + user
                        + "\",\"ModuleName\":\"light\",\"Device\":{\"DeviceId\":\"tok1\",\"Platform\":\"" + platform + "\"}}"),
                };
                new SubscribeOnPersonNotificationRequestProcessor(assistant, request("ann", "iOS"), sink, new MobilePushDeviceProvider(devices)).ProcessRequestAsync().Wait();
                Assert.Same(assistant, sink.Notifier);
                var key = Assert.Single(sink.Faces.Keys);
                Assert.Equal(person, sink.Faces[key]);
                Assert.Equal("light", key.FaceRecognitionModuleName);
                var phone = Assert.Single(devices.Devices);
                Assert.Equal(new object[] { "tok1", "ann", MobilePushOs.Apple }, new object[] { phone.Token, phone.UserName, phone.MobileOs });

                // The same phone signed in by another user is kept for him; a platform with no push is not kept.
                new SubscribeOnPersonNotificationRequestProcessor(assistant, request("bob", "Android"), sink, new MobilePushDeviceProvider(devices)).ProcessRequestAsync().Wait();
                Assert.Equal("bob", Assert.Single(devices.Devices).UserName);
                new SubscribeOnPersonNotificationRequestProcessor(assistant, request("eve", "UWP"), sink, new MobilePushDeviceProvider(devices)).ProcessRequestAsync().Wait();
                Assert.Equal("bob", Assert.Single(devices.Devices).UserName);
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }

        // "connecttosmartassistant" through the server's request manager: a known user's request starts the assistant's
        // connection and is answered 200; unknown credentials are refused.
        [Fact]
        public void ConnectRequestOfAKnownUserStartsTheAssistantsConnection()
        {
            var config = new CommonConfig { SuperUser = "root", SuperPass = MD5Helper.MD5Hash("rootpass") };
            var assistant = new Assistant();
            var services = new ServiceRegistry2();
            services.RegisterInstance<IAuthorizator>(new Authorizator(new CommonConfigHolder(config)));
            services.RegisterInstance<ISmartAssistantClient>(assistant);
            var processors = new ProcessorRegistry();
            processors.Register<ConnectToSmartAssistantRequestProcessor>();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            using (var manager = new ClientServerMgr(processors, services))
            using (var http = new HttpClient())
            {
                manager.Start(url);
                Func<string, HttpStatusCode> connect = password =>
                {
                    var message = new HttpRequestMessage(HttpMethod.Get, url + "connecttosmartassistant");
                    message.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("root:" + MD5Helper.MD5Hash(password))));
                    return http.SendAsync(message).Result.StatusCode;
                };
                Assert.Equal(HttpStatusCode.Unauthorized, connect("guess"));
                Assert.False(assistant.Started.IsSet);
                Assert.Equal(HttpStatusCode.OK, connect("rootpass"));
                Assert.True(assistant.Started.Wait(10000));
            }
        }

        // Another video server's answer to the rough fragments request: in its main archive one stretch, in its database
        // the same and another.
        [RequestProcessorRegInfo(NeedAuth = false, NeedLicense = false)]
        public sealed class OtherServersFragments : SingleObjectRequestProcessor<GetFragmentsRudeRequest, VideoFragment[]>
        {
            protected override VideoFragment[] ProcessAndGetResult(GetFragmentsRudeRequest request)
            {
                Func<int, int, VideoFragment> fragment = (from, to) => new VideoFragment(Guid.NewGuid(),
                    new FrameLink(request.ChannelId, request.QueryTimeUtc.AddMinutes(from)), new FrameLink(request.ChannelId, request.QueryTimeUtc.AddMinutes(to)));
                return request.ArchiveType == ArchiveTypes.Archive ? new[] { fragment(0, 5) }
                    : request.ArchiveType == ArchiveTypes.Database ? new[] { fragment(0, 5), fragment(10, 12) } : new VideoFragment[0];
            }
        }

        private sealed class ThisServer : IVideoServerProvider
        {
            public Guid ServerUid { get; } = Guid.NewGuid();
            public ArchiveReader ArchiveReader => null;
        }

        private sealed class Servers : IServersConfigReader
        {
            public CommonConfig Config = new CommonConfig();
            public ServersConfig GetConfig() { return new ServersConfig(Config); }
        }

        // "getarchivefragments" of a camera another server records: its archive's and database's fragments around the
        // time, asked of that server, each stretch once.
        [Fact]
        public void ArchiveFragmentsOfACameraAreAskedOfItsServerAndMerged()
        {
            var processors = new ProcessorRegistry();
            processors.Register<OtherServersFragments>();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (var other = new ClientServerMgr(processors, new ServiceRegistry2()))
            {
                other.Start("http://127.0.0.1:" + port + "/");
                var servers = new Servers();
                var camera = Guid.NewGuid();
                var server = new SecServer { Id = Guid.NewGuid(), ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = port } };
                servers.Config.AddServer(server);
                servers.Config.ChannelsBindings[camera] = new ChannelBindings { ServerId = server.Id };
                var time = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
                var assistant = new Assistant();
                var request = Request("getarchivefragments", "pass", "{\"requestedDateTimeUtc\":\"2026-12-01T10:00:00Z\",\"cameraId\":\"" + camera + "\"}");

                new GetArchiveFragmentsRequestProcessor(assistant, request, new ThisServer(), servers).ProcessRequestAsync().Wait();
                var answer = JsonConvert.DeserializeObject<PayloadWrapper<List<MessengerBotIntegration.SmartAssistant.Types.RestTypes.ArchiveFragment>>>(assistant.Responses[0].ResponsePayload);
                Assert.Equal(HttpStatusCode.OK, answer.Code);
                Assert.Equal(new[] { time, time.AddMinutes(10) }, answer.Payload.Select(f => f.FromTimeUtc.ToUniversalTime()).OrderBy(t => t));
            }
        }

        // The assistant's diagnostics request as the running server answers it (ServerDiagnosticInfoRequestProcessor with
        // the server's services): its id, its info (ServerInfoFiller's) and its channels.
        [Fact]
        public void ServerDiagnosticInfoIsAnsweredByTheRunningServer()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Processors.Register<ServerDiagnosticInfoRequestProcessor>();
            run.Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var reader = run.Services.Resolve<ISingleServerConfigReader>();
                var request = new ServerDiagnosticInfoRequest(new ServerUrls("http://127.0.0.1:" + reader.GetServerPort() + "/"));
                var client = new ClientConnection(new IPEndPoint(IPAddress.Loopback, 50127), 0, Guid.NewGuid(), ClientType.Desktop, Guid.Empty);
                var processor = run.Services.Resolve<IRequestProcessorLocator>().ProcessRequest(request, new RequestParameters(client, null, null, null, null, AuthInfo.GetDefault(), null));
                var answer = (ServerInfoResponse)processor.Process(request).Cast<object>().Single();
                Assert.Equal(reader.TryGetServerId(), answer.ServerId);
                Assert.Equal(answer.ServerId, answer.ServerInfo.ServerId);
                Assert.Equal(reader.TryGetSingleServerConfig().Config.ChannelsConfig.SecChannels.Count(c => !c.IsDisabled), answer.ChannelsInfo.TotalChannelsCount);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        private sealed class Connection : Gardalor.ClientServer.WebSockets.ConnectionController
        {
            public readonly Guid Id = Guid.NewGuid();
            public Guid GetClientId() { return Id; }
            public AuthInfo GetAuthInfo() { return null; }
            public Task SendResponseAsync(Gardalor.ClientServer.WebSockets.CommandResponse response) { return Task.FromResult(0); }
            public Task CloseConnectionAsync(System.Net.WebSockets.WebSocketCloseStatus closeStatus, string statusDescription) { return Task.FromResult(0); }
        }

        // A web-socket connection's messenger command, made by the server's command factory from the registered
        // processors, keeps the assistant's connection going (KeepAliveManager) for the connection.
        [Fact]
        public void MessengerWebSocketCommandStartsTheAssistantsConnection()
        {
            var assistant = new Assistant();
            var services = new ServiceRegistry2();
            services.RegisterInstance<ISmartAssistantClient>(assistant);
            services.Register<IChannelSubscriptionService, KeepAliveManager>();
            var processors = new ProcessorRegistry();
            processors.Register<WebSocketCommandHandler>();
            var command = new Gardalor.ClientServer.WebSockets.CommandProcessorsFactory(processors, services)
                .CreateCommandProcessor(Gardalor.ClientServer.WebSockets.CommandType.MessengerRequest, new Connection());
            command.Initialize();
            Assert.True(command.ProcessCommandAsync("{}").Wait(10000));
            Assert.True(assistant.Started.IsSet);
            Assert.True(command.ReleaseAsync().Wait(10000));
        }

        // The storage's full configuration: here this server's own (a clean machine's server keeps no storage).
        private sealed class OwnConfig : IMultiServerConfigProvider
        {
            private readonly ISingleServerConfigReader _reader;
            public OwnConfig(ISingleServerConfigReader reader) { _reader = reader; }
            public event System.Action ConfigChanged { add { } remove { } }
            public CommonConfig GetFullConfig() { return _reader.TryGetSingleServerConfig().Config; }
            public System.Guid GetDeviceId() { return _reader.TryGetServerId(); }
            public void Refresh() { }
        }

        // The bot's real-time events: started against the running server, the subscriber takes the full configuration,
        // opens an info channel to each of its servers on this server's own port and
        // subscribes the channels with face analytics; stopped, it lets go of them.
        [Fact]
        public void ChannelEventSubscriberOpensTheServersInfoChannels()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var reader = run.Services.Resolve<ISingleServerConfigReader>();
                var provider = new OwnConfig(reader);
                var subscriber = new ChannelEventSubscriber(reader, provider);

                var before = InfoChannel.GetAllInfoChannels().ToList();
                subscriber.Start();
                var full = provider.GetFullConfig();
                Assert.NotNull(full);
                Assert.NotEmpty(full.Servers);
                // One new info channel a server of the configuration.
                Assert.Equal(full.Servers.Count(), InfoChannel.GetAllInfoChannels().Count(c => !before.Contains(c)));
                subscriber.Stop();
            }
            finally
            {
                InfoChannel.StopAllInfoChannels();
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // An assistant that keeps the responses it is sent under a lock.
        private sealed class LockingAssistant : ISmartAssistantClient
        {
            public readonly List<ServerResponse> Responses = new List<ServerResponse>();
            public Task StartAsync() { return Task.FromResult(0); }
            public Task DisconnectAsync() { return Task.FromResult(0); }
            public Task SendCommandAsync<T>(SmartAssistantMethod method, T data) { return Task.FromResult(0); }
            public Task SendServerResponseAsync(ServerResponse serverResponse) { lock (Responses) Responses.Add(serverResponse); return Task.FromResult(0); }
        }

        private sealed class FullConfig : IMultiServerConfigProvider
        {
            public event Action ConfigChanged { add { } remove { } }
            public CommonConfig GetFullConfig() { return new CommonConfig(); }
            public Guid GetDeviceId() { return Guid.Empty; }
            public void Refresh() { }
        }

        // "showwhen/faceseen" (any case): the person search over a system without face channels answers OK with no
        // sightings, without asking any server.
        [Fact]
        public void ShowWhenPersonSeenIsRoutedAndAnsweredWithNoSightings()
        {
            var service = new SmartAssistantService(new FullConfig(), null, null, null, null, null, null, null, null, null, null);
            var assistant = new LockingAssistant();
            var request = new SmartAssistantRequest
            {
                Type = "ShowWhen/FaceSeen", RequestId = Guid.NewGuid(), Login = "root", Password = MD5Helper.MD5Hash("pass"),
                Parameters = JToken.Parse("{\"PersonId\":\"" + Guid.NewGuid() + "\",\"StartTimeUtc\":\"2026-01-01T00:00:00Z\",\"FinishTimeUtc\":\"2026-01-02T00:00:00Z\",\"MaxEntryCount\":5,\"SearchLastAppearance\":false}")
            };

            var processor = service.HandleSmartAssistantRequest(request, assistant);
            Assert.True(processor.ProcessRequestAsync().Wait(30000));

            var response = Assert.Single(assistant.Responses);
            Assert.Equal(request.RequestId, response.RequestId);
            var answer = JsonConvert.DeserializeObject<PayloadWrapper<List<PersonSearchResult>>>(response.ResponsePayload);
            Assert.Equal(HttpStatusCode.OK, answer.Code);
            Assert.Empty(answer.Payload);
            Assert.Throws<ArgumentOutOfRangeException>(() => service.HandleSmartAssistantRequest(new SmartAssistantRequest { Type = "nosuchrequest" }, assistant));
        }

        private sealed class Connector : IMessengerBotConnector
        {
            public readonly List<ServerInfoResponse> Sent = new List<ServerInfoResponse>();
            public bool IsConnected { get { return true; } }
            public event Action IsConnectedChanged { add { } remove { } }
            public Task ConnectAsync() { return Task.FromResult(0); }
            public Task DisconnectAsync() { return Task.FromResult(0); }
            public Task SendFrameAsync(FrameWithSystemToken frame) { return Task.FromResult(0); }
            public Task SendServerInfoAsync(ServerInfoResponse serverSystemDesc) { lock (Sent) Sent.Add(serverSystemDesc); return Task.FromResult(0); }
            public Task<bool> TrySendConfigAsync(CommonConfig configWithSystemToken) { return Task.FromResult(true); }
            public Task SendNotificationAsync(Notification notification) { return Task.FromResult(0); }
            public Task SendMonitoringEventAsync(SystemMonitoringEvent systemMonitoringEvent) { return Task.FromResult(0); }
            public Task RemoveChannelAsync(Guid channelId) { return Task.FromResult(0); }
        }

        [Fact]
        public void RunningServerRoutesBotServerInfoRequest()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var router = Assert.IsType<MessengerRequestRouter>(run.Services.Resolve<IBotConnectionFactory>());
                var connector = new Connector();
                var request = new MessengerRequest { Type = RequestTypes.ServerInfoRequestType, RequestId = Guid.NewGuid() };

                var handler = router.OpenConnection("GetServerInfo", connector);
                Assert.True(handler.SendMessengerRequestAsync(request).Wait(30000));

                var response = Assert.Single(connector.Sent);
                Assert.Equal(request.RequestId, response.RequestId);
                Assert.Equal(run.Services.Resolve<ISingleServerConfigReader>().TryGetServerId(), response.ServerId);
                Assert.NotNull(response.ServerInfo);
                Assert.Throws<ArgumentOutOfRangeException>(() => router.OpenConnection("nosuchrequest", connector));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        private sealed class ConfigReader : ISingleServerConfigReader
        {
            public CommonConfig Config;
            public Guid ServerId;
            public SingleServerConfig TryGetSingleServerConfig() { return new SingleServerConfig(Config); }
            public Guid TryGetServerId() { return ServerId; }
        }

        private static byte[] Jpeg(int width, int height)
        {
            using (var frame = new Bitmap(width, height))
            using (var stream = new MemoryStream())
            {
                frame.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        // The bot's face photo: one archive frame at the best shot from this server's own "mobile" request (its port
        // from the server's entry in the configuration), the reply's text header cut off; a first frame of the
        // 240x180 preview size on a channel is asked for once more, later ones on that channel are not.
        [Fact]
        public void FrameSnapshotServiceAsksThisServerForTheFrameAndRetriesAPreviewOnce()
        {
            var replies = new Queue<byte[]>(new[] { Jpeg(240, 180), Jpeg(320, 240), Jpeg(240, 180) });
            var requests = new List<string>();
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var serving = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = listener.AcceptTcpClient())
                        using (var stream = client.GetStream())
                        {
                            var reader = new StreamReader(stream, Encoding.ASCII);
                            var head = new StringBuilder();
                            string line;
                            while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                                head.AppendLine(line);
                            lock (requests) requests.Add(head.ToString());
                            byte[] jpeg;
                            lock (replies) jpeg = replies.Dequeue();
                            var body = new MemoryStream();
                            var header = Encoding.ASCII.GetBytes("Content-Type: image/jpeg\r\nContent-Length: " + jpeg.Length + "\r\n\r\n");
                            body.Write(header, 0, header.Length);
                            body.Write(jpeg, 0, jpeg.Length);
                            var response = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                            stream.Write(response, 0, response.Length);
                            body.WriteTo(stream);
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true };
            serving.Start();
            try
            {
                var server = new SecServer { Id = Guid.NewGuid() };
                server.ServerNetworkInfo.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                var config = new CommonConfig();
                config.AddServer(server);
                var service = new FrameSnapshotService(new DaemonService(new ConfigReader { Config = config, ServerId = server.Id }));
                var channelId = Guid.NewGuid();
                var bestShot = new DateTime(2021, 3, 5, 14, 7, 9, 123);

                var auth = AuthInfo.CreateFromStrings("root", "pass");
                var first = service.GetPhotoAsync(auth, channelId, bestShot);
                Assert.True(first.Wait(TimeSpan.FromSeconds(20)));
                using (var frame = new Bitmap(new MemoryStream(first.Result)))
                    Assert.Equal(320, frame.Width);
                var second = service.GetPhotoAsync(auth, channelId, bestShot);
                Assert.True(second.Wait(TimeSpan.FromSeconds(20)));
                using (var frame = new Bitmap(new MemoryStream(second.Result)))
                    Assert.Equal(240, frame.Width);
                lock (requests)
                {
                    Assert.Equal(3, requests.Count);
                    Assert.Contains("GET /mobile?oneframeonly=true&channelid=" + channelId, requests[0]);
                    Assert.Contains("mode=archive&starttime=05.03.2021%2014:07:09.123", requests[0]);
                    Assert.Contains("Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("root:pass")), requests[0]);
                }
            }
            finally
            {
                listener.Stop();
            }
        }

        // A bot link whose connection the test sets; it keeps the monitoring events it is sent.
        private sealed class MonitoringEventsConnector : IMessengerBotConnector
        {
            public readonly List<SystemMonitoringEvent> Events = new List<SystemMonitoringEvent>();
            public bool IsConnected { get; set; }
            public event Action IsConnectedChanged;
            public Task ConnectAsync() { return Task.FromResult(0); }
            public Task DisconnectAsync() { return Task.FromResult(0); }
            public Task SendFrameAsync(FrameWithSystemToken frame) { return Task.FromResult(0); }
            public Task SendServerInfoAsync(ServerInfoResponse serverSystemDesc) { return Task.FromResult(0); }
            public Task<bool> TrySendConfigAsync(CommonConfig config) { return Task.FromResult(true); }
            public Task SendNotificationAsync(Notification notification) { return Task.FromResult(0); }
            public Task SendMonitoringEventAsync(SystemMonitoringEvent systemMonitoringEvent) { Events.Add(systemMonitoringEvent); return Task.FromResult(0); }
            public Task RemoveChannelAsync(Guid channelId) { return Task.FromResult(0); }
        }

        // The bot's outage events: opened, the monitor posts a connection lost issue of the self-diagnostics as an
        // outage of its source with the system's token (read at Open); other issues, a disconnected bot or a closed
        // monitor post nothing.
        [Fact]
        public void MessengerChannelsMonitorPostsConnectionLostIssuesAsOutages()
        {
            var config = new CommonConfig();
            config.BotServiceSettings.SystemToken = Guid.NewGuid();
            var connector = new MonitoringEventsConnector { IsConnected = true };
            var diagnostics = new SelfDiagnostics(new SelfDiagnostics2());
            var monitor = new MessengerChannelsMonitor(connector, diagnostics, new ConfigReader { Config = config });
            var source = Guid.NewGuid();

            diagnostics.AddIssue(new Issue(IssueCode.ConnectionLost, source, "camera 1"));
            monitor.Open();
            diagnostics.AddIssue(new Issue(IssueCode.UnableToAuthenticate, source, "camera 1"));
            diagnostics.AddIssue(new Issue(IssueCode.ConnectionLost, source, "camera 1"));
            connector.IsConnected = false;
            diagnostics.AddIssue(new Issue(IssueCode.ConnectionLost, source, "camera 1"));
            connector.IsConnected = true;
            monitor.Close();
            diagnostics.AddIssue(new Issue(IssueCode.ConnectionLost, source, "camera 1"));

            var posted = Assert.Single(connector.Events);
            Assert.Equal(source, posted.EventSourceId);
            Assert.Equal("camera 1", posted.EventSourceName);
            Assert.Equal(SystemMonitoringEventTypes.Outage, posted.EventType);
            Assert.Equal(config.BotServiceSettings.SystemToken, posted.SystemToken);
        }

        private static BotLinkConnector Bot;

        // The running server's link to the bot service: connects and disconnects when asked, keeps the monitoring
        // events it is sent.
        private sealed class BotLinkConnector : IMessengerBotConnector
        {
            public readonly List<SystemMonitoringEvent> Events = new List<SystemMonitoringEvent>();
            public bool IsConnected { get; set; }
            public event Action IsConnectedChanged;
            public Task ConnectAsync() { IsConnected = true; return Task.FromResult(0); }
            public Task DisconnectAsync() { IsConnected = false; return Task.FromResult(0); }
            public Task SendFrameAsync(FrameWithSystemToken frame) { return Task.FromResult(0); }
            public Task SendServerInfoAsync(ServerInfoResponse serverSystemDesc) { return Task.FromResult(0); }
            public Task<bool> TrySendConfigAsync(CommonConfig config) { return Task.FromResult(true); }
            public Task SendNotificationAsync(Notification notification) { return Task.FromResult(0); }
            public Task SendMonitoringEventAsync(SystemMonitoringEvent systemMonitoringEvent) { lock (Events) Events.Add(systemMonitoringEvent); return Task.FromResult(0); }
            public Task RemoveChannelAsync(Guid channelId) { return Task.FromResult(0); }
        }

        // The running server's modules, the bot's connector standing in for the bot service's link.
        private sealed class RootModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<SingleServerConfigModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<IMessengerBotConnector>(Bot);
            }
        }

        // Connected, the bot's monitor is handed the problem a "simulateproblem" request raises in the server's store
        // (named by its target; not a lost connection, so nothing is posted), and a lost connection the store adds is
        // posted to the bot as an outage of its camera.
        [Fact]
        public void IssuesOfTheServersStoreReachTheBotsMonitor()
        {
            Bot = new BotLinkConnector();
            var run = CameraServiceFactory.RunService<RootModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.SuperUser = "root";
                config.SuperPass = MD5Helper.MD5Hash("rootpass");
                Assert.True(run.Services.Resolve<IMessengerConfigChangeListener>().ConnectAsync().Wait(10000));
                var handed = new List<Issue>();
                run.Services.Resolve<SelfDiagnostics>().OnIssueAdd(issue => { lock (handed) handed.Add(issue); });

                var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/command?type=simulateproblem&problem=archive");
                request.Timeout = 30000;
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("root:" + MD5Helper.MD5Hash("rootpass")));
                using (var answer = (HttpWebResponse)request.GetResponse())
                    Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                var simulated = Assert.Single(handed);
                Assert.Equal(IssueCode.Archive, simulated.GetCode());
                Assert.Equal("HttpApi", simulated.GetSourceName());
                Assert.Empty(Bot.Events);

                var camera = Guid.NewGuid();
                ((ISelfDiagnosticsEditor)run.Services.Resolve<ISelfDiagnostics>()).AddIssue(new IssueState(IssueCode.ConnectionLost) { CameraId = camera, Target = "camera 1" });
                var posted = Assert.Single(Bot.Events);
                Assert.Equal(camera, posted.EventSourceId);
                Assert.Equal("camera 1", posted.EventSourceName);
                Assert.Equal(SystemMonitoringEventTypes.Outage, posted.EventType);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // A bot link that records its calls (connect, disconnect, a channel removed) and the configuration it is sent.
        private sealed class RecordingConnector : IMessengerBotConnector
        {
            public readonly List<string> Calls = new List<string>();
            public readonly TaskCompletionSource<CommonConfig> Sent = new TaskCompletionSource<CommonConfig>();
            public bool IsConnected { get; private set; }
            public event Action IsConnectedChanged;
            public Task ConnectAsync() { Calls.Add("connect"); IsConnected = true; return Task.FromResult(0); }
            public Task DisconnectAsync() { Calls.Add("disconnect"); IsConnected = false; return Task.FromResult(0); }
            public Task SendFrameAsync(FrameWithSystemToken frame) { return Task.FromResult(0); }
            public Task SendServerInfoAsync(ServerInfoResponse serverSystemDesc) { return Task.FromResult(0); }
            public Task<bool> TrySendConfigAsync(CommonConfig config) { Sent.TrySetResult(config); return Task.FromResult(true); }
            public Task SendNotificationAsync(Notification notification) { return Task.FromResult(0); }
            public Task SendMonitoringEventAsync(SystemMonitoringEvent systemMonitoringEvent) { return Task.FromResult(0); }
            public Task RemoveChannelAsync(Guid channelId) { Calls.Add("remove " + channelId); return Task.FromResult(0); }
        }

        private sealed class Monitor : ISessionControl
        {
            public readonly List<string> Calls = new List<string>();
            public void Open() { Calls.Add("open"); }
            public void Close() { Calls.Add("close"); }
        }

        // The bot service follows the settings of the running server: enabled, it connects, opens the channels'
        // monitoring and asks this server over Http for its storage id (only the storage's own server pushes the
        // configuration); a new token removes the old token's channel; disabled, it disconnects.
        [Fact]
        public void MessengerBotServiceFollowsTheBotServiceSettings()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var reader = run.Services.Resolve<ISingleServerConfigReader>();
                // The store this server is attached to stands elsewhere (a clean machine has none saved yet).
                var common = reader.TryGetSingleServerConfig().Config;
                var superUser = AuthInfo.CreateFromStrings(common.SuperUser, common.SuperPass);
                run.Services.Resolve<IConfigServiceHost>().StorageService.SaveStorageInfo(superUser, new StorageInfo(superUser, new ServerLocation("http://127.0.0.1:9000", null), Guid.NewGuid()));
                var connector = new RecordingConnector();
                var monitor = new Monitor();
                var service = new MessengerBotService(monitor, connector, reader);
                var first = Guid.NewGuid();
                var second = Guid.NewGuid();
                var account = new AccountCredential();

                Assert.True(service.NotifyConfigChangedAsync(new CommonConfig { BotServiceSettings = new BotServiceSettings { SystemToken = first, CompanyAccount = account } }).Wait(TimeSpan.FromSeconds(60)));
                Assert.Equal(new[] { "connect" }, connector.Calls);
                Assert.Equal(new[] { "open" }, monitor.Calls);
                Assert.True(service.IsBotServiceConnected);
                // This server's id is not the id of the storage it keeps (StorageInfo.StorageId), so it pushes no configuration.
                Assert.False(connector.Sent.Task.IsCompleted);

                Assert.True(service.NotifyConfigChangedAsync(new CommonConfig { BotServiceSettings = new BotServiceSettings { SystemToken = second, CompanyAccount = account } }).Wait(TimeSpan.FromSeconds(60)));
                Assert.Equal(new[] { "connect", "remove " + first, "disconnect", "connect" }, connector.Calls);

                Assert.True(service.NotifyConfigChangedAsync(new CommonConfig { BotServiceSettings = new BotServiceSettings { SystemToken = second, IsBotServiceIntegrationDisabled = true } }).Wait(TimeSpan.FromSeconds(60)));
                Assert.Equal("disconnect", connector.Calls[connector.Calls.Count - 1]);
                Assert.Equal(new[] { "open", "close", "open", "close" }, monitor.Calls);
                Assert.False(service.IsBotServiceConnected);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // Disabled and then enabled again with the same token and account, the bot service connects again.
        [Fact]
        public void MessengerBotServiceConnectsAgainWhenItIsEnabledAgain()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var reader = run.Services.Resolve<ISingleServerConfigReader>();
                var common = reader.TryGetSingleServerConfig().Config;
                var superUser = AuthInfo.CreateFromStrings(common.SuperUser, common.SuperPass);
                run.Services.Resolve<IConfigServiceHost>().StorageService.SaveStorageInfo(superUser, new StorageInfo(superUser, new ServerLocation("http://127.0.0.1:9000", null), Guid.NewGuid()));
                var connector = new RecordingConnector();
                var service = new MessengerBotService(new Monitor(), connector, reader);
                var token = Guid.NewGuid();
                var account = new AccountCredential();

                Assert.True(service.NotifyConfigChangedAsync(new CommonConfig { BotServiceSettings = new BotServiceSettings { SystemToken = token, CompanyAccount = account } }).Wait(TimeSpan.FromSeconds(60)));
                Assert.True(service.NotifyConfigChangedAsync(new CommonConfig { BotServiceSettings = new BotServiceSettings { SystemToken = token, CompanyAccount = account, IsBotServiceIntegrationDisabled = true } }).Wait(TimeSpan.FromSeconds(60)));
                Assert.False(service.IsBotServiceConnected);
                Assert.True(service.NotifyConfigChangedAsync(new CommonConfig { BotServiceSettings = new BotServiceSettings { SystemToken = token, CompanyAccount = account } }).Wait(TimeSpan.FromSeconds(60)));
                Assert.Equal(new[] { "connect", "disconnect", "connect" }, connector.Calls);
                Assert.True(service.IsBotServiceConnected);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        private sealed class Frames : IFaceImagePreparingService
        {
            public byte[] Frame;
            public Task<byte[]> GetPhotoAsync(AuthInfo authInfo, Guid channelId, DateTime bestShotTime) { return Task.FromResult(Frame); }
        }

        // The face photo of a face event: the frame at the best shot with the face's place (fractions of the frame)
        // marked, as JPEG; an empty frame gives no photo.
        [Fact]
        public void FaceImageServiceMarksTheFaceOnTheFrame()
        {
            byte[] jpeg;
            using (var frame = new Bitmap(200, 100))
            using (var stream = new MemoryStream())
            {
                using (var graphics = Graphics.FromImage(frame))
                    graphics.Clear(Color.White);
                frame.Save(stream, ImageFormat.Jpeg);
                jpeg = stream.ToArray();
            }
            var frames = new Frames { Frame = jpeg };
            var service = new FaceImageService(frames);
            var photo = service.GetFacePhotoAsync(AuthInfo.GetDefault(), new FaceDetectedNotifyEventAttachments(Guid.NewGuid(), 0.25, 0.5, 0.5, 0.25, 0.9), Guid.NewGuid(), DateTime.Now).Result;
            using (var marked = new Bitmap(new MemoryStream(photo)))
            {
                Assert.Equal(200, marked.Width);
                var edge = marked.GetPixel(100, 50);
                Assert.True(edge.R - edge.G > 50, edge.ToString());
                Assert.True(marked.GetPixel(20, 20).G > 200, marked.GetPixel(20, 20).ToString());
            }

            frames.Frame = new byte[0];
            Assert.Null(service.GetFacePhotoAsync(AuthInfo.GetDefault(), new FaceDetectedNotifyEventAttachments(Guid.NewGuid(), 0.25, 0.5, 0.5, 0.25, 0.9), Guid.NewGuid(), DateTime.Now).Result);
        }

        private sealed class CommonConfigReader : ICommonConfigReader
        {
            public readonly CommonConfig Config = new CommonConfig();

            public CommonConfig GetCommonConfig() { return Config; }
        }

        [Fact]
        public void BotUsersAreReadWithTheAccountAndShownOnlyForExistingGroups()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var group = new UserGroup();
            var reader = new CommonConfigReader();
            reader.Config.AddUserGroup(group);
            var systemToken = Guid.NewGuid();
            reader.Config.BotServiceSettings = new BotServiceSettings
            {
                SystemToken = systemToken,
                CompanyAccount = new AccountCredential { UserName = "company", PasswordHash = "hash" }
            };
            var requests = new List<string>();
            string authorization = null;
            var bot = new HttpListener();
            bot.Prefixes.Add(url);
            bot.Start();
            var serving = Task.Run(() =>
            {
                for (var i = 0; i < 2; i++)
                {
                    var context = bot.GetContext();
                    requests.Add(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath);
                    authorization = context.Request.Headers["Authorization"];
                    var body = Encoding.UTF8.GetBytes(context.Request.HttpMethod == "GET"
                        ? "[{\"Token\":\"" + Guid.NewGuid() + "\",\"Email\":\"a@mail\",\"GroupToken\":\"" + group.Id + "\"}," +
                          "{\"Token\":\"" + Guid.NewGuid() + "\",\"Email\":\"b@mail\",\"GroupToken\":\"" + Guid.NewGuid() + "\"}]"
                        : "");
                    // A user that is registered already: the service answers Conflict.
                    context.Response.StatusCode = context.Request.HttpMethod == "GET" ? 200 : 409;
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            var botUrl = new MessengerBotService2();
            botUrl.SetBotUrl(url);
            var users = new BotUserService(new BotServiceClient3(botUrl, new BotServiceClient2(reader, new ProxyFactory()), new StatusCodeMapper()), reader);
            try
            {
                var answer = users.GetBotUsersAsync().Result;
                Assert.Equal(ResultStatus.Success, answer.GetResultStatus());
                Assert.Equal("a@mail", Assert.Single(answer.Data).Email);
                Assert.Equal("b@mail", users.GetBotUserAsync("b@mail").Result.Data.Email);

                var registered = users.RegisterUserAsync(new BotUser { Token = Guid.NewGuid(), Email = "c@mail", GroupToken = group.Id }).Result;
                Assert.Equal(ResultStatus.Conflict, registered.GetResultStatus());
                Assert.Single(users.GetCachedBotUsers());
                Assert.True(serving.Wait(10000));
                Assert.Equal(new[] { "GET /api/v2/systems/" + systemToken + "/users", "POST /api/v1/systems/" + systemToken + "/users" }, requests);
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("company:hash")), authorization);
            }
            finally
            {
                bot.Close();
            }

            // A service that does not answer: ConnectionError, and the list read before stays.
            Assert.Equal(ResultStatus.ConnectionError, users.RefreshUsersAsync().Result.GetResultStatus());
            Assert.Single(users.GetCachedBotUsers());
            users.ClearCache();
            Assert.Equal(ResultStatus.ConnectionError, users.GetBotUsersAsync().Result.GetResultStatus());
            Assert.Empty(users.GetCachedBotUsers());
        }

        // A bot service that sends its users' list in chunks, without a content length.
        [Fact]
        public void BotUsersAreReadFromAReplyWithoutAContentLength()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var group = new UserGroup();
            var reader = new CommonConfigReader();
            reader.Config.AddUserGroup(group);
            reader.Config.BotServiceSettings = new BotServiceSettings { SystemToken = Guid.NewGuid(), CompanyAccount = new AccountCredential() };
            var bot = new HttpListener();
            bot.Prefixes.Add(url);
            bot.Start();
            var serving = Task.Run(() =>
            {
                var context = bot.GetContext();
                var body = Encoding.UTF8.GetBytes("[{\"Token\":\"" + Guid.NewGuid() + "\",\"Email\":\"a@mail\",\"GroupToken\":\"" + group.Id + "\"}]");
                context.Response.SendChunked = true;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            var botUrl = new MessengerBotService2();
            botUrl.SetBotUrl(url);
            var users = new BotUserService(new BotServiceClient3(botUrl, new BotServiceClient2(reader, new ProxyFactory()), new StatusCodeMapper()), reader);
            try
            {
                var answer = users.GetBotUsersAsync().Result;
                Assert.Equal(ResultStatus.Success, answer.GetResultStatus());
                Assert.Equal("a@mail", Assert.Single(answer.Data).Email);
                Assert.True(serving.Wait(10000));
            }
            finally
            {
                bot.Close();
            }
        }

        private sealed class OwnServer : ISingleServerConfigReader
        {
            public readonly Guid ServerId = Guid.NewGuid();
            public readonly CommonConfig Config = new CommonConfig();

            public SingleServerConfig TryGetSingleServerConfig() => new SingleServerConfig(Config);
            public Guid TryGetServerId() => ServerId;
        }

        // The bot's hub client (MessengerBotService3) opens its hub at the bot service's address with this server's id,
        // the system token and the company account; a service that refuses the hub fails the connect.
        [Fact]
        public void BotHubIsOpenedWithTheServerIdSystemTokenAndAccount()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var server = new OwnServer();
            server.Config.BotServiceSettings = new BotServiceSettings
            {
                SystemToken = Guid.NewGuid(),
                CompanyAccount = new AccountCredential { UserName = "company", PasswordHash = "hash" }
            };
            HttpListenerRequest negotiate = null;
            var bot = new HttpListener();
            bot.Prefixes.Add(url);
            bot.Start();
            var serving = Task.Run(() =>
            {
                var context = bot.GetContext();
                negotiate = context.Request;
                context.Response.StatusCode = 500;
                context.Response.Close();
            });
            var botUrl = new MessengerBotService2();
            botUrl.SetBotUrl(url);
            var hub = new MessengerBotService3(server, botUrl, new ProxyFactory(), null);
            try
            {
                var connect = hub.ConnectAsync();
                Assert.True(serving.Wait(10000));
                Assert.ThrowsAny<Exception>(() => connect.Wait(10000));
                Assert.False(hub.IsConnected);
                Assert.Equal("/signalr/negotiate", negotiate.Url.AbsolutePath);
                Assert.Equal(server.ServerId.ToString(), negotiate.QueryString["ServerId"]);
                Assert.Equal(server.Config.BotServiceSettings.SystemToken.ToString(), negotiate.QueryString["SystemToken"]);
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("company:hash")), negotiate.Headers["Authorization"]);
            }
            finally
            {
                hub.DisconnectAsync().Wait(10000);
                bot.Close();
            }
        }

        private static ServiceRun Start()
        {
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            return run;
        }

        private static string Url(ServiceRun run)
        {
            return "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";
        }

        // "connecttosmartassistant": unknown credentials are refused; the super user's request is answered 200 and starts
        // the assistant's hub connection, which asks the assistant's address (pointed at this machine) to negotiate.
        [Fact]
        public void ConnectRequestStartsTheAssistantsConnection()
        {
            var hub = new TcpListener(IPAddress.Loopback, 0);
            hub.Start();
            var assistantParams = DebugParams.Instance.DebugSmartAssistantParams;
            var kept = assistantParams.WebServiceAddress;
            assistantParams.WebServiceAddress = "http://127.0.0.1:" + ((IPEndPoint)hub.LocalEndpoint).Port + "/";
            var run = Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.SuperUser = "root";
                config.SuperPass = MD5Helper.MD5Hash("rootpass");
                Func<string, HttpStatusCode> connect = password =>
                {
                    var request = (HttpWebRequest)WebRequest.Create(Url(run) + "connecttosmartassistant");
                    request.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("root:" + MD5Helper.MD5Hash(password)));
                    request.Timeout = 10000;
                    try
                    {
                        using (var answer = (HttpWebResponse)request.GetResponse())
                            return answer.StatusCode;
                    }
                    catch (WebException e) when (e.Response != null)
                    {
                        return ((HttpWebResponse)e.Response).StatusCode;
                    }
                };
                Assert.Equal(HttpStatusCode.Unauthorized, connect("guess"));
                var asked = new TaskCompletionSource<string>();
                new Thread(() =>
                {
                    try
                    {
                        using (var client = hub.AcceptTcpClient())
                        {
                            client.ReceiveTimeout = 10000;
                            var buffer = new byte[1024];
                            var read = client.GetStream().Read(buffer, 0, buffer.Length);
                            var answer = Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                            client.GetStream().Write(answer, 0, answer.Length);
                            asked.TrySetResult(Encoding.ASCII.GetString(buffer, 0, read));
                        }
                    }
                    catch (Exception e)
                    {
                        asked.TrySetException(e);
                    }
                }) { IsBackground = true }.Start();
                Assert.Equal(HttpStatusCode.OK, connect("rootpass"));
                Assert.True(asked.Task.Wait(20000));
                Assert.Contains("negotiate", asked.Task.Result);
            }
            finally
            {
                assistantParams.WebServiceAddress = kept;
                hub.Stop();
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // The assistant's diagnostics request as another server sends it (ServerExecutor, as SystemDiagnocticInfoRequestProcessor
        // does), answered by the running server with its id and info.
        [Fact]
        public void ServerDiagnosticInfoRequestIsAnsweredByTheRunningServer()
        {
            var run = Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var request = new ServerDiagnosticInfoRequest(new ServerUrls(Url(run))) { TimeoutMs = 10000 };
                var answer = Assert.IsType<ServerInfoResponse>(ServerExecutor.Execute(request));
                Assert.Equal(run.Services.Resolve<ISingleServerConfigReader>().TryGetServerId(), answer.ServerId);
                Assert.NotNull(answer.ServerInfo);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }


        // A web-socket client's messenger command: the running server's command factory makes its processor.
        [Fact]
        public void MessengerWebSocketCommandHasItsProcessorInTheRunningServer()
        {
            var run = Start();
            try
            {
                ServerRuns.WaitForStart(run);
                var command = run.Services.Resolve<ICommandProcessorsFactory>().CreateCommandProcessor(CommandType.MessengerRequest, new Connection());
                Assert.IsType<WebSocketCommandHandler>(command);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
