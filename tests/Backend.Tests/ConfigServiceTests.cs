using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ConfigStorage.Common;
using ConfigStorage.Requests;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    // A store activated through the server's own request processor over 127.0.0.1 (ActivateStorageRequestProcessor):
    // the server keeps the activated server's location, read back by GetStorageLocationRequest; a user who may not
    // configure is refused and the location stays as it was.
    [Collection("Environment.ExitCode")]
    public class ConfigServiceTests : IDisposable
    {
        private readonly bool _storeExisted = Directory.Exists(StoragePaths.ConfigStoragePath);
        private readonly bool _storageInfoExisted = File.Exists(StoragePaths.ServerConfigsPath);

        public void Dispose()
        {
            if (!_storeExisted && Directory.Exists(StoragePaths.ConfigStoragePath))
                Directory.Delete(StoragePaths.ConfigStoragePath, true);
            if (!_storageInfoExisted)
                foreach (var file in new[] { "", ".bak", ".tmp" }.Select(s => StoragePaths.ServerConfigsPath + s).Where(File.Exists))
                    File.Delete(file);
        }

        private sealed class OwnServer : ISingleServerConfigReader
        {
            public static Guid Id;
            public static CommonConfig Config;
            public SingleServerConfig TryGetSingleServerConfig() => new SingleServerConfig(Config);
            public Guid TryGetServerId() => Id;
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
                registry.RegisterInstance<ISingleServerConfigReader>(new OwnServer());
            }
        }

        private sealed class App : IChannelEvents
        {
            private readonly string _url;
            public IServiceLocator Locator;
            private ClientServerMgr _manager;
            public App(string url) { _url = url; }
            public void Construct(IServiceLocator serviceLocator)
            {
                Locator = serviceLocator;
                _manager = serviceLocator.Resolve<ClientServerMgr>();
                _manager.Start(_url);
            }
            public void Run(ApplicationTerminator appTerminator) { }
            public void Release() { _manager.Dispose(); }
        }

        private class OwnConfig : IConfigFileStorage
        {
            private readonly CommonConfig _config;
            public OwnConfig(CommonConfig config) { _config = config; }
            public CommonConfig GetConfig() => _config;
            public CommonConfig GetConfigFromFile() => _config;
            public VideowallConfig GetVideowallConfig() => null;
            public byte[] GetServerConfigBytes(Guid serverId) => null;
            public void SaveVideowallConfig(VideowallConfig videowallConfig) { }
            public void SaveFileBytes(string fileName, byte[] bytes) { }
            public void MakeBackup(CommonConfig newConfig) { }
        }

        private class NoMonitoring : IMonitoringInfoPusher
        {
            public Task<bool> TryPushMonitoringInfoAsync(CommonConfig commonConfig) => Task.FromResult(false);
        }

        [Fact]
        public void ActivatedStoreIsTheLocationTheServerKeeps()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var url = "http://127.0.0.1:" + port + "/";
            var passHash = MD5Helper.MD5Hash("secret");
            var own = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            own.AddServer(new SecServer { Name = "main", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = port } });
            var auth = AuthInfo.CreateFromStrings("root", passHash);
            OwnServer.Id = Guid.NewGuid();
            OwnServer.Config = own;

            var app = new App(url);
            var run = CameraServiceFactory.RunService<RootModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var settings = app.Locator.Resolve<ConnectionSettings>();
                app.Locator.Resolve<IConfigSynchronizer>().SynchronizeServerConfig(new OwnConfig(own), new TimedServersConnections(), new VideowallLicenseChecker(settings), settings, new NoMonitoring());
                var urls = new ServerUrls(url);
                var storeId = own.Servers.Single().Id;

                Assert.Throws<ConfigStorageException>(() => CommandServerFacade.ExecuteCommand(new ActivateStorageRequest(urls, AuthInfo.CreateFromStrings("nobody", passHash), storeId)));
                Assert.NotEqual("http://127.0.0.1:" + port, ((ServerLocation)ServerExecutor.Execute(new GetStorageLocationRequest(urls, auth))).HttpUrl);

                CommandServerFacade.ExecuteCommand(new ActivateStorageRequest(urls, auth, storeId));
                Assert.Equal("http://127.0.0.1:" + port, ((ServerLocation)ServerExecutor.Execute(new GetStorageLocationRequest(urls, auth))).HttpUrl);
            }
            finally
            {
                run.Stop();
            }
        }
    }
}
