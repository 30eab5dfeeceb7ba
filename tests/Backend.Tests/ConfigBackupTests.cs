using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Backend.Tests
{
    // The server's configuration backup: SnapshotArchiver's dated snapshots and ConfigBackupManager's periodic settings
    // backup to the data folder and the archive drives, in temporary folders.
    [Collection("Environment.ExitCode")]
    public class ConfigBackupTests
    {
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

        // The config backup's pruning (SnapshotArchiver.BackUp): the first snapshot of a day counts as that day's daily
        // snapshot even when the month's first snapshot fell on another day, so later snapshots of another day do not
        // push it out.
        [Fact]
        public void BackUpKeepsTheFirstSnapshotOfADayAfterTheMonthsFirstSnapshot()
        {
            var root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "snapshots_" + Guid.NewGuid().ToString("N"));
            var source = System.IO.Path.Combine(root + "_src", "settings.xml");
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(source));
            System.IO.File.WriteAllText(source, "<settings/>");
            var days = new[] { new DateTime(2026, 1, 1), new DateTime(2026, 1, 15), new DateTime(2026, 2, 1), new DateTime(2026, 2, 15), new DateTime(2026, 2, 16) };
            foreach (var day in days)
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(root, day.ToString("yyyy-MM-dd HH.mm.ss")));
            for (var i = 0; i < 24; i++)
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(root, new DateTime(2026, 2, 16, 1, i, 0).ToString("yyyy-MM-dd HH.mm.ss")));

            new SnapshotArchiver(new DateTime(2026, 2, 16, 12, 0, 0), root, Guid.NewGuid(), new List<string> { source }, new List<string> { source }, root + "_none").BackUp();

            Assert.True(System.IO.Directory.Exists(System.IO.Path.Combine(root, "2026-02-15 00.00.00")));
            Assert.Equal(30, System.IO.Directory.GetDirectories(root).Length);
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
    }
}
