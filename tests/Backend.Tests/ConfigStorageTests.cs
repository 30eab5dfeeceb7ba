using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Rest.Exceptions;
using Xunit;

namespace Backend.Tests
{
    // The configuration store's files (ConfigManager over a StorageFileSet): what is written reads back the same
    // from a store made anew on the same folder, as after a restart.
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
