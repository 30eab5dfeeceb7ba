using System;
using System.IO;
using Gardalor.NewArchive;
using Xunit;

namespace Backend.Tests
{
    // Issue 25 (part arch25d): the storage layer's drive (DriveArchiveStore) and the file recovery that rebuilds an
    // archive file's write history from its records after a restart (FileRecovery, StoredRecord2, WriteHistoryTracker).
    public class Arch25dTests
    {
        private class NoExternalSpace : IDriveSpaceInfo
        {
            public long GetDriveOccupiedBytes()
            {
                return 0;
            }
        }

        private static int WriteRecord(IDataStream stream, long offset, DateTime time, byte[] payload)
        {
            // The record's check value is its offset plus its payload length plus its header length.
            var record = new StoredRecord2(offset, payload.Length, offset + payload.Length + StoredRecord2.SerializedSize, 0L,
                time, payload.Length, 0);
            var header = new byte[StoredRecord2.SerializedSize];
            record.WriteTo(header, 0);
            stream.Write(header, 0, header.Length);
            stream.Write(payload, 0, payload.Length);
            return header.Length + payload.Length;
        }

        [Fact]
        public void AFileWrittenOnTheDriveIsRecoveredUpToItsLastWholeRecord()
        {
            var root = Path.Combine(Path.GetTempPath(), "arch25d-" + Guid.NewGuid().ToString("N"));
            var handle = IntPtr.Zero;
            try
            {
                var driveId = Guid.NewGuid();
                var drive = new DriveArchiveStore(new StorageDriveInfo(driveId, root, 0, 1L << 30, 4096), new NoExternalSpace(), null, 1);
                var description = new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid());
                var key = new ArchiveStreamKey(description, driveId, Guid.NewGuid(), Guid.NewGuid());
                var start = new DateTime(2026, 12, 16, 7, 0, 0, DateTimeKind.Utc);
                var identity = new FileIdentity(new ChunkTimeKey(start, 0), new ChunkTimeKey(start, 0), 4096, driveId, key.FileId, default(PointD));

                long end;
                using (var stream = drive.ReadSamples(key, 4096, false))
                {
                    var head = new byte[identity.Size];
                    BinarySerializer.Write(identity, head, 0);
                    stream.Write(head, 0, head.Length);
                    end = head.Length;
                    end += WriteRecord(stream, end, start, new byte[] { 1, 2, 3 });
                    end += WriteRecord(stream, end, start.AddSeconds(1), new byte[] { 4, 5 });
                    end += WriteRecord(stream, end, start.AddSeconds(10), new byte[] { 6, 7, 8, 9 });
                }

                // The rest of the preallocated file is zeros: the first record there fails its check and the valid
                // length ends with the third record.
                FolderSnapshot snapshot;
                long validLength;
                using (var stream = drive.OpenStream(key))
                {
                    Assert.True(FileRecovery.TryRecover(key, stream, out handle, out snapshot, out validLength));
                }
                Assert.Equal(end, validLength);
                // Writes within 3 seconds of a segment's end extend it; the write 9 seconds later opens another.
                Assert.Equal(2, snapshot.Folders.Length);
                Assert.Equal(start, snapshot.Folders[0].Start);
                Assert.Equal(start.AddSeconds(1), snapshot.Folders[0].End);
                Assert.Equal(start.AddSeconds(10), snapshot.Folders[1].Start);
                var recovered = ArchiveRecord.FromNative(handle);
                Assert.Equal(FileStatuses.Reading, recovered.Status);
                Assert.Equal(start.AddSeconds(10), recovered.GetVersion().Volume.Time);
            }
            finally
            {
                if (handle != IntPtr.Zero)
                    ArchiveRecord.FreeNative(handle);
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }
    }
}
