using System;
using System.Net;
using System.Text;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Part core9: the requests it made answered, each through the running server's modules (ConnectionModule,
    // ConfigStorageModule and the raw "command" request's RequestProcessorLocator).
    [Collection("Environment.ExitCode")]
    public class Core9Tests
    {
        private static CommonConfig Config;
        private static IVideoServerBehaviour Channels;

        private sealed class OneChannel : IVideoServerBehaviour
        {
            public RealTimeCameraChannel Channel;
            public RealTimeCameraChannel GetRtChannel(Guid channelId, AuthInfo authInfo) =>
                Channel.ChannelId == channelId ? Channel : null;
        }

        private sealed class OwnServer : ISingleServerConfigReader
        {
            public SingleServerConfig TryGetSingleServerConfig() => new SingleServerConfig(Config);
            public Guid TryGetServerId() => Guid.Empty;
        }

        private sealed class RootModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
                registry.Register<ConfigStorageModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<ICommonConfigReader>(new CommonConfigHolder(Config));
                registry.RegisterInstance<ISingleServerConfigReader>(new OwnServer());
                registry.RegisterInstance<ISingleServerConfigWriter>(new SingleServerConfigModifier(true));
                if (Channels != null)
                    registry.RegisterInstance<IVideoServerBehaviour>(Channels);
            }
        }

        private sealed class App : IChannelEvents
        {
            private readonly string _url;
            private ClientServerMgr _manager;
            public App(string url) { _url = url; }
            public void Construct(IServiceLocator serviceLocator)
            {
                _manager = serviceLocator.Resolve<ClientServerMgr>();
                _manager.Start(_url);
            }
            public void Run(ApplicationTerminator appTerminator) { }
            public void Release() { _manager.Dispose(); }
        }

        private static ServiceRun Run(out string url)
        {
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            var run = CameraServiceFactory.RunService<RootModule>(new App(url), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            return run;
        }

        private static HttpStatusCode Get(string url, string user, string passHash)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = 10000;
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + passHash));
            HttpWebResponse answer;
            try { answer = (HttpWebResponse)request.GetResponse(); }
            catch (WebException refused) when (refused.Response != null) { answer = (HttpWebResponse)refused.Response; }
            using (answer)
                return answer.StatusCode;
        }

        // A server with one running channel (its archive off in its definition) and a user whose group may manage
        // recording.
        private static RealTimeCameraChannel OneRunningChannel(out string passHash)
        {
            passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var secChannel = new SecChannel { Name = "cam" };
            Config.ChannelsConfig.AddChannel(Config.ChannelsConfig.RootSecObject, secChannel);
            Config.AddUser(new User { Name = "admin", PassHash = passHash, Group = new UserGroup { Name = "Admins", IsAdmin = true, CanManageRec = true } });
            var channel = new RealTimeCameraChannel(true, true) { ChannelId = secChannel.Id, ChDef = secChannel };
            channel.CommandProcessor = new ServerCommandProcessor(channel);
            Channels = new OneChannel { Channel = channel };
            return channel;
        }

        // "recording": an operator's start records the running channel for the minutes given, a stop stops it; the
        // channel's state tells its recording.
        [Fact]
        public void RecordingCommandStartsAndStopsTheChannelsRecording()
        {
            var channel = OneRunningChannel(out var passHash);
            var run = Run(out var url);
            try
            {
                var command = url + "command?type=recording&channelid=" + channel.ChannelId;
                Assert.Equal(HttpStatusCode.OK, Get(command + "&mode=start&interval=5", "admin", passHash));
                Assert.True(channel.State.ArchiveRec);
                Assert.Equal(HttpStatusCode.OK, Get(command + "&mode=stop", "admin", passHash));
                Assert.False(channel.State.ArchiveRec);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
                Channels = null;
            }
        }

        // "disablelimitarchiverecordrate": the running channel takes the lifting of its archive-rate limit.
        [Fact]
        public void ArchiveRecordRateLimitIsLiftedOnTheRunningChannel()
        {
            var channel = OneRunningChannel(out var passHash);
            var run = Run(out var url);
            try
            {
                Assert.Equal(HttpStatusCode.OK, Get(url + "command?type=disablelimitarchiverecordrate&interval=10&channelid=" + channel.ChannelId, "admin", passHash));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
                Channels = null;
            }
        }

        // SaveConfigRequest: the running server finds the storage's processor saving a client's configuration (not
        // 404); it is behind the licence, so without a key the server refuses it (403) and saves nothing.
        [Fact]
        public void ConfigurationSaveIsAnsweredBehindTheLicence()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var run = Run(out var url);
            try
            {
                var saved = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
                var refused = Assert.Throws<WebException>(() => ServerExecutor.Execute(new SaveConfigRequest(new ServerUrls(url),
                    AuthInfo.CreateFromStrings("root", passHash), saved)));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // RedirectClientSideProcessorRequest (what the built RemoteCommandDispatcher sends the storage server for a
        // client-side command): the running server finds its processor (not 404); it is behind the licence (403).
        [Fact]
        public void RedirectedClientSideCommandIsAnsweredBehindTheLicence()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var run = Run(out var url);
            try
            {
                var refused = Assert.Throws<WebException>(() => ServerExecutor.Execute(new Gardalor.ClientServer.RemoteClientControl.RedirectClientSideProcessorRequest(
                    new ServerUrls(url), AuthInfo.CreateFromStrings("root", passHash), null)));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // RemoteClientCommandResultRequest (a client application's result of a remote command, for the waiting
        // RemoteCommandDispatcher): the running server finds its processor (not 404); it is behind the licence (403).
        [Fact]
        public void ClientsRemoteCommandResultIsAnsweredBehindTheLicence()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var run = Run(out var url);
            try
            {
                var result = new Gardalor.ClientServer.RemoteClientControl.RemoteClientCommandResult(Guid.NewGuid(), "done", null);
                var refused = Assert.Throws<WebException>(() => ServerExecutor.Execute(new Gardalor.ClientServer.RemoteClientControl.RemoteClientCommandResultRequest(
                    new ServerUrls(url), AuthInfo.CreateFromStrings("root", passHash), result)));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // The messenger's requests (a message sent to its recipients' clients, a message's reading confirmed): the
        // running server finds their processors (not 404); they are behind the licence (403).
        [Fact]
        public void MessengerRequestsAreAnsweredBehindTheLicence()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var run = Run(out var url);
            try
            {
                var auth = AuthInfo.CreateFromStrings("root", passHash);
                var message = new Gardalor.ClientServer.Messenger.Message();
                message.Recipients.Add(new Gardalor.ClientServer.Messenger.MessageRecipient { Id = Guid.NewGuid() });
                var sent = Assert.Throws<WebException>(() => ServerExecutor.Execute(new Gardalor.ClientServer.Messenger.SendMessageRequest(
                    new ServerUrls(url), auth, Guid.Empty, message)));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)sent.Response).StatusCode);
                var confirmed = Assert.Throws<WebException>(() => ServerExecutor.Execute(new Gardalor.ClientServer.Messenger.ConfirmMessageRequest(
                    new ServerUrls(url), auth, Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid())));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)confirmed.Response).StatusCode);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
