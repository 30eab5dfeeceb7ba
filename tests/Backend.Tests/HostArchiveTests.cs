using System;
using System.IO;
using Gardalor.Archiving;
using Gardalor.Config;
using Xunit;

namespace Backend.Tests
{
    public class HostArchiveTests
    {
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
    }
}
