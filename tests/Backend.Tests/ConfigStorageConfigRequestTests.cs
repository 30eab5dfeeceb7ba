using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ConfigStorage.StorageProviding;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    // The store's configuration writer and reader as the server answers them over 127.0.0.1: a server's ports saved
    // through the store read back the same through the store's zipped configuration after a restart (new server
    // instances over the same store folder); a server that is not the store passes the read on to the store.
    [Collection("Environment.ExitCode")]
    public class ConfigStorageConfigRequestTests : IDisposable
    {
        private readonly bool _storeExisted = Directory.Exists(StoragePaths.ConfigStoragePath);

        public void Dispose()
        {
            if (!_storeExisted && Directory.Exists(StoragePaths.ConfigStoragePath))
                Directory.Delete(StoragePaths.ConfigStoragePath, true);
        }

        // This server is the store itself, or (Elsewhere set) the store is another server.
        private class OwnStorage : IStorageService
        {
            public event Action AttachmentChanged { add { } remove { } }
            public static StorageInfo Elsewhere;
            private readonly StorageInfo _elsewhere = Elsewhere;
            public bool IsStorageAvailable() => _elsewhere == null;
            public StorageInfo GetStorageInfo() => _elsewhere ?? StorageInfo.Empty;
            public void SaveStorageInfo(AuthInfo authInfo, StorageInfo storageInfo) { }
            public IServerConfigClient LoadStorageSettings() => null;
            public IServerConfigClient LoadStorageSettings(AuthInfo authInfo) => null;
            public IServerConfigClient LoadStorageSettings(AuthInfo authInfo, ServerUrls serverUrls) => null;
        }

        private sealed class StorageModule : RegistrationModule
        {
            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<IStorageService>(new OwnStorage());
            }
        }

        private sealed class RootModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
                registry.Register<ConfigStorageModule>();
                registry.Register<StorageModule>();
            }
        }

        private sealed class App : IChannelEvents
        {
            public readonly string Url;
            public IServiceLocator Locator;
            private ClientServerMgr _manager;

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
                _manager = serviceLocator.Resolve<ClientServerMgr>();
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

        private static T RunServer<T>(CommonConfig own, Func<ServerUrls, T> requests)
        {
            OwnStorage.Elsewhere = null;
            var app = new App();
            var run = CameraServiceFactory.RunService<RootModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var store = app.Locator.Resolve<IConfigSynchronizer>();
                var settings = app.Locator.Resolve<ConnectionSettings>();
                store.SynchronizeServerConfig(new OwnConfig(own), new TimedServersConnections(), new VideowallLicenseChecker(settings), settings, new NoMonitoring());
                store.ConfigWriter.RemoveServerConfig(own.Servers.First().Id);
                var result = requests(new ServerUrls(app.Url));
                OwnStorage.Elsewhere = null;
                return result;
            }
            finally
            {
                run.Stop();
            }
        }

        [Fact]
        public void ConfigurationChangeSavedThroughTheStoreReadsBackAfterARestart()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            var own = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var server = new SecServer { Name = "main", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = 8080, SslPort = 8443 } };
            own.AddServer(server);
            var auth = AuthInfo.CreateFromStrings("root", passHash);

            CommonConfigInfo before = null;
            var saved = RunServer(own, urls =>
            {
                before = (CommonConfigInfo)ServerExecutor.Execute(new GetStorageCommonConfigInfoRequest(urls, auth));
                ServerExecutor.Execute(new ConfigStorage.Requests.SaveServerLicenseToStorageRequest(urls, auth, server.Id, new LicParams(new[] { 16 })));
                // The configuration's own writers and readers stay behind the licence check: no licence here.
                var refused = Assert.Throws<System.Net.WebException>(() => CommandServerFacade.ExecuteCommand(new SaveServerPortRequest(urls, server.Id, 9090, 9443, auth)));
                Assert.Equal(System.Net.HttpStatusCode.Forbidden, ((System.Net.HttpWebResponse)refused.Response).StatusCode);
                return (CommonConfigInfo)ServerExecutor.Execute(new GetStorageCommonConfigInfoRequest(urls, auth));
            });

            var after = RunServer(own, urls => (CommonConfigInfo)ServerExecutor.Execute(new GetStorageCommonConfigInfoRequest(urls, auth)));

            Assert.NotEqual(before.RevId, saved.RevId);
            Assert.Equal(saved.RevId, after.RevId);
        }

        // A licence update for a server the configuration does not list changes nothing: the revision stays.
        [Fact]
        public void LicenceUpdateForAnUnlistedServerKeepsTheRevision()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            var own = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            own.AddServer(new SecServer { Name = "main", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = 8080, SslPort = 8443 } });
            var auth = AuthInfo.CreateFromStrings("root", passHash);

            var revisions = RunServer(own, urls =>
            {
                var before = (CommonConfigInfo)ServerExecutor.Execute(new GetStorageCommonConfigInfoRequest(urls, auth));
                ServerExecutor.Execute(new ConfigStorage.Requests.SaveServerLicenseToStorageRequest(urls, auth, Guid.NewGuid(), new LicParams(new[] { 16 })));
                var after = (CommonConfigInfo)ServerExecutor.Execute(new GetStorageCommonConfigInfoRequest(urls, auth));
                return new[] { before.RevId, after.RevId };
            });

            Assert.Equal(revisions[0], revisions[1]);
        }

        [Fact]
        public void AServerThatIsNotTheStorePassesTheReadOnToTheStore()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            var own = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            own.AddServer(new SecServer { Name = "main", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = 8080 } });
            var auth = AuthInfo.CreateFromStrings("root", passHash);

            RunServer(own, storeUrls =>
            {
                var stored = (CommonConfigInfo)ServerExecutor.Execute(new GetStorageCommonConfigInfoRequest(storeUrls, auth));
                OwnStorage.Elsewhere = new StorageInfo(auth, new ServerLocation(storeUrls.LocalUrl, null), Guid.NewGuid());
                var other = new App();
                var run = CameraServiceFactory.RunService<RootModule>(other, new CommandLineOptions(new[] { "Server.exe" }, true));
                run.Start();
                try
                {
                    var passedOn = (CommonConfigInfo)ServerExecutor.Execute(new GetStorageCommonConfigInfoRequest(new ServerUrls(other.Url), auth));
                    Assert.Equal(stored.RevId, passedOn.RevId);
                }
                finally
                {
                    run.Stop();
                }
                return 0;
            });
        }
    }
}
