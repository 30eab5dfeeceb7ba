using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Archive;
using FirebirdSql.Data.FirebirdClient;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Sound;
using QuabeTec.PlatformInvoke;
using Xunit;

namespace Backend.Tests
{
    // The archive engine (085), on DriveArchiveStore drives in temp folders, without a running server:
    // - the stream descriptions (MediaDescriptionStore), the thinning throttle (LayerThrottle) and the queue's limits;
    // - the read side: a stretch written on a drive, its files recovered after a restart (FileRecovery) and their write
    //   segments kept in the link table (FileLinkCache), read through the engine's media reader (ArchiveMediaReader,
    //   CompositeMediaReader), which lists its fragments by time and opens its streams (MediaContinuousReader over a
    //   file reader on the FileReaderBase seek and batch reads, EmptyMediaStream, RawFramesStream);
    // - the file writer: frames written by StreamArchiveWriter (each chunk's header and data made by
    //   FileMediaChunkHeaderFactory311) into a preallocated file, recovered and read back by time; a chunk that does
    //   not fit closes the file for writing; the writer marks the key frames as the recovery does;
    // - the file reader (ArchiveFileReader, as the storage container makes it: the file's stream on its drive, the
    //   drive's read semaphore, the link table and the drives by id): a stretch read back by time, batch after batch,
    //   and a block moved to another drive read through the pointer left in its place;
    // - the write base (ArchiveWriterBase2) and its drive writer (ChunksWriter): frames handed to the base
    //   (ApplyChange) are queued, taken by the drive's writer thread and written into archive files one after another
    //   (the file opening, StorageContainer's, made here with a StreamArchiveWriter on the drive); a key frame more
    //   than 20 minutes from the file's last frame goes to a new file;
    // - a channel's stream into the archive (ArchiveManager2.CreateFramesWriterStream: RawFrameArchiveWriter), the
    //   merging of recorded fragments and intervals (FragmentMerger), and the archive's restart after a shutdown.
    public class ArchiveEngineTests
    {
        // The archive's stream descriptions (what ArchiveManager2 registers for each thinning rule of a channel): a
        // stream is found by its media key over the description indexes 0..2, and lists the layers it is kept in.
        [Fact]
        public void DescriptionRegistryFindsAStreamOverItsIndexes()
        {
            IDownloadRegistry registry = new MediaDescriptionStore();
            var channel = Guid.NewGuid();
            var stream = new ArchiveMediaKey(ArchiveTypes.Video, Gardalor.NewArchive.MediaTypes.Video, channel);
            var layer = new ThinningLayer(true, 1, 5);
            registry.Register(new ArchiveMediaDescriptionKey(stream, 1), new StoredRecord(new PointD(7, 30), Guid.NewGuid(), "Gate", layer));

            StoredRecord found;
            Assert.True(registry.TryGetEntry(stream, out found));
            Assert.Equal("Gate", found.Label);
            Assert.Same(layer, Assert.Single(registry.GetEntries(stream)));

            var other = new ArchiveMediaKey(ArchiveTypes.Video, Gardalor.NewArchive.MediaTypes.Audio, channel);
            Assert.False(registry.TryGetEntry(other, out found));
            Assert.Same(StoredRecord.EmptyRecord, found);
            Assert.Single(registry.GetCurrentState().Pairs);
        }

        // The thinning throttle of a thinned stream's reading (LayerThrottle over ConfigThinningRuleProvider over the
        // archive's stream descriptions): a thinned layer at 2 fps lets the first frame through, refuses one 0.2 s later
        // and takes one 0.5 s after the last taken; a stretch read to the end of its normalised index passes; a layer
        // without thinning (an unregistered one reads as disabled) is never throttled.
        [Fact]
        public void ThinnedLayerIsThrottledToItsRequiredFps()
        {
            var registry = new MediaDescriptionStore();
            var stream = new ArchiveMediaKey(ArchiveTypes.Video, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid());
            var thinned = new ArchiveMediaDescriptionKey(stream, 1);
            registry.Register(thinned, new StoredRecord(new PointD(7, 30), Guid.NewGuid(), "Gate", new ThinningLayer(true, 1, 2)));
            var throttle = new LayerThrottle(new ConfigThinningRuleProvider(registry));
            var time = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);

            Assert.True(throttle.ShouldAccept(new ThrottleRequest(thinned, false, time)));
            Assert.False(throttle.ShouldAccept(new ThrottleRequest(thinned, false, time.AddSeconds(0.2))));
            Assert.True(throttle.ShouldAccept(new ThrottleRequest(thinned, false, time.AddSeconds(0.5))));
            Assert.True(throttle.ShouldAccept(new ThrottleRequest(thinned, true, time.AddSeconds(0.6))));

            var whole = new ArchiveMediaDescriptionKey(stream, 0);
            Assert.True(throttle.ShouldAccept(new ThrottleRequest(whole, false, time)));
            Assert.True(throttle.ShouldAccept(new ThrottleRequest(whole, true, time)));
        }

        // The archive queue's limits from the archive settings: at least 3000 items, 300..10240 MB.
        [Fact]
        public void QueueLimitsAreClampedFromTheSettings()
        {
            ArchiveIoStats limits = ArchiveQueueSizeCalculator.CreateQueueSettings(new ArchiveConfig { ArchiveQueueSize = 1000, ArchiveQueueSizeInMb = 20000 });

            Assert.Equal(3000, limits.GetCount());
            Assert.Equal(10240, limits.GetSizeMegabytes());
        }

        // A drive with no other files on it: the space taken outside the archive is Occupied (none unless set).
        internal class NoExternalSpace : IDriveSpaceInfo
        {
            public long Occupied;

            public long GetDriveOccupiedBytes()
            {
                return Occupied;
            }
        }

        // The drive's file index as the storage container keeps it (as FilesCache does): the recovered files in time
        // order; LoopBack makes the last file's next one the first again.
        private class FileList : IArchiveFileIndex
        {
            public readonly List<FileAccessEvent> Files = new List<FileAccessEvent>();
            public bool LoopBack;

            public FileAccessEvent FindFile(ArchiveMediaDescriptionKey key, DateTime time, SearchTypes searchType)
            {
                return Files.FirstOrDefault(f => f.Record.GetVersion().Volume.Time >= time);
            }

            public FileAccessEvent GetNextFile(FileAccessEvent file)
            {
                var index = Files.IndexOf(file) + 1;
                if (index == Files.Count)
                    return LoopBack ? Files[0] : null;
                return Files[index];
            }

            public FileAccessEvent GetPreviousFile(FileAccessEvent file)
            {
                var index = Files.IndexOf(file) - 1;
                return index < 0 ? null : Files[index];
            }

            public bool TryGetStartTime(ArchiveMediaDescriptionKey key, out DateTime startTime)
            {
                startTime = Files.Count == 0 ? default(DateTime) : Files[0].Record.GetVersion().Created.Time;
                return Files.Count != 0;
            }

            public FileAccessEvent GetFileByKey(ArchiveMediaDescriptionKey key) { throw new NotSupportedException(); }
            public List<FileAccessEvent> GetFilesAfter(long position, List<IArchiveStorage> storages) { throw new NotSupportedException(); }
            public void AddFile(FileAccessEvent file) { throw new NotSupportedException(); }
            public void RemoveFile(FileAccessEvent file) { throw new NotSupportedException(); }
            public void SetFileSize(FileAccessEvent file, long size) { throw new NotSupportedException(); }
            public IEnumerable<ArchiveDescriptionInfo> GetAllEntries() { throw new NotSupportedException(); }
            public List<FileAccessEvent> GetAllFiles() { throw new NotSupportedException(); }
            public List<RecordFragment> GetRecordFragments(ArchiveMediaDescriptionKey key, DateTime time) { throw new NotSupportedException(); }
            public List<ArchiveDateTimeInterval> GetTimeIntervals(ArchiveMediaDescriptionKey key, DateTime from, DateTime to) { throw new NotSupportedException(); }
            public void Compact() { throw new NotSupportedException(); }
            public void RemoveByChannel(ArchiveMediaDescriptionKey key) { throw new NotSupportedException(); }
            public bool TryGetLastTime(Guid channelId, out DateTime lastTime) { throw new NotSupportedException(); }
        }

