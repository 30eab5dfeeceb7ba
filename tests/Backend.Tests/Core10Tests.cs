using System;
using System.Net;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    // Part core10: the requests it made answered, each through the running server's modules (ConnectionModule and
    // ConfigStorageModule).
    [Collection("Environment.ExitCode")]
    public class Core10Tests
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

        // The remote-client requests that set what a client's monitor shows (its grid, its view, a text on it): the
        // running server finds their processors (not 404); they are behind the licence, so without a key it refuses
        // them (403) and sends the client nothing.
        [Fact]
        public void MonitorCommandsAreAnsweredBehindTheLicence()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var run = Run(out var url);
            try
            {
                var auth = AuthInfo.CreateFromStrings("root", passHash);
                var monitor = Guid.NewGuid();
                Assert.Equal(HttpStatusCode.Forbidden, Refusal(new SetGridInfoRemoteClientCommandRequest(new ServerUrls(url), auth, monitor,
                    new MonitoringGridInfo { MonitorNum = 1 })));
                Assert.Equal(HttpStatusCode.Forbidden, Refusal(new SetViewInfoRemoteClientCommandRequest(new ServerUrls(url), auth, monitor, new ViewInfo())));
                Assert.Equal(HttpStatusCode.Forbidden, Refusal(new SetMessageOnMonitorRequest(new ServerUrls(url), auth, monitor, "hello")));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
