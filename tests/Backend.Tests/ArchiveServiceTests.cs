using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The server's archive as ServerHost and BrirarelService make and start it (ArchiveManager2 over the archive's
    // drive collection, space cleaner and events database), recorded into by a channel's frames as its analyser hands
    // them on and read back through the archive service the archive module registers: the nearest frame, playback with
    // sound, the clean-up by the channel's configured depth, the drives taken at the start and a channel's intervals.
    [Collection("Environment.ExitCode")]
    public class ArchiveServiceTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "archive-service-" + Guid.NewGuid().ToString("N"));

        readonly BytesMemoryManager _bytes = new BytesMemoryManager(16 * 1024 * 1024, 64 * 1024);

        RecordedArchive _server;

        static readonly DateTime Start = new DateTime(DateTime.UtcNow.AddMinutes(-10).Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, DateTimeKind.Utc);

        // The decoding service's part in reading: the raw frame of the stored encoding around the stored data.
        sealed class H264Frames : FrameDecodingService
        {
            readonly BytesMemoryManager _bytes;
            public H264Frames(BytesMemoryManager bytes) { _bytes = bytes; }

            public RawFrameWrapper CreateRawFrame(FrameTypes ft, FrameEncodingFormats ef, ReusableArray<byte> undecData)
            {
                var data = _bytes.CreateReferencedBytesFrom(undecData.Data, undecData.Offset, undecData.Length);
                return RawFrameWrapper.CreateFromRawFrame(ef == FrameEncodingFormats.H264I || ef == FrameEncodingFormats.H264_I_FRAME ? (RawFrame)new RawH264IFrame(data) : new RawH264PFrame(data));
            }

            public DecodedAsyncDistributor CreateCpuAsyncDistributor(IRawFramesProvider rawFramesProvider, Gardalor.IpDevices.ChannelStreamTypes channelStreamType, IFrameSubscriber subscriber)
            {
                throw new NotSupportedException();
            }

            public ISoundConverter CreateSoundConverter() { throw new NotSupportedException(); }

            public Gardalor.Sound.ISoundEncoderFabric CreateSoundEncoderFabric() { throw new NotSupportedException(); }
            public IAudioDecoder CreateSoundDecoder(bool option = false) { throw new NotSupportedException(); }
        }

        // The taker of the receiver's batches (a copy of each, as the message is disposed once sent).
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
            if (_server != null)
                _server.Dispose();
            if (Directory.Exists(_dir))
                Directory.Delete(_dir, true);
        }

        // The channel's frames as its analyser hands them to the archive: a key frame every third frame, 200 ms apart,
        // each frame after the key frame depending on the frames back to it.
        IEnumerable<RawFrameWrapper> Frames(int count)
        {
            var seq = Guid.NewGuid();
            for (int i = 0; i < count; i++)
            {
                bool key = i % 3 == 0;
                var payload = new byte[] { 0, 0, 0, 1, (byte)(key ? 0x65 : 0x41) }.Concat(Enumerable.Range(0, 50 + i).Select(b => (byte)(b + i))).ToArray();
                var raw = RawFrameWrapper.CreateFromRawFrame(key ? (RawFrame)new RawH264IFrame(_bytes.CreateReferencedBytesFrom(payload)) : new RawH264PFrame(_bytes.CreateReferencedBytesFrom(payload)));
                raw.TimeStamp = Start.AddMilliseconds(200 * i);
                raw.Id = new FrameId { SeqId = seq, NumInSeq = i };
                if (!key)
                {
                    raw.PrevFrameId = new FrameId { SeqId = seq, NumInSeq = i - 1 };
                    raw.DependenciesCount = i % 3;
                }
                yield return raw;
            }
        }

        // The server's archive service, as the archive module registers it (one instance under both names), reads the
        // frame nearest to a time back from the recorded stream: looking backward (key frames only, as 055's reader
        // asks the engine) it is the key frame the nearest frame depends on, in one batch, then the receiver completes.
        [Fact]
        public void RegisteredFabricReadsTheKeyFrameOfTheNearestFrameFromTheRecordedStream()
        {
            var channel = Guid.NewGuid();
            _server = new RecordedArchive(_dir, new H264Frames(_bytes));
            _server.Record(channel, Frames(10));
            var archive = _server.Open(channel);

            var registry = new ServiceRegistry2();
            new ArchiveModule().RegisterServices(registry, new ExecutionContext(null));
            registry.RegisterInstance<ArchiveReader>(archive); // the running server's archive
            var fabric = registry.Resolve<ArchiveFramesReceiverFabric>();
            Assert.Same(fabric, registry.Resolve<ArchiveScheduler>());

            // Start + 950 ms is nearest to frame 5 (+1 s), a P frame after key frame 3.
            var link = new FrameLink(channel, Start.AddMilliseconds(950), null);
            var p = new ArchiveFramesReceiverParams(Guid.NewGuid(), channel, link, null, Guid.NewGuid(), false, 1, false, false, false, true, SearchTypes.Nearest, false);
            var taker = new Taker();
            var receiver = fabric.GetFramesReceiver(p, taker, 1);
            receiver.Run();
            Assert.True(taker.Completed.WaitOne(30000));
            receiver.Stop();

            var batch = Assert.Single(taker.Batches, m => m.frame != null);
            Assert.Equal(FrameTypes.Video, batch.frameType);
            Assert.Equal(new[] { 3 }, batch.frame.FrameWithDepends.Select(f => (int)f.Id.NumInSeq));
            Assert.IsType<RawH264IFrame>(batch.frame.FrameWrapper.Frame);
            Assert.Equal(Start.AddMilliseconds(600), batch.frame.FrameWrapper.TimeStamp);
            var data = batch.frame.FrameWrapper.UndecodedRefData;
            Assert.Equal(new byte[] { 0, 0, 0, 1, 0x65 }.Concat(Enumerable.Range(0, 53).Select(b => (byte)(b + 3))), data.Buffer.Skip(data.Offset).Take(data.Length));
            Assert.Equal(p.SessionId, batch.sessionId);
        }

        static readonly DateTime Recent = new DateTime(DateTime.UtcNow.AddMinutes(-10).Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, DateTimeKind.Utc);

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
                return RawFrameWrapper.CreateFromRawFrame(ef == FrameEncodingFormats.G711U || ef == FrameEncodingFormats.G711_U ? new RawG711UFrame(data) : (RawFrame)new RawH264IFrame(data));
            }

            public DecodedAsyncDistributor CreateCpuAsyncDistributor(IRawFramesProvider rawFramesProvider, Gardalor.IpDevices.ChannelStreamTypes channelStreamType, IFrameSubscriber subscriber)
            {
                throw new NotSupportedException();
            }

            public ISoundConverter CreateSoundConverter() { throw new NotSupportedException(); }

            public Gardalor.Sound.ISoundEncoderFabric CreateSoundEncoderFabric() { throw new NotSupportedException(); }
            public IAudioDecoder CreateSoundDecoder(bool option = false) { throw new NotSupportedException(); }
        }

        // The channel's frames as its analyser hands them to the archive: a video key frame every 200 ms and a G.711
        // sound frame 100 ms after each.
        IEnumerable<RawFrameWrapper> VideoAndSound(int count)
        {
            Guid videoSeq = Guid.NewGuid(), soundSeq = Guid.NewGuid();
            for (int i = 0; i < 2 * count; i++)
            {
                bool sound = i % 2 == 1;
                var payload = Enumerable.Range(0, 40 + i).Select(b => (byte)(b + i)).ToArray();
                if (!sound)
                    payload = new byte[] { 0, 0, 0, 1, 0x65 }.Concat(payload).ToArray();
                var raw = RawFrameWrapper.CreateFromRawFrame(sound ? (RawFrame)new RawG711UFrame(_bytes.CreateReferencedBytesFrom(payload)) : new RawH264IFrame(_bytes.CreateReferencedBytesFrom(payload)));
                raw.TimeStamp = Recent.AddMilliseconds(100 * i);
                raw.Id = new FrameId { SeqId = sound ? soundSeq : videoSeq, NumInSeq = i / 2 };
                yield return raw;
            }
        }

        // The channel's video key frames a second apart from the first time, as its analyser hands them to the archive.
        IEnumerable<RawFrameWrapper> KeyFrames(DateTime first, int count)
        {
            var seq = Guid.NewGuid();
            for (int i = 0; i < count; i++)
            {
                var raw = RawFrameWrapper.CreateFromRawFrame(new RawH264IFrame(_bytes.CreateReferencedBytesFrom(new byte[] { 0, 0, 0, 1, 0x65, (byte)i })));
                raw.TimeStamp = first.AddSeconds(i);
                raw.Id = new FrameId { SeqId = seq, NumInSeq = i };
                yield return raw;
            }
        }

        // A forward playback at normal speed that asks for sound (a sound link beside the video link) gets the
        // channel's sound frames in its sound batches and its video frames in its video batches.
        [Fact]
        public void ForwardPlaybackWithSoundGivesTheSoundStreamInItsSoundBatches()
        {
            var channel = Guid.NewGuid();
            _server = new RecordedArchive(_dir, new StoredFrames(_bytes));
            _server.Record(channel, VideoAndSound(4));
            var archive = _server.Open(channel);

            var registry = new ServiceRegistry2();
            new ArchiveModule().RegisterServices(registry, new ExecutionContext(null));
            registry.RegisterInstance<ArchiveReader>(archive); // the running server's archive
            var fabric = registry.Resolve<ArchiveFramesReceiverFabric>();

            var p = new ArchiveFramesReceiverParams(Guid.NewGuid(), channel, new FrameLink(channel, Recent, null), new FrameLink(channel, Recent, null),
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
            Assert.Equal(Recent.AddMilliseconds(100), sound.Min(f => f.TimeStamp));
        }

        // The server's archive as BrirarelService starts it (RecordedArchive), with a stretch recorded 40 days ago and
        // one 2 days ago (each by a run of the archive: a file each) and the channel's configured depth 30 days: the
        // file whose newest frame is older than the depth is taken out of the archive on the engine's cleanup pass (its
        // storage's minute pass), and a playback from its time starts at the newer stretch.
        [Fact]
        public void WorkerTakesOutTheFilesOlderThanTheChannelsConfiguredDepth()
        {
            var channel = Guid.NewGuid();
            var oldTime = new DateTime(DateTime.UtcNow.AddDays(-40).Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, DateTimeKind.Utc);
            var newTime = new DateTime(DateTime.UtcNow.AddDays(-2).Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, DateTimeKind.Utc);
            _server = new RecordedArchive(_dir, new StoredFrames(_bytes));
            _server.Record(channel, KeyFrames(oldTime, 3));
            _server.Record(channel, KeyFrames(newTime, 3));
            var request = new ArchiveMediaKey(ArchiveTypes.Video, Gardalor.NewArchive.MediaTypes.Video, channel);

            var archive = _server.Open(30, channel);
            List<RecordFragment> fragments;
            var deadline = DateTime.UtcNow.AddSeconds(180);
            do
            {
                Thread.Sleep(500);
                using (var reader = archive.CreateMediaReader(request))
                    fragments = reader.FindFragments(oldTime.AddMinutes(-1), DateTime.UtcNow);
            }
            while (fragments.Count > 1 && DateTime.UtcNow < deadline);

            Assert.Equal(newTime, Assert.Single(fragments).FromTimeUtc);
            using (var reader = archive.CreateStreamReader(request))
            using (var stream = reader.CreateStream(oldTime, SearchTypes.AfterOrEqual))
            using (var frames = archive.CreateSyncStreamReader(stream, reader.Description))
            {
                MediaStreamStatuses status;
                var read = frames.Read(new ReadParams { FramesCount = 1, ReadForvard = true }, out status);
                Assert.Equal(newTime, Assert.Single(read).Chunk.TimeStamp);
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

        // The intervals of a channel as the archive gives them to the intervals request (GetMediaReader): each archive
        // file's stretch of the channel (a run of the archive writes one), cut to the times asked, the stretches of one
        // day joined; other channels' files are not counted.
        [Fact]
        public void ChannelIntervalsAreItsFilesStretchesCutToTheTimesAndJoinedByDay()
        {
            var channel = Guid.NewGuid();
            var day = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
            _server = new RecordedArchive(_dir, new StoredFrames(_bytes));
            _server.Record(channel, KeyFrames(day, 3));
            _server.Record(channel, KeyFrames(day.AddHours(2), 3));
            _server.Record(channel, KeyFrames(day.AddDays(1), 3));
            var other = Guid.NewGuid();
            _server.Record(other, KeyFrames(day.AddDays(2), 3));
            var archive = _server.Open(channel, other);

            List<ArchiveDateTimeInterval> intervals;
            using (var reader = archive.GetMediaReader(new ArchiveMediaKey(ArchiveTypes.Video, Gardalor.NewArchive.MediaTypes.Video, channel)))
                intervals = reader.FindArchiveDateTimeIntervals(day.AddSeconds(1), day.AddDays(3));

            Assert.Equal(2, intervals.Count);
            Assert.Equal(day.AddSeconds(1), intervals[0].StartArchiveDateTime);
            Assert.Equal(day.AddHours(2).AddSeconds(2), intervals[0].EndArchiveDateTime);
            Assert.Equal(day.AddDays(1), intervals[1].StartArchiveDateTime);
            Assert.Equal(day.AddDays(1).AddSeconds(2), intervals[1].EndArchiveDateTime);
            Assert.All(intervals, i => Assert.Equal(channel, i.ChannelId));
            using (var others = archive.GetMediaReader(new ArchiveMediaKey(ArchiveTypes.Video, Gardalor.NewArchive.MediaTypes.Video, other)))
                Assert.Equal(day.AddDays(2), Assert.Single(others.FindArchiveDateTimeIntervals(day, day.AddDays(3))).StartArchiveDateTime);
        }
    }
}
