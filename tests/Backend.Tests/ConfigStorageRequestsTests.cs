using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using ConfigStorage.Requests;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.ClientServer.SelfDiagnostics;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.IpDevices.Commands.PTZ;
using Gardalor.IpDevices.Commands.PTZ.Position;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    // The store's requests ConfigStorageModule registers, answered by the server over 127.0.0.1 through the running
    // server's modules (ConnectionModule, ConfigStorageModule and the raw "command" request's RequestProcessorLocator):
    // the store's status (read through the store's client), the servers' connection times, this server's own config
    // revisions and those of the multi-server backup the plug-in keeps, the store made anew on a server by an admin of
    // this server; the server-address request; the writing requests, whose data reads back the same from the store's
    // files by a store made anew on the same folder (as after a restart); the self-diagnostics requests; and the
    // requests behind the licence, whose processors the running server finds (not 404) and which it refuses without a
    // key (403).
    [Collection("Environment.ExitCode")]
    public class ConfigStorageRequestsTests : IDisposable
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

        internal sealed class App : IChannelEvents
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

        // GetFullConfigRequest (the store's whole configuration, which merging two systems asks the attached system for):
        // the running server finds its processor and, without a key, refuses it (403). Behind the licence, the processor
        // the module gives answers the store's configuration to who may configure it, and refuses a wrong password and a
        // user without the right to configure.
        [Fact]
        public void TheStoresWholeConfigurationIsGivenToWhoMayConfigure()
        {
            var own = Own();
            var channel = new SecChannel { Name = "cam" };
            own.ChannelsConfig.AddChannel(own.ChannelsConfig.RootSecObject, channel);
            own.AddUser(new User { Name = "operator", PassHash = PassHash, Group = new UserGroup { Name = "Operators" } });
            RunStore(own, (url, locator) =>
            {
                Assert.Equal(HttpStatusCode.Forbidden, Refusal(new GetFullConfigRequest(new ServerUrls(url), Root)));

                var processors = locator.Resolve<IRequestProcessorLocator>();
                Func<AuthInfo, System.Collections.Generic.IList<object>> get = auth =>
                {
                    var request = new GetFullConfigRequest(new ServerUrls(url), auth);
                    return processors.ProcessRequest(request, new RequestParameters(null, null, null, null, null, auth, null)).Process(request);
                };
                var config = Assert.IsType<CommonConfig>(Assert.Single(get(Root)));
                Assert.Equal("cam", config.ChannelsConfig.SecChannels.Single(c => c.Id == channel.Id).Name);
                var wrong = Assert.Throws<ConfigStorageException>(() => get(AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("wrong"))));
                Assert.IsType<ConfigStorageAuthException>(wrong.InnerException);
                var viewer = Assert.Throws<ConfigStorageException>(() => get(AuthInfo.CreateFromStrings("operator", PassHash)));
                Assert.IsType<ConfigStorageNoRigthsToConfigureException>(viewer.InnerException);
            });
        }

        internal static CommonConfig Config;

        internal sealed class OwnServerWithoutId : ISingleServerConfigReader
        {
            public SingleServerConfig TryGetSingleServerConfig() => new SingleServerConfig(Config);
            public Guid TryGetServerId() => Guid.Empty;
        }

        internal sealed class FreshSettings : Gardalor.Config.ConfigProviding.IServerSettingsCache
        {
            public ServerSettings GetCachedServerSettings() => new ServerSettings();
        }

        internal sealed class NoLicence : ILicenseParametersReader
        {
            public LicParams LicenseParameters => null;
        }

        internal sealed class UnlicensedConfigModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
                registry.Register<ConfigStorageModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<ICommonConfigReader>(new CommonConfigHolder(Config));
                registry.RegisterInstance<ISingleServerConfigReader>(new OwnServerWithoutId());
                registry.RegisterInstance<ISingleServerConfigWriter>(new SingleServerConfigModifier(true));
                registry.RegisterInstance<Gardalor.Config.ConfigProviding.IServerSettingsCache>(new FreshSettings());
                registry.RegisterInstance<ILicenseParametersReader>(new NoLicence());
            }
        }

        internal static ServiceRun Run(out string url)
        {
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            var run = CameraServiceFactory.RunService<UnlicensedConfigModule>(new App(url), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            return run;
        }

        private static HttpStatusCode Refusal(ServerRequest request)
        {
            var refused = Assert.Throws<WebException>(() => ServerExecutor.Execute(request));
            return ((HttpWebResponse)refused.Response).StatusCode;
        }

        internal static string Get(string url, string passHash)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:" + passHash));
            using (var answer = (HttpWebResponse)request.GetResponse())
            using (var reader = new System.IO.StreamReader(answer.GetResponseStream()))
                return reader.ReadToEnd();
        }

        internal static string AdminConfig()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            Config.AddUser(new User { Name = "admin", PassHash = passHash, Group = new UserGroup { Name = "Admins", IsAdmin = true } });
            return passHash;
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

        private sealed class StoreModules : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
                registry.Register<ConfigStorageModule>();
            }
        }

        private sealed class FreePortApp : IChannelEvents
        {
            public readonly string Url;
            public IServiceLocator Locator;
            private Gardalor.ClientServer.ClientServerMgr _manager;

            public FreePortApp()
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
            var app = new FreePortApp();
            var run = CameraServiceFactory.RunService<StoreModules>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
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

        [Fact]
        public void ServersLicenceStoredThroughTheServerReadsBackAfterARestart()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            var own = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var server = new SecServer { Name = "main", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = 8080 } };
            own.AddServer(server);

            var app = new FreePortApp();
            var run = CameraServiceFactory.RunService<StoreModules>(app, new CommandLineOptions(new[] { "Server.exe" }, true));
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

        internal sealed class NoChannels : IRtChannelsProvider
        {
            public bool IsRealTimeCameraChannelExist(Guid channelId) => false;
            public RealTimeCameraChannel GetRealTimeCameraChannel(Guid channelId) => null;
            public System.Collections.Generic.IEnumerable<RealTimeCameraChannel> GetAllRealTimeCameraChannels() => new RealTimeCameraChannel[0];
        }

        internal sealed class UnlicensedNoChannelsModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
                registry.Register<ConfigStorageModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<ICommonConfigReader>(new CommonConfigHolder(Config));
                registry.RegisterInstance<ISingleServerConfigReader>(new OwnServerWithoutId());
                registry.RegisterInstance<ISingleServerConfigWriter>(new SingleServerConfigModifier(true));
                registry.RegisterInstance<Gardalor.Config.ConfigProviding.IServerSettingsCache>(new FreshSettings());
                registry.RegisterInstance<ILicenseParametersReader>(new NoLicence());
                registry.RegisterInstance<IRtChannelsProvider>(new NoChannels());
            }
        }

        internal static ServiceRun RunWithoutChannels(out string url)
        {
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            var run = CameraServiceFactory.RunService<UnlicensedNoChannelsModule>(new App(url), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            return run;
        }

        // The remote-client requests that set what a client's monitor shows (its grid, its view, a text on it): the
        // running server finds their processors (not 404); they are behind the licence, so without a key it refuses
        // them (403) and sends the client nothing.
        [Fact]
        public void MonitorCommandsAreAnsweredBehindTheLicence()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var run = RunWithoutChannels(out var url);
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

        internal sealed class ConfigModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
                registry.Register<ConfigStorageModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<ICommonConfigReader>(new CommonConfigHolder(Config));
                registry.RegisterInstance<ISingleServerConfigReader>(new OwnServerWithoutId());
                registry.RegisterInstance<ISingleServerConfigWriter>(new SingleServerConfigModifier(true));
            }
        }

        // The face database size the licences allow is behind the licence: the running server finds the request's
        // processor (not 404) and refuses it without a key (403).
        [Fact]
        public void FaceDatabaseSizeRequestIsAnsweredBehindTheLicence()
        {
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = MD5Helper.MD5Hash("secret") };
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            var run = CameraServiceFactory.RunService<ConfigModule>(new App(url), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var refused = Assert.Throws<WebException>(() => ServerExecutor.Execute(new Gardalor.ClientServer.FaceRecognitionLicense.FaceRecognDatabaseSizeRequest(
                    new ServerUrls(url), Guid.Empty, AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("secret")))));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
            }
            finally
            {
                run.Stop();
            }
        }

        // A user scenario asked to run on a channel that has no scenario of that id is answered with an error status
        // (no event is raised).
        [Fact]
        public void UserScenarioNotOnTheChannelIsAnsweredWithAnError()
        {
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = MD5Helper.MD5Hash("secret") };
            var channel = new SecChannel { Name = "cam" };
            channel.UserScenarios.Add(new UserScenario { Name = "lights" });
            Config.ChannelsConfig.AddChannel(Config.ChannelsConfig.RootSecObject, channel);
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            var run = CameraServiceFactory.RunService<ConfigModule>(new App(url), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var answer = ServerExecutor.Execute(new RunUserScenarioRequest(new ServerUrls(url), channel.Id, Guid.NewGuid(),
                    AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("secret"))));
                Assert.Equal(UserScenarioStatus.Error, Assert.IsType<UserScenarioStatusResponse>(answer).Status);
            }
            finally
            {
                run.Stop();
            }
        }

        // The HTTP "activateuserscenario" (a user runs one of a channel's user scenarios) is answered by its processor
        // on the running server: only for a signed-in user (401 without credentials), with the header that lets a
        // browser page read the answer.
        [Fact]
        public void ActivateUserScenarioIsAnsweredForASignedInUser()
        {
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = MD5Helper.MD5Hash("secret") };
            var channel = new SecChannel { Name = "cam" };
            var scenario = new UserScenario { Name = "lights" };
            channel.UserScenarios.Add(scenario);
            Config.ChannelsConfig.AddChannel(Config.ChannelsConfig.RootSecObject, channel);
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            var run = CameraServiceFactory.RunService<ConfigModule>(new App(url), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var address = url + "activateuserscenario?channelid=" + channel.Id + "&scenarioid=" + scenario.Id;
                var anonymous = (HttpWebRequest)WebRequest.Create(address);
                anonymous.Timeout = 30000;
                var refusal = Assert.Throws<WebException>(() => anonymous.GetResponse().Dispose());
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refusal.Response).StatusCode);

                var request = (HttpWebRequest)WebRequest.Create(address);
                request.Timeout = 30000;
                request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("root:" + MD5Helper.MD5Hash("secret")));
                using (var answer = (HttpWebResponse)request.GetResponse())
                {
                    Assert.Equal(HttpStatusCode.OK, answer.StatusCode);
                    Assert.Equal("*", answer.Headers["Access-Control-Allow-Origin"]);
                }
            }
            finally
            {
                run.Stop();
            }
        }

        internal static IVideoServerBehaviour Channels;

        internal sealed class ConfigAndChannelsModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ConnectionModule>();
                registry.Register<ConfigStorageModule>();
            }

            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.RegisterInstance<ICommonConfigReader>(new CommonConfigHolder(Config));
                registry.RegisterInstance<ISingleServerConfigReader>(new OwnServerWithoutId());
                registry.RegisterInstance<ISingleServerConfigWriter>(new SingleServerConfigModifier(true));
                if (Channels != null)
                    registry.RegisterInstance<IVideoServerBehaviour>(Channels);
            }
        }

        internal static ServiceRun RunWithChannels(out string url)
        {
            var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            var run = CameraServiceFactory.RunService<ConfigAndChannelsModule>(new App(url), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            return run;
        }

        // The HTTP "configex" (the configuration as the signed-in user may see it), from the store's configuration this
        // server keeps: the server and the channel the user's group may watch, not the one forbidden to it; without
        // credentials it is refused (401).
        [Fact]
        public void ConfigExportGivesTheSignedInUserTheServersAndTheChannelsHeMaySee()
        {
            Config = Own();
            var group = new UserGroup { Name = "Operators" };
            Config.AddUser(new User { Name = "admin", PassHash = PassHash, Group = group });
            var allowed = new SecChannel { Name = "gate" };
            var forbidden = new SecChannel { Name = "office" };
            foreach (var channel in new[] { allowed, forbidden })
            {
                Config.ChannelsConfig.AddChannel(Config.ChannelsConfig.RootSecObject, channel);
                Config.ChannelsBindings[channel.Id] = new ChannelBindings { ServerId = Config.Servers.Single().Id };
            }
            Config.ChannelsBindings[forbidden.Id].ForbidRealTimeForGroup(group);
            var run = RunWithChannels(out var url);
            try
            {
                var host = run.Services.Resolve<IConfigServiceHost>();
                var backup = new ConfigService(host.DisabledFeaturesInfo, host);
                host.Initialize(backup, null);
                backup.SaveConfig(Config);

                var anonymous = Assert.Throws<WebException>(() => WebRequest.Create(url + "configex").GetResponse().Dispose());
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)anonymous.Response).StatusCode);
                var answer = JObject.Parse(Get(url + "configex?responsetype=json", PassHash));
                Assert.Equal("main", (string)answer["Servers"].Single()["Name"]);
                Assert.Equal(new[] { allowed.Id }, answer["Channels"].Select(channel => (Guid)channel["Id"]));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // SaveConfigRequest: the running server finds the storage's processor saving a client's configuration (not
        // 404); it is behind the licence, so without a key the server refuses it (403) and saves nothing.
        [Fact]
        public void ConfigurationSaveIsAnsweredBehindTheLicence()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var run = RunWithChannels(out var url);
            try
            {
                var saved = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
                var refused = Assert.Throws<WebException>(() => ServerExecutor.Execute(new SaveConfigRequest(new ServerUrls(url),
                    AuthInfo.CreateFromStrings("root", passHash), saved)));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // RedirectClientSideProcessorRequest (what the built RemoteCommandDispatcher sends the storage server for a
        // client-side command): the running server finds its processor (not 404); it is behind the licence (403).
        [Fact]
        public void RedirectedClientSideCommandIsAnsweredBehindTheLicence()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var run = RunWithChannels(out var url);
            try
            {
                var refused = Assert.Throws<WebException>(() => ServerExecutor.Execute(new Gardalor.ClientServer.RemoteClientControl.RedirectClientSideProcessorRequest(
                    new ServerUrls(url), AuthInfo.CreateFromStrings("root", passHash), null)));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // RemoteClientCommandResultRequest (a client application's result of a remote command, for the waiting
        // RemoteCommandDispatcher): the running server finds its processor (not 404); it is behind the licence (403).
        [Fact]
        public void ClientsRemoteCommandResultIsAnsweredBehindTheLicence()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var run = RunWithChannels(out var url);
            try
            {
                var result = new Gardalor.ClientServer.RemoteClientControl.RemoteClientCommandResult(Guid.NewGuid(), "done", null);
                var refused = Assert.Throws<WebException>(() => ServerExecutor.Execute(new Gardalor.ClientServer.RemoteClientControl.RemoteClientCommandResultRequest(
                    new ServerUrls(url), AuthInfo.CreateFromStrings("root", passHash), result)));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        // The messenger's requests (a message sent to its recipients' clients, a message's reading confirmed): the
        // running server finds their processors (not 404); they are behind the licence (403).
        [Fact]
        public void MessengerRequestsAreAnsweredBehindTheLicence()
        {
            var passHash = MD5Helper.MD5Hash("secret");
            Config = new CommonConfig("system") { SuperUser = "root", SuperPass = passHash };
            var run = RunWithChannels(out var url);
            try
            {
                var auth = AuthInfo.CreateFromStrings("root", passHash);
                var message = new Gardalor.ClientServer.Messenger.Message();
                message.Recipients.Add(new Gardalor.ClientServer.Messenger.MessageRecipient { Id = Guid.NewGuid() });
                var sent = Assert.Throws<WebException>(() => ServerExecutor.Execute(new Gardalor.ClientServer.Messenger.SendMessageRequest(
                    new ServerUrls(url), auth, Guid.Empty, message)));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)sent.Response).StatusCode);
                var confirmed = Assert.Throws<WebException>(() => ServerExecutor.Execute(new Gardalor.ClientServer.Messenger.ConfirmMessageRequest(
                    new ServerUrls(url), auth, Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid())));
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)confirmed.Response).StatusCode);
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
