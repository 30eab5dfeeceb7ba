using System;
using System.IO;
using Gardalor.Archiving;
using Gardalor.Config;
using Xunit;

namespace Backend.Tests
{
    public class ServerInfoTests
    {
        private sealed class ConfigReader : ICommonConfigReader
        {
            public CommonConfig GetCommonConfig() { return new CommonConfig(); }
        }

        // The server info's archive figures as the info filler reads them from the server's archive: the newest
        // record on the archive drives, and "all drives corrupted" only when no archive folder can be reached.
        [Fact]
        public void ArchiveFiguresComeFromTheArchiveFolders()
        {
            var dir = Path.Combine(Path.GetTempPath(), "archive-info-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var file = Path.Combine(dir, "a.bin");
            File.WriteAllBytes(file, new byte[10]);
            var written = new DateTime(2020, 5, 1, 12, 0, 0, DateTimeKind.Utc);
            File.SetLastWriteTimeUtc(file, written);
            try
            {
                var archive = new ArchiveManager2(new ArchiveConfig(Path.Combine(dir, "archive.xml")), true, new ArchiveDrivesService(), null, new ConfigReader());
                ArchiveReader reader = archive;
                Assert.Null(reader.GetLastRecordTime());
                Assert.False(reader.HasAllDrivesCorrupted());

                archive.AddArchivePath(dir + ".missing");
                Assert.True(reader.HasAllDrivesCorrupted());

                archive.AddArchivePath(dir);
                Assert.False(reader.HasAllDrivesCorrupted());
                Assert.Equal(written, reader.GetLastRecordTime());
                Assert.Single(reader.GetArchiveWritingDriveTypes());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // The machine and process figures the info filler takes from the platform services: the machine's memory and
        // the server process's load.
        [Fact]
        public void PlatformServicesGiveMemoryAndProcessLoad()
        {
            var memory = new DaemonConnectionInfo().GetPerformanceCounterProvider().GetMemoryInfoProvider();
            Assert.True(memory.GetMemoryStatus().TotalPhiysicalMemory > 0);
            var load = PerformanceInfoConverter.GetPerformServerInfo(memory);
            Assert.True(load.ThreadsCount > 0 && load.BrirarelRam > 0);
        }
    }
}
