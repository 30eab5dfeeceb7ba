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
    // Issue 25 (part arch25e): the archive engine's read side. A stretch is written on a DriveArchiveStore drive, its
    // files recovered after a restart (FileRecovery) and their write segments kept in the link table (FileLinkCache);
    // the engine's media reader (ArchiveMediaReader, MediaReaderBase) lists its fragments by time and opens its streams
    // (MediaContinuousReader, CompositeMediaReader, ThinningMediaStream, EmptyMediaStream, RawFramesStream).
    public class Arch25eTests
    {
        private class NoExternalSpace : IDriveSpaceInfo
        {
            public long GetDriveOccupiedBytes()
            {
                return 0;
            }
        }

        // The drive's file index as the storage container keeps it (FilesCache, still out): the recovered files in
        // time order; LoopBack makes the last file's next one the first again.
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
            var root = Path.Combine(Path.GetTempPath(), "arch25e-" + Guid.NewGuid().ToString("N"));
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
    }
}
