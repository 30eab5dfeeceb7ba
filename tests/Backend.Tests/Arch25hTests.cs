using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Sound;
using QuabeTec.PlatformInvoke;
using Xunit;

namespace Backend.Tests
{
    // Issue 25 (part arch25h): the archive engine's read-back by time. A stretch written on a DriveArchiveStore drive
    // and recovered after a restart (FileRecovery) is read through the engine's media reader (ArchiveMediaReader), its
    // stream (MediaContinuousReader) over a file reader on the FileReaderBase seek and batch reads, and the frame stream
    // (RawFramesStream); and the storage layer's free space per drive for writing (StorageDriveSelector).
    public class Arch25hTests
    {
        private class NoExternalSpace : IDriveSpaceInfo
        {
            public long Occupied;

            public long GetDriveOccupiedBytes()
            {
                return Occupied;
            }
        }

        // The drive's file index as the storage container keeps it (FilesCache, still out): the recovered files in
        // time order.
        internal class FileList : IArchiveFileIndex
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

        // A file reader as the drive's concrete reader (ArchiveFileReader, still out) is one: a record's header and its
        // chunk read at a position of the file; the seek and the batches are FileReaderBase's own.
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
        internal class DriveSource : IArchiveSource
        {
            public readonly FileList Index = new FileList();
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

        internal sealed class NoDecoders : IDecoderFactory
        {
            public DecoderBase CreateFrameDecoder(FrameDecoderTypes decoderType, DecodingSubscriberParams parameters, IppDeinterlacingMethod deinterlacingMethod = IppDeinterlacingMethod.Auto) { throw new NotSupportedException(); }
            public DxvaBalancer GetDxvaBalancer() { throw new NotSupportedException(); }
            public DecoderBase CreateDecoderForSource(ChannelSizeKey sourceKey, DecodingSubscriberParams parameters) { throw new NotSupportedException(); }
            public SoundDecoder CreateSoundDecoderFromFrame(SoundFrame frame) { throw new NotSupportedException(); }
            public SoundDecoder CreateSoundDecoderFromFrameEx(SoundDecoder decoder, SoundFrame frame) { throw new NotSupportedException(); }
        }

        private static readonly DateTime Start = new DateTime(2026, 12, 16, 10, 0, 0, DateTimeKind.Utc);

        // Writes one file of the stream: a key frame each second after Start, each record's header linking, as the
        // writer does, to where the next starts and back to the previous (the first to none), its data the frame's
        // chunk; then recovers the file as after a restart.
        private static void WriteFile(DriveSource source, Guid driveId, ArchiveMediaDescriptionKey description,
            Guid sequence, List<IntPtr> handles, params int[] seconds)
        {
            var key = new ArchiveStreamKey(description, driveId, Guid.NewGuid(), Guid.NewGuid());
            var first = new ChunkTimeKey(Start.AddSeconds(seconds[0]), 0);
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
                        Start.AddSeconds(seconds[i]), 0, 0);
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
            var root = Path.Combine(Path.GetTempPath(), "arch25h-" + Guid.NewGuid().ToString("N"));
            var handles = new List<IntPtr>();
            try
            {
                var driveId = Guid.NewGuid();
                var channel = Guid.NewGuid();
                var description = new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, channel);
                var source = new DriveSource
                {
                    Store = new DriveArchiveStore(new StorageDriveInfo(driveId, root, 0, 1L << 30, 4096), new NoExternalSpace(), null, 1),
                    Description = new ArchiveMediaKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, channel)
                };
                var sequence = Guid.NewGuid();
                WriteFile(source, driveId, description, sequence, handles, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9);

