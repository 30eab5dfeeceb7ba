using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Backend.Tests
{
    // The server's start path (ServiceStartup.Run): a ServiceWrapper around the application, run by
    // CameraServiceFactory.RunService with the root module; modules register, the application is
    // constructed and set going, and released when its run is terminated.
    [Collection("Environment.ExitCode")] // a run sets the process exit code: runs do not go side by side
    public class ServerTests
    {
        public interface IReader { }
        public interface IController { }
        public sealed class Manager : IReader, IController { }
        public sealed class Consumer
        {
            public Consumer(IReader reader) { Reader = reader; }
            public IReader Reader { get; }
        }

        public sealed class ChildModule : RegistrationModule
        {
            public override void RegisterServices(ServiceRegistry2 registry, ExecutionContext context)
            {
                registry.Register<IReader, Manager>();
                registry.Register<IController, Manager>();
            }
        }

        public sealed class RootModule : RegistrationModule
        {
            public override void RegisterModules(ModuleRegistry registry, ExecutionContext context)
            {
                registry.Register<ChildModule>();
                registry.Register<ChildModule>();
            }

            public override void RegisterProcessors(ProcessorRegistry registry, ExecutionContext context)
            {
                registry.Register<Consumer>();
            }
        }

        private sealed class App : IChannelEvents
        {
            public readonly List<string> Steps = new List<string>();
            public IServiceLocator Locator;

            public void Construct(IServiceLocator serviceLocator) { Locator = serviceLocator; Steps.Add("construct"); }
            public void Run(ApplicationTerminator appTerminator) { Steps.Add("run"); appTerminator.Terminate(3, "done"); }
            public void Release() { Steps.Add("release"); }
        }

        [Fact]
        public void RunRegistersModulesOnceAndStartsThenReleasesTheWrappedApplication()
        {
            var app = new App();
            var wrapper = new ServiceWrapper(app, new ServiceInstaller("GalsaVel"));
            wrapper.Started += (s, e) => app.Steps.Add("started:" + ((ServiceWrapper)s).ServiceInstaller.ServiceName);
            wrapper.Stopped += (s, e) => app.Steps.Add("stopped");
            var run = CameraServiceFactory.RunService<RootModule>(wrapper, new CommandLineOptions(new[] { "Server.exe" }, true));

            run.Run();

            Assert.Equal(new[] { "construct", "run", "started:GalsaVel", "release", "stopped" }, app.Steps);
            Assert.Equal(2, run.Modules.Modules.Count);
            Assert.IsType<ChildModule>(run.Modules.Modules[0]);
            Assert.Equal(new[] { typeof(Consumer) }, run.Processors.ProcessorTypes);
            // One implementation bound under two contracts is one object, also for its dependants.
            var manager = app.Locator.Resolve<IReader>();
            Assert.Same(manager, app.Locator.Resolve<IController>());
            Assert.Same(manager, app.Locator.Resolve<Consumer>().Reader);
            Assert.Equal(3, Environment.ExitCode);
            Environment.ExitCode = 0;
        }

        public interface IMissing { }
        public sealed class NeedsMissing { public NeedsMissing(IMissing missing) { } }

        [Fact]
        public void AServiceNobodyRegisteredIsAnError()
        {
            var registry = new ServiceRegistry2();
            Assert.Null(registry.TryResolve<IMissing>());
            Assert.Throws<InvalidOperationException>(() => registry.Resolve<NeedsMissing>());
        }

        // A start step of the server (InitializeServices): the additional software folders of the old layout move to
        // the updates folder; a folder already there is kept and its old copy removed.
        [Fact]
        public void StartMovesTheOldAdditionalSoftwareFoldersToTheUpdatesFolder()
        {
            var oldRoot = AppPaths.AdditionalSoftComponentsDirectoryPath;
            var newRoot = AppPaths.GetAdditionalSoftUpdatesDirectoryPath();
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(oldRoot, "Folder01", "sub"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(oldRoot, "Folder01", "sub", "a.txt"), "old");
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(oldRoot, "Folder02"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(oldRoot, "Folder02", "b.txt"), "old");
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(newRoot, "Folder02"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(newRoot, "Folder02", "b.txt"), "new");
            try
            {
                LegacyFolderMigrator.RemoveAdditionalSoftComponents();

                Assert.Equal("old", System.IO.File.ReadAllText(System.IO.Path.Combine(newRoot, "Folder01", "sub", "a.txt")));
                Assert.Equal("new", System.IO.File.ReadAllText(System.IO.Path.Combine(newRoot, "Folder02", "b.txt")));
                Assert.False(System.IO.Directory.Exists(System.IO.Path.Combine(oldRoot, "Folder01")));
                Assert.False(System.IO.Directory.Exists(System.IO.Path.Combine(oldRoot, "Folder02")));
            }
            finally
            {
                System.IO.Directory.Delete(oldRoot, true);
                System.IO.Directory.Delete(newRoot, true);
            }
        }

        // The server's config backup (SnapshotArchiver.BackUp, run by ConfigBackupManager): a dated snapshot of the
        // files and settings, after pruning the root of entries that are no dated snapshot.
        [Fact]
        public void BackUpWritesADatedSnapshotAndPrunesWhatIsNoSnapshot()
        {
            var root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "snapshots_" + Guid.NewGuid().ToString("N"));
            var source = System.IO.Path.Combine(root + "_src", "settings.xml");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(source));
            System.IO.File.WriteAllText(source, "<settings/>");
            for (var i = 0; i < 9; i++)
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(root, new DateTime(2026, 1 + i, 1).ToString("yyyy-MM-dd HH.mm.ss")));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(root, "not a snapshot"));
            var server = Guid.NewGuid();
            var time = new DateTime(2026, 12, 13, 10, 0, 0, 5);

            new SnapshotArchiver(time, root, server, new List<string> { source }, new List<string> { source }, root + "_none").BackUp();

            Assert.False(System.IO.Directory.Exists(System.IO.Path.Combine(root, "not a snapshot")));
            Assert.Equal(10, System.IO.Directory.GetDirectories(root).Length);
            var snapshot = System.IO.Path.Combine(root, "2026-12-13 10.00.00.005", server.ToString("N"));
            Assert.Equal("<settings/>", System.IO.File.ReadAllText(System.IO.Path.Combine(snapshot, "Files", "settings.xml")));
            Assert.Equal(source, System.IO.File.ReadAllText(System.IO.Path.Combine(snapshot, "Settings", "settings0.xml.source")));
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(snapshot, "Settings", "settings0.xml")));
            System.IO.Directory.Delete(root, true);
            System.IO.Directory.Delete(root + "_src", true);
        }
        // The server's periodic settings backup (SaveBackups → ConfigBackupManager): the snapshot goes to the data
        // folder's backup root and to every Alive fixed archive drive holding a config folder, and takes in the
        // configs of the Alive drives; a drive not known to be Alive gets nothing and gives nothing.
        [Fact]
        public void SettingsBackupGoesToAliveFixedArchiveDrivesOnly()
        {
            var root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "drives_" + Guid.NewGuid().ToString("N"));
            var settings = new Gardalor.Config.ServerSettings();
            foreach (var status in new[] { Gardalor.Config.ArchiveDriveStatus.Alive, Gardalor.Config.ArchiveDriveStatus.Unknown })
            {
                var drive = new Gardalor.Config.ArchiveDriveSettings { DriveName = root, Path = status.ToString(), DriveStatus = status, DriveType = System.IO.DriveType.Fixed };
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(root, drive.Path, Module.y<string>(110028026u)));
                System.IO.File.WriteAllText(System.IO.Path.Combine(root, drive.Path, Module.aa<string>(4232033802u)), status.ToString());
                settings.archiveDrivesList.Add(drive);
            }
            var backupRoot = AppPaths.GetRootBackupFolder();
            var before = System.IO.Directory.Exists(backupRoot) ? System.IO.Directory.GetDirectories(backupRoot) : new string[0];
            var server = Guid.NewGuid();
            try
            {
                new ConfigBackupManager().SaveBackupsInProgramDataAndInLogicDrives(server, settings);

                var snapshots = System.IO.Directory.GetDirectories(System.IO.Path.Combine(root, "Alive", Module.ab<string>(2126280221u)));
                Assert.Single(snapshots);
                var settingsCopy = System.IO.Path.Combine(snapshots[0], server.ToString("N"), "Settings", Module.aa<string>(4232033802u) + "0");
                Assert.Equal("Alive", System.IO.File.ReadAllText(settingsCopy));
                Assert.False(System.IO.File.Exists(System.IO.Path.Combine(snapshots[0], server.ToString("N"), "Settings", Module.aa<string>(4232033802u) + "1")));
                Assert.False(System.IO.Directory.Exists(System.IO.Path.Combine(root, "Unknown", Module.ab<string>(2126280221u))));
                Assert.Single(System.IO.Directory.GetDirectories(backupRoot), d => Array.IndexOf(before, d) < 0);
            }
            finally
            {
                System.IO.Directory.Delete(root, true);
                foreach (var d in System.IO.Directory.GetDirectories(backupRoot))
                    if (Array.IndexOf(before, d) < 0)
                        System.IO.Directory.Delete(d, true);
            }
        }
        // The server's channel reservation (ServiceModule binds IServerReserving to ReservingService; ServerHost takes it
        // under both): the reserved channels fill the tracker, at most the given number of channels reserve at once,
        // and the disabled ones are counted anew from the list.
        // This server's own settings (SingleServerConfigModifier, the single-server config writer and reader that
        // SingleServerConfigModule registers): with nothing stored the port is 8080; settings made and saved through
        // it are read back after a restart (a new modifier over the same folder), stamped with the running server's
        // edition, and so is the id it made.
        [Fact]
        public void ServerSettingsSavedThroughTheModifierAreReadBackAfterARestart()
        {
            var folder = System.IO.Path.GetDirectoryName(AppPaths.GetServerSettingsFilePath());
            foreach (var name in new[] { "Current.CmnConf", "Server.SrvConf", "ServerId" })
                foreach (var suffix in new[] { "", ".bak" })
                    if (System.IO.File.Exists(System.IO.Path.Combine(folder, name + suffix)))
                        System.IO.File.Delete(System.IO.Path.Combine(folder, name + suffix));
            var modifier = new Gardalor.ConfigProviding.SingleServerConfigModifier(true);
            Assert.Equal(8080, modifier.GetServerPort());
            Assert.Equal(Guid.Empty, modifier.TryGetServerId());

            var settings = modifier.GenerateNewServerSettings();
            settings.ServerPort = 8181;
            settings.MacroscopEdition = "other";
            modifier.SaveServerSettings(settings);
            var id = modifier.GenerateNewServerId();

            var restarted = new Gardalor.ConfigProviding.SingleServerConfigModifier(true);
            Assert.Equal(8181, restarted.GetServerPort());
            var read = restarted.GetCachedServerSettings();
            Assert.Equal(settings.SecretKey, read.SecretKey);
            Assert.Equal(new ProductVersionInfo().Edition, read.MacroscopEdition);
            Assert.True(read.GatewaySettings.IsMobilePushEnabled);
            Assert.Equal(id, restarted.TryGetServerId());
        }

        [Fact]
        public void ReservationKeepsToTheCapAndRecountsDisabledChannels()
        {
            var config = new Gardalor.Config.CommonConfig("system");
            var owner = new Gardalor.Config.SecServer { Name = "owner" };
            config.AddServer(owner);
            var channels = new List<Gardalor.Config.SecChannel>();
            foreach (var disabled in new[] { false, true })
            {
                var channel = new Gardalor.Config.SecChannel { Name = "cam", IsDisabled = disabled };
                config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
                config.ChannelsBindings[channel.Id] = new Gardalor.Config.ChannelBindings { ServerId = owner.Id, ReservedServerId = Guid.NewGuid() };
                channels.Add(channel);
            }
            var registry = new ServiceRegistry2();
            registry.RegisterInstance<Gardalor.Config.ICommonConfigReader>(new CommonConfigHolder(config));
            registry.Register<Gardalor.Config.IServerReserving, ReservingService>();
            var reserving = registry.Resolve<ReservingService>();
            Assert.Same(reserving, registry.Resolve<Gardalor.Config.IServerReserving>());
            Assert.False(reserving.IsReservingAvailable(1));

            reserving.FillMyReservedChannels(channels);
            reserving.RebuildDisabledChannels();

            Assert.True(reserving.IsReservingAvailable(1));
            Assert.Equal(1, reserving.DisabledChannelCount);
            Assert.True(reserving.StartReserveUnavailableServers(channels[0].Id));
            Assert.False(reserving.StartReserveUnavailableServers(channels[1].Id));
            reserving.StopReserveAvailableServers(channels[0].Id);
            Assert.True(reserving.StartReserveUnavailableServers(channels[1].Id));
            Assert.True(reserving.IsReserving(channels[1].Id));
            Assert.Equal(2, ((Gardalor.Config.IServerReserving)reserving).AllReservedChannels.Count());
        }
    }
}