        // The drive as the media readers see it: its file index and its files' link snapshots.
        private class DriveSource : IArchiveSource
        {
            public readonly FileList Index = new FileList();
            public readonly FileLinkCache Links = new FileLinkCache();

            public Guid Id { get { return Guid.Empty; } }
            public IArchiveFileIndex Drive { get { return Index; } }
            public ILinkTable LinkTable { get { return Links; } }
            public IArchiveSearcher CreateFileReader(FileAccessEvent file) { throw new NotSupportedException(); }
            public void ApplyChange(MediaChunk chunk) { throw new NotSupportedException(); }
            public bool CheckDriveState(Guid driveId, int state) { throw new NotSupportedException(); }
            public void LoadAchive() { throw new NotSupportedException(); }
            public void ReleaseResources() { throw new NotSupportedException(); }
            public void UpdateDescriptionsFiles() { throw new NotSupportedException(); }
            public ArchiveIoStats GetStatus() { throw new NotSupportedException(); }
        }

        // The server's decoder factory; the frame stream below decodes nothing.
        private sealed class NoDecoders : IDecoderFactory
        {
            public DecoderBase CreateFrameDecoder(FrameDecoderTypes decoderType, DecodingSubscriberParams parameters, IppDeinterlacingMethod deinterlacingMethod = IppDeinterlacingMethod.Auto) { throw new NotSupportedException(); }
            public DxvaBalancer GetDxvaBalancer() { throw new NotSupportedException(); }
            public DecoderBase CreateDecoderForSource(ChannelSizeKey sourceKey, DecodingSubscriberParams parameters) { throw new NotSupportedException(); }
            public SoundDecoder CreateSoundDecoderFromFrame(SoundFrame frame) { throw new NotSupportedException(); }
            public SoundDecoder CreateSoundDecoderFromFrameEx(SoundDecoder decoder, SoundFrame frame) { throw new NotSupportedException(); }
        }

        private static readonly DateTime Start = new DateTime(2026, 12, 16, 9, 0, 0, DateTimeKind.Utc);

        private static int WriteRecord(IDataStream stream, long offset, DateTime time, byte[] payload)
        {
            var record = new StoredRecord2(offset, payload.Length, offset + payload.Length + StoredRecord2.SerializedSize, 0L,
                time, payload.Length, 0);
            var header = new byte[StoredRecord2.SerializedSize];
            record.WriteTo(header, 0);
            stream.Write(header, 0, header.Length);
            stream.Write(payload, 0, payload.Length);
            return header.Length + payload.Length;
        }

        // Writes one file of the stream with a record at each of the seconds after Start, recovers it as after a restart
        // and keeps its handle (freed by the caller) and write segments for the readers.
        private static void WriteFile(DriveArchiveStore drive, Guid driveId, ArchiveMediaDescriptionKey description,
            DriveSource source, List<IntPtr> handles, params int[] seconds)
        {
            var key = new ArchiveStreamKey(description, driveId, Guid.NewGuid(), Guid.NewGuid());
            var first = new ChunkTimeKey(Start.AddSeconds(seconds[0]), 0);
            var identity = new FileIdentity(first, first, 4096, driveId, key.FileId, default(PointD));
            using (var stream = drive.ReadSamples(key, 4096, false))
            {
                var head = new byte[identity.Size];
                BinarySerializer.Write(identity, head, 0);
                stream.Write(head, 0, head.Length);
                long end = head.Length;
                foreach (var second in seconds)
                    end += WriteRecord(stream, end, Start.AddSeconds(second), new byte[] { 1, 2, 3 });
            }
            IntPtr handle;
            FolderSnapshot snapshot;
            long validLength;
            using (var stream = drive.OpenStream(key))
                Assert.True(FileRecovery.TryRecover(key, stream, out handle, out snapshot, out validLength));
            handles.Add(handle);
            source.Links.SetLinks(handle, snapshot);
            source.Index.Files.Add(new FileAccessEvent(ArchiveRecord.FromNative(handle), handle));
        }

        private static void WithStretch(Action<DriveSource, ArchiveMediaDescriptionKey> test)
        {
            var root = Path.Combine(Path.GetTempPath(), "archive-engine-" + Guid.NewGuid().ToString("N"));
            var handles = new List<IntPtr>();
            try
            {
                var driveId = Guid.NewGuid();
                var drive = new DriveArchiveStore(new StorageDriveInfo(driveId, root, 0, 1L << 30, 4096), new NoExternalSpace(), null, 1);
                var description = new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid());
                var source = new DriveSource();
                // Two files: seconds 0-2 and 10 (two write segments), then 60-61.
                WriteFile(drive, driveId, description, source, handles, 0, 1, 2, 10);
                WriteFile(drive, driveId, description, source, handles, 60, 61);
                test(source, description);
            }
            finally
            {
                foreach (var handle in handles)
                    ArchiveRecord.FreeNative(handle);
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        [Fact]
        public void TheFragmentsOfAStretchWrittenOnTheDriveAreListedByTime()
        {
            WithStretch((source, description) =>
            {
                List<RecordFragment> fragments;
                using (var reader = new ArchiveMediaReader(description, source))
                    fragments = reader.FindFragments(Start.AddSeconds(1.5), Start.AddSeconds(60.5));

                // Each file's write segments, cut to the times asked; segments further apart than 3 seconds stay apart.
                Assert.Equal(3, fragments.Count);
                Assert.Equal(Start.AddSeconds(1.5), fragments[0].FromTimeUtc);
                Assert.Equal(Start.AddSeconds(2), fragments[0].ToTimeUtc);
                Assert.Equal(Start.AddSeconds(10), fragments[1].FromTimeUtc);
                Assert.Equal(Start.AddSeconds(10), fragments[1].ToTimeUtc);
                Assert.Equal(Start.AddSeconds(60), fragments[2].FromTimeUtc);
                Assert.Equal(Start.AddSeconds(60.5), fragments[2].ToTimeUtc);
                Assert.All(fragments, f => Assert.Equal(FragmentTypes.Video, f.FragmentType));
            });
        }

        [Fact]
        public void AFileIndexThatLeadsBackToAFileSeenEndsTheFragmentSearch()
        {
            WithStretch((source, description) =>
            {
                source.Index.LoopBack = true;
                List<RecordFragment> fragments;
                using (var reader = new ArchiveMediaReader(description, source))
                    fragments = reader.FindFragments(Start, Start.AddHours(1));

                // Each file once: the walk stops at the first file it has already seen.
                Assert.Equal(new[] { Start, Start.AddSeconds(10), Start.AddSeconds(60) }, fragments.Select(f => f.FromTimeUtc));
                Assert.Equal(new[] { Start.AddSeconds(2), Start.AddSeconds(10), Start.AddSeconds(61) }, fragments.Select(f => f.ToTimeUtc));
            });
        }

        [Fact]
        public void AStreamOpenedWhereTheDriveHoldsNoFileReadsNothingAndEndsWithItsReader()
        {
            var source = new DriveSource();
            var description = new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid());
            var reader = new ArchiveMediaReader(description, source);
            var stream = (IArchiveReaderSource)reader.CreateStream(Start, SearchTypes.ExactForward);
            try
            {
                MediaStreamStatuses status;
                var chunks = stream.Read(new ReadParams { FramesCount = 5, ReadForvard = true }, out status);
                Assert.Empty(chunks);
                Assert.Equal(MediaStreamStatuses.Error, status);
            }
            finally
            {
                reader.Dispose();
            }
            // The reader disposes the streams it opened.
            MediaStreamStatuses after;
            Assert.Throws<ObjectDisposedException>(() => stream.Read(new ReadParams { FramesCount = 1, ReadForvard = true }, out after));
        }

