using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.ClientServer.Requests;
using Gardalor.ClientServer.Watchdog;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.MobilePush;
using Gardalor.ServerUpdate;
using Gardalor.ServerUpdate.Exceptions;
using Gardalor.ServerUpdate.Requests;
using Xunit;

namespace Backend.Tests
{
    // The server's settings: the request processors of 081's ClientServer folder that read and apply them, registered
    // by the server's modules and answered by the running main server (no licence key, started as ServerStartTests starts
    // it) as a client sends them over HTTP; and this server's own settings as SingleServerConfigModifier saves and reads
    // them.
    [Collection("Environment.ExitCode")]
    public class ServerSettingsTests
    {
        // A configuring user's new server settings (ApplyServerSettingsRequestProcessor, ConnectionModule) are checked
        // (the user, an archive drive's sizes, the settings' schema) and then taken and saved by the running server.
        [Fact]
        public void NewServerSettingsAreCheckedThenTakenByTheServer()
        {
            ServerUpdateTests.WithServer((url, services) =>
            {
                var current = Assert.IsType<ServerSettings>(ServerExecutor.Execute(new ServerSettingsRequest(url, ServerUpdateTests.Admin)));
                var schema = new ProductVersionInfo().SchemaVersion;
                Assert.Throws<ServerRequestErrorException>(() => ServerExecutor.Execute(new ApplyServerSettingsRequest(url, ServerUpdateTests.Viewer, current, schema)));
                Assert.Throws<ServerRequestErrorException>(() => ServerExecutor.Execute(new ApplyServerSettingsRequest(url, ServerUpdateTests.Admin, current, schema - 1)));
                current.archiveDrivesList.Add(new ArchiveDriveSettings { DriveName = "/", MaxArchiveSize = 10, MinFreeSpace = 1000 });
                Assert.Throws<ServerRequestErrorException>(() => ServerExecutor.Execute(new ApplyServerSettingsRequest(url, ServerUpdateTests.Admin, current, schema)));
                current.archiveDrivesList.Clear();

                current.IsClientAutoUpdateEnabled = !current.IsClientAutoUpdateEnabled;
                Assert.Null(ServerExecutor.Execute(new ApplyServerSettingsRequest(url, ServerUpdateTests.Admin, current, schema)));
                var applied = Assert.IsType<ServerSettings>(ServerExecutor.Execute(new ServerSettingsRequest(url, ServerUpdateTests.Admin)));
                Assert.Equal(current.IsClientAutoUpdateEnabled, applied.IsClientAutoUpdateEnabled);
                Assert.NotEqual(current.VersionId, applied.VersionId);
            });
        }

        // ConnectionModule registers ServerSettingsRequestProcessor: a user who may configure gets the running server's
        // settings, their archive drives' statuses refreshed against the archive's config the way the archive's drive
        // loader checks them (a drive of this archive correct, a second entry on its drive name a duplicate name, a ready
        // drive with no logic drive file config files missing); a user who may not configure is refused.
        [Fact]
        public void TheRunningServerGivesAConfiguringUserItsSettingsWithTheDrivesStatusesRefreshed()
        {
            var tmp = Path.GetTempPath();
            var folder = "gardalor-r5-drive-" + Guid.NewGuid().ToString("N");
            var other = Path.Combine(tmp, "gardalor-r5-other-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Path.Combine(tmp, folder));
            Directory.CreateDirectory(other);
            var archiveConfigPath = AppPaths.GetArchiveConfigPath();
            var madeArchiveConfig = false;
            List<ArchiveDriveSettings> drives = null;
            List<ArchiveDriveSettings> kept = null;
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.SuperUser = "root";
                config.SuperPass = MD5Helper.MD5Hash("rootpass");
                config.AddUser(new User { Name = "guard", PassHash = MD5Helper.MD5Hash("pass"), Group = new UserGroup { Name = "Guards" } });
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";

                // The archive's config (the server's, when it has one) and a logic drive of that archive in the folder.
                var archiveConfig = File.Exists(archiveConfigPath) ? ArchiveConfig.Deserialize(archiveConfigPath, archiveConfigPath) : null;
                if (archiveConfig == null)
                {
                    archiveConfig = new ArchiveConfig(archiveConfigPath, Guid.NewGuid());
                    Assert.True(archiveConfig.Serialize());
                    madeArchiveConfig = true;
                }
                var logicDrivePath = Path.Combine(tmp, folder, "ArchiveLogicDrive.xml");
                var logicDriveId = Guid.NewGuid();
                new ArchiveLogicDriveConfig(logicDrivePath, logicDriveId, Guid.NewGuid(), Path.Combine(tmp, folder)) { ArchiveId = archiveConfig.ArchiveId }.Serialize();

                drives = ServerContext.ServerSettings.archiveDrivesList;
                kept = new List<ArchiveDriveSettings>(drives);
                drives.Clear();
                drives.Add(new ArchiveDriveSettings { DriveName = tmp, Path = folder, DriveId = logicDriveId });
                drives.Add(new ArchiveDriveSettings { DriveName = tmp, Path = "elsewhere" });
                drives.Add(new ArchiveDriveSettings { DriveName = other, Path = "archive" });

                var answer = ServerExecutor.Send(new ServerSettingsRequest(url, AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("rootpass"))));
                var settings = Assert.IsType<ServerSettings>(Assert.Single(answer));
                Assert.Equal(3, settings.archiveDrivesList.Count);
                Assert.Equal(ArchiveDriveStatus.Correct, settings.archiveDrivesList[0].DriveStatus);
                Assert.Equal(ArchiveDriveStatus.Alive, drives[0].DriveStatus);
                Assert.Equal(ArchiveDriveStatus.ErrorArchiveDriveNameDublicate, settings.archiveDrivesList[1].DriveStatus);
                Assert.Equal(ArchiveDriveStatus.ErrorArchiveDriveConfigFilesNotExists, settings.archiveDrivesList[2].DriveStatus);

                Assert.Throws<ServerAccessDeniedException>(() => ServerExecutor.Send(new ServerSettingsRequest(url, AuthInfo.CreateFromStrings("guard", MD5Helper.MD5Hash("pass")))));
            }
            finally
            {
                if (drives != null)
                {
                    drives.Clear();
                    drives.AddRange(kept);
                }
                run.Terminator.Terminate(0, "test");
                run.Stop();
                if (madeArchiveConfig)
                    File.Delete(archiveConfigPath);
                Directory.Delete(Path.Combine(tmp, folder), true);
                Directory.Delete(other, true);
            }
        }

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
    }
}
