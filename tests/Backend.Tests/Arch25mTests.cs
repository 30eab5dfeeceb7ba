using System;
using System.Collections.Generic;
using System.IO;
using Gardalor.NewArchive;
using Archive;
using Xunit;

namespace Backend.Tests
{
    // Issue 25 (part arch25m): a drive's archive loaded back from its folder after a restart (ArchiveLoader, as
    // StorageContainer loads each drive): the files found on the drive are matched to the saved folder indexes, their
    // links handed to the links table, and a file no index holds is left for the indexless recovery.
    public class Arch25mTests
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

        [Fact]
        public void ADrivesFilesAreMatchedToTheirSavedIndexWhenTheArchiveIsLoaded()
        {
            var root = Path.Combine(Path.GetTempPath(), "arch25m-" + Guid.NewGuid().ToString("N"));
            var handles = new List<IntPtr>();
            var writers = new List<IArchiveWriter>();
            try
            {
                var driveId = Guid.NewGuid();
                var drive = new DriveArchiveStore(new StorageDriveInfo(driveId, root, 0, 1L << 30, 4096), new NoExternalSpace(), null, 1);
                var description = new ArchiveMediaDescriptionKey(ArchiveTypes.MainArchive, Gardalor.NewArchive.MediaTypes.Video, Guid.NewGuid());
                var start = new DateTime(2026, 12, 16, 9, 0, 0, DateTimeKind.Utc);
                var folderId = Guid.NewGuid();
                var indexed = new ArchiveStreamKey(description, driveId, folderId, Guid.NewGuid());
                var unindexed = new ArchiveStreamKey(description, driveId, folderId, Guid.NewGuid());
                var identity = new FileIdentity(new ChunkTimeKey(start, 0), new ChunkTimeKey(start, 0), 4096, driveId, indexed.FileId, default(PointD));
                foreach (var key in new[] { indexed, unindexed })
                {
                    using (var stream = drive.ReadSamples(key, 4096, false))
                    {
                        var head = new byte[identity.Size];
                        BinarySerializer.Write(identity, head, 0);
                        stream.Write(head, 0, head.Length);
                    }
                }

                // The folder's index, saved as the running archive saves it, holds the first file with its links.
                var handle = ArchiveRecord.AllocateNative(indexed, FileStatuses.Reading, identity);
                handles.Add(handle);
                var index = new ArchiveIndex(new ServerIdName(Guid.NewGuid(), Guid.NewGuid()), new nint[] { handle });
                var saving = new ArchiveIndexGenerator(drive, new NoNewFolders(), new LoadedIndexes(new FileInitializerDictionary<FileAssociationPair>(),
                    new List<ArchiveIndex>()), new FileLinkCache(), new ArchiveIndexPreloader(new FileLinkCache(), 1L << 20),
                    new FileGroupingByDepth(new List<double> { 1 }));
                writers.Add(saving);
                var links = new FolderSnapshot(new[] { new ChunkTimeKey(start, 0), new ChunkTimeKey(start.AddSeconds(1), 7) },
                    new[] { new DateRange(start, start.AddSeconds(1)) });
                Assert.True(saving.TrySaveArchiveIndex(index, new[] { links }));

                // After a restart: the drive loaded from its folder.
                var table = new FileLinkCache();
                var linksCache = new ArchiveIndexPreloader(table, 1L << 20);
                var loader = new ArchiveLoader(drive, new DriveWorkerStarterDummy(drive), table, linksCache, false);
                List<IntPtr> files;
                IndexlessFileRecovery recovery;
                var writer = loader.OpenArchive(linksCache, out files, out recovery);
                writers.Add(writer);
                handles.AddRange(files);

                var loaded = Assert.Single(files);
                Assert.Equal(indexed, ArchiveRecord.FromNative(loaded).GetHeader());
                Assert.Equal(links.Files, table.GetLinks(loaded).Files);
                Assert.Equal(links.Folders, table.GetLinks(loaded).Folders);
                // The drive is writable: the file no index holds waits for the indexless recovery.
                Assert.NotNull(recovery);
            }
            finally
            {
                foreach (var writer in writers)
                    writer.TerminateAndWait(5000);
                foreach (var handle in handles)
                    ArchiveRecord.FreeNative(handle);
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }
    }
}
