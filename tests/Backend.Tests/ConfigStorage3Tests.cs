using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    // The store's server-address request as the server answers it over 127.0.0.1.
    [Collection("Environment.ExitCode")]
    public class ConfigStorage3Tests : IDisposable
    {
        private readonly bool _storeExisted = Directory.Exists(StoragePaths.ConfigStoragePath);

        public void Dispose()
        {
            if (!_storeExisted && Directory.Exists(StoragePaths.ConfigStoragePath))
                Directory.Delete(StoragePaths.ConfigStoragePath, true);
        }

        private sealed class RootModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
                registry.Register<ConfigStorageModule>();
            }
        }

        private sealed class App : IChannelEvents
        {
            public readonly string Url;
            public IServiceLocator Locator;
            private Gardalor.ClientServer.ClientServerMgr _manager;

            public App()
            {
                var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                listener.Start();
                Url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port + "/";
                listener.Stop();
            }

            public void Construct(IServiceLocator serviceLocator)
            {
                Locator = serviceLocator;
                _manager = serviceLocator.Resolve<Gardalor.ClientServer.ClientServerMgr>();
                _manager.Start(Url);
            }

            public void Run(ApplicationTerminator appTerminator) { }
            public void Release() { _manager.Dispose(); }
        }

        [Fact]
        public void ServersIpRequestIsAnsweredByItsProcessorBehindTheLicence()
        {
            var app = new App();
            var run = CameraServiceFactory.RunService<RootModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                // The processor needs the licence, which is not joined to requests: found (not 404) and refused (403).
                var refused = Assert.Throws<System.Net.WebException>(() => Gardalor.ClientServer.CommandServerFacade.ExecuteCommand(
                    new Gardalor.ClientServer.SaveServerIpRequest(new Gardalor.ClientServer.ServerUrls(app.Url), Guid.NewGuid(), "127.0.0.2",
                        AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("secret")))));
                Assert.Equal(System.Net.HttpStatusCode.Forbidden, ((System.Net.HttpWebResponse)refused.Response).StatusCode);
            }
            finally
            {
                run.Stop();
            }
        }
    }
}
