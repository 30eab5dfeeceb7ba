using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ConfigStorage.Common;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.Config.ConfigHash;
using Gardalor.ConfigProviding;
using Gardalor.Rest.Exceptions;
using Xunit;

namespace Backend.Tests
{
    // The configuration store's files (ConfigManager over a StorageFileSet) and its service (ConfigStorageService):
    // what is written reads back the same from a store made anew on the same folder, as after a restart; stored
    // revisions and the configuration's hash; the REST system objects (the monitoring form, users) written onto the
    // configuration and read back from the store; the REST people counter's reset interval.
    public class ConfigStorageTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "cs_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_root))
                Directory.Delete(_root, true);
        }

        // StorageFileSet has only its two fixed sets (Default, Fallback); the same five slots are laid on a temp folder.
        private StorageFileSet TempFileSet()
        {
            var ctor = typeof(StorageFileSet).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance).Single();
            return (StorageFileSet)ctor.Invoke(new object[]
            {
                Path.Combine(_root, "ConfigStorage"), "Config.CmnConf", Path.Combine(_root, "ConfigStorage", "Plans"),
                Path.Combine(_root, "ConfigStorage", "StorageStatus"), Path.Combine(_root, "ConfigStorage", "VideowallConfig")
            });
        }

        [Fact]
        public void ConfigWrittenToStoreReadsBackAfterRestart()
        {
            var files = TempFileSet();
            var store = new ConfigManager(files, ErrorReporter.GetLogger("ConfigStorage"));
            Assert.False(store.ReadStorageStatus().IsActive);

            var config = new CommonConfig("system");
            var server = new SecServer { Name = "main", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = 8080 } };
            config.AddServer(server);
            config.AddUser(new User { Name = "root", Group = new UserGroup { Name = "Admins", CanConfigure = true } });
            store.WriteStorageStatus(StorageStatus.Active);
            store.WriteConfig(config);
            store.WritePlan(server.Id.ToString(), new byte[] { 1, 2, 3 });

            var restarted = new ConfigManager(files, ErrorReporter.GetLogger("ConfigStorage"));
            Assert.True(restarted.ReadStorageStatus().IsActive);
            var read = restarted.ReadConfig();
            Assert.NotSame(config, read);
            Assert.Equal(config.RevId, read.RevId);
            Assert.Equal("system", read.Name);
            Assert.Equal("http://127.0.0.1:8080", read.GetServer(server.Id).GetServerUrl());
            Assert.True(read.Users.Single().Group.CanConfigure);
            Assert.Equal(new byte[] { 1, 2, 3 }, restarted.ReadPlan(server.Id));
            Assert.Empty(restarted.FindIdsWithMissingPlans(new[] { server.Id }.ToList()));
        }

        // Deactivating clears the store: after a restart it is inactive and has no configuration to give.
        [Fact]
        public void ClearedStoreHasNoConfigAfterRestart()
        {
            var store = new ConfigManager(TempFileSet(), ErrorReporter.GetLogger("ConfigStorage"));
            store.WriteStorageStatus(StorageStatus.Active);
            store.WriteConfig(new CommonConfig("system"));
            store.ClearStorage();

            var restarted = new ConfigManager(TempFileSet(), ErrorReporter.GetLogger("ConfigStorage"));
            Assert.False(restarted.ReadStorageStatus().IsActive);
            Assert.Throws<ConfigStorageException>(() => restarted.ReadConfig());
        }

        [Fact]
        public void PlanNameOutsideThePlansFolderIsRefused()
        {
            var store = new ConfigManager(TempFileSet(), ErrorReporter.GetLogger("ConfigStorage"));
            Assert.Throws<ArgumentException>(() => store.WritePlan(Path.Combine("..", "escaped"), new byte[] { 1 }));
        }

        // The server's own configuration, which activating the store copies into it.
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

        private ConfigStorageService StorageService(StorageFileSet files, CommonConfig ownConfig)
        {
            var settings = new ConnectionSettings();
            return new ConfigStorageService(new TimedServersConnections(), new OwnConfig(ownConfig), new VideowallLicenseChecker(settings),
                new ConfigManager(files, ErrorReporter.GetLogger("ConfigStorage")), new NoMonitoring(), settings);
        }

        private static CommonConfig ServerOwnConfig(out SecServer server, out SecChannel channel)
        {
            var config = new CommonConfig("system");
            server = new SecServer { Name = "main", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = 8080 } };
            config.AddServer(server);
            channel = new SecChannel { Name = "cam" };
            config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
            config.ChannelsBindings[channel.Id] = new ChannelBindings { ServerId = server.Id };
            return config;
        }

        // The store's service: activating copies the server's own configuration in; a configuration saved from the
        // stored revision is kept as a new revision and reads back the same from a service made anew on the folder.
        [Fact]
        public void ActivatedStoreKeepsSavedRevisionAfterRestart()
        {
            var files = TempFileSet();
            var own = ServerOwnConfig(out var server, out var channel);
            var storage = StorageService(files, own);
            Assert.Throws<ConfigStorageInactiveException>(() => storage.GetConfig());

            storage.RemoveServerConfig(server.Id);
            // A client edits its own copy, as it gets it over the network.
            var config = storage.GetConfig().GetDeepCopy();
            var activatedRevision = config.RevId;
            config.Name = "renamed";
            storage.SaveConfig(config);

            var restarted = StorageService(files, new CommonConfig());
            var read = restarted.GetConfig();
            Assert.Equal("renamed", read.Name);
            Assert.Equal(activatedRevision, read.PrevRevId);
            Assert.NotEqual(activatedRevision, read.RevId);
            Assert.Equal(channel.Id, read.ChannelsConfig.SecChannels.Single().Id);
            Assert.Equal(ServerAttachmentStatus.Attached, restarted.GetServerAttachmentStatus(server.Id));
            Assert.Equal(ServerAttachmentStatus.Detached, restarted.GetServerAttachmentStatus(Guid.NewGuid()));
        }

        // A configuration not made from the revision the store holds is refused, and the stored one stays.
        [Fact]
        public void SaveFromStaleRevisionIsRefused()
        {
            var storage = StorageService(TempFileSet(), ServerOwnConfig(out var server, out _));
            storage.RemoveServerConfig(server.Id);
            var first = storage.GetConfig().GetDeepCopy();
            var second = storage.GetConfig().GetDeepCopy();
            storage.SaveConfig(first);

            second.Name = "stale";
            Assert.Throws<ConfigStorageConfigurationSaveException>(() => storage.SaveConfig(second));
            Assert.Equal("system", storage.GetConfig().Name);
        }

        // The configuration's hash (128-bit MurmurHash3 of its serialized form, 32 hex digits) is the same for the
        // configuration read back from the store and changes with the configuration.
        [Fact]
        public void ConfigHashSurvivesTheStoreAndFollowsChanges()
        {
            var files = TempFileSet();
            var config = ServerOwnConfig(out _, out _);
            new ConfigManager(files, ErrorReporter.GetLogger("ConfigStorage")).WriteConfig(config);
            var hash = config.PrepareForHash().GetCommonConfigHash();

            var read = new ConfigManager(files, ErrorReporter.GetLogger("ConfigStorage")).ReadConfig();
            Assert.Equal(32, hash.Length);
            Assert.Equal(hash, read.PrepareForHash().GetCommonConfigHash());
            read.Name = "renamed";
            Assert.NotEqual(hash, read.PrepareForHash().GetCommonConfigHash());
        }

        // REST system: the monitoring form is written onto the configuration (all servers when asked, the interval in
        // seconds kept as milliseconds) and read back from the store the same; a proxy server the system lacks is refused.
        [Fact]
        public void RestMonitoringFormRoundTripsThroughTheStore()
        {
            var files = TempFileSet();
            var config = ServerOwnConfig(out var server, out _);
            var mapper = new MonitoringConfigMapper();
            mapper.ModifyConfig(config, new ConfigStorage.Rest.Configure.Objects.System.RestMonitoringInfoDescription
            {
                MonitoringEnabled = true, MonitoringUrl = "http://127.0.0.1:8889", MonitoringPushIntervalSeconds = 5, IncludeAllServers = true
            });
            new ConfigManager(files, ErrorReporter.GetLogger("ConfigStorage")).WriteConfig(config);

            var read = new ConfigManager(files, ErrorReporter.GetLogger("ConfigStorage")).ReadConfig();
            Assert.Equal(5000, read.MonitoringInfo.MonitoringPushIntervalMs);
            var form = mapper.ToRestMonitoringInfo(read.MonitoringInfo);
            Assert.Equal(5, form.MonitoringPushIntervalSeconds);
            Assert.Equal(new[] { server.Id }, form.ServerIds);

            form.ProxySettings = new ConfigStorage.Rest.Configure.Objects.System.RestMonitoringProxySettings { ProxyServerEnabled = true, ProxyServerId = Guid.NewGuid() };
            Assert.Throws<RestParsingException>(() => mapper.ModifyConfig(read, form));
        }

        // REST system users: a user added through the REST object is kept with its group, password hash and block,
        // reads back from the store the same; a second user with the same login is refused.
        [Fact]
        public void RestUserAddedIsStoredAndDuplicateLoginRefused()
        {
            var files = TempFileSet();
            var config = new CommonConfig("system");
            var group = new UserGroup { Name = "Operators" };
            config.AddUserGroup(group);
            var mapper = new UserRestMapper();
            var restUser = new ConfigStorage.Rest.Configure.Objects.System.RestUser
            {
                Id = Guid.NewGuid(), GroupId = group.Id, Login = "op", NewPassword = "secret", UserBlocked = true
            };
            mapper.AddUserToConfig(config, restUser);
            new ConfigManager(files, ErrorReporter.GetLogger("ConfigStorage")).WriteConfig(config);

            var read = new ConfigManager(files, ErrorReporter.GetLogger("ConfigStorage")).ReadConfig();
            var user = read.GetUserById(restUser.Id);
            Assert.Equal(Gardalor.MD5Helper.MD5Hash("secret"), user.PassHash);
            var back = mapper.ToRestUser(user);
            Assert.Equal(("op", group.Id, (bool?)true), (back.Login, back.GroupId, back.UserBlocked));

            restUser.Id = Guid.NewGuid();
            Assert.Throws<RestParsingException>(() => mapper.AddUserToConfig(read, restUser));
        }

        // REST people counting: the counter's reset interval is given in hours, and only 0, 12, 24 and 168 name a period.
        [Fact]
        public void PeopleCounterResetIntervalMapsOnlyKnownHours()
        {
            var converter = new CountResetPeriodConverter();
            Assert.Equal(CntResetPeriodType.Week, converter.ToCountResetPeriodType(168));
            Assert.Equal(12, converter.ToIntervalInHours(CntResetPeriodType.HalfDay));
            Assert.Throws<RestParsingException>(() => converter.ToCountResetPeriodType(6));
        }
    }
}
