using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ConfigStorage.Common;
using ConfigStorage.StorageProviding;
using Gardalor;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    // The config-storage plug-in's start on a server (ServerStorageInitializer.EnsureCurrentServerStorage): a server
    // that knows no store creates one on itself (backup, activation, its one-server config, the store's location kept
    // by the server's StorageAccessService); a server attached to a store somewhere else only gets its own config. The
    // storage sync (ServerProvidingWorker) compares this machine's clock with the store it is started on.
    [Collection("Environment.ExitCode")]
    public class ConfigStoragePluginStorageTests : IDisposable
    {
        private static readonly string[] StorageInfoFiles = new[] { "", ".bak", ".tmp" }.Select(s => StoragePaths.ServerConfigsPath + s).ToArray();

        private readonly Dictionary<string, byte[]> _savedFiles = StorageInfoFiles.Where(File.Exists).ToDictionary(f => f, File.ReadAllBytes);

        public ConfigStoragePluginStorageTests()
        {
            foreach (var file in StorageInfoFiles.Where(File.Exists))
                File.Delete(file);
        }

        public void Dispose()
        {
            foreach (var file in StorageInfoFiles.Where(File.Exists))
                File.Delete(file);
            foreach (var saved in _savedFiles)
                File.WriteAllBytes(saved.Key, saved.Value);
        }

        // This server's own id and one-server config (kept in memory here).
        private sealed class OwnServer : ISingleServerConfigReader, ISingleServerConfigWriter
        {
            public readonly Guid Id = Guid.NewGuid();
            public SingleServerConfig Saved;
            public SingleServerConfig TryGetSingleServerConfig() => Saved;
            public Guid TryGetServerId() => Id;
            public void SaveSingleServerConfig(SingleServerConfig singleServerConfig) { Saved = singleServerConfig; }
            public Guid GenerateNewServerId() => throw new NotSupportedException();
            public ServerSettings GenerateNewServerSettings() => throw new NotSupportedException();
        }

        // Records what the store's backup and the store itself are told (their classes are not in this test).
        private sealed class Store : IConfigStorageService, IConfigStorageWriter
        {
            public readonly List<CommonConfig> BackedUp = new List<CommonConfig>();
            public readonly List<Guid> Activated = new List<Guid>();
            public void SaveConfig(CommonConfig config) { BackedUp.Add(config); }
            public void ActivateStorage(Guid serverId) { Activated.Add(serverId); }
            public void SaveVideowallConfig(VideowallConfig config) => throw new NotSupportedException();
            public void SaveServerBytes(string path, byte[] data) => throw new NotSupportedException();
            public CommonConfig GetConfig() => throw new NotSupportedException();
            public CommonConfig GetSingleUserConfig(AuthInfo authInfo, string connectedServerUrl, Guid connectedServerId) => throw new NotSupportedException();
            public VideowallConfig GetVideowallConfig() => throw new NotSupportedException();
            public byte[] GetServerFile(Guid serverId) => throw new NotSupportedException();
            public void MakeBackup(CommonConfig newConfig) => throw new NotSupportedException();
            public void SaveServerLicense(LicParams param, Guid serverId) => throw new NotSupportedException();
            public void AttachSystemAndSaveConfig(CommonConfig attachableConfig) => throw new NotSupportedException();
            public void DeactivateStorage() => throw new NotSupportedException();
            public void DetachServer(Guid serverId) => throw new NotSupportedException();
            public void SetServerName(Guid serverId, string name) => throw new NotSupportedException();
            public void SetServerStatus(Guid serverId, int status) => throw new NotSupportedException();
            public void SaveServerFile(byte[] file, Guid serverId) => throw new NotSupportedException();
            public void SaveServerPath(string path, Guid serverId) => throw new NotSupportedException();
        }

        private sealed class Host : IConfigServiceHost, IServiceInitializer
        {
            public Host(OwnServer own, Store store)
            {
                SingleServerConfigReader = own;
                SingleServerConfigStore = own;
                StorageService = new StorageAccessService(own);
                ConfigStorageService = store;
                StorageAccess = store;
            }
            public ISingleServerConfigReader SingleServerConfigReader { get; }
            public ISingleServerConfigWriter SingleServerConfigStore { get; }
            public IStorageService StorageService { get; }
            public IConfigStorageService ConfigStorageService { get; }
            public DisabledFeaturesInfo DisabledFeaturesInfo => null;
            public FallbackSettingsReader ServerIdProvider => null;
            public IConfigStorageWriter StorageAccess { get; }
            public IConfigStorageReader StorageStatus => null;
            public void Initialize(IConfigStorageService configStorageService, ServerProvidingWorker storageSyncProcessor) => throw new NotSupportedException();
            public void Initialize(IConfigStorageService configStorageService, TimedServersConnectionsTracker connectionsTracker, VideowallLicenseProtector licenseProtector, DisabledFeaturesInfo disabledFeaturesInfo) => throw new NotSupportedException();
        }

        [Fact]
        public void AServerWithoutAStoreCreatesItOnItselfOnce()
        {
            var own = new OwnServer();
            var store = new Store();
            var host = new Host(own, store);
            // The server's own one-server config, kept from before it knew a store (its system account set).
            var ownConfig = new CommonConfig { SuperUser = "system", SuperPass = "hash" };
            ownConfig.AddServer(new SecServer { Id = own.Id, ServerNetworkInfo = new ServerNetworkInfo { Ip = "10.0.0.5", Port = 8082 } });
            own.Saved = new SingleServerConfig(ownConfig);

            new ServerStorageInitializer(host, host).EnsureCurrentServerStorage(8082);

            Assert.Same(ownConfig, store.BackedUp.Single());
            Assert.Equal(new[] { own.Id }, store.Activated);
            Assert.Same(ownConfig, own.Saved.Config);
            var storageInfo = host.StorageService.GetStorageInfo();
            Assert.Equal("http://127.0.0.1:8082", storageInfo.StorageLocation.HttpUrl);
            Assert.Equal(own.Id, storageInfo.StorageId);
            Assert.Equal("system", storageInfo.StorageAuthInfo.UserName);

            // The store now stands on this server and its config lists it: a second start changes nothing.
            new ServerStorageInitializer(host, host).EnsureCurrentServerStorage(8082);
            Assert.Single(store.Activated);
            Assert.Single(store.BackedUp);
        }

        [Fact]
        public void AServerAttachedToAStoreElsewhereOnlyGetsItsOwnConfig()
        {
            var own = new OwnServer();
            var store = new Store();
            var host = new Host(own, store);
            var storeId = Guid.NewGuid();
            host.StorageService.SaveStorageInfo(AuthInfo.CreateFromStrings("root", ""),
                new StorageInfo(AuthInfo.CreateFromStrings("root", ""), new Gardalor.ClientServer.ServerLocation("http://127.0.0.1:9000", null), storeId));

            new ServerStorageInitializer(host, host).EnsureCurrentServerStorage(8082);

            var server = own.Saved.Config.Servers.Single();
            Assert.Equal(own.Id, server.Id);
            Assert.Equal("127.0.0.1", server.ServerNetworkInfo.Ip);
            Assert.Equal(8082, server.Port);
            Assert.Empty(store.Activated);
            Assert.Empty(store.BackedUp);
            Assert.Equal(storeId, host.StorageService.GetStorageInfo().StorageId);
        }

        // A store's client answering with its clock (the same as this machine's, so no time is set here).
        private sealed class StoreClock : IServerConfigClient
        {
            public int Reads;
            public DateTimeLabel ReceiveDateTimeLabel() { System.Threading.Interlocked.Increment(ref Reads); return new DateTimeLabel(DateTime.UtcNow); }
            public void SaveServerLicense(LicParams param, Guid serverId) => throw new NotSupportedException();
            public void RemoveServerConfig(Guid serverId) => throw new NotSupportedException();
            public void SaveServerState(Guid serverId, Gardalor.ClientServer.PortSettings portSettings) => throw new NotSupportedException();
            public void SendServerPlatformInformation(Guid changedServerId, PlatformInformation platformInformation) => throw new NotSupportedException();
            public void SendServerBytes(byte[] bytes, Guid serverId) => throw new NotSupportedException();
            public CommonConfig ReceiveConfig() => throw new NotSupportedException();
            public StorageStatus ReceiveStorageStatus() => throw new NotSupportedException();
            public byte[] ReceiveServerConfigBytes(Guid serverId) => throw new NotSupportedException();
            public CommonConfigInfo ReceiveStorageCommonConfigInfo() => throw new NotSupportedException();
            public VideowallConfig ReceiveVideowallConfig() => throw new NotSupportedException();
            public ServerAttachmentStatus ReceiveServerAttachmentStatus(Guid serverId) => throw new NotSupportedException();
            public void SendServerUrl(string url, Guid serverId) => throw new NotSupportedException();
            public byte[] ReceiveSerializedConfig() => throw new NotSupportedException();
            public Gardalor.ClientServer.RemoteClientControl.SystemRemoteClientsInfo ReceiveRemoteClientsInfo() => throw new NotSupportedException();
        }

        [Fact]
        public void TheStorageSyncComparesClocksWithTheStoreItIsStartedOn()
        {
            var worker = new ServerProvidingWorker(new TimeSynchronizer(new SystemClockController()));
            var first = new StoreClock();
            var second = new StoreClock();

            worker.StartSync(first);
            Assert.True(SpinWait.SpinUntil(() => first.Reads == 10, 10000));
            // A storage change restarts the sync on the new store.
            worker.StartSync(second);
            Assert.True(SpinWait.SpinUntil(() => second.Reads == 10, 10000));
        }
    }
}
