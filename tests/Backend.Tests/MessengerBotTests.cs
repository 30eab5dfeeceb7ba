using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.NewArchive;
using Gardalor.MobilePush;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using MessengerBotIntegration.SmartAssistant;
using MessengerBotIntegration.SmartAssistant.RequestProcessors;
using MessengerBotIntegration.SmartAssistant.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Stubs.FaceModule;
using Xunit;

namespace Backend.Tests
{
    // The messenger bot's smart assistant (090): its request processors answer the assistant's requests through a video
    // server's face module REST API (its stand-in on 127.0.0.1).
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
    }
}
