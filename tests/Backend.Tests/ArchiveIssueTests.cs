using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issue 6 (part d): the server's archive as ServerHost makes and starts it (ArchiveManager2 over the archive's
    // drive collection, space cleaner and events database).
    public class ArchiveIssueTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "archive-issue-" + Guid.NewGuid().ToString("N"));
        readonly BytesMemoryManager _bytes = new BytesMemoryManager(16 * 1024 * 1024, 64 * 1024);
        static readonly DateTime Start = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);

        sealed class ConfigReader : ICommonConfigReader
        {
            public CommonConfig GetCommonConfig() { return new CommonConfig(); }
        }

        // The decoding service's part in reading: the raw frame of the stored encoding around the stored data.
        internal sealed class StoredFrames : FrameDecodingService
        {
            readonly BytesMemoryManager _bytes;
            public StoredFrames(BytesMemoryManager bytes) { _bytes = bytes; }

            public RawFrameWrapper CreateRawFrame(FrameTypes ft, FrameEncodingFormats ef, ReusableArray<byte> undecData)
            {
                var data = _bytes.CreateReferencedBytesFrom(undecData.Data, undecData.Offset, undecData.Length);
                return RawFrameWrapper.CreateFromRawFrame(ef == FrameEncodingFormats.G711U ? new RawG711UFrame(data) : (RawFrame)new RawH264IFrame(data));
            }

            public DecodedAsyncDistributor CreateCpuAsyncDistributor(IRawFramesProvider rawFramesProvider, Gardalor.IpDevices.ChannelStreamTypes channelStreamType, IFrameSubscriber subscriber)
            {
                throw new NotSupportedException();
            }

            public ISoundConverter CreateSoundConverter() { throw new NotSupportedException(); }

            public Gardalor.Sound.ISoundEncoderFabric CreateSoundEncoderFabric() { throw new NotSupportedException(); }
            public IAudioDecoder CreateSoundDecoder(bool option = false) { throw new NotSupportedException(); }
        }

        sealed class Taker : Gardalor.Archiving.FrameCallback
        {
            public readonly List<ArchiveFramesMessage> Batches = new List<ArchiveFramesMessage>();
            public readonly ManualResetEvent Completed = new ManualResetEvent(false);

            public void SendMessage(ArchiveFramesMessage message)
            {
                lock (Batches)
                    Batches.Add(message.GetCopy());
            }

            public void SetCompleted(bool completed) { Completed.Set(); }

            public bool CanAcceptFrames() { return true; }
        }

        public void Dispose()
        {
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        // Records the channel's frames into one archive file as a logic drive does: a video key frame every 200 ms and
        // a G.711 sound frame 100 ms after each, each frame's header linking back to the channel's frame of its kind.
        void RecordVideoAndSound(Guid channel, int count)
        {
            var fileId = Guid.NewGuid();
            var store = new ArchiveStore(fileId, fileId.ToString("N"), _dir, 4 * 1024 * 1024, false);
            store.Header = new ArchiveFileHeader(fileId, Guid.NewGuid());
            store.Header.FilePosition = 1048576;
            Assert.True(store.WritePrefix());
            Guid videoSeq = Guid.NewGuid(), soundSeq = Guid.NewGuid();
            for (int i = 0; i < 2 * count; i++)
            {
                bool sound = i % 2 == 1;
                var time = Start.AddMilliseconds(100 * i);
                var payload = Enumerable.Range(0, 40 + i).Select(b => (byte)(b + i)).ToArray();
                var raw = RawFrameWrapper.CreateFromRawFrame(sound ? (RawFrame)new RawG711UFrame(_bytes.CreateReferencedBytesFrom(payload)) : new RawH264IFrame(_bytes.CreateReferencedBytesFrom(payload)));
                raw.TimeStamp = time;
                var kind = sound ? FrameTypes.Sound : FrameTypes.Image;
                var last = store.Header.GetLastFramePosition(channel, kind);
                var frame = new ArchiveFrame(null)
                {
                    frame = raw,
                    Header = new ArchiveFrameHeader
                    {
                        SourceId = channel, Time = time, FrameId = new FrameId { SeqId = sound ? soundSeq : videoSeq, NumInSeq = i / 2 },
                        FrameType = sound ? FrameTypes.Sound : FrameTypes.Video,
                        EncodingFormat = sound ? FrameEncodingFormats.G711U : FrameEncodingFormats.H264I,
                        DependenciesCount = 0,
                        Prev = last.HasValue ? new ArchivePos(fileId, last.Value) : null,
                    },
                };
                var pos = store.WriteFrame(frame);
                store.Header.UpdateHeaderInfo(channel, frame.Header.FrameId, pos.FilePos, time, true, "Cam", kind, ArchiveChannelType.Main);
            }
            Assert.True(store.SetLocked(true));
            store.TryCloseWrite(true);
        }

        // A forward playback at normal speed that asks for sound (a sound link beside the video link) gets the
        // channel's sound frames in its sound batches and its video frames in its video batches.
        [Fact]
        public void ForwardPlaybackWithSoundGivesTheSoundStreamInItsSoundBatches()
        {
            var channel = Guid.NewGuid();
            RecordVideoAndSound(channel, 4);
            var archive = new ArchiveManager2(new ArchiveConfig(Path.Combine(_dir, "archive.xml")), true, new ArchiveDrivesService(), new StoredFrames(_bytes), new ConfigReader());
            archive.AddArchivePath(_dir);

            var registry = new ServiceRegistry2();
            new ArchiveModule().RegisterServices(registry, new ExecutionContext(null));
            registry.RegisterInstance<ArchiveReader>(archive); // the running server's archive
            var fabric = registry.Resolve<ArchiveFramesReceiverFabric>();

            var p = new ArchiveFramesReceiverParams(Guid.NewGuid(), channel, new FrameLink(channel, Start, null), new FrameLink(channel, Start, null),
                Guid.NewGuid(), true, 1, false, false, false, false, SearchTypes.AfterOrEqual, false);
            var taker = new Taker();
            var receiver = fabric.GetFramesReceiver(p, taker, 1);
            receiver.Run();
            Assert.True(taker.Completed.WaitOne(30000));
            receiver.Stop();

            List<ArchiveFramesMessage> batches;
            lock (taker.Batches)
                batches = taker.Batches.Where(m => m.frame != null).ToList();
            var sound = batches.Where(m => m.frameType == FrameTypes.Sound).SelectMany(m => m.frame.FrameWithDepends).ToList();
            var video = batches.Where(m => m.frameType == FrameTypes.Video).SelectMany(m => m.frame.FrameWithDepends).ToList();
            Assert.NotEmpty(sound);
            Assert.NotEmpty(video);
            Assert.All(sound, f => Assert.IsType<RawG711UFrame>(f.Frame));
            Assert.All(video, f => Assert.IsType<RawH264IFrame>(f.Frame));
            Assert.Equal(Start.AddMilliseconds(100), sound.Min(f => f.TimeStamp));
        }
            // Records one archive file of a logic drive into its files folder, as the logic drive writes them: the
        // channel's video key frames a second apart from the first time, the file of the drive's part dbId.
        Guid RecordDriveFile(string filesFolder, Guid driveId, Guid dbId, Guid channel, DateTime first, int count)
        {
            var fileId = Guid.NewGuid();
            var store = new ArchiveStore(fileId, fileId.ToString("N"), filesFolder, 4 * 1024 * 1024, false);
            store.Header = new ArchiveFileHeader(fileId, driveId);
            store.Header.FilePosition = 1048576;
            store.Header.DbId = dbId;
            Assert.True(store.WritePrefix());
            var seq = Guid.NewGuid();
            for (int i = 0; i < count; i++)
            {
                var time = first.AddSeconds(i);
                var raw = RawFrameWrapper.CreateFromRawFrame(new RawH264IFrame(_bytes.CreateReferencedBytesFrom(new byte[] { 1, 2, 3, (byte)i })));
                raw.TimeStamp = time;
                var last = store.Header.GetLastFramePosition(channel, FrameTypes.Image);
                var frame = new ArchiveFrame(null)
                {
                    frame = raw,
                    Header = new ArchiveFrameHeader
                    {
                        SourceId = channel, Time = time, FrameId = new FrameId { SeqId = seq, NumInSeq = i }, FrameType = FrameTypes.Video,
                        EncodingFormat = FrameEncodingFormats.H264I, DependenciesCount = 0,
                        Prev = last.HasValue ? new ArchivePos(fileId, last.Value) : null,
                    },
                };
                var pos = store.WriteFrame(frame);
                store.Header.UpdateHeaderInfo(channel, frame.Header.FrameId, pos.FilePos, time, true, "Cam", FrameTypes.Image, ArchiveChannelType.Main);
            }
            Assert.True(store.SetLocked(true));
            store.TryCloseWrite(true);
            return fileId;
        }

        // The server's archive as BrirarelService starts it: its own archive enabled, the logic drive loaded from the
        // disk (ArchiveDriveLoader) with its archive files, the channels added with their plans, then the worker run.
        // A file whose newest frame is older than the channel's configured depth (30 days) is taken out of the
        // archive on the worker's pass, and a playback from its time starts at the newer file.
        [Fact]
        public void WorkerTakesOutTheFilesOlderThanTheChannelsConfiguredDepth()
        {
            Guid channel = Guid.NewGuid(), driveId = Guid.NewGuid(), dbId = Guid.NewGuid();
            var baseDir = Path.Combine(_dir, "drive1");
            var filesFolder = Path.Combine(baseDir, ArchiveManager.FilesFolderName);
            Directory.CreateDirectory(filesFolder);
            var oldTime = DateTime.UtcNow.AddDays(-40);
            var newTime = DateTime.UtcNow.AddDays(-2);
            // The drive's current part (the files' dbId) as the drive's config keeps it.
            var driveConfig = new ArchiveLogicDriveConfig(Path.Combine(baseDir, "ArchiveLogicDrive.xml"), driveId, ArchiveManager2.ServerSourceId, baseDir);
            driveConfig.CurInit(dbId, oldTime, newTime.AddSeconds(2));
            driveConfig.Serialize();
            var oldFile = RecordDriveFile(filesFolder, driveId, dbId, channel, oldTime, 3);
            var newFile = RecordDriveFile(filesFolder, driveId, dbId, channel, newTime, 3);

            var config = new ArchiveConfig(Path.Combine(_dir, "archive.xml"));
            var archive = new ArchiveManager2(config, true, new ArchiveDrivesService(), new StoredFrames(_bytes), new ConfigReader());
            archive.SetArchiveEnabled(ArchiveManager2.ServerSourceId, true);
            var drives = new List<ArchiveDriveSettings>
            {
                new ArchiveDriveSettings { DriveName = _dir, Path = "drive1", DriveStatus = ArchiveDriveStatus.Correct, DriveId = driveId, MinFreeSpace = 1000, MaxArchiveSize = 1000 },
            };
            ArchiveDriveLoader.LoadLogicDrivesFromDisks(archive, new ArchiveHoleSizeProvider(archive.CommonConfigReader, config), drives, drives, new List<Guid>(), new List<string>(), config, ArchiveManager2.ServerSourceId);
            Assert.NotNull(archive.DriveCollection.FindFileById(oldFile));
            var plan = ThinningPlan.GetThinningsPlanForChannel(new SecChannel { Name = "Cam", ArchiveMinDeepnessInDays = 7, ArchiveMaxDeepnessInDays = 30 }, new ArchiveQueue(true));
            Assert.True(archive.RegisterArchiveChannel(ArchiveManager2.ServerSourceId, channel, "Cam", ArchiveChannelType.Main, plan));

            archive.Init();
            try
            {
                var deadline = DateTime.UtcNow.AddSeconds(60);
                while (archive.DriveCollection.FindFileById(oldFile) != null && DateTime.UtcNow < deadline)
                    Thread.Sleep(100);
            }
            finally
            {
                archive.Shutdown();
            }

            Assert.Null(archive.DriveCollection.FindFileById(oldFile));
            Assert.NotNull(archive.DriveCollection.FindFileById(newFile));
            using (var reader = archive.CreateStreamReader(new ArchiveMediaKey(ArchiveTypes.Video, Gardalor.NewArchive.MediaTypes.Video, channel)))
            using (var stream = reader.CreateStream(oldTime, SearchTypes.AfterOrEqual))
            using (var frames = archive.CreateSyncStreamReader(stream, reader.Description))
            {
                MediaStreamStatuses status;
                var read = frames.Read(new ReadParams { FramesCount = 1, ReadForvard = true }, out status);
                Assert.True(Math.Abs((Assert.Single(read).Chunk.TimeStamp - newTime).TotalMilliseconds) < 1);
            }
        }

        // The server's start takes its archive drives in two steps (BrirarelService: LoadLogicDrivesFromConfigs, then
        // LoadLogicDrivesFromDisks): a drive new to the archive (no id yet) gets a logic-drive config of this archive and
        // ring and is Correct, and then loads into the drive collection; a drive whose config is another archive's is
        // refused as not matching.
        [Fact]
        public void NewDriveGetsAConfigOfThisArchiveAndADriveOfAnotherArchiveIsRefused()
        {
            var config = new ArchiveConfig(Path.Combine(_dir, "archive.xml")) { ArchiveId = Guid.NewGuid() };
            string newRoot = Path.Combine(_dir, "hdd1"), foreignRoot = Path.Combine(_dir, "hdd2");
            Directory.CreateDirectory(Path.Combine(newRoot, "archive"));
            Directory.CreateDirectory(Path.Combine(foreignRoot, "archive"));
            var foreignDriveId = Guid.NewGuid();
            new ArchiveLogicDriveConfig(Path.Combine(foreignRoot, "archive", "ArchiveLogicDrive.xml"), foreignDriveId, ArchiveManager2.ServerSourceId, Path.Combine(foreignRoot, "archive")) { ArchiveId = Guid.NewGuid() }.Serialize();
            var fresh = new ArchiveDriveSettings { DriveName = newRoot, Path = "archive", MinFreeSpace = 1000, MaxArchiveSize = 1000 };
            var foreign = new ArchiveDriveSettings { DriveName = foreignRoot, Path = "archive", DriveId = foreignDriveId, MinFreeSpace = 1000, MaxArchiveSize = 1000 };
            var drives = new List<ArchiveDriveSettings> { fresh, foreign };
            var foundIds = new List<Guid>();
            var foundNames = new List<string>();

            ArchiveDriveLoader.LoadLogicDrivesConfigs(new ArchiveDrivesService(), drives, drives, foundIds, foundNames, config, ArchiveManager2.ServerSourceId);

            Assert.Equal(ArchiveDriveStatus.Correct, fresh.DriveStatus);
            var configPath = Path.Combine(newRoot, "archive", "ArchiveLogicDrive.xml");
            var written = ArchiveLogicDriveConfig.Deserialize(configPath, configPath);
            Assert.NotEqual(Guid.Empty, fresh.DriveId);
            Assert.Equal(fresh.DriveId, written.ArchiveLogicDriveId);
            Assert.Equal(config.ArchiveId, written.ArchiveId);
            Assert.Equal(ArchiveManager2.ServerSourceId, written.RingId);
            Assert.Equal(ArchiveDriveStatus.ErrorArchiveDriveConfigFilesNotMatch, foreign.DriveStatus);

            var archive = new ArchiveManager2(config, true, new ArchiveDrivesService(), new StoredFrames(_bytes), new ConfigReader());
            archive.SetArchiveEnabled(ArchiveManager2.ServerSourceId, true);
            var correct = new List<ArchiveDriveSettings> { fresh };
            ArchiveDriveLoader.LoadLogicDrivesFromDisks(archive, new ArchiveHoleSizeProvider(archive.CommonConfigReader, config), correct, correct, foundIds, foundNames, config, ArchiveManager2.ServerSourceId);
            Assert.True(archive.DriveCollection.ContainsLogicDrive(fresh.DriveId));
        }

        // Two drive settings naming the same logic drive (a copied drive, or the same drive configured twice) load it once:
        // the first is Correct, the second is refused as a duplicate id and not searched for.
        [Fact]
        public void ASecondDriveWithTheSameLogicDriveIdIsADuplicate()
        {
            var config = new ArchiveConfig(Path.Combine(_dir, "archive.xml")) { ArchiveId = Guid.NewGuid() };
            var root = Path.Combine(_dir, "hdd1");
            Directory.CreateDirectory(Path.Combine(root, "archive"));
            var driveId = Guid.NewGuid();
            new ArchiveLogicDriveConfig(Path.Combine(root, "archive", "ArchiveLogicDrive.xml"), driveId, ArchiveManager2.ServerSourceId, Path.Combine(root, "archive")) { ArchiveId = config.ArchiveId }.Serialize();
            var first = new ArchiveDriveSettings { DriveName = root, Path = "archive", DriveId = driveId, MinFreeSpace = 1000, MaxArchiveSize = 1000 };
            var second = new ArchiveDriveSettings { DriveName = root, Path = "archive", DriveId = driveId, MinFreeSpace = 1000, MaxArchiveSize = 1000 };
            var drives = new List<ArchiveDriveSettings> { first, second };
            var foundIds = new List<Guid>();

            ArchiveDriveLoader.LoadLogicDrivesConfigs(new ArchiveDrivesService(), drives, drives, foundIds, new List<string>(), config, ArchiveManager2.ServerSourceId);

            Assert.Equal(ArchiveDriveStatus.Correct, first.DriveStatus);
            Assert.Equal(ArchiveDriveStatus.ErrorArchiveDriveDublicateId, second.DriveStatus);
            Assert.Equal(new[] { driveId }, foundIds);
        }

        // As the archive engine has it, one channel whose configured depth is not positive (no depth set) turns the
        // cleanup by depth off for the whole archive: the old file stays.
        [Fact]
        public void AChannelWithoutADepthKeepsTheWholeArchive()
        {
            Guid channel = Guid.NewGuid(), driveId = Guid.NewGuid(), dbId = Guid.NewGuid();
            var baseDir = Path.Combine(_dir, "drive1");
            var filesFolder = Path.Combine(baseDir, ArchiveManager.FilesFolderName);
            Directory.CreateDirectory(filesFolder);
            var oldTime = DateTime.UtcNow.AddDays(-40);
            var driveConfig = new ArchiveLogicDriveConfig(Path.Combine(baseDir, "ArchiveLogicDrive.xml"), driveId, ArchiveManager2.ServerSourceId, baseDir);
            driveConfig.CurInit(dbId, oldTime, oldTime.AddSeconds(2));
            driveConfig.Serialize();
            var oldFile = RecordDriveFile(filesFolder, driveId, dbId, channel, oldTime, 3);

            var config = new ArchiveConfig(Path.Combine(_dir, "archive.xml"));
            var archive = new ArchiveManager2(config, true, new ArchiveDrivesService(), new StoredFrames(_bytes), new ConfigReader());
            archive.SetArchiveEnabled(ArchiveManager2.ServerSourceId, true);
            var drives = new List<ArchiveDriveSettings>
            {
                new ArchiveDriveSettings { DriveName = _dir, Path = "drive1", DriveStatus = ArchiveDriveStatus.Correct, DriveId = driveId, MinFreeSpace = 1000, MaxArchiveSize = 1000 },
            };
            ArchiveDriveLoader.LoadLogicDrivesFromDisks(archive, new ArchiveHoleSizeProvider(archive.CommonConfigReader, config), drives, drives, new List<Guid>(), new List<string>(), config, ArchiveManager2.ServerSourceId);
            var queue = new ArchiveQueue(true);
            archive.RegisterArchiveChannel(ArchiveManager2.ServerSourceId, channel, "Cam", ArchiveChannelType.Main,
                ThinningPlan.GetThinningsPlanForChannel(new SecChannel { Name = "Cam", ArchiveMinDeepnessInDays = 7, ArchiveMaxDeepnessInDays = 30 }, queue));
            archive.RegisterArchiveChannel(ArchiveManager2.ServerSourceId, Guid.NewGuid(), "NoDepth", ArchiveChannelType.Main,
                ThinningPlan.GetThinningsPlanForChannel(new SecChannel { Name = "NoDepth" }, queue));

            archive.DeleteFilesByChannelsDeepness();

            Assert.NotNull(archive.DriveCollection.FindFileById(oldFile));
        }

        // The intervals of a channel as the archive gives them to the intervals request (GetMediaReader): each archive
        // file's stretch of the channel, cut to the times asked, the stretches of one day joined; other channels' files
        // are not counted.
        [Fact]
        public void ChannelIntervalsAreItsFilesStretchesCutToTheTimesAndJoinedByDay()
        {
            var channel = Guid.NewGuid();
            var day = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
            Directory.CreateDirectory(_dir);
            RecordDriveFile(_dir, Guid.NewGuid(), Guid.Empty, channel, day, 3);
            RecordDriveFile(_dir, Guid.NewGuid(), Guid.Empty, channel, day.AddHours(2), 3);
            RecordDriveFile(_dir, Guid.NewGuid(), Guid.Empty, channel, day.AddDays(1), 3);
            RecordDriveFile(_dir, Guid.NewGuid(), Guid.Empty, Guid.NewGuid(), day.AddDays(2), 3);
            var archive = new ArchiveManager2(new ArchiveConfig(Path.Combine(_dir, "archive.xml")), true, new ArchiveDrivesService(), new StoredFrames(_bytes), new ConfigReader());
            archive.AddArchivePath(_dir);

            List<ArchiveDateTimeInterval> intervals;
            using (var reader = archive.GetMediaReader(new ArchiveMediaKey(ArchiveTypes.Archive, Gardalor.NewArchive.MediaTypes.Video, channel)))
                intervals = reader.FindArchiveDateTimeIntervals(day.AddSeconds(1), day.AddDays(3));

            Assert.Equal(2, intervals.Count);
            Assert.Equal(day.AddSeconds(1), intervals[0].StartArchiveDateTime);
            Assert.Equal(day.AddHours(2).AddSeconds(2), intervals[0].EndArchiveDateTime);
            Assert.Equal(day.AddDays(1), intervals[1].StartArchiveDateTime);
            Assert.Equal(day.AddDays(1).AddSeconds(2), intervals[1].EndArchiveDateTime);
            Assert.All(intervals, i => Assert.Equal(channel, i.ChannelId));
            using (var none = archive.GetMediaReader(new ArchiveMediaKey(ArchiveTypes.Archive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid())))
                Assert.Empty(none.FindArchiveDateTimeIntervals(day, day.AddDays(3)));
        }
    }

    // The intervals request as the running main server answers it (as ServerContextTests runs the server): the archive
    // module registers its processor; over HTTP it needs the licence, so without a key it is refused (403, not 404),
    // and the server, whose archive is made only once a licence is loaded, has no archive the processor could read.
    [Collection("Environment.ExitCode")]
    public class ArchiveIssueServerTests
    {
        [Fact]
        public void RunningServerRefusesTheArchiveIntervalsWithoutALicence()
        {
            var channel = Guid.NewGuid();
            var day = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);
                var config = run.Services.Resolve<ICommonConfigReader>().GetCommonConfig();
                config.SuperUser = "root";
                config.SuperPass = MD5Helper.MD5Hash("rootpass");
                var auth = AuthInfo.CreateFromStrings("root", MD5Helper.MD5Hash("rootpass"));
                var url = "http://127.0.0.1:" + run.Services.Resolve<ISingleServerConfigReader>().GetServerPort() + "/";
                var request = new ArchiveDateTimeIntervalsRequest(new ServerUrls(url), new List<Guid> { channel }, day, day.AddDays(1), ArchiveTypes.Archive, auth);

                // A connection the just started listener dropped (no answer at all) is tried again.
                System.Net.WebException refused = null;
                for (var attempt = 0; attempt < 3 && (refused == null || refused.Response == null); attempt++)
                {
                    if (attempt > 0)
                        Thread.Sleep(1000);
                    refused = Assert.Throws<System.Net.WebException>(() => ServerExecutor.Send(request));
                }
                Assert.True(refused.Response != null, refused.Status + ": " + refused.Message);
                Assert.Equal(System.Net.HttpStatusCode.Forbidden, ((System.Net.HttpWebResponse)refused.Response).StatusCode);
                Assert.Null(ServerContext.GetArchiveReader());
                Assert.Empty(new Gardalor.ClientServer.ArchiveProcessors.ArchiveDateTimeIntervalRequestProcessor().Process(request));
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }
    }
}