                var decoding = new FrameServiceFactory(new NoDecoders(), new ChannelsConfigReader(new CommonConfigHolder(new CommonConfig())));
                var reader = new ArchiveMediaReader(description, source);
                try
                {
                    // Sought between two frames: the stream starts at the first frame after the time.
                    using (var frames = new RawFramesStream(decoding, (IArchiveReaderSource)reader.CreateStream(Start.AddSeconds(3.5), SearchTypes.AfterOrEqual), source.Description))
                    {
                        MediaStreamStatuses status;
                        var read = frames.Read(new ReadParams { FramesCount = 3, ReadForvard = true }, out status);
                        Assert.Equal(MediaStreamStatuses.OK, status);
                        Assert.Equal(new[] { 4, 5, 6 }.Select(s => Start.AddSeconds(s)), read.Select(f => f.Chunk.TimeStamp));
                        Assert.Equal(new long[] { 4, 5, 6 }, read.Select(f => f.Chunk.Id.NumInSeq));
                        Assert.All(read, f => Assert.Equal(sequence, f.Chunk.Id.SeqId));

                        // On to the stretch's end: what is left, then Error (no file after it).
                        read = frames.Read(new ReadParams { FramesCount = 10, ReadForvard = true }, out status);
                        Assert.Equal(new[] { 7, 8, 9 }.Select(s => Start.AddSeconds(s)), read.Select(f => f.Chunk.TimeStamp));
                        Assert.Equal(MediaStreamStatuses.Error, status);
                    }

                    // Sought at a frame's own time: that frame first.
                    using (var frames = new RawFramesStream(decoding, (IArchiveReaderSource)reader.CreateStream(Start.AddSeconds(2), SearchTypes.AfterOrEqual), source.Description))
                    {
                        MediaStreamStatuses status;
                        var read = frames.Read(new ReadParams { FramesCount = 2, ReadForvard = true }, out status);
                        Assert.Equal(new[] { Start.AddSeconds(2), Start.AddSeconds(3) }, read.Select(f => f.Chunk.TimeStamp));
                    }

                    // Sought nearest (a client's seek: 055's reader, 065's and 081's readers ask Nearest): the frame
                    // nearest to the time on either side, also at the stretch's first frame, which has none before it.
                    foreach (var sought in new[] { Tuple.Create(3.8, 4), Tuple.Create(0.0, 0) })
                        using (var frames = new RawFramesStream(decoding, (IArchiveReaderSource)reader.CreateStream(Start.AddSeconds(sought.Item1), SearchTypes.Nearest), source.Description))
                        {
                            MediaStreamStatuses status;
                            var read = frames.Read(new ReadParams { FramesCount = 1, ReadForvard = true }, out status);
                            Assert.Equal(Start.AddSeconds(sought.Item2), Assert.Single(read).Chunk.TimeStamp);
                        }

                    // Sought after the stretch: no file holds the time, no reader is opened and nothing is read.
                    var opened = source.ReadersOpened;
                    using (var frames = new RawFramesStream(decoding, (IArchiveReaderSource)reader.CreateStream(Start.AddSeconds(30), SearchTypes.AfterOrEqual), source.Description))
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

        // The space tracker the writers ask before a file is opened on a drive: the configured limit less the bytes
        // allotted there and those other archives occupy (or the disk's free space less its reserve, when smaller);
        // 0 when less than asked; a drive whose free space cannot be read is flagged.
        [Fact]
        public void TheDriveForWritingIsChosenByItsFreeSpace()
        {
            var root = Path.Combine(Path.GetTempPath(), "arch25h-" + Guid.NewGuid().ToString("N"));
            try
            {
                const long limit = 64L << 20;
                var external = new NoExternalSpace();
                var first = new DriveArchiveStore(new StorageDriveInfo(Guid.NewGuid(), Path.Combine(root, "a"), 0, limit, 4096), external, new ArchiveDrivesService(), 1);
                var second = new DriveArchiveStore(new StorageDriveInfo(Guid.NewGuid(), Path.Combine(root, "b"), 0, limit, 4096), new NoExternalSpace(), new ArchiveDrivesService(), 1);
                var unreadable = new DriveArchiveStore(new StorageDriveInfo(Guid.NewGuid(), Path.Combine(root, "c"), 0, limit, 4096), new NoExternalSpace(), null, 1);
                IIndexStore tracker = new StorageDriveSelector(new[] { first, second, unreadable });

                var space = tracker.FindIndex(first, 1L << 20);
                Assert.True(space.Enabled);
                Assert.Equal(limit, space.Position);

                // Files written on the first drive and other archives there leave it less than a 16 MiB file needs.
                tracker.AddIndex(first.StorageDrive.DriveId, 40L << 20);
                external.Occupied = 10L << 20;
                Assert.Equal(0, tracker.FindIndex(first, 16L << 20).Position);
                Assert.Equal(limit - (50L << 20), tracker.FindIndex(first, 1L << 20).Position);
                Assert.Equal(limit, tracker.FindIndex(second, 16L << 20).Position);

                // A file deleted gives its bytes back.
                tracker.RemoveIndex(first.StorageDrive.DriveId, 40L << 20);
                Assert.Equal(limit - (10L << 20), tracker.FindIndex(first, 16L << 20).Position);

                space = tracker.FindIndex(unreadable, 1L << 20);
                Assert.False(space.Enabled);
                Assert.Equal(0, space.Position);
            }
            finally
            {
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }
    }
}