        [Fact]
        public void AStreamOfAnArchiveWithNoLayerOnTheDriveGivesNoFrames()
        {
            var source = new DriveSource();
            var description = new ArchiveMediaKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid());
            var decoding = new FrameServiceFactory(new NoDecoders(), new ChannelsConfigReader(new CommonConfigHolder(new CommonConfig())));
            var reader = new CompositeMediaReader(description, source);
            // No thinning layer of the stream has a file on the drive: an empty stream instead of an error.
            using (var frames = new RawFramesStream(decoding, (IArchiveReaderSource)reader.CreateStream(Start, SearchTypes.ExactForward), description))
            {
                MediaStreamStatuses status;
                var read = frames.Read(new ReadParams { FramesCount = 10, ReadForvard = true }, out status);
                Assert.Empty(read);
                Assert.Equal(MediaStreamStatuses.EOF, status);
            }
        }

        [Fact]
        public void AStreamLayerIndexGivesItsFragmentType()
        {
            var stream = new ArchiveMediaKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid());

            Assert.Equal(FragmentTypes.Video, FragmentTypeMapper.ToFragmentType(new ArchiveMediaDescriptionKey(stream, 0)));
            Assert.Equal(FragmentTypes.Alarm, FragmentTypeMapper.ToFragmentType(new ArchiveMediaDescriptionKey(stream, 1)));
            Assert.Equal(FragmentTypes.PreAlarm, FragmentTypeMapper.ToFragmentType(new ArchiveMediaDescriptionKey(stream, 2)));
            // An index no mode names falls back to a plain record.
            Assert.Equal(FragmentTypes.Video, FragmentTypeMapper.ToFragmentType(new ArchiveMediaDescriptionKey(stream, 7)));
        }

        // The drive's file index as the storage container keeps it (as FilesCache does): the recovered files in time
        // order, without LoopBack and start time.
        internal class PlainFileList : IArchiveFileIndex
        {
            public readonly List<FileAccessEvent> Files = new List<FileAccessEvent>();

            public FileAccessEvent FindFile(ArchiveMediaDescriptionKey key, DateTime time, SearchTypes searchType)
            {
                return Files.FirstOrDefault(f => f.Record.GetVersion().Volume.Time >= time);
            }

            public FileAccessEvent GetNextFile(FileAccessEvent file)
            {
                var index = Files.IndexOf(file) + 1;
                return index == Files.Count ? null : Files[index];
            }

            public FileAccessEvent GetPreviousFile(FileAccessEvent file)
            {
                var index = Files.IndexOf(file) - 1;
                return index < 0 ? null : Files[index];
            }

            public bool TryGetStartTime(ArchiveMediaDescriptionKey key, out DateTime startTime) { throw new NotSupportedException(); }
            public FileAccessEvent GetFileByKey(ArchiveMediaDescriptionKey key) { throw new NotSupportedException(); }
            public List<FileAccessEvent> GetFilesAfter(long position, List<IArchiveStorage> storages) { throw new NotSupportedException(); }
            public void AddFile(FileAccessEvent file) { throw new NotSupportedException(); }
            public void RemoveFile(FileAccessEvent file) { throw new NotSupportedException(); }
            public void SetFileSize(FileAccessEvent file, long size) { throw new NotSupportedException(); }
            public IEnumerable<ArchiveDescriptionInfo> GetAllEntries() { throw new NotSupportedException(); }
            public List<FileAccessEvent> GetAllFiles() { throw new NotSupportedException(); }
            public List<RecordFragment> GetRecordFragments(ArchiveMediaDescriptionKey key, DateTime time) { throw new NotSupportedException(); }
            public List<ArchiveDateTimeInterval> GetTimeIntervals(ArchiveMediaDescriptionKey key, DateTime from, DateTime to) { throw new NotSupportedException(); }
            public void Compact() { throw new NotSupportedException(); }
            public void RemoveByChannel(ArchiveMediaDescriptionKey key) { throw new NotSupportedException(); }
            public bool TryGetLastTime(Guid channelId, out DateTime lastTime) { throw new NotSupportedException(); }
        }

        // A file reader of the drive made here as its concrete reader (ArchiveFileReader) is one: a record's header and
        // its chunk read at a position of the file; the seek and the batches are FileReaderBase's own.
        internal sealed class DriveFileReader : FileReaderBase
        {
            private readonly FileAccessEvent _file;
            private readonly IFrameStream _stream;
            private readonly ArchiveMediaKey _description;

            public DriveFileReader(FileAccessEvent file, IFrameStream stream, ArchiveMediaKey description, ILinkTable links)
                : base(links, new Dictionary<Guid, DriveCacheService>())
            {
                _file = file;
                _stream = stream;
                _description = description;
            }

            public override FileAccessEvent CurrentFile { get { return _file; } }

            public override FolderSnapshot GetFileLinks()
            {
                return index.GetLinks(_file.Pointer);
            }

            protected override StoredRecord2 GetFileLinkByFilePosition(long position)
            {
                var record = new StoredRecord2(position);
                _stream.Position = position;
                record.ReadFrom(_stream.ReadBytes(StoredRecord2.SerializedSize), 0);
                if (record.Offset != position || record.HeaderSize != StoredRecord2.SerializedSize)
                    throw new ArchiveInternalException("no record header at " + position);
                return record;
            }

            protected override RecordSnapshot ReadChunkData(long position)
            {
                var record = GetFileLinkByFilePosition(position);
                var data = new MediaChunkData();
                data.ReadFrom(_stream.ReadBytes(record.Sequence), 0);
                var chunk = MediaChunk.Create(_description,
                    new ArchiveChunkDataForInsert(record.Timestamp, data.FrameId, 0, data.EncodingFormat, false),
                    data.AdditionalData, new ByteArrayReference(data.UndecodedRefData));
                return new RecordSnapshot { Record = record, Key = new ChunkKey { KeyData = chunk } };
            }

            public override void Dispose()
            {
                base.Dispose();
                _stream.Dispose();
            }
        }

        // The drive as the media readers see it: its file index, its files' link snapshots and a reader per file.
        internal class DriveSourceWithReaders : IArchiveSource
        {
            public readonly PlainFileList Index = new PlainFileList();
            public readonly FileLinkCache Links = new FileLinkCache();
            public readonly Dictionary<FileAccessEvent, ArchiveStreamKey> Keys = new Dictionary<FileAccessEvent, ArchiveStreamKey>();
            public DriveArchiveStore Store;
            public ArchiveMediaKey Description;
            public int ReadersOpened;

            public Guid Id { get { return Guid.Empty; } }
            public IArchiveFileIndex Drive { get { return Index; } }
            public ILinkTable LinkTable { get { return Links; } }

            public IArchiveSearcher CreateFileReader(FileAccessEvent file)
            {
                ReadersOpened++;
                return new DriveFileReader(file, Store.OpenStream(Keys[file]), Description, Links);
            }

            public void ApplyChange(MediaChunk chunk) { throw new NotSupportedException(); }
            public bool CheckDriveState(Guid driveId, int state) { throw new NotSupportedException(); }
            public void LoadAchive() { throw new NotSupportedException(); }
            public void ReleaseResources() { throw new NotSupportedException(); }
            public void UpdateDescriptionsFiles() { throw new NotSupportedException(); }
            public ArchiveIoStats GetStatus() { throw new NotSupportedException(); }
        }

        private static readonly DateTime ReadBackStart = new DateTime(2026, 12, 16, 10, 0, 0, DateTimeKind.Utc);

        // Writes one file of the stream: a key frame each second after ReadBackStart, each record's header linking, as
        // the writer does, to where the next starts and back to the previous (the first to none), its data the frame's
        // chunk; then recovers the file as after a restart and gives it to the source's readers.
        private static void WriteFileForReaders(DriveSourceWithReaders source, Guid driveId, ArchiveMediaDescriptionKey description,
            Guid sequence, List<IntPtr> handles, params int[] seconds)
        {
            var key = new ArchiveStreamKey(description, driveId, Guid.NewGuid(), Guid.NewGuid());
            var first = new ChunkTimeKey(ReadBackStart.AddSeconds(seconds[0]), 0);
            var identity = new FileIdentity(first, first, 4096, driveId, key.FileId, default(PointD));
            using (var stream = source.Store.ReadSamples(key, 4096, false))
            {
                var head = new byte[identity.Size];
                BinarySerializer.Write(identity, head, 0);
                stream.Write(head, 0, head.Length);
                long offset = head.Length, previous = -1L;
                for (var i = 0; i < seconds.Length; i++)
                {
                    var data = new MediaChunkData
                    {
                        FrameId = new FrameId { SeqId = sequence, NumInSeq = seconds[i] },
                        EncodingFormat = FrameEncodingFormats.H264I,
                        UndecodedRefData = new byte[] { 0, 0, 0, 1, (byte)seconds[i] }
                    };
                    var payload = new byte[data.SerializedSize];
                    data.WriteTo(payload, 0);
                    var end = offset + StoredRecord2.SerializedSize + payload.Length;
                    var record = new StoredRecord2(offset, payload.Length, end, previous,
                        ReadBackStart.AddSeconds(seconds[i]), 0, 0);
                    var header = new byte[StoredRecord2.SerializedSize];
                    record.WriteTo(header, 0);
                    stream.Write(header, 0, header.Length);
                    stream.Write(payload, 0, payload.Length);
                    previous = offset;
                    offset = end;
                }
            }
            IntPtr handle;
            FolderSnapshot snapshot;
            long validLength;
            using (var stream = source.Store.OpenStream(key))
                Assert.True(FileRecovery.TryRecover(key, stream, out handle, out snapshot, out validLength));
            handles.Add(handle);
            source.Links.SetLinks(handle, snapshot);
            var file = new FileAccessEvent(ArchiveRecord.FromNative(handle), handle);
            source.Keys[file] = key;
            source.Index.Files.Add(file);
        }

        [Fact]
        public void AStretchWrittenOnTheDriveIsReadBackByTime()
        {
            var root = Path.Combine(Path.GetTempPath(), "archive-engine-" + Guid.NewGuid().ToString("N"));
            var handles = new List<IntPtr>();
            try
            {
                var driveId = Guid.NewGuid();
                var channel = Guid.NewGuid();
                var description = new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, channel);
                var source = new DriveSourceWithReaders
                {
                    Store = new DriveArchiveStore(new StorageDriveInfo(driveId, root, 0, 1L << 30, 4096), new NoExternalSpace(), null, 1),
                    Description = new ArchiveMediaKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, channel)
                };
                var sequence = Guid.NewGuid();
                WriteFileForReaders(source, driveId, description, sequence, handles, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9);

                var decoding = new FrameServiceFactory(new NoDecoders(), new ChannelsConfigReader(new CommonConfigHolder(new CommonConfig())));
                var reader = new ArchiveMediaReader(description, source);
                try
                {
                    // Sought between two frames: the stream starts at the first frame after the time.
                    using (var frames = new RawFramesStream(decoding, (IArchiveReaderSource)reader.CreateStream(ReadBackStart.AddSeconds(3.5), SearchTypes.AfterOrEqual), source.Description))
                    {
                        MediaStreamStatuses status;
                        var read = frames.Read(new ReadParams { FramesCount = 3, ReadForvard = true }, out status);
                        Assert.Equal(MediaStreamStatuses.OK, status);
                        Assert.Equal(new[] { 4, 5, 6 }.Select(s => ReadBackStart.AddSeconds(s)), read.Select(f => f.Chunk.TimeStamp));
                        Assert.Equal(new long[] { 4, 5, 6 }, read.Select(f => f.Chunk.Id.NumInSeq));
                        Assert.All(read, f => Assert.Equal(sequence, f.Chunk.Id.SeqId));

                        // On to the stretch's end: what is left, then Error (no file after it).
                        read = frames.Read(new ReadParams { FramesCount = 10, ReadForvard = true }, out status);
                        Assert.Equal(new[] { 7, 8, 9 }.Select(s => ReadBackStart.AddSeconds(s)), read.Select(f => f.Chunk.TimeStamp));
                        Assert.Equal(MediaStreamStatuses.Error, status);
                    }

                    // Sought at a frame's own time: that frame first.
                    using (var frames = new RawFramesStream(decoding, (IArchiveReaderSource)reader.CreateStream(ReadBackStart.AddSeconds(2), SearchTypes.AfterOrEqual), source.Description))
                    {
                        MediaStreamStatuses status;
                        var read = frames.Read(new ReadParams { FramesCount = 2, ReadForvard = true }, out status);
                        Assert.Equal(new[] { ReadBackStart.AddSeconds(2), ReadBackStart.AddSeconds(3) }, read.Select(f => f.Chunk.TimeStamp));
                    }

                    // Sought nearest (a client's seek: 055's reader, 065's and 081's readers ask Nearest): the frame
                    // nearest to the time on either side, also at the stretch's first frame, which has none before it.
                    foreach (var sought in new[] { Tuple.Create(3.8, 4), Tuple.Create(0.0, 0) })
                        using (var frames = new RawFramesStream(decoding, (IArchiveReaderSource)reader.CreateStream(ReadBackStart.AddSeconds(sought.Item1), SearchTypes.Nearest), source.Description))
                        {
                            MediaStreamStatuses status;
                            var read = frames.Read(new ReadParams { FramesCount = 1, ReadForvard = true }, out status);
                            Assert.Equal(ReadBackStart.AddSeconds(sought.Item2), Assert.Single(read).Chunk.TimeStamp);
                        }

                    // Sought after the stretch: no file holds the time, no reader is opened and nothing is read.
                    var opened = source.ReadersOpened;
                    using (var frames = new RawFramesStream(decoding, (IArchiveReaderSource)reader.CreateStream(ReadBackStart.AddSeconds(30), SearchTypes.AfterOrEqual), source.Description))
                    {
                        MediaStreamStatuses status;
                        Assert.Empty(frames.Read(new ReadParams { FramesCount = 2, ReadForvard = true }, out status));
                        Assert.Equal(MediaStreamStatuses.EOF, status);
                    }
                    Assert.Equal(opened, source.ReadersOpened);
                }
                finally
                {
                    reader.Dispose();
                }
            }
            finally
            {
                foreach (var handle in handles)
                    ArchiveRecord.FreeNative(handle);
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        private static readonly DateTime FileWriterStart = new DateTime(2026, 12, 16, 11, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void FramesWrittenToTheDriveAreReadBackUntilTheFileIsFull()
        {
            var root = Path.Combine(Path.GetTempPath(), "archive-engine-" + Guid.NewGuid().ToString("N"));
            var handles = new List<IntPtr>();
            try
            {
                var driveId = Guid.NewGuid();
                var channel = Guid.NewGuid();
                var description = new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, channel);
                var source = new DriveSourceWithReaders
                {
                    Store = new DriveArchiveStore(new StorageDriveInfo(driveId, root, 0, 1L << 30, 4096), new NoSpace(), null, 1),
                    Description = new ArchiveMediaKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, channel)
                };
                var key = new ArchiveStreamKey(description, driveId, Guid.NewGuid(), Guid.NewGuid());
                var first = new ChunkTimeKey(FileWriterStart, 0);
                var handle = ArchiveRecord.AllocateNative(key, FileStatuses.WritingAndReading, new FileIdentity(first, first, 4096, driveId, key.FileId, default(PointD)));
                handles.Add(handle);
                var sequence = Guid.NewGuid();
                var written = 0;
                var links = new FileLinkCache();
                using (var writer = new StreamArchiveWriter(new FileAccessEvent(ArchiveRecord.FromNative(handle), handle),
                    source.Store.ReadSamples(key, 4096, false), new BytesMemoryManager(1L << 20, 4096), links))
                {
                    WritingResult result;
                    do
                    {
                        var chunk = MediaChunk.Create(source.Description,
                            new ArchiveChunkDataForInsert(FileWriterStart.AddSeconds(written), new FrameId { SeqId = sequence, NumInSeq = written }, written % 2,
                                written % 2 == 0 ? FrameEncodingFormats.H264I : FrameEncodingFormats.H264P, false),
                            null, new ByteArrayReference(new byte[] { 0, 0, 0, 1, (byte)written }));
                        result = writer.OpenRecord(new FileMediaChunkReadState(chunk));
                        if (result.WritingStatuses == WritingStatuses.Success)
                            written++;
                    } while (result.WritingStatuses == WritingStatuses.Success && written < 100);

                    // The preallocated 4096 bytes hold some frames; the one that does not fit closes the file.
                    Assert.Equal(WritingStatuses.FileAlreadyClosedForWriting, result.WritingStatuses);
                    Assert.InRange(written, 5, 99);
                    Assert.True(writer.IsClosed());
                }

                // After a restart: the file's records are recovered from the drive and read back by time.
                FolderSnapshot snapshot;
                long validLength;
                using (var stream = source.Store.OpenStream(key))
                    Assert.True(FileRecovery.TryRecover(key, stream, out handle, out snapshot, out validLength));
                handles.Add(handle);
                // The writer marked the key frames, as the recovery does.
                Assert.Equal(snapshot.Files, links.GetLinks(handles[0]).Files);
                source.Links.SetLinks(handle, snapshot);
                var file = new FileAccessEvent(ArchiveRecord.FromNative(handle), handle);
                source.Keys[file] = key;
                source.Index.Files.Add(file);
                Assert.Equal(FileWriterStart.AddSeconds(written - 1), file.Record.GetVersion().Volume.Time);

                var decoding = new FrameServiceFactory(new NoDecoders(), new ChannelsConfigReader(new CommonConfigHolder(new CommonConfig())));
                var reader = new ArchiveMediaReader(description, source);
                try
                {
                    foreach (var second in new[] { 0, written - 1 })
                    {
                        using (var frames = new RawFramesStream(decoding, (IArchiveReaderSource)reader.CreateStream(FileWriterStart.AddSeconds(second), SearchTypes.AfterOrEqual), source.Description))
                        {
                            MediaStreamStatuses status;
                            // From the first frame: all of them, in order, in one read; from the last: that one.
                            var read = frames.Read(new ReadParams { FramesCount = written - second, ReadForvard = true }, out status);
                            Assert.Equal(MediaStreamStatuses.OK, status);
                            Assert.Equal(Enumerable.Range(second, written - second).Select(s => FileWriterStart.AddSeconds(s)), read.Select(f => f.Chunk.TimeStamp));
                            Assert.Equal(Enumerable.Range(second, written - second).Select(s => (long)s), read.Select(f => f.Chunk.Id.NumInSeq));
                            Assert.All(read, f => Assert.Equal(sequence, f.Chunk.Id.SeqId));
                        }
                    }
                }
                finally
                {
                    reader.Dispose();
                }
            }
            finally
            {
                foreach (var handle in handles)
                    ArchiveRecord.FreeNative(handle);
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        private class NoSpace : IDriveSpaceInfo
        {
            public long GetDriveOccupiedBytes()
            {
                return 0;
            }
        }

        private class NoNewFolders : ISequenceFilter
        {
            public bool IsReady(FolderKey folder)
            {
                return false;
            }

            public bool IsValid(FolderKey folder)
            {
                return true;
            }
        }

        private class LinkLoader : IFileLinkLoader
        {
            public FolderSnapshot Links;

            public FolderSnapshot LoadFileLinks(FileAccessEvent file)
            {
                return Links;
            }
        }

        private static byte[] Bytes(IReferencedBytes data)
        {
            return data.Buffer.Skip(data.Offset).Take(data.Length).ToArray();
        }

        internal static readonly DateTime FileReaderStart = new DateTime(2026, 12, 16, 11, 0, 0, DateTimeKind.Utc);

        private static byte[] Chunk(Guid sequence, int number, byte[] data)
        {
            var chunk = new MediaChunkData
            {
                FrameId = new FrameId { SeqId = sequence, NumInSeq = number },
                EncodingFormat = FrameEncodingFormats.H264I,
                UndecodedRefData = data
            };
            var bytes = new byte[chunk.SerializedSize];
            chunk.WriteTo(bytes, 0);
            return bytes;
        }

        // One record: its header (linking forward to the next record, the last to none) and the chunk's bytes.
        private static long WriteLinkedRecord(IDataStream stream, long offset, bool last, DateTime time, byte[] payload)
        {
            var end = offset + StoredRecord2.SerializedSize + payload.Length;
            var record = new StoredRecord2(offset, payload.Length, end, last ? -1L : end, time, 0, 0);
            var header = new byte[StoredRecord2.SerializedSize];
            record.WriteTo(header, 0);
            stream.Write(header, 0, header.Length);
            stream.Write(payload, 0, payload.Length);
            return end;
        }

        // Writes a file of key frames at the given seconds after FileReaderStart, each record's chunk bytes given by
        // payload, then recovers it as after a restart.
        private static FileAccessEvent WriteFileOfChunks(DriveArchiveStore store, ArchiveStreamKey key, FileLinkCache links,
            List<IntPtr> handles, int[] seconds, Func<int, byte[]> payload)
        {
            var first = new ChunkTimeKey(FileReaderStart.AddSeconds(seconds[0]), 0);
            var identity = new FileIdentity(first, first, 4096, key.DriveId, key.FileId, default(PointD));
            using (var stream = store.ReadSamples(key, 4096, false))
            {
                var head = new byte[identity.Size];
                BinarySerializer.Write(identity, head, 0);
                stream.Write(head, 0, head.Length);
                long offset = head.Length;
                for (var i = 0; i < seconds.Length; i++)
                    offset = WriteLinkedRecord(stream, offset, i == seconds.Length - 1, FileReaderStart.AddSeconds(seconds[i]), payload(seconds[i]));
            }
            IntPtr handle;
            FolderSnapshot snapshot;
            long validLength;
            using (var stream = store.OpenStream(key))
                Assert.True(FileRecovery.TryRecover(key, stream, out handle, out snapshot, out validLength));
            handles.Add(handle);
            links.SetLinks(handle, snapshot);
            return new FileAccessEvent(ArchiveRecord.FromNative(handle), handle);
        }

        private static ArchiveFileReader Open(DriveArchiveStore store, ArchiveStreamKey key, FileAccessEvent file,
            IFileLinkLoader loader, ILinkTable links, Dictionary<Guid, DriveCacheService> drives)
        {
            var readLock = new ULocker(new SemaphoreOptions { Enable = true, MaxReadCount = 1, TimeOutMs = 5000 });
            return new ArchiveFileReader(store.OpenStream(key), file, loader, readLock, links, drives);
        }

        [Fact]
        public void AStretchOnTheDriveIsReadBackByTimeInBatches()
        {
            var root = Path.Combine(Path.GetTempPath(), "archive-engine-" + Guid.NewGuid().ToString("N"));
            var handles = new List<IntPtr>();
            try
            {
                var driveId = Guid.NewGuid();
                var store = new DriveArchiveStore(new StorageDriveInfo(driveId, root, 0, 1L << 30, 4096), new NoExternalSpace(), null, 1);
                var media = new ArchiveMediaKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid());
                var key = new ArchiveStreamKey(new ArchiveMediaDescriptionKey(media), driveId, Guid.NewGuid(), Guid.NewGuid());
                var sequence = Guid.NewGuid();
                var links = new FileLinkCache();
                var file = WriteFileOfChunks(store, key, links, handles, new[] { 0, 1, 2, 3, 4, 5, 6, 7 },
                    s => Chunk(sequence, s, new byte[] { 0, 0, 0, 1, (byte)s }));

                using (var reader = Open(store, key, file, new LinkLoader(), links, new Dictionary<Guid, DriveCacheService>()))
                {
                    // Sought between two frames: the first after the time, with its stream and its data.
                    var result = reader.SeekRecord(FileReaderStart.AddSeconds(2.5), SearchTypes.AfterOrEqual, true);
                    Assert.Equal(FileReadingStatuses.Success, result.ReadingStatus);
                    var chunk = result.Batches[0].Head.Key.KeyData;
                    Assert.Equal(FileReaderStart.AddSeconds(3), chunk.DataFromSql.TimeStamp);
                    Assert.Equal(3, chunk.DataFromSql.FrameId.NumInSeq);
                    Assert.Equal(sequence, chunk.DataFromSql.FrameId.SeqId);
                    Assert.Equal(media, chunk.Description);
                    Assert.Equal(new byte[] { 0, 0, 0, 1, 3 }, Bytes(chunk.UndecodedUserData));

                    // The next batch goes on from there; the last one ends at the file's end.
                    result.WriteRecord(new ReadParams { FramesCount = 2, ReadForvard = true });
                    Assert.Equal(FileReadingStatuses.Success, result.ReadingStatus);
                    Assert.Equal(new[] { 4, 5 }.Select(s => FileReaderStart.AddSeconds(s)), result.Batches.Select(b => b.Head.Key.KeyData.DataFromSql.TimeStamp));
                    result.WriteRecord(new ReadParams { FramesCount = 5, ReadForvard = true });
                    Assert.Equal(FileReadingStatuses.ReachEndOfFile, result.ReadingStatus);
                    Assert.Equal(new long[] { 6, 7 }, result.Batches.Where(b => b != null).Select(b => b.Head.Key.KeyData.DataFromSql.FrameId.NumInSeq));

                    // After the stretch: nothing found, end of file.
                    Assert.Equal(FileReadingStatuses.ReachEndOfFile, reader.SeekRecord(FileReaderStart.AddSeconds(30), SearchTypes.AfterOrEqual, true).ReadingStatus);

                    // The file's links are the link table's (as recovered).
                    Assert.Equal(links.GetLinks(file.Pointer).Files, reader.GetFileLinks().Files);
                }
            }
            finally
            {
                foreach (var handle in handles)
                    ArchiveRecord.FreeNative(handle);
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        [Fact]
        public void ABlockMovedToAnotherDriveIsReadThroughItsPointer()
        {
            var root = Path.Combine(Path.GetTempPath(), "archive-engine-" + Guid.NewGuid().ToString("N"));
            var handles = new List<IntPtr>();
            ArchiveIndexGenerator generator = null;
            try
            {
                var media = new ArchiveMediaKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid());
                var description = new ArchiveMediaDescriptionKey(media);
                var first = new DriveArchiveStore(new StorageDriveInfo(Guid.NewGuid(), Path.Combine(root, "a"), 0, 1L << 30, 4096), new NoExternalSpace(), null, 1);
                var second = new DriveArchiveStore(new StorageDriveInfo(Guid.NewGuid(), Path.Combine(root, "b"), 0, 1L << 30, 4096), new NoExternalSpace(), null, 1);
                var sequence = Guid.NewGuid();

                // The block on the second drive: its record header and the frame.
                var movedKey = new ArchiveStreamKey(description, second.StorageDrive.DriveId, Guid.NewGuid(), Guid.NewGuid());
                long movedLength;
                using (var stream = second.ReadSamples(movedKey, 4096, false))
                    movedLength = WriteLinkedRecord(stream, 0, true, FileReaderStart.AddSeconds(1), Chunk(sequence, 1, new byte[] { 0, 0, 0, 1, 42 }));

                // In its place on the first drive: a chunk whose data points at it (stamp, offset, length).
                var pointer = new byte[ArchiveHeader.HeaderSize];
                BinarySerializer.Write(new ArchiveHeader(0, movedLength, movedKey), pointer, 0);
                var key = new ArchiveStreamKey(description, first.StorageDrive.DriveId, Guid.NewGuid(), Guid.NewGuid());
                var links = new FileLinkCache();
                var file = WriteFileOfChunks(first, key, links, handles, new[] { 0, 1, 2 },
                    s => Chunk(sequence, s, s == 1 ? pointer : new byte[] { 0, 0, 0, 1, (byte)s }));

                var secondLinks = new FileLinkCache();
                var preloader = new ArchiveIndexPreloader(secondLinks, 1L << 20);
                generator = new ArchiveIndexGenerator(second, new NoNewFolders(),
                    new LoadedIndexes(new FileInitializerDictionary<FileAssociationPair>(), new List<ArchiveIndex>()),
                    secondLinks, preloader, new FileGroupingByDepth(new List<double> { 1 }));
                var drives = new Dictionary<Guid, DriveCacheService>
                {
                    { second.StorageDrive.DriveId, new DriveCacheService(second, generator, preloader, new NoNewFolders()) }
                };

                // The link table doesn't know the file: its links come from the loader.
                var loader = new LinkLoader { Links = new FolderSnapshot(new ChunkTimeKey[0], new DateRange[0]) };
                using (var reader = Open(first, key, file, loader, new FileLinkCache(), drives))
                {
                    Assert.Same(loader.Links, reader.GetFileLinks());
                }

                using (var reader = Open(first, key, file, loader, links, drives))
                {
                    var result = reader.SeekRecord(FileReaderStart.AddSeconds(1), SearchTypes.AfterOrEqual, true);
                    var chunk = result.Batches[0].Head.Key.KeyData;
                    Assert.Equal(new byte[] { 0, 0, 0, 1, 42 }, Bytes(chunk.UndecodedUserData));
                    Assert.Equal(FileReaderStart.AddSeconds(1), chunk.DataFromSql.TimeStamp);
                    Assert.Equal(media, chunk.Description);

                    // The frames around it are read from the file itself.
                    result.WriteRecord(new ReadParams { FramesCount = 1, ReadForvard = true });
                    Assert.Equal(new byte[] { 0, 0, 0, 1, 2 }, Bytes(result.Batches[0].Head.Key.KeyData.UndecodedUserData));
                }
            }
            finally
            {
                if (generator != null)
                    generator.TerminateAndWait(5000);
                foreach (var handle in handles)
                    ArchiveRecord.FreeNative(handle);
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        private static readonly DateTime WriteQueueStart = new DateTime(2026, 12, 16, 14, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void QueuedFramesAreWrittenIntoOneFileAfterAnother()
        {
            using (var rig = new Rig())
            {
                const int frames = 200;
                for (var i = 0; i < frames; i++)
                    rig.Queue(WriteQueueStart.AddSeconds(i), i % 2); // odd frames depend on the key frame before them

                // The drive's writer empties the queue.
                rig.WaitWritten();
                Assert.Equal(frames, rig.Saved);
                Assert.Equal(0, rig.Container.GetStatus().GetCount());
                // More than one file was needed; each but the last was set to reading when the next one opened.
                var files = rig.Container.Files;
                Assert.InRange(files.Count, 2, frames - 1);
                Assert.Equal(files.Take(files.Count - 1).Select(f => f.Pointer), rig.Container.SetToReading);
                Assert.Equal(files.Last().Pointer, rig.Index.GetFileByKey(rig.Description).Pointer);

                // After a restart: the files recovered from the drive hold the frames one after another.
                var next = WriteQueueStart;
                foreach (var identity in rig.Recover())
                {
                    Assert.Equal(next, identity.Created.Time);
                    Assert.True(identity.Volume.Time >= identity.Created.Time);
                    next = identity.Volume.Time.AddSeconds(1);
                }
                Assert.Equal(WriteQueueStart.AddSeconds(frames), next);
            }
        }

        [Fact]
        public void AKeyFrameFarFromTheFilesTimeGoesToANewFile()
        {
            using (var rig = new Rig())
            {
                var late = WriteQueueStart.AddMinutes(30);
                rig.Queue(WriteQueueStart, 0);
                rig.Queue(WriteQueueStart.AddSeconds(1), 1);
                // More than 20 minutes after the file's last frame: the file is given up, a new one holds the rest.
                rig.Queue(late, 0);
                rig.Queue(late.AddSeconds(1), 1);

                rig.WaitWritten();
                Assert.Equal(4, rig.Saved);
                Assert.Equal(2, rig.Container.Files.Count);
                var recovered = rig.Recover();
                Assert.Equal(new[] { WriteQueueStart, late }, recovered.Select(f => f.Created.Time));
                Assert.Equal(new[] { WriteQueueStart.AddSeconds(1), late.AddSeconds(1) }, recovered.Select(f => f.Volume.Time));
            }
        }

        // A write base on one DriveArchiveStore drive in a temp dir, with a FilesCache index of the stream's layer 0.
        private class Rig : IDisposable
        {
            private readonly string _root = Path.Combine(Path.GetTempPath(), "archive-engine-" + Guid.NewGuid().ToString("N"));
            private readonly List<IntPtr> _handles = new List<IntPtr>();
            private readonly Guid _driveId = Guid.NewGuid();
            private readonly Guid _sequence = Guid.NewGuid();
            private readonly ArchiveMediaKey _stream;
            private readonly DriveArchiveStore _drive;
            private int _failed;
            private int _count;
            public readonly ArchiveMediaDescriptionKey Description;
            public readonly FilesCache Index;
            public readonly Container Container;
            public int Saved;

            public Rig()
            {
                _stream = new ArchiveMediaKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid());
                Description = new ArchiveMediaDescriptionKey(_stream, 0);
                var registry = new MediaDescriptionStore();
                registry.Register(Description, new StoredRecord(new PointD(0.5, 2.5), Guid.NewGuid(), "cam", ThinningLayer.Disabled));
                _drive = new DriveArchiveStore(new StorageDriveInfo(_driveId, _root, 0, 1L << 30, 4096), new NoSpace(), null, 1);
                var drives = new List<DriveArchiveStore> { _drive };
                var holes = new ArchiveHoleSizeProvider(new CommonConfigHolder(new CommonConfig()), new Gardalor.Archiving.ArchiveConfig());
                var availability = new DriveAvailabilityTracker(drives, false);
                var links = new FileLinkCache();
                Index = new FilesCache(registry, availability, links, holes);
                var callbacks = new ArchiveCallbacks(() => _failed++, (id, type, length) => Saved++);
                Container = new Container(availability, drives, Index, links, registry, callbacks, _handles);
            }

            public void Queue(DateTime time, int dependencies)
            {
                Container.ApplyChange(MediaChunk.Create(_stream,
                    new ArchiveChunkDataForInsert(time, new FrameId { SeqId = _sequence, NumInSeq = _count }, dependencies,
                        dependencies == 0 ? FrameEncodingFormats.H264I : FrameEncodingFormats.H264P, false),
                    null, new ByteArrayReference(new byte[] { 0, 0, 0, 1, (byte)_count })));
                _count++;
            }

            public void WaitWritten()
            {
                Assert.True(Container.CheckDriveState(_driveId, 20000));
                Container.ReleaseResources();
                Assert.Equal(0, _failed);
            }

            // Each file as FileRecovery reads it back from the drive.
            public List<FileIdentity> Recover()
            {
                var result = new List<FileIdentity>();
                foreach (var file in Container.Files)
                {
                    IntPtr handle;
                    FolderSnapshot snapshot;
                    long validLength;
                    using (var data = _drive.OpenStream(file.Record.GetHeader()))
                        Assert.True(FileRecovery.TryRecover(file.Record.GetHeader(), data, out handle, out snapshot, out validLength));
                    _handles.Add(handle);
                    result.Add(ArchiveRecord.FromNative(handle).GetVersion());
                }
                return result;
            }

            public void Dispose()
            {
                foreach (var handle in _handles)
                    ArchiveRecord.FreeNative(handle);
                if (Directory.Exists(_root))
                    Directory.Delete(_root, true);
            }
        }

        // The file opening StorageContainer does for the base, made here on the one drive.
        private class Container : ArchiveWriterBase2
        {
            private readonly IArchiveFileIndex _index;
            private readonly DriveArchiveStore _drive;
            private readonly List<IntPtr> _handles;
            public readonly List<FileAccessEvent> Files = new List<FileAccessEvent>();
            public readonly List<IntPtr> SetToReading = new List<IntPtr>();

            public Container(IDriveAvailability availability, List<DriveArchiveStore> drives, IArchiveFileIndex index,
                ILinkTable links, IDownloadRegistry registry, ArchiveCallbacks callbacks, List<IntPtr> handles)
                : base(availability, drives, index, new TransferRateMonitor(), links, registry, callbacks, false)
            {
                _index = index;
                _drive = drives[0];
                _handles = handles;
            }

            public override IArchiveFileIndex Drive { get { return _index; } }
            public override Guid Id { get { return Guid.Empty; } }
            protected override long MaxAge { get { return 0; } }
            protected override IArchiveCleaner SpaceManager { get { return null; } }
            public override FolderSnapshot LoadFileLinks(FileAccessEvent file) { throw new NotSupportedException(); }
            public override void LoadAchive() { }
            public override void UpdateDescriptionsFiles() { }
            public override IArchiveSearcher CreateFileReader(FileAccessEvent file) { throw new NotSupportedException(); }
            protected override PointD CreateFileWriter(ArchiveMediaDescriptionKey key) { return default(PointD); }
            protected override bool CheckLastFile(FileAccessEvent file) { return false; }
            protected override void OnFileDeletionScheduled(FileAccessEvent file) { }

            protected override void SetFileStatusReading(FileAccessEvent file)
            {
                var record = ArchiveRecord.FromNative(file.Pointer);
                ArchiveRecord.WriteNative(file.Pointer, record.GetHeader(), FileStatuses.Reading, record.GetVersion());
                SetToReading.Add(file.Pointer);
            }

            protected override SessionEntry CreateFileOnAvailableDrive(ArchiveContext context)
            {
                var driveId = _drive.StorageDrive.DriveId;
                var key = new ArchiveStreamKey(context.Owner.Key, driveId, Guid.NewGuid(), Guid.NewGuid());
                var created = new ChunkTimeKey(context.Owner.Timestamp, 0);
                var handle = ArchiveRecord.AllocateNative(key, FileStatuses.WritingAndReading,
                    new FileIdentity(created, created, 4096, driveId, key.FileId, context.Parameters));
                _handles.Add(handle);
                var file = new FileAccessEvent(ArchiveRecord.FromNative(handle), handle);
                Files.Add(file);
                return new SessionEntry
                {
                    owner = new StreamArchiveWriter(file, _drive.ReadSamples(key, 4096, false), new BytesMemoryManager(1L << 20, 4096), LinkTable),
                    session = file
                };
            }
        }

        sealed class ConfigReader : ICommonConfigReader
        {
            public CommonConfig GetCommonConfig() { return new CommonConfig(); }
        }

        // Nothing is made back from the archive here (no server runs, so the archive writes nothing).
        internal class NoDecoding : FrameDecodingService
        {
            public RawFrameWrapper CreateRawFrame(FrameTypes ft, FrameEncodingFormats ef, ReusableArray<byte> undecData) { throw new NotSupportedException(); }
            public DecodedAsyncDistributor CreateCpuAsyncDistributor(IRawFramesProvider rawFramesProvider, Gardalor.IpDevices.ChannelStreamTypes channelStreamType, IFrameSubscriber subscriber) { throw new NotSupportedException(); }
            public ISoundConverter CreateSoundConverter() { throw new NotSupportedException(); }
            public Gardalor.Sound.ISoundEncoderFabric CreateSoundEncoderFabric() { throw new NotSupportedException(); }
            public IAudioDecoder CreateSoundDecoder(bool option = false) { throw new NotSupportedException(); }
        }

        // A dependent frame reaches the archive only after the frame it follows on; the bytes to write are counted for
        // each frame passed on (also while the archive writes nothing, as here with no server running).
        [Fact]
        public void ChannelStreamPassesADependentFrameOnlyAfterTheFrameItFollows()
        {
            var bytes = new BytesMemoryManager(1024 * 1024, 4096);
            var archive = new ArchiveManager2(new ArchiveConfig(Path.Combine(Path.GetTempPath(), "archive-engine-" + Guid.NewGuid().ToString("N") + ".xml")), true, new ArchiveDrivesService(), new NoDecoding(), new ConfigReader());
            var writer = (RawFrameArchiveWriter)archive.CreateFramesWriterStream(ArchiveTypes.MainArchive, Guid.NewGuid());
            var seq = Guid.NewGuid();
            var key = RawFrameWrapper.CreateFromRawFrame(new RawH264IFrame(bytes.CreateReferencedBytesFrom(new byte[] { 0, 0, 0, 1, 0x65, 1, 2, 3 })));
            key.Id = new FrameId { SeqId = seq, NumInSeq = 0 };
            key.TimeStamp = DateTime.UtcNow;
            var next = RawFrameWrapper.CreateFromRawFrame(new RawH264PFrame(bytes.CreateReferencedBytesFrom(new byte[] { 0, 0, 0, 1, 0x41, 9 })));
            next.Id = new FrameId { SeqId = seq, NumInSeq = 1 };
            next.PrevFrameId = key.Id;
            next.DependenciesCount = 1;
            next.TimeStamp = key.TimeStamp.AddMilliseconds(40);

            int written;
            Assert.False(writer.TryWriteAsync(next, out written));
            Assert.Equal(0, written);
            Assert.True(writer.TryWriteAsync(key, out written));
            Assert.Equal(8, written);
            Assert.True(writer.TryWriteAsync(next, out written));
            Assert.Equal(6, written);
        }

        internal static DateTime T(int minute, int second = 0) => new DateTime(2026, 12, 1, 10, minute, second, DateTimeKind.Utc);

        [Fact]
        public void RecordedFragmentsReadBackAsTheirUnionJoiningSmallGaps()
        {
            // [10:00,10:03] and [10:02,10:05] overlap; [10:05:02,10:06] starts 2 s after; [10:10,10:11] stands apart.
            var fragments = new List<RecordFragment>
            {
                new RecordFragment(T(2), T(5), FragmentTypes.Alarm),
                new RecordFragment(T(0), T(3), FragmentTypes.Alarm),
                new RecordFragment(T(10), T(11), FragmentTypes.Alarm),
                new RecordFragment(T(6), T(5, 2), FragmentTypes.Alarm), // written end first
            };

            var merged = FragmentMerger.MergeFragments(fragments, 2);

            Assert.Equal(2, merged.Count);
            Assert.Equal(T(0), merged[0].FromTimeUtc);
            Assert.Equal(T(6), merged[0].ToTimeUtc);
            Assert.Equal(T(10), merged[1].FromTimeUtc);
            Assert.Equal(T(11), merged[1].ToTimeUtc);
            Assert.All(merged, f => Assert.Equal(FragmentTypes.Alarm, f.FragmentType));
            Assert.Empty(FragmentMerger.MergeFragments(new List<RecordFragment>(), 2));
        }

        [Fact]
        public void IntervalsOfOneDayJoinAndTheNextDayStaysApart()
        {
            var channel = Guid.NewGuid();
            var intervals = new List<ArchiveDateTimeInterval>
            {
                new ArchiveDateTimeInterval(T(30), T(40), channel),
                new ArchiveDateTimeInterval(T(0), T(10), channel),
                new ArchiveDateTimeInterval(T(0).AddDays(1), T(5).AddDays(1), channel),
            };

            var merged = FragmentMerger.MergeSameDayIntervals(intervals);

            Assert.Equal(2, merged.Count);
            Assert.Equal(T(0), merged[0].StartArchiveDateTime);
            Assert.Equal(T(40), merged[0].EndArchiveDateTime);
            Assert.Equal(T(0).AddDays(1), merged[1].StartArchiveDateTime);
        }

        private static void WaitForTickAfter(ArchiveManager2 archive, int tick)
        {
            for (var i = 0; i < 50 && archive.LastWorkTickCount == tick; i++)
                Thread.Sleep(100);
        }

        // On its first start the server shuts down an archive already running before it starts it again: the state
        // goes Uninitialized -> Run -> Stop -> Run, and the worker whose work tick the archive watchdog reads runs again
        // after the restart.
        [Fact]
        public void ArchiveRestartsAfterShutdown()
        {
            var archive = new ArchiveManager2(new ArchiveConfig(Path.Combine(Path.GetTempPath(), "archive-" + Guid.NewGuid().ToString("N") + ".xml")), false, new ArchiveDrivesService(), new NoDecoding(), new ConfigReader());
            Assert.Equal(ArchiveSystemState.Uninitialized, archive.GetSystemState());

            archive.Init();
            Assert.Equal(ArchiveSystemState.Run, archive.GetSystemState());
            WaitForTickAfter(archive, 0);
            Assert.NotEqual(0, archive.LastWorkTickCount);

            archive.Shutdown();
            Assert.Equal(ArchiveSystemState.Stop, archive.GetSystemState());
            var tick = archive.LastWorkTickCount;
            Thread.Sleep(1500);
            Assert.Equal(tick, archive.LastWorkTickCount);

            archive.Init();
            Assert.Equal(ArchiveSystemState.Run, archive.GetSystemState());
            WaitForTickAfter(archive, tick);
            Assert.NotEqual(tick, archive.LastWorkTickCount);
            archive.Shutdown();
        }
    }
}
