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
    // The store's location as a server keeps it (StorageAccessService, the server's IStorageService), through the
    // server's own request processors over 127.0.0.1: set through the server, it holds after the store restarts, and
    // another server of the system passes the store's reads on to it (read through the store's client,
    // ConfigStorageServerClient): the store's configuration info and whether a server is attached to the store. A store
    // deactivated through the server stays inactive after the restart. A store activated through the server
    // (ActivateStorageRequestProcessor) is the location the server keeps, read back by GetStorageLocationRequest; a
    // user who may not configure is refused and the location stays as it was.
    [Collection("Environment.ExitCode")]
    public class ConfigStorageLocationTests : IDisposable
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

        // This server's own id and configuration (the part of the server that keeps them is not in this test).
        private sealed class OwnServer : ISingleServerConfigReader
        {
            public static Guid Id;
            public static CommonConfig Config;
            private readonly Guid _id = Id;
            public SingleServerConfig TryGetSingleServerConfig() => new SingleServerConfig(Config);
            public Guid TryGetServerId() => _id;
        }

        private sealed class OwnServerModule : RegistrationModule
        {
            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<ISingleServerConfigReader>(new OwnServer());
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

        private static string FreeUrl()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            return url;
        }

        private static void RunServer(Guid id, string url, CommonConfig own, Action<ServerUrls> requests, bool isStore = true, bool activate = true)
        {
            OwnServer.Id = id;
            OwnServer.Config = own;
            var app = new App(url);
            var run = CameraServiceFactory.RunService<RootModule>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var store = app.Locator.Resolve<IConfigSynchronizer>();
                var settings = app.Locator.Resolve<ConnectionSettings>();
                if (isStore)
                {
                    store.SynchronizeServerConfig(new OwnConfig(own), new TimedServersConnections(), new VideowallLicenseChecker(settings), settings, new NoMonitoring());
                    if (activate)
                        store.ConfigWriter.RemoveServerConfig(own.Servers.First().Id);
                }
                requests(new ServerUrls(url));
            }
            finally
            {
                run.Stop();
            }
        }

        [Fact]
        public void StoreLocationSetThroughTheServerHoldsAfterARestartAndOtherServersPassReadsOnToIt()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            var own = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            own.AddServer(new SecServer { Name = "main", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = 8080 } });
            var auth = AuthInfo.CreateFromStrings("root", passHash);
            var storeId = Guid.NewGuid();
            var storeUrl = FreeUrl();

            RunServer(storeId, storeUrl, own, urls =>
            {
                // A user who may not configure this server cannot move its store.
                Assert.Throws<ConfigStorageException>(() => CommandServerFacade.ExecuteCommand(new ModifyStorageLocationRequest(urls,
                    AuthInfo.CreateFromStrings("nobody", passHash), auth, new ServerLocation(storeUrl, null), Guid.NewGuid(), "test")));
                CommandServerFacade.ExecuteCommand(new ModifyStorageLocationRequest(urls, auth, auth, new ServerLocation(storeUrl, null), storeId, "test"));
            });

            RunServer(storeId, storeUrl, own, storeUrls =>
            {
                Assert.Equal(storeUrl, ((ServerLocation)ServerExecutor.Execute(new GetStorageLocationRequest(storeUrls, auth))).HttpUrl);
                var stored = new ConfigStorageServerClient(storeUrls, auth).ReceiveStorageCommonConfigInfo();
                RunServer(Guid.NewGuid(), FreeUrl(), own, otherUrls =>
                {
                    var client = new ConfigStorageServerClient(otherUrls, auth);
                    Assert.Equal(stored.RevId, client.ReceiveStorageCommonConfigInfo().RevId);
                    // Whether a server is still one of the store's system, asked of the store the same way.
                    Assert.Equal(ServerAttachmentStatus.Attached, client.ReceiveServerAttachmentStatus(own.Servers.Single().Id));
                    Assert.Equal(ServerAttachmentStatus.Detached, client.ReceiveServerAttachmentStatus(Guid.NewGuid()));
                }, isStore: false);
            });
        }

        [Fact]
        public void StoreDeactivatedThroughTheServerStaysInactiveAfterARestart()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            var own = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            own.AddServer(new SecServer { Name = "main", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = 8080 } });
            var auth = AuthInfo.CreateFromStrings("root", passHash);
            var id = Guid.NewGuid();
            var url = FreeUrl();

            RunServer(id, url, own, urls =>
            {
                CommandServerFacade.ExecuteCommand(new ModifyStorageLocationRequest(urls, auth, auth, new ServerLocation(url, null), id, "test"));
                Assert.Throws<ConfigStorageException>(() => CommandServerFacade.ExecuteCommand(new DeactivateStorageRequest(url, AuthInfo.CreateFromStrings("nobody", passHash))));
                CommandServerFacade.ExecuteCommand(new DeactivateStorageRequest(url, auth));
            });

            RunServer(id, url, own, urls =>
            {
                var refused = Assert.Throws<ConfigStorageException>(() => new ConfigStorageServerClient(urls, auth).ReceiveStorageCommonConfigInfo());
                // An inactive store gives no configuration to check credentials against.
                Assert.IsType<ConfigStorageAuthException>(refused.InnerException.InnerException);
            }, activate: false);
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
