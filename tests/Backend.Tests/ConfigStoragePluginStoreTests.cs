using System;
using System.IO;
using System.Linq;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Xunit;

namespace Backend.Tests
{
    // The plug-in's own store (ConfigStorageServiceInitializer's StorageReader over the store folder, its backup the
    // plug-in's ConfigService over the backup folder): activated on this server it is built from the server's
    // backup; a save must be made on the stored revision, and only a change the servers must follow (a channel
    // added) gives a new critical revision.
    [Collection("Environment.ExitCode")]
    public class ConfigStoragePluginStoreTests : IDisposable
    {
        private readonly bool _storeExisted = Directory.Exists(ConfigStoragePaths.ConfigStorageRootPath);

        private readonly bool _backupExisted = Directory.Exists(ConfigStoragePaths.BackupRootPath);

        public void Dispose()
        {
            if (!_storeExisted && Directory.Exists(ConfigStoragePaths.ConfigStorageRootPath))
                Directory.Delete(ConfigStoragePaths.ConfigStorageRootPath, true);
            if (!_backupExisted && Directory.Exists(ConfigStoragePaths.BackupRootPath))
                Directory.Delete(ConfigStoragePaths.BackupRootPath, true);
        }

        [Fact]
        public void TheStoreIsBuiltFromTheBackupAndOnlyAChannelChangeGivesANewCriticalRevision()
        {
            var disabled = new DisabledFeaturesInfo(true, true);
            var backup = new ConfigService(disabled, null);
            var own = new CommonConfig("system") { SuperUser = "root", SuperPass = "hash" };
            var server = new SecServer { Name = "main", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = 8080 } };
            own.AddServer(server);
            backup.SaveConfig(own);

            var initializer = new ConfigStorageServiceInitializer();
            initializer.Initialize(backup, new TimedServersConnectionsTracker(), new VideowallLicenseProtector(disabled), disabled);
            initializer.StorageAccess.DeactivateStorage();
            initializer.StorageAccess.ActivateStorage(server.Id);

            // The store hands out the config it keeps, so its revisions are noted before each save.
            var stored = initializer.StorageStatus.GetConfig();
            Assert.Equal(server.Id, stored.Servers.Single().Id);
            var revId = stored.RevId;
            var criticalRevId = stored.CriticalRevId;

            // Renamed only: a new revision, the critical one kept.
            var renamed = initializer.StorageStatus.GetConfig();
            renamed.Name = "renamed";
            initializer.StorageAccess.SaveConfig(renamed);
            var afterRename = initializer.StorageStatus.GetConfig();
            Assert.Equal("renamed", afterRename.Name);
            Assert.Equal(revId, afterRename.PrevRevId);
            Assert.NotEqual(revId, afterRename.RevId);
            Assert.Equal(criticalRevId, afterRename.CriticalRevId);

            // A save made on the older revision is refused.
            var older = initializer.StorageStatus.GetConfig().GetDeepCopy();
            older.RevId = revId;
            Assert.Throws<ConfigStorageConfigurationSaveException>(() => initializer.StorageAccess.SaveConfig(older));

            // A channel added: a new critical revision.
            var withChannel = initializer.StorageStatus.GetConfig().GetDeepCopy();
            withChannel.ChannelsConfig.AddChannel(withChannel.ChannelsConfig.RootSecObject, new SecChannel { Name = "cam" });
            initializer.StorageAccess.SaveConfig(withChannel);
            Assert.NotEqual(criticalRevId, initializer.StorageStatus.GetConfig().CriticalRevId);
        }
    }
}
