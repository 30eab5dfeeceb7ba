using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ConfigStorage.Requests;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    // The store's storage requests as the server answers them over 127.0.0.1 (ConfigStorageModule): another system
    // attached to the store through the store's client by a user who may configure, and one server's configuration
    // read from the store, the same after a restart over the same store folder.
    [Collection("Environment.ExitCode")]
    public class ConfigStorageAttachTests : IDisposable
    {
        private readonly bool _storeExisted = Directory.Exists(StoragePaths.ConfigStoragePath);

        private readonly bool _backupExisted = Directory.Exists(ConfigStoragePaths.BackupRootPath);

        private readonly bool _storageInfoExisted = File.Exists(StoragePaths.ServerConfigsPath);

        public void Dispose()
        {
            if (!_storeExisted && Directory.Exists(StoragePaths.ConfigStoragePath))
                Directory.Delete(StoragePaths.ConfigStoragePath, true);
            if (!_backupExisted && Directory.Exists(ConfigStoragePaths.BackupRootPath))
                Directory.Delete(ConfigStoragePaths.BackupRootPath, true);
            if (!_storageInfoExisted)
                foreach (var file in new[] { "", ".bak", ".tmp" }.Select(s => StoragePaths.ServerConfigsPath + s).Where(File.Exists))
                    File.Delete(file);
        }

        // This server's own id and configuration (the part of the server that keeps them is not in this test).
        private sealed class OwnServer : ISingleServerConfigReader
        {
            public static Guid Id;
            public static CommonConfig Config;
            public SingleServerConfig TryGetSingleServerConfig() => new SingleServerConfig(Config);
            public Guid TryGetServerId() => Id;
        }

        private sealed class OwnServerModule : RegistrationModule
        {
            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<ISingleServerConfigReader>(new OwnServer());
                registry.RegisterInstance<ISingleServerConfigWriter>(new SingleServerConfigModifier(true));
                // The server's common configuration, which its authorizator knows the users of.
                registry.RegisterInstance<ICommonConfigReader>(new CommonConfigHolder(OwnServer.Config));
            }
        }

        private sealed class RootModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
                registry.Register<ConfigStorageModule>();
                registry.Register<OwnServerModule>();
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

        private static readonly string PassHash = MD5Helper.MD5Hash("secret");

        private static readonly AuthInfo Root = AuthInfo.CreateFromStrings("root", PassHash);

        private static readonly AuthInfo Admin = AuthInfo.CreateFromStrings("admin", PassHash);

        private static readonly AuthInfo Junior = AuthInfo.CreateFromStrings("junior", PassHash);

        private static CommonConfig Own()
        {
            var own = new CommonConfig("system") { SuperUser = "root", SuperPass = PassHash };
            own.AddServer(new SecServer { Name = "main", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = 8080 } });
            own.AddUser(new User { Name = "admin", PassHash = PassHash, Group = new UserGroup { Name = "Admins", IsAdmin = true, CanConfigure = true } });
            own.AddUser(new User { Name = "junior", PassHash = PassHash, Group = new UserGroup { Name = "Juniors", IsJuniorAdmin = true, CanConfigure = true } });
            return own;
        }

        // Runs this server as the store of its own system (its id is the store's id), then the requests.
        private static void RunStore(CommonConfig own, Action<string> requests)
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            OwnServer.Id = Guid.NewGuid();
            OwnServer.Config = own;
            var app = new App(url);
            var run = CameraServiceFactory.RunService<RootModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var store = app.Locator.Resolve<IConfigSynchronizer>();
                var settings = app.Locator.Resolve<ConnectionSettings>();
                store.SynchronizeServerConfig(new OwnConfig(own), new TimedServersConnections(), new VideowallLicenseChecker(settings), settings, new NoMonitoring());
                store.ConfigWriter.RemoveServerConfig(own.Servers.First().Id);
                CommandServerFacade.ExecuteCommand(new ModifyStorageLocationRequest(new ServerUrls(url), Root, Root, new ServerLocation(url, null), OwnServer.Id, "test"));
                requests(url);
            }
            finally
            {
                run.Stop();
            }
        }

        private static CommonConfig OtherSystem(out SecServer server)
        {
            var other = new CommonConfig("other");
            server = new SecServer { Name = "second", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = 8090 } };
            other.AddServer(server);
            return other;
        }

        [Fact]
        public void ASystemAttachedToTheStoreGivesItsServersConfigAfterARestart()
        {
            var own = Own();
            var other = OtherSystem(out SecServer second);
            RunStore(own, url =>
            {
                new ConfigStorageClient(url, Admin).SendAttachSystemToStorage(other);
                var attached = new ConfigStorageClient(url, Root).ReceiveSingleServerConfig(second.Id);
                Assert.Contains(attached.Config.Servers, s => s.Id == second.Id && s.Name == "second");
            });

            RunStore(own, url =>
            {
                var afterRestart = new ConfigStorageClient(url, Root).ReceiveSingleServerConfig(second.Id);
                Assert.Equal(8090, afterRestart.Config.Servers.Single(s => s.Id == second.Id).ServerNetworkInfo.Port);
                // A server the store does not hold has no configuration there.
                Assert.Throws<ConfigStorageException>(() => new ConfigStorageClient(url, Root).ReceiveSingleServerConfig(Guid.NewGuid()));
            });
        }

        [Fact]
        public void AJuniorAdminMayNotAttachAServerTheStoreHoldsAlready()
        {
            var own = Own();
            var other = OtherSystem(out SecServer second);
            RunStore(own, url =>
            {
                new ConfigStorageClient(url, Junior).SendAttachSystemToStorage(other);
                var again = Assert.Throws<ConfigStorageException>(() => new ConfigStorageClient(url, Junior).SendAttachSystemToStorage(other));
                // The store answers with its own failure around the reason.
                Assert.IsType<ConfigStorageServerAlreadyExistsException>(again.InnerException.InnerException);
                // An admin attaches it again over the one there.
                new ConfigStorageClient(url, Admin).SendAttachSystemToStorage(other);
            });
        }
    }
}
