using System;
using System.Net;
using System.Text;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.SelfDiagnostics;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    // Part config11: the self-diagnostics requests ConfigStorageModule registers, each through the running server's
    // modules (ConnectionModule and ConfigStorageModule).
    [Collection("Environment.ExitCode")]
    public class Config11Tests
    {
        private static CommonConfig Config;

        private sealed class OwnServer : ISingleServerConfigReader
        {
            public SingleServerConfig TryGetSingleServerConfig() => new SingleServerConfig(Config);
            public Guid TryGetServerId() => Guid.Empty;
        }

        private sealed class FreshSettings : Gardalor.Config.ConfigProviding.IServerSettingsCache
        {
            public ServerSettings GetCachedServerSettings() => new ServerSettings();
        }

        private sealed class NoLicence : ILicenseParametersReader
        {
            public LicParams LicenseParameters => null;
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
                registry.RegisterInstance<Gardalor.Config.ConfigProviding.IServerSettingsCache>(new FreshSettings());
                registry.RegisterInstance<ILicenseParametersReader>(new NoLicence());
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

        private static HttpStatusCode Refusal(ServerRequest request)
        {
            var refused = Assert.Throws<WebException>(() => ServerExecutor.Execute(request));
            return ((HttpWebResponse)refused.Response).StatusCode;
        }

        private static string Get(string url, string passHash)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:" + passHash));
            using (var answer = (HttpWebResponse)request.GetResponse())
            using (var reader = new System.IO.StreamReader(answer.GetResponseStream()))
                return reader.ReadToEnd();
        }

        private static string AdminConfig()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            Config.AddUser(new User { Name = "admin", PassHash = passHash, Group = new UserGroup { Name = "Admins", IsAdmin = true } });
            return passHash;
        }

        // "getissues" (the raw "command" request): the issues the server's self-diagnostics holds, as JSON; a server
        // that has raised none answers an empty list.
        [Fact]
        public void IssuesCommandListsTheSelfDiagnosticsIssues()
        {
            var passHash = AdminConfig();
            var run = Run(out var url);
            try
            {
                var body = Get(url + "command?type=getissues", passHash);
                var token = JToken.Parse(body);
                if (token.Type == JTokenType.String)
                    token = JToken.Parse((string)token);
                Assert.Empty(Assert.IsType<JArray>(token));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // The client's configuration (CommonConfigRequest, as 065's ConfigProvider sends it) and its hash, and the self-diagnostics
        // requests (the issues standing, an issue removed by hand): the running server finds their processors; they
        // are behind the licence, so without a key it refuses them (403).
        [Fact]
        public void ConfigAndIssueRequestsAreAnsweredBehindTheLicence()
        {
            var passHash = AdminConfig();
            var run = Run(out var url);
            try
            {
                var auth = AuthInfo.CreateFromStrings("root", passHash);
                Assert.Equal(HttpStatusCode.Forbidden, Refusal(new CommonConfigRequest(url, auth)));
                Assert.Equal(HttpStatusCode.Forbidden, Refusal(new Gardalor.Config.ConfigHash.Requests.GetSingleUserConfigHashRequest(new ServerUrls(url), auth)));
                Assert.Equal(HttpStatusCode.Forbidden, Refusal(new SelfDiagnosticsGetIssuesRequest(new ServerUrls(url), auth)));
                Assert.Equal(HttpStatusCode.Forbidden, Refusal(new SelfDiagnosticsForceRemoveIssueRequest(new ServerUrls(url), auth,
                    new SelfDiagnosticsIssue { Id = Gardalor.SelfDiagnostics.Issues.IssueCode.ConnectionLost, ServerId = Guid.NewGuid() })));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    
        // "multiserverfeaturesinfo": the features the system's licences leave out, from its servers' licences; the
        // videowall is left out of the system as soon as one server's licence leaves it out.
        [Fact]
        public void MultiServerFeaturesLeaveOutWhatOneServersLicenceLeavesOut()
        {
            var passHash = AdminConfig();
            Config.AddServer(new SecServer { Id = Guid.NewGuid(), Name = "first", LicParams = new LicParams { IsVideoWallDisabled = false } });
            var run = Run(out var url);
            try
            {
                Func<JObject> get = () => JObject.Parse(Get(url + "multiserverfeaturesinfo", passHash));
                var one = get();
                Assert.False((bool)one["VideowallDisabled"]);
                Assert.True((bool)one["RestApiDisabled"]);
                Config.AddServer(new SecServer { Id = Guid.NewGuid(), Name = "second", LicParams = new LicParams { IsVideoWallDisabled = true } });
                Assert.True((bool)get()["VideowallDisabled"]);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    
        // "autovprs_export" (a channel's plate events as JSON): a query without a channel is refused (400).
        [Fact]
        public void PlateEventsExportNeedsAChannel()
        {
            var passHash = AdminConfig();
            var run = Run(out var url);
            try
            {
                Func<string, Tuple<HttpStatusCode, string>> refusal = query =>
                {
                    var refused = Assert.Throws<WebException>(() => Get(url + "autovprs_export?" + query, passHash));
                    using (var answer = (HttpWebResponse)refused.Response)
                    using (var reader = new System.IO.StreamReader(answer.GetResponseStream()))
                        return Tuple.Create(answer.StatusCode, reader.ReadToEnd());
                };
                Assert.Equal(Tuple.Create(HttpStatusCode.BadRequest, "channelid option required"), refusal("starttime=2020-01-02-03-04-05-006"));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
