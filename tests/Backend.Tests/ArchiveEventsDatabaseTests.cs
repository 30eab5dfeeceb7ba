using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Gardalor.ConfigProviding;
using Alrelin.ZalraRo.Lib;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issue 6 (part m): the archive's events database as the server's archive keeps it (ArchiveManager2 over its drive
    // collection; the query service started by StartArchiveWriter), on the Firebird 3 server of .ci/run on
    // 127.0.0.1:3050 (SYSDBA, "masterkey" or FIREBIRD_PASSWORD).
    public class ArchiveEventsDatabaseTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "archive-events-" + Guid.NewGuid().ToString("N"));

        sealed class ConfigReader : ICommonConfigReader
        {
            public CommonConfig GetCommonConfig() { return new CommonConfig(); }
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        // A drive loaded from disk (ArchiveDriveLoader) is a video drive of the drive collection: the archive's start
        // gives it a database part, an event written to the archive (a tracked object's step) is saved into that part's
        // Firebird database, and the special-events search over the video drives' parts finds it again.
        [Fact]
        public void EventWrittenToTheArchiveIsFoundInItsVideoDrivesDatabase()
        {
            Guid channel = Guid.NewGuid(), driveId = Guid.NewGuid(), track = Guid.NewGuid();
            var baseDir = Path.Combine(_dir, "drive1");
            Directory.CreateDirectory(Path.Combine(baseDir, "db"));
            new ArchiveLogicDriveConfig(Path.Combine(baseDir, "ArchiveLogicDrive.xml"), driveId, ArchiveManager2.ServerSourceId, baseDir).Serialize();
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                System.Diagnostics.Process.Start("chmod", "-R 777 " + _dir).WaitForExit(); // the server process writes there
            var config = new ArchiveConfig(Path.Combine(_dir, "archive.xml"));
            config.FirebirdConfig.User = "SYSDBA";
            config.FirebirdConfig.Password = Environment.GetEnvironmentVariable("FIREBIRD_PASSWORD") ?? "masterkey";
            config.FirebirdConfig.Pooling = false;
            var archive = new ArchiveManager2(config, true, new ArchiveDrivesService(), new Archive7Tests.NoDecoding(), new ConfigReader());
            archive.SetArchiveEnabled(ArchiveManager2.ServerSourceId, true);
            var drives = new List<ArchiveDriveSettings>
            {
                new ArchiveDriveSettings { DriveName = _dir, Path = "drive1", DriveStatus = ArchiveDriveStatus.Correct, DriveId = driveId, MinFreeSpace = 1000, MaxArchiveSize = 1000 },
            };
            ArchiveDriveLoader.LoadLogicDrivesFromDisks(archive, new ArchiveHoleSizeProvider(archive.CommonConfigReader, config), drives, drives, new List<Guid>(), new List<string>(), config, ArchiveManager2.ServerSourceId);

            Assert.True(archive.StartArchiveWriter());
            try
            {
                // A tracked object moving right along the frame's middle, from x 0.25 to 0.75 (tracker units 0..65000).
                var time = DateTime.UtcNow;
                var element = new TrackElementEvent
                {
                    ID = track, FirstTime = time.ToFileTimeUtc(), EventTime = time,
                    XLib = 16250, YLib = 32500, WLib = 6500, HLib = 6500,
                    XNextLib = 48750, YNextLib = 32500, WNextLib = 6500, HNextLib = 6500,
                };
                archive.QueryService.SaveEvent(time, ArchiveDbConverter.TryConvertToArchiveDbData(CoreEvent.CreateChannelEvent(channel, element, null, EventCategories.System)), ArchiveTypes.Video);
                var options = new FindSpecialEventsOptions(SelectedItemsStrict<Guid>.CreateStrictSelective(new List<Guid> { channel }),
                    typeof(TrackElementEvent).GUID, null, time.AddMinutes(-1), time.AddMinutes(1), true, 0, 10, null, ArchiveTypes.Video, null);
                // The save thread takes one record off its queue a pass: flush until the record is found (or 4 s passed).
                List<IArchiveEvent> events;
                var deadline = DateTime.UtcNow.AddSeconds(60);
                do
                    Assert.True(archive.QueryService.IsReady());
                while (archive.QueryService.FindSpecialEvents(options, out events) == 0 && DateTime.UtcNow < deadline);
                IArchiveEvent found = Assert.Single(events);
                Assert.Equal(channel, found.ChannelId);
                var foundElement = Assert.IsType<TrackElementEvent>(found.RawEvent);
                Assert.Equal(track, foundElement.ID);
                Assert.Equal(48750, foundElement.XNextLib);
            }
            finally
            {
                archive.QueryService.Stop();
                archive.QueryService.IsChannelActive(10000);
            }
        }
    }
    // Issue 6: the events writer as the server starts its archive. The server's start calls only the archive's Init
    // (ServerHost's first run); an archive that uses its database then starts its events database and takes the running
    // server's system events into it, as the archive engine's constructor subscribes. The running server here is the
    // main server without a key (as ServerStartTests runs it): it registers itself and its system events channel.
    [Collection("Environment.ExitCode")]
    public class ArchiveEventsWriterServerTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "archive-events-server-" + Guid.NewGuid().ToString("N"));

        sealed class ConfigReader : ICommonConfigReader
        {
            public CommonConfig GetCommonConfig() { return new CommonConfig(); }
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        [Fact]
        public void StartedArchiveSavesTheRunningServersSystemEventsAndShutdownStopsItsWriter()
        {
            Guid driveId = Guid.NewGuid(), track = Guid.NewGuid();
            var baseDir = Path.Combine(_dir, "drive1");
            Directory.CreateDirectory(Path.Combine(baseDir, "db"));
            new ArchiveLogicDriveConfig(Path.Combine(baseDir, "ArchiveLogicDrive.xml"), driveId, ArchiveManager2.ServerSourceId, baseDir).Serialize();
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                System.Diagnostics.Process.Start("chmod", "-R 777 " + _dir).WaitForExit(); // the Firebird server writes there
            var config = new ArchiveConfig(Path.Combine(_dir, "archive.xml"));
            config.FirebirdConfig.User = "SYSDBA";
            config.FirebirdConfig.Password = Environment.GetEnvironmentVariable("FIREBIRD_PASSWORD") ?? "masterkey";
            config.FirebirdConfig.Pooling = false;

            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);

                // As the server's archive start makes it (its settings name the drive, with the archive and its database on it): its ring archive enabled, the drives loaded from disk, Init.
                var archive = new ArchiveManager2(config, true, new ArchiveDrivesService(), new Archive7Tests.NoDecoding(), new ConfigReader());
                archive.SetArchiveEnabled(ArchiveManager2.ServerSourceId, true);
                var drives = new List<ArchiveDriveSettings>
                {
                    new ArchiveDriveSettings { DriveName = _dir, Path = "drive1", DriveStatus = ArchiveDriveStatus.Correct, DriveId = driveId, MinFreeSpace = 1000, MaxArchiveSize = 1000, EnableArchiveOnDrive = true, EnableDatabaseOnDrive = true },
                };
                ServerContext.ServerSettings.archiveDrivesList.AddRange(drives);
                ArchiveDriveLoader.LoadLogicDrivesFromDisks(archive, new ArchiveHoleSizeProvider(archive.CommonConfigReader, config), drives, drives, new List<Guid>(), new List<string>(), config, ArchiveManager2.ServerSourceId);
                archive.Init();
                try
                {
                    Assert.NotNull(archive.QueryService);
                    var time = DateTime.UtcNow;
                    var element = new TrackElementEvent
                    {
                        ID = track, FirstTime = time.ToFileTimeUtc(), EventTime = time,
                        XLib = 16250, YLib = 32500, WLib = 6500, HLib = 6500,
                        XNextLib = 48750, YNextLib = 32500, WNextLib = 6500, HNextLib = 6500,
                    };
                    ServerContext.DistributeCoreEvent(CoreEvent.CreateSystemEvent(element, null, EventCategories.System));
                    var options = new FindSpecialEventsOptions(SelectedItemsStrict<Guid>.CreateStrictSelective(new List<Guid> { CoreEvent.SystemEventId }),
                        typeof(TrackElementEvent).GUID, null, time.AddMinutes(-1), time.AddMinutes(1), true, 0, 10, null, ArchiveTypes.Video, null);
                    List<IArchiveEvent> events;
                    var deadline = DateTime.UtcNow.AddSeconds(60);
                    do
                        Assert.True(archive.QueryService.IsReady());
                    while (archive.QueryService.FindSpecialEvents(options, out events) == 0 && DateTime.UtcNow < deadline);
                    IArchiveEvent found = Assert.Single(events);
                    Assert.Equal(track, Assert.IsType<TrackElementEvent>(found.RawEvent).ID);
                }
                finally
                {
                    archive.Shutdown();
                    foreach (var drive in drives)
                        ServerContext.ServerSettings.archiveDrivesList.Remove(drive);
                }
                Assert.Equal(ArchiveSystemState.Stop, archive.GetSystemState());
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
