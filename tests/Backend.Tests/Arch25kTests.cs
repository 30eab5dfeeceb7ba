using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Archive;
using Xunit;

namespace Backend.Tests
{
    // Issue 25 (part arch25k): the archive engine's file reader (ArchiveFileReader, as the storage container makes it:
    // the file's stream on its drive, the drive's read semaphore, the link table and the drives by id) reads back a
    // stretch written on a drive folder by time, batch after batch, and a block moved to another drive through the
    // pointer left in its place.
    public class Arch25kTests
    {
        private class NoExternalSpace : IDriveSpaceInfo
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

        private static readonly DateTime Start = new DateTime(2026, 12, 16, 11, 0, 0, DateTimeKind.Utc);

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
        private static long WriteRecord(IDataStream stream, long offset, bool last, DateTime time, byte[] payload)
        {
            var end = offset + StoredRecord2.SerializedSize + payload.Length;
            var record = new StoredRecord2(offset, payload.Length, end, last ? -1L : end, time, 0, 0);
            var header = new byte[StoredRecord2.SerializedSize];
            record.WriteTo(header, 0);
            stream.Write(header, 0, header.Length);
            stream.Write(payload, 0, payload.Length);
            return end;
        }

        // Writes a file of key frames at the given seconds after Start, then recovers it as after a restart.
        private static FileAccessEvent WriteFile(DriveArchiveStore store, ArchiveStreamKey key, FileLinkCache links,
            List<IntPtr> handles, int[] seconds, Func<int, byte[]> payload)
        {
            var first = new ChunkTimeKey(Start.AddSeconds(seconds[0]), 0);
            var identity = new FileIdentity(first, first, 4096, key.DriveId, key.FileId, default(PointD));
            using (var stream = store.ReadSamples(key, 4096, false))
            {
                var head = new byte[identity.Size];
                BinarySerializer.Write(identity, head, 0);
                stream.Write(head, 0, head.Length);
                long offset = head.Length;
                for (var i = 0; i < seconds.Length; i++)
                    offset = WriteRecord(stream, offset, i == seconds.Length - 1, Start.AddSeconds(seconds[i]), payload(seconds[i]));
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
            var root = Path.Combine(Path.GetTempPath(), "arch25k-" + Guid.NewGuid().ToString("N"));
            var handles = new List<IntPtr>();
            try
            {
                var driveId = Guid.NewGuid();
                var store = new DriveArchiveStore(new StorageDriveInfo(driveId, root, 0, 1L << 30, 4096), new NoExternalSpace(), null, 1);
                var media = new ArchiveMediaKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid());
                var key = new ArchiveStreamKey(new ArchiveMediaDescriptionKey(media), driveId, Guid.NewGuid(), Guid.NewGuid());
                var sequence = Guid.NewGuid();
                var links = new FileLinkCache();
                var file = WriteFile(store, key, links, handles, new[] { 0, 1, 2, 3, 4, 5, 6, 7 },
                    s => Chunk(sequence, s, new byte[] { 0, 0, 0, 1, (byte)s }));

                using (var reader = Open(store, key, file, new LinkLoader(), links, new Dictionary<Guid, DriveCacheService>()))
                {
                    // Sought between two frames: the first after the time, with its stream and its data.
                    var result = reader.SeekRecord(Start.AddSeconds(2.5), SearchTypes.AfterOrEqual, true);
                    Assert.Equal(FileReadingStatuses.Success, result.ReadingStatus);
                    var chunk = result.Batches[0].Head.Key.KeyData;
                    Assert.Equal(Start.AddSeconds(3), chunk.DataFromSql.TimeStamp);
                    Assert.Equal(3, chunk.DataFromSql.FrameId.NumInSeq);
                    Assert.Equal(sequence, chunk.DataFromSql.FrameId.SeqId);
                    Assert.Equal(media, chunk.Description);
                    Assert.Equal(new byte[] { 0, 0, 0, 1, 3 }, Bytes(chunk.UndecodedUserData));

                    // The next batch goes on from there; the last one ends at the file's end.
                    result.WriteRecord(new ReadParams { FramesCount = 2, ReadForvard = true });
                    Assert.Equal(FileReadingStatuses.Success, result.ReadingStatus);
                    Assert.Equal(new[] { 4, 5 }.Select(s => Start.AddSeconds(s)), result.Batches.Select(b => b.Head.Key.KeyData.DataFromSql.TimeStamp));
                    result.WriteRecord(new ReadParams { FramesCount = 5, ReadForvard = true });
                    Assert.Equal(FileReadingStatuses.ReachEndOfFile, result.ReadingStatus);
                    Assert.Equal(new long[] { 6, 7 }, result.Batches.Where(b => b != null).Select(b => b.Head.Key.KeyData.DataFromSql.FrameId.NumInSeq));

                    // After the stretch: nothing found, end of file.
                    Assert.Equal(FileReadingStatuses.ReachEndOfFile, reader.SeekRecord(Start.AddSeconds(30), SearchTypes.AfterOrEqual, true).ReadingStatus);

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
            var root = Path.Combine(Path.GetTempPath(), "arch25k-" + Guid.NewGuid().ToString("N"));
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
                    movedLength = WriteRecord(stream, 0, true, Start.AddSeconds(1), Chunk(sequence, 1, new byte[] { 0, 0, 0, 1, 42 }));

                // In its place on the first drive: a chunk whose data points at it (stamp, offset, length).
                var pointer = new byte[ArchiveHeader.HeaderSize];
                BinarySerializer.Write(new ArchiveHeader(0, movedLength, movedKey), pointer, 0);
                var key = new ArchiveStreamKey(description, first.StorageDrive.DriveId, Guid.NewGuid(), Guid.NewGuid());
                var links = new FileLinkCache();
                var file = WriteFile(first, key, links, handles, new[] { 0, 1, 2 },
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
                    var result = reader.SeekRecord(Start.AddSeconds(1), SearchTypes.AfterOrEqual, true);
                    var chunk = result.Batches[0].Head.Key.KeyData;
                    Assert.Equal(new byte[] { 0, 0, 0, 1, 42 }, Bytes(chunk.UndecodedUserData));
                    Assert.Equal(Start.AddSeconds(1), chunk.DataFromSql.TimeStamp);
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

        // A stream's archive depth (StorageSequence/ChainCache as the drive's file index keeps them per media
        // description): its files' days and the gaps between them shorter than the channel's allowed hole (the archive
        // config's, through ArchiveHoleSizeProvider), files more than a day apart in separate chains.
        [Fact]
        public void AStreamsDepthCountsItsFilesAndTheGapsShorterThanTheAllowedHole()
        {
            var handles = new List<IntPtr>();
            try
            {
                var common = new CommonConfig();
                var channel = new SecChannel { Name = "cam", ArchiveEnabled = true };
                common.ChannelsConfig.AddChannel(common.ChannelsConfig.RootSecObject, channel);
                var holes = new ArchiveHoleSizeProvider(new CommonConfigHolder(common),
                    new Gardalor.Archiving.ArchiveConfig { ArchiveMaxHoleSizeForDeepnessCalculationInDays = 0.5 });
                var description = new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, channel.Id);
                var driveId = Guid.NewGuid();
                var files = new DescriptionFilesCache(description, new MediaDescriptionStore(),
                    new DriveAvailabilityTracker(new List<DriveArchiveStore>(), false), holes);
                Func<double, double, FileAccessEvent> file = (from, to) =>
                {
                    var key = new ArchiveStreamKey(description, driveId, Guid.NewGuid(), Guid.NewGuid());
                    var identity = new FileIdentity(new ChunkTimeKey(Start.AddHours(from), 0), new ChunkTimeKey(Start.AddHours(to), 0),
                        4096, driveId, key.FileId, default(PointD));
                    var handle = ArchiveRecord.AllocateNative(key, FileStatuses.Reading, identity);
                    handles.Add(handle);
                    return new FileAccessEvent(ArchiveRecord.FromNative(handle), handle);
                };

                // Hours 0-2, 3-5 (a 1 h gap, counted), 20-22 (a 15 h gap, over the 12 h hole: not counted): one chain.
                var a = file(0, 2);
                var b = file(3, 5);
                var c = file(20, 22);
                foreach (var f in new[] { a, b, c })
                    files.RemoveFile(f); // the class's name for adding a file as its current one
                Assert.Equal(7 / 24.0, files.GetTimeValue(Start.AddHours(22)), 9);
                Assert.Equal(9 / 24.0, files.GetTimeValue(Start.AddHours(24)), 9);
                Assert.Equal(7 / 24.0, files.GetTimeValue(Start.AddHours(40)), 9);

                // A file more than a day after the chain's first starts another; the gap between chains is clipped too.
                var d = file(50, 51);
                files.RemoveFile(d);
                Assert.Equal(8 / 24.0, files.GetTimeValue(Start.AddHours(51)), 9);
                Assert.Equal(d.Pointer, files.GetParent(c).Pointer);
                Assert.Equal(c.Pointer, files.GetNextSibling(d).Pointer);
                Assert.Equal(b.Pointer, files.GetParent(a).Pointer);
                Assert.Null(files.GetParent(d));
                Assert.Equal(a.Pointer, files.GetFirstEntry().Pointer);
                Assert.Equal(d.Pointer, files.GetCurrentEntry().Pointer);
                DateTime oldest;
                Assert.True(files.TryGetFileTime(driveId, out oldest));
                Assert.Equal(Start, oldest);

                // A file taken out (AddFile, the class's name) takes its days and its gaps with it.
                files.AddFile(b);
                Assert.Equal(5 / 24.0, files.GetTimeValue(Start.AddHours(51)), 9);
                Assert.Equal(c.Pointer, files.GetParent(a).Pointer);
            }
            finally
            {
                foreach (var handle in handles)
                    ArchiveRecord.FreeNative(handle);
            }
        }
    }
}
