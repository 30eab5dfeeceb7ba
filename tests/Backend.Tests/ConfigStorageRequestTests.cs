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
    // The store's writing requests as the server answers them over 127.0.0.1: what a request stores reads back the
    // same from the store's files by a store made anew on the same folder (as after a restart).
    [Collection("Environment.ExitCode")]
    public class ConfigStorageRequestTests : IDisposable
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
        public void ServersLicenceStoredThroughTheServerReadsBackAfterARestart()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            var own = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var server = new SecServer { Name = "main", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = 8080 } };
            own.AddServer(server);

            var app = new App();
            var run = CameraServiceFactory.RunService<RootModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var store = app.Locator.Resolve<IConfigSynchronizer>();
                var settings = app.Locator.Resolve<ConnectionSettings>();
                store.SynchronizeServerConfig(new OwnConfig(own), new TimedServersConnections(), new VideowallLicenseChecker(settings), settings, new NoMonitoring());
                store.ConfigWriter.RemoveServerConfig(server.Id);

                var urls = new Gardalor.ClientServer.ServerUrls(app.Url);
                var licence = new LicParams(new[] { 16, 4, 1 });
                Gardalor.ClientServer.CommandServerFacade.ExecuteCommand(new ConfigStorage.Requests.SaveServerLicenseToStorageRequest(
                    urls, AuthInfo.CreateFromStrings("root", passHash), server.Id, licence));

                var refused = Assert.Throws<ConfigStorageException>(() => Gardalor.ClientServer.CommandServerFacade.ExecuteCommand(
                    new ConfigStorage.Requests.SaveServerLicenseToStorageRequest(urls, AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("wrong")), server.Id, new LicParams(new[] { 1 }))));
                Assert.IsType<ConfigStorageAuthException>(refused.InnerException);
            }
            finally
            {
                run.Stop();
            }

            var read = new ConfigManager(StorageFileSet.Fallback, ErrorReporter.GetLogger("ConfigStorage")).ReadConfig();
            Assert.Equal(new[] { 16, 4, 1 }, read.Servers.Single(s => s.Id == server.Id).LicParams.GetLicValues());
        }
    }
}
