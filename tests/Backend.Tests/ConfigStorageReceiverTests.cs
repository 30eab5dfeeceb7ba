using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ConfigStorage.Common;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.Config.ConfigHash;
using Gardalor.ConfigProviding;
using Gardalor.Rest.Exceptions;
using Xunit;

namespace Backend.Tests
{
    // The store's time: the plug-in's store receiver (ConfigStorageClient) asks a store served over 127.0.0.1 for it,
    // and the server's TimeSynchronizer checks its clock against it. The ConfigStorageModule registers the store's
    // service and processors with the server's run; once the service is set up over the store's files and the store is
    // active, the server's request manager on 127.0.0.1 answers the store's time to the superuser.
    [Collection("Environment.ExitCode")]
    public class ConfigStorageReceiverTests : IDisposable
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

        private class ClockSetter : ISystemTimeSetter
        {
            public readonly List<DateTime> Set = new List<DateTime>();
            public void SetSystemTime(DateTime utcTime) { Set.Add(utcTime); }
        }

        // A store whose clock runs the given time ahead of this computer's.
        private class StoreAhead : IConfigStorageReceiver
        {
            private readonly TimeSpan _ahead;
            public StoreAhead(TimeSpan ahead) { _ahead = ahead; }
            public DateTimeLabel ReceiveDateTimeLabel() => new DateTimeLabel(DateTime.UtcNow + _ahead);
            public void SaveServerLicense(LicParams param, Guid serverId) => throw new NotSupportedException();
            public void SendAttachSystemToStorage(CommonConfig attachableConfig) => throw new NotSupportedException();
            public void ResetAttachments() => throw new NotSupportedException();
            public void DeleteServerConfig(Guid serverId) => throw new NotSupportedException();
            public void SetServerStatus(Guid serverId, int status) => throw new NotSupportedException();
            public void SaveVideowallConfig(VideowallConfig config) => throw new NotSupportedException();
            public void SaveServerFile(byte[] file, Guid serverId) => throw new NotSupportedException();
            public CommonConfig ReceiveConfig() => throw new NotSupportedException();
            public StorageStatus ReceiveStorageStatus() => throw new NotSupportedException();
            public byte[] ReceiveServerFile(Guid serverId) => throw new NotSupportedException();
            public CommonConfigInfo ReceiveStorageCommonConfigInfo() => throw new NotSupportedException();
            public VideowallConfig ReceiveVideowallConfig() => throw new NotSupportedException();
            public SingleServerConfig ReceiveSingleServerConfig(Guid serverId) => throw new NotSupportedException();
            public ServerAttachmentStatus ReceiveServerAttachmentStatus(Guid serverId) => throw new NotSupportedException();
            public void SaveServerPath(string path, Guid serverId) => throw new NotSupportedException();
            public SystemRemoteClientsInfo ReceiveRemoteClientsInfo() => throw new NotSupportedException();
        }

        [Fact]
        public void StoresTimeReadThroughTheReceiverLeavesAClockInStepAlone()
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

                var receiver = new ConfigStorageClient(app.Url, AuthInfo.CreateFromStrings("root", passHash));
                var before = DateTime.UtcNow;
                var storeTime = receiver.ReceiveDateTimeLabel().DateTimeUtc;
                Assert.InRange(storeTime, before.AddSeconds(-1), DateTime.UtcNow.AddSeconds(1));

                var clock = new ClockSetter();
                new TimeSynchronizer(clock).SynchronizeTime(receiver);
                Assert.Empty(clock.Set);

                var refused = new ConfigStorageClient(app.Url, AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("wrong")));
                Assert.Throws<ConfigStorageException>(() => refused.ReceiveDateTimeLabel());
            }
            finally
            {
                run.Stop();
            }
        }

        [Fact]
        public void AClockTenSecondsBehindTheStoreIsSetToTheStoresTime()
        {
            var clock = new ClockSetter();
            new TimeSynchronizer(clock).SynchronizeTime(new StoreAhead(TimeSpan.FromSeconds(10)));

            var set = Assert.Single(clock.Set);
            Assert.InRange((set - DateTime.UtcNow).TotalSeconds, 9, 11);
        }

        [Fact]
        public void ActiveStoreAnswersItsTimeToTheSuperuserOnly()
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
                var before = DateTime.UtcNow;
                var label = (DateTimeLabel)Gardalor.ClientServer.ServerExecutor.Execute(
                    new ConfigStorage.Requests.GetStorageDateTimeLabelRequest(urls, AuthInfo.CreateFromStrings("root", passHash)));
                Assert.InRange(label.DateTimeUtc, before, DateTime.UtcNow);

                var refused = Assert.Throws<ConfigStorageException>(() => Gardalor.ClientServer.ServerExecutor.Execute(
                    new ConfigStorage.Requests.GetStorageDateTimeLabelRequest(urls, AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("wrong")))));
                Assert.IsType<ConfigStorageAuthException>(refused.InnerException);
            }
            finally
            {
                run.Stop();
            }
        }
    }
}
