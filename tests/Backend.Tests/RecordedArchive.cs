using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The server's archive on its engine over a drive of its own, for the tests that read recorded streams: the running
    // main server without a key (its settings name the drive with the archive on it: the engine's worker writes only
    // then), the archive started as BrirarelService starts it (its ring's archive enabled, the drive configured and
    // loaded from disk, the channels registered with their plans, Init).
    internal sealed class RecordedArchive : IDisposable
    {
        readonly ServiceRun _run;
        readonly ArchiveDriveSettings _drive;
        readonly ArchiveConfig _config;
        readonly FrameDecodingService _decoding;
        readonly List<ArchiveManager2> _opened = new List<ArchiveManager2>();

        public RecordedArchive(string dir, FrameDecodingService decoding)
        {
            Directory.CreateDirectory(Path.Combine(dir, "hdd", "archive"));
            _decoding = decoding;
            _config = new ArchiveConfig(Path.Combine(dir, "archive.xml")) { ArchiveId = Guid.NewGuid() };
            _drive = new ArchiveDriveSettings { DriveName = Path.Combine(dir, "hdd"), Path = "archive", MinFreeSpace = 1000, MaxArchiveSize = 1000, EnableArchiveOnDrive = true };
            _run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            _run.Start();
            ServerRuns.WaitForStart(_run);
            ServerContext.ServerSettings.archiveDrivesList.Add(_drive);
        }

        sealed class ConfigReader : ICommonConfigReader
        {
            public CommonConfig GetCommonConfig() { return new CommonConfig(); }
        }

        // The archive over the drive, the channels registered (no depth set) and its worker running.
        public ArchiveManager2 Open(params Guid[] channels)
        {
            return Open(0, channels);
        }

        // The same, the channels' archive kept for depthInDays days (none set when 0).
        public ArchiveManager2 Open(int depthInDays, params Guid[] channels)
        {
            var drives = new List<ArchiveDriveSettings> { _drive };
            var archive = new ArchiveManager2(_config, false, new ArchiveDrivesService(), _decoding, new ConfigReader());
            _opened.Add(archive);
            archive.SetArchiveEnabled(ArchiveManager2.ServerSourceId, true);
            ArchiveDriveLoader.LoadLogicDrivesConfigs(new ArchiveDrivesService(), drives, drives, new List<Guid>(), new List<string>(), _config, ArchiveManager2.ServerSourceId);
            ArchiveDriveLoader.LoadLogicDrivesFromDisks(archive, new ArchiveHoleSizeProvider(new ConfigReader(), _config), drives, drives, new List<Guid>(), new List<string>(), _config, ArchiveManager2.ServerSourceId);
            foreach (var channel in channels)
                Assert.True(archive.RegisterArchiveChannel(ArchiveManager2.ServerSourceId, channel, "Cam", ArchiveChannelType.Main,
                    ThinningPlan.GetThinningsPlanForChannel(new SecChannel { Name = "Cam", ArchiveMinDeepnessInDays = Math.Min(7, depthInDays), ArchiveMaxDeepnessInDays = depthInDays }, new ArchiveQueue(true))));
            archive.Init();
            for (var i = 0; i < 100 && archive.LastWorkTickCount == 0; i++)
                Thread.Sleep(100);
            return archive;
        }

        // Writes the frames of a channel through the archive's writer stream (as the channel's analyser writes them),
        // then stops the archive, which closes its file with them; the server's next start (Open) reads them.
        public void Record(Guid channel, IEnumerable<RawFrameWrapper> frames)
        {
            var archive = Open(channel);
            var writer = archive.CreateFramesWriterStream(ArchiveTypes.Video, channel);
            foreach (var frame in frames)
                Assert.True(writer.TryWriteAsync(frame));
            archive.Shutdown();
        }

        public void Dispose()
        {
            foreach (var archive in _opened)
                archive.Shutdown();
            ServerContext.ServerSettings.archiveDrivesList.Remove(_drive);
            _run.Terminator.Terminate(0, "test");
            _run.Stop();
        }
    }
}
