using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issue 25 (part arch25j): the archive engine's file writer. Frames written by StreamArchiveWriter (ArchiveWriterBase,
    // each chunk's header and data made by FileMediaChunkHeaderFactory311) into a file preallocated on a
    // DriveArchiveStore drive are recovered after a restart (FileRecovery) and read back by time through the built read
    // side, as in Arch25hTests; a chunk that does not fit closes the file for writing. Odd frames depend on the key frame
    // before them: a forward read gives every frame in one read, each record's links lead on and back as the readers take them; the writer marks the key frames as the recovery does.
    public class Arch25jTests
    {
        private static readonly DateTime Start = new DateTime(2026, 12, 16, 11, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void FramesWrittenToTheDriveAreReadBackUntilTheFileIsFull()
        {
            var root = Path.Combine(Path.GetTempPath(), "arch25j-" + Guid.NewGuid().ToString("N"));
            var handles = new List<IntPtr>();
            try
            {
                var driveId = Guid.NewGuid();
                var channel = Guid.NewGuid();
                var description = new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, channel);
                var source = new Arch25hTests.DriveSource
                {
                    Store = new DriveArchiveStore(new StorageDriveInfo(driveId, root, 0, 1L << 30, 4096), new NoSpace(), null, 1),
                    Description = new ArchiveMediaKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, channel)
                };
                var key = new ArchiveStreamKey(description, driveId, Guid.NewGuid(), Guid.NewGuid());
                var first = new ChunkTimeKey(Start, 0);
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
                            new ArchiveChunkDataForInsert(Start.AddSeconds(written), new FrameId { SeqId = sequence, NumInSeq = written }, written % 2,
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
                Assert.Equal(Start.AddSeconds(written - 1), file.Record.GetVersion().Volume.Time);

                var decoding = new FrameServiceFactory(new Arch25hTests.NoDecoders(), new ChannelsConfigReader(new CommonConfigHolder(new CommonConfig())));
                var reader = new ArchiveMediaReader(description, source);
                try
                {
                    foreach (var second in new[] { 0, written - 1 })
                    {
                        using (var frames = new RawFramesStream(decoding, (IArchiveReaderSource)reader.CreateStream(Start.AddSeconds(second), SearchTypes.AfterOrEqual), source.Description))
                        {
                            MediaStreamStatuses status;
                            // From the first frame: all of them, in order, in one read; from the last: that one.
                            var read = frames.Read(new ReadParams { FramesCount = written - second, ReadForvard = true }, out status);
                            Assert.Equal(MediaStreamStatuses.OK, status);
                            Assert.Equal(Enumerable.Range(second, written - second).Select(s => Start.AddSeconds(s)), read.Select(f => f.Chunk.TimeStamp));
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
    }
}
