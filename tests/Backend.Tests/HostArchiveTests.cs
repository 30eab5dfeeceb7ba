using System;
using System.IO;
using System.Threading;
using Gardalor.Archiving;
using Gardalor.Config;
using Xunit;

namespace Backend.Tests
{
    public class HostArchiveTests
    {
        private sealed class ConfigReader : ICommonConfigReader
        {
            public CommonConfig GetCommonConfig() { return new CommonConfig(); }
        }

        // The server keeps its manual replication flag in its replication config file and reads it back at start;
        // a missing file reads as no config (manual replication off).
        [Fact]
        public void ReplicationConfigIsSavedAndReadBack()
        {
            var path = Path.Combine(Path.GetTempPath(), "ArchiveReplicationConfig-" + Guid.NewGuid().ToString("N"));
            try
            {
                var config = new ArchiveReplicationConfig { ArchiveId = Guid.NewGuid(), IsEnableManualReplication = true };
                Assert.True(config.Serialize(path));

                var read = ArchiveReplicationConfig.Deserialize(path);
                Assert.Equal(config.ArchiveId, read.ArchiveId);
                Assert.True(read.IsEnableManualReplication);
                Assert.Null(ArchiveReplicationConfig.Deserialize(path + ".missing"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        // Once its check is started the archive's worker counts the bytes stored on the archive drives; released, it
        // ends within the wait the server gives it.
        [Fact]
        public void ArchiveWorkerCountsStoredBytesAndStopsWhenReleased()
        {
            var dir = Path.Combine(Path.GetTempPath(), "archive-drive-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            File.WriteAllBytes(Path.Combine(dir, "sub", "a.bin"), new byte[1000]);
            try
            {
                var archive = new ArchiveManager2(new ArchiveConfig(Path.Combine(dir, "archive.xml")), true, new ArchiveDrivesService(), null, new ConfigReader());
                archive.AddArchivePath(dir);
                archive.Start();
                for (var i = 0; i < 50 && archive.GetTotalBytes() != 1000; i++)
                    Thread.Sleep(100);
                Assert.Equal(1000, archive.GetTotalBytes());

                archive.Release();
                Assert.True(archive.WaitWorkerStop(5000));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
