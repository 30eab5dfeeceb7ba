using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The server's archive on its engine (085 ArchiveManager2.cs), started as BrirarelService starts it: the server's
    // settings name the drive with the archive and the database on it, the ring's archive is enabled, the drive is
    // loaded from its config and from the disk, the channel registered with its thinning plan, Init. A channel's frames
    // are recorded and read back, also after a restart; a channel's event is saved into the drive's Firebird database
    // (the Firebird 3 server of .ci/run on 127.0.0.1:3050).
    [Collection("Environment.ExitCode")]
    public class ArchiveManagerTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "archive-manager-" + Guid.NewGuid().ToString("N"));

        readonly BytesMemoryManager _bytes = new BytesMemoryManager(16 * 1024 * 1024, 64 * 1024);

        readonly Guid _channel = Guid.NewGuid();

        readonly ArchiveConfig _config;

        readonly ArchiveDriveSettings _drive;

        readonly ServiceRun _run;

        sealed class ConfigReader : ICommonConfigReader
        {
            public CommonConfig GetCommonConfig() { return new CommonConfig(); }
        }

        public ArchiveManagerTests()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "hdd", "archive"));
            _config = new ArchiveConfig(Path.Combine(_dir, "archive.xml")) { ArchiveId = Guid.NewGuid() };
            _drive = new ArchiveDriveSettings { DriveName = Path.Combine(_dir, "hdd"), Path = "archive", MinFreeSpace = 1000, MaxArchiveSize = 1000, EnableArchiveOnDrive = true, EnableDatabaseOnDrive = true };
            // The running main server without a key (as ServerStartTests runs it): its settings name the drive.
            _run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            _run.Start();
            ServerRuns.WaitForStart(_run);
            ServerContext.ServerSettings.archiveDrivesList.Add(_drive);
        }

        public void Dispose()
        {
            ServerContext.ServerSettings.archiveDrivesList.Remove(_drive);
            _run.Terminator.Terminate(0, "test");
            _run.Stop();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        ArchiveManager2 Open(bool useDatabase)
        {
            var drives = new List<ArchiveDriveSettings> { _drive };
            var archive = new ArchiveManager2(_config, useDatabase, new ArchiveDrivesService(), new ArchiveServiceTests.StoredFrames(_bytes), new ConfigReader());
            archive.SetArchiveEnabled(ArchiveManager2.ServerSourceId, true);
            ArchiveDriveLoader.LoadLogicDrivesConfigs(new ArchiveDrivesService(), drives, drives, new List<Guid>(), new List<string>(), _config, ArchiveManager2.ServerSourceId);
            ArchiveDriveLoader.LoadLogicDrivesFromDisks(archive, new ArchiveHoleSizeProvider(new ConfigReader(), _config), drives, drives, new List<Guid>(), new List<string>(), _config, ArchiveManager2.ServerSourceId);
            var plan = ThinningPlan.GetThinningsPlanForChannel(new SecChannel { Name = "Cam", ArchiveMinDeepnessInDays = 7, ArchiveMaxDeepnessInDays = 30 }, new ArchiveQueue(true));
            Assert.True(archive.RegisterArchiveChannel(ArchiveManager2.ServerSourceId, _channel, "Cam", ArchiveChannelType.Main, plan));
            archive.Init();
            for (var i = 0; i < 100 && archive.LastWorkTickCount == 0; i++)
                Thread.Sleep(100);
            return archive;
        }

        [Fact]
        public void ChannelFramesAreRecordedAndReadBackByTimeAndAfterARestart()
        {
            var archive = Open(false);
            var start = DateTime.UtcNow.AddMinutes(-1);
            var writer = archive.CreateFramesWriterStream(ArchiveTypes.Video, _channel);
            var seq = Guid.NewGuid();
            for (var i = 0; i < 50; i++)
            {
                var frame = RawFrameWrapper.CreateFromRawFrame(new RawH264IFrame(_bytes.CreateReferencedBytesFrom(new byte[] { 0, 0, 0, 1, 0x65, (byte)i })));
                frame.Id = new FrameId { SeqId = seq, NumInSeq = i };
                frame.TimeStamp = start.AddMilliseconds(100 * i);
                Assert.True(writer.TryWriteAsync(frame));
            }
            var request = new ArchiveMediaKey(ArchiveTypes.Video, Gardalor.NewArchive.MediaTypes.Video, _channel);
            // Stopped, the archive closes its file with the whole stretch.
            archive.Shutdown();

            // The server's next start loads the drive again and lists the stretch as one fragment, and reads a frame by its
            // time as it was written.
            var reloaded = Open(false);
            try
            {
                List<RecordFragment> fragments;
                using (var reader = reloaded.CreateMediaReader(request))
                {
                    fragments = reader.FindFragments(start.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
                    using (var stream = reader.CreateStream(start.AddSeconds(2), SearchTypes.AfterOrEqual))
                    using (var frames = reloaded.CreateSyncStreamReader(stream, reader.Description))
                    {
                        MediaStreamStatuses status;
                        var read = Assert.Single(frames.Read(new ReadParams { FramesCount = 1, ReadForvard = true }, out status));
                        Assert.Equal(start.AddSeconds(2), read.Chunk.TimeStamp);
                        var data = ((RawH264IFrame)read.Chunk.Frame).UndecodedRefData;
                        Assert.Equal(new byte[] { 0, 0, 0, 1, 0x65, 20 }, data.Buffer.Skip(data.Offset).Take(data.Length).ToArray());
                    }
                }
                var fragment = Assert.Single(fragments);
                Assert.Equal(start, fragment.FromTimeUtc);
                Assert.Equal(start.AddMilliseconds(4900), fragment.ToTimeUtc);
            }
            finally
            {
                reloaded.Shutdown();
            }
        }

        // An event of the channel handed to the archive is saved by the archive's worker into the Firebird database on
        // the drive the server's settings enable the database on (the Firebird 3 server of .ci/run on 127.0.0.1:3050),
        // where the client's special-events search finds it.
        [Fact]
        public void ChannelEventIsSavedByTheWorkerAndFoundInTheDrivesDatabase()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "hdd", "archive", ArchiveManager.DbFolderName));
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                System.Diagnostics.Process.Start("chmod", "-R 777 " + _dir).WaitForExit(); // the Firebird server writes there
            _config.FirebirdConfig.User = "SYSDBA";
            _config.FirebirdConfig.Password = Environment.GetEnvironmentVariable("FIREBIRD_PASSWORD") ?? "masterkey";
            _config.FirebirdConfig.Pooling = false;
            var archive = Open(true);
            try
            {
                Guid track = Guid.NewGuid();
                var time = DateTime.UtcNow;
                var element = new TrackElementEvent
                {
                    ID = track, FirstTime = time.ToFileTimeUtc(), EventTime = time,
                    XLib = 16250, YLib = 32500, WLib = 6500, HLib = 6500,
                    XNextLib = 48750, YNextLib = 32500, WNextLib = 6500, HNextLib = 6500,
                };
                archive.WriteEventAsync(CoreEvent.CreateChannelEvent(_channel, element, null, EventCategories.System));
                var options = new FindSpecialEventsOptions(SelectedItemsStrict<Guid>.CreateStrictSelective(new List<Guid> { _channel }),
                    typeof(TrackElementEvent).GUID, null, time.AddMinutes(-1), time.AddMinutes(1), true, 0, 10, null, ArchiveTypes.Video, null);
                List<IArchiveEvent> events;
                var deadline = DateTime.UtcNow.AddSeconds(60);
                while (archive.FindSpecialEvents(options, out events) == 0 && DateTime.UtcNow < deadline)
                    Thread.Sleep(100);
                IArchiveEvent found = Assert.Single(events);
                Assert.Equal(_channel, found.ChannelId);
                Assert.Equal(track, Assert.IsType<TrackElementEvent>(found.RawEvent).ID);
            }
            finally
            {
                archive.Shutdown();
            }
        }
    }
}
