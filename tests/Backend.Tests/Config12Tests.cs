using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.SelfDiagnostics.Issues;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    // Part config12: the configuration store's commands ConfigStorageModule and RequestProcessorLocator bring in, each
    // through the running server's modules (ConnectionModule and ConfigStorageModule).
    [Collection("Environment.ExitCode")]
    public class Config12Tests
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

        private static string Get(string url, string passHash)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = 30000;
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

        private static JArray Issues(string url, string passHash)
        {
            var token = JToken.Parse(Get(url + "command?type=getissues", passHash));
            if (token.Type == JTokenType.String)
                token = JToken.Parse((string)token);
            return Assert.IsType<JArray>(token);
        }

        // "simulateproblem" (the raw "command" request): the self-diagnostics raises the problem asked for, "getissues"
        // lists it while it stands, and it is removed as done when the command ends.
        [Fact]
        public void SimulatedProblemStandsInTheIssuesUntilTheCommandEnds()
        {
            var passHash = AdminConfig();
            var run = Run(out var url);
            try
            {
                Assert.Empty(Issues(url, passHash));
                Exception failed = null;
                var command = new Thread(() =>
                {
                    try { Get(url + "command?type=simulateproblem&problem=highloadcpu", passHash); }
                    catch (Exception ex) { failed = ex; }
                }) { IsBackground = true };
                command.Start();
                var watch = Stopwatch.StartNew();
                JArray issues;
                while ((issues = Issues(url, passHash)).Count == 0 && watch.ElapsedMilliseconds < 8000)
                    Thread.Sleep(100);
                Assert.Equal((int)IssueCode.HighLoadCpu, (int)Assert.Single(issues)["Id"]);
                Assert.True(command.Join(30000));
                Assert.Null(failed);
                Assert.Empty(Issues(url, passHash));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
