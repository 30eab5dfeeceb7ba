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
    // The store's requests ConfigStorageModule registers, answered by the server over 127.0.0.1: the store's status (read
    // through the store's client), the servers' connection times, this server's own config revisions and those of the
    // multi-server backup the plug-in keeps, the store made anew on a server by an admin of this server.
    [Collection("Environment.ExitCode")]
    public class ConfigStorage4Tests : IDisposable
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
                // The server's own settings keeper, as SingleServerConfigModule registers it (nothing here writes through it).
                registry.RegisterInstance<ISingleServerConfigWriter>(new SingleServerConfigModifier(true));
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

        private static CommonConfig Own()
        {
            var own = new CommonConfig("system") { SuperUser = "root", SuperPass = PassHash };
            own.AddServer(new SecServer { Name = "main", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = 8080 } });
            return own;
        }

        // Runs this server as the store of its own system (its id is the store's id), then the requests.
        private static void RunStore(CommonConfig own, Action<string, IServiceLocator> requests)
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
                requests(url, app.Locator);
            }
            finally
            {
                run.Stop();
            }
        }

        [Fact]
        public void StoresStatusReadThroughItsClientFollowsItsDeactivation()
        {
            RunStore(Own(), (url, locator) =>
            {
                Assert.True(new ConfigStorageClient(url, Root).ReceiveStorageStatus().IsActive);
                CommandServerFacade.ExecuteCommand(new DeactivateStorageRequest(url, Root));
                Assert.False(new ConfigStorageClient(url, Root).ReceiveStorageStatus().IsActive);
            });
        }

        [Fact]
        public void ServersConnectionTimesAreGivenToWhoMayConfigure()
        {
            var own = Own();
            RunStore(own, (url, locator) =>
            {
                // A server of the system asking the store whether it is attached is noted as connected then.
                var before = DateTime.UtcNow;
                new ConfigStorageServerClient(new ServerUrls(url), Root).ReceiveServerAttachmentStatus(own.Servers.Single().Id);
                var info = (TimedServersConnectionsInfo)ServerExecutor.Execute(new GetTimedServersConnectionsInfoRequest(new ServerUrls(url), Root));
                Assert.InRange(info.LastRequestTimesUtc[own.Servers.Single().Id], before, info.CurrentTimeUtc);
                var refused = Assert.Throws<ConfigStorageException>(() => ServerExecutor.Execute(
                    new GetTimedServersConnectionsInfoRequest(new ServerUrls(url), AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("wrong")))));
                Assert.IsType<ConfigStorageAuthException>(refused.InnerException);
            });
        }

        [Fact]
        public void ThisServersOwnConfigRevisionsAreAnswered()
        {
            var own = Own();
            RunStore(own, (url, locator) =>
            {
                var info = (CommonConfigInfo)ServerExecutor.Execute(new GetSingleServerCommonConfigInfoRequest(new ServerUrls(url), Root));
                Assert.Equal(own.RevId, info.RevId);
                Assert.Equal(own.PrevRevId, info.PrevRevId);
            });
        }

        [Fact]
        public void AnAdminOfThisServerCreatesTheStoreAnewOnAServer()
        {
            var own = Own();
            own.AddUser(new User { Name = "admin", PassHash = PassHash, Group = new UserGroup { Name = "Admins", IsAdmin = true, CanConfigure = true } });
            own.AddUser(new User { Name = "operator", PassHash = PassHash, Group = new UserGroup { Name = "Operators" } });
            RunStore(own, (url, locator) =>
            {
                var urls = new ServerUrls(url);
                CommandServerFacade.ExecuteCommand(new DeactivateStorageRequest(url, Root));
                Assert.False(new ConfigStorageClient(url, Root).ReceiveStorageStatus().IsActive);

                Assert.Throws<ServerAccessDeniedException>(() => CommandServerFacade.ExecuteCommand(
                    new EmergencyCreateStorageRequest(urls, AuthInfo.CreateFromStrings("operator", PassHash), urls, own.Servers.Single().Id)));
                Assert.False(new ConfigStorageClient(url, Root).ReceiveStorageStatus().IsActive);

                CommandServerFacade.ExecuteCommand(new EmergencyCreateStorageRequest(urls, AuthInfo.CreateFromStrings("admin", PassHash), urls, own.Servers.Single().Id));
                Assert.True(new ConfigStorageClient(url, Root).ReceiveStorageStatus().IsActive);
            });
        }

        // REST configure objects, system: a view profile (a map of the config) as the REST API gives and takes it.
        [Fact]
        public void AViewProfileSetThroughRestLaysTheListedChannelsOnItsGrid()
        {
            var config = Own();
            var listed = new SecChannel { Name = "listed" };
            var other = new SecChannel { Name = "other" };
            foreach (var channel in new[] { listed, other })
            {
                config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
                config.ChannelsBindings[channel.Id] = new ChannelBindings { ServerId = config.Servers.Single().Id };
            }
            var converter = new RestViewProfileConverter();
            var profile = new ConfigStorage.Rest.Configure.Objects.System.RestViewProfile
            {
                Id = Guid.NewGuid(),
                ChannelsPositions = new System.Collections.Generic.List<ConfigStorage.Rest.Configure.Objects.System.RestViewProfileItem>
                {
                    new ConfigStorage.Rest.Configure.Objects.System.RestViewProfileItem { ChannelId = listed.Id, GridIndex = 4 }
                }
            };
            converter.ModifyConfig(config, profile);

            var read = converter.ToRestViewProfile(config, profile.Id);
            Assert.Equal(GridTypes.Grid3x3, read.GridType);
            Assert.False(string.IsNullOrEmpty(read.Name));
            Assert.Equal(4, read.ChannelsPositions.Single(p => p.ChannelId == listed.Id).GridIndex);
            Assert.DoesNotContain(read.ChannelsPositions, p => p.ChannelId == other.Id);

            profile.ChannelsPositions[0].GridIndex = 9;
            Assert.Throws<Gardalor.Rest.Exceptions.RestParsingException>(() => converter.ModifyConfig(config, profile));
        }

        [Fact]
        public void TheMultiServerBackupsRevisionsAreAnswered()
        {
            RunStore(Own(), (url, locator) =>
            {
                // The plug-in gives this server its backup (ConfigStoragePlugin.CreateCoreMembers).
                var host = locator.Resolve<IConfigServiceHost>();
                var backup = new ConfigService(host.DisabledFeaturesInfo, host);
                host.Initialize(backup, null);
                backup.SaveConfig(Own());

                var info = (CommonConfigInfo)ServerExecutor.Execute(new GetMultiServerBackupCommonConfigInfoRequest(new ServerUrls(url), Root));
                var saved = backup.GetConfig();
                Assert.Equal(saved.RevId, info.RevId);
                Assert.Equal(saved.CriticalRevId, info.CriticalRevId);
            });
        }
    }
}
