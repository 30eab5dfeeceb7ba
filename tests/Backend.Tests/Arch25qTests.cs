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
    // the files are recovered from the drive they hold every frame, in order, one after another; a key frame more than
    // 20 minutes from the file's last frame goes to a new file. The base's file
    // opening is abstract (StorageContainer's, out): here it makes a StreamArchiveWriter on the drive, as arch25j's test.
    public class Arch25qTests
    {
        private static readonly DateTime Start = new DateTime(2026, 12, 16, 14, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void QueuedFramesAreWrittenIntoOneFileAfterAnother()
        {
            using (var rig = new Rig())
            {
                const int frames = 200;
                for (var i = 0; i < frames; i++)
                    rig.Queue(Start.AddSeconds(i), i % 2); // odd frames depend on the key frame before them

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
                var next = Start;
                foreach (var identity in rig.Recover())
                {
                    Assert.Equal(next, identity.Created.Time);
                    Assert.True(identity.Volume.Time >= identity.Created.Time);
                    next = identity.Volume.Time.AddSeconds(1);
                }
                Assert.Equal(Start.AddSeconds(frames), next);
            }
        }

        [Fact]
        public void AKeyFrameFarFromTheFilesTimeGoesToANewFile()
        {
            using (var rig = new Rig())
            {
                var late = Start.AddMinutes(30);
                rig.Queue(Start, 0);
                rig.Queue(Start.AddSeconds(1), 1);
                // More than 20 minutes after the file's last frame: the file is given up, a new one holds the rest.
                rig.Queue(late, 0);
                rig.Queue(late.AddSeconds(1), 1);

                rig.WaitWritten();
                Assert.Equal(4, rig.Saved);
                Assert.Equal(2, rig.Container.Files.Count);
                var recovered = rig.Recover();
                Assert.Equal(new[] { Start, late }, recovered.Select(f => f.Created.Time));
                Assert.Equal(new[] { Start.AddSeconds(1), late.AddSeconds(1) }, recovered.Select(f => f.Volume.Time));
            }
        }

        // A write base on one DriveArchiveStore drive in a temp dir, with a FilesCache index of the stream's layer 0.
        private class Rig : IDisposable
        {
            private readonly string _root = Path.Combine(Path.GetTempPath(), "arch25q-" + Guid.NewGuid().ToString("N"));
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
