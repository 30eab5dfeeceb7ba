using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issue 25 (part arch25q): the archive engine's write base (ArchiveWriterBase2) and its drive writer (ChunksWriter).
    // A stream's frames handed to the base (ApplyChange) are queued, taken by the drive's writer thread and written into
    // archive files on a DriveArchiveStore drive: the first frame opens a file (through ISessionConverter, the base's
    // Convert), a frame that no longer fits closes it, the next file is opened and the old one set to reading; after
    // the files are recovered from the drive they hold every frame, in order, one after another. The base's file
    // opening is abstract (StorageContainer's, out): here it makes a StreamArchiveWriter on the drive, as arch25j's test.
    public class Arch25qTests
    {
        private static readonly DateTime Start = new DateTime(2026, 12, 16, 14, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void QueuedFramesAreWrittenIntoOneFileAfterAnother()
        {
            var root = Path.Combine(Path.GetTempPath(), "arch25q-" + Guid.NewGuid().ToString("N"));
            var handles = new List<IntPtr>();
            try
            {
                var driveId = Guid.NewGuid();
                var channel = Guid.NewGuid();
                var stream = new ArchiveMediaKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, channel);
                var description = new ArchiveMediaDescriptionKey(stream, 0);
                var registry = new MediaDescriptionStore();
                registry.Register(description, new StoredRecord(new PointD(0.5, 2.5), Guid.NewGuid(), "cam", ThinningLayer.Disabled));
                var drive = new DriveArchiveStore(new StorageDriveInfo(driveId, root, 0, 1L << 30, 4096), new NoSpace(), null, 1);
                var drives = new List<DriveArchiveStore> { drive };
                var holes = new ArchiveHoleSizeProvider(new CommonConfigHolder(new CommonConfig()), new Gardalor.Archiving.ArchiveConfig());
                var availability = new DriveAvailabilityTracker(drives, false);
                var links = new FileLinkCache();
                var index = new FilesCache(registry, availability, links, holes);
                var saved = new List<int>();
                var failed = 0;
                var callbacks = new ArchiveCallbacks(() => failed++, (id, type, length) => saved.Add(length));
                var container = new Container(availability, drives, index, links, registry, callbacks, handles);
                const int frames = 200;
                var sequence = Guid.NewGuid();
                for (var i = 0; i < frames; i++)
                {
                    // Odd frames depend on the key frame before them.
                    container.ApplyChange(MediaChunk.Create(stream,
                        new ArchiveChunkDataForInsert(Start.AddSeconds(i), new FrameId { SeqId = sequence, NumInSeq = i }, i % 2,
                            i % 2 == 0 ? FrameEncodingFormats.H264I : FrameEncodingFormats.H264P, false),
                        null, new ByteArrayReference(new byte[] { 0, 0, 0, 1, (byte)i })));
                }

                // The drive's writer empties the queue.
                Assert.True(container.CheckDriveState(driveId, 20000));
                container.ReleaseResources();
                Assert.Equal(0, failed);
                Assert.Equal(frames, saved.Count);
                Assert.Equal(0, container.GetStatus().GetCount());
                // More than one file was needed; each but the last was set to reading when the next one opened.
                Assert.InRange(container.Files.Count, 2, frames - 1);
                Assert.Equal(container.Files.Take(container.Files.Count - 1).Select(f => f.Pointer), container.SetToReading);
                Assert.Equal(container.Files.Last().Pointer, index.GetFileByKey(description).Pointer);

                // After a restart: the files recovered from the drive hold the frames one after another.
                var next = Start;
                foreach (var file in container.Files)
                {
                    IntPtr handle;
                    FolderSnapshot snapshot;
                    long validLength;
                    using (var data = drive.OpenStream(file.Record.GetHeader()))
                        Assert.True(FileRecovery.TryRecover(file.Record.GetHeader(), data, out handle, out snapshot, out validLength));
                    handles.Add(handle);
                    var identity = ArchiveRecord.FromNative(handle).GetVersion();
                    Assert.Equal(next, identity.Created.Time);
                    Assert.True(identity.Volume.Time >= identity.Created.Time);
                    next = identity.Volume.Time.AddSeconds(1);
                }
                Assert.Equal(Start.AddSeconds(frames), next);
            }
            finally
            {
                foreach (var handle in handles)
                    ArchiveRecord.FreeNative(handle);
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        // The file opening StorageContainer (out) does for the base, on the one drive.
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

        private class NoSpace : IDriveSpaceInfo
        {
            public long GetDriveOccupiedBytes()
            {
                return 0;
            }
        }
    }
}
