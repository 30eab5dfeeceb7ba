using System;
using System.Net;
using System.Text;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    // The config-storage commands part core8 brought in, through the raw "command" request ConfigStorageModule
    // registers and the RequestProcessorLocator that finds the command by the request's type.
    [Collection("Environment.ExitCode")]
    public class Core8Tests
    {
        private static CommonConfig Config;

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

        // Runs the server's modules with one channel and a user whose group may manage recording; answers the
        // status and text of the command request made with the query given.
        private static HttpStatusCode Command(string query, out string text)
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var channel = new SecChannel { Name = "cam" };
            Config.ChannelsConfig.AddChannel(Config.ChannelsConfig.RootSecObject, channel);
            Config.AddUser(new User { Name = "admin", PassHash = passHash, Group = new UserGroup { Name = "Admins", IsAdmin = true, CanManageRec = true } });
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            var run = CameraServiceFactory.RunService<RootModule>(new App(url), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url + "command?channelid=" + channel.Id + "&" + query);
                request.Timeout = 10000;
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:" + passHash));
                HttpWebResponse answer;
                try { answer = (HttpWebResponse)request.GetResponse(); }
                catch (WebException refused) when (refused.Response != null) { answer = (HttpWebResponse)refused.Response; }
                using (answer)
                using (var reader = new System.IO.StreamReader(answer.GetResponseStream()))
                {
                    text = reader.ReadToEnd();
                    return answer.StatusCode;
                }
            }
            finally
            {
                run.Stop();
            }
        }

        // The face database size the licences allow is behind the licence: the running server finds the request's
        // processor (not 404) and refuses it without a key (403).
        [Fact]
        public void FaceDatabaseSizeRequestIsAnsweredBehindTheLicence()
        {
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = MD5Helper.MD5Hash("secret") };
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            var run = CameraServiceFactory.RunService<RootModule>(new App(url), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var refused = Assert.Throws<WebException>(() => ServerExecutor.Execute(new Gardalor.ClientServer.FaceRecognitionLicense.FaceRecognDatabaseSizeRequest(
                    new ServerUrls(url), Guid.Empty, AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("secret")))));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
            }
            finally
            {
                run.Stop();
            }
        }

        // A user scenario asked to run on a channel that has no scenario of that id is answered with an error status
        // (no event is raised).
        [Fact]
        public void UserScenarioNotOnTheChannelIsAnsweredWithAnError()
        {
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = MD5Helper.MD5Hash("secret") };
            var channel = new SecChannel { Name = "cam" };
            channel.UserScenarios.Add(new UserScenario { Name = "lights" });
            Config.ChannelsConfig.AddChannel(Config.ChannelsConfig.RootSecObject, channel);
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            var run = CameraServiceFactory.RunService<RootModule>(new App(url), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var answer = ServerExecutor.Execute(new RunUserScenarioRequest(new ServerUrls(url), channel.Id, Guid.NewGuid(),
                    AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("secret"))));
                Assert.Equal(UserScenarioStatus.Error, Assert.IsType<UserScenarioStatusResponse>(answer).Status);
            }
            finally
            {
                run.Stop();
            }
        }

        // "recording" turning a channel's recording on needs the minutes it is to run for: without them the
        // command is refused.
        [Fact]
        public void RecordingStartedWithoutAnIntervalIsRefused()
        {
            var status = Command("type=recording&mode=start", out var text);
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("Invalid arguments", text);
        }

        // "disablelimitarchiverecordrate" needs the interval of the limit: without it the command is refused.
        [Fact]
        public void ArchiveRecordRateLimitWithoutAnIntervalIsRefused()
        {
            var status = Command("type=disablelimitarchiverecordrate", out var text);
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("Invalid arguments", text);
        }
    }
}
