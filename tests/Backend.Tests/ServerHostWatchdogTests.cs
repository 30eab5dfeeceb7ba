using System;
using System.IO;
using System.Threading;
using Gardalor.Archiving;
using Gardalor.Config;
using Xunit;

namespace Backend.Tests
{
    public class ServerHostWatchdogTests
    {
        private sealed class ConfigReader : ICommonConfigReader
        {
            public CommonConfig GetCommonConfig() { return new CommonConfig(); }
        }

        // The server's archive watchdogs ask for a reboot when the archive worker's last work tick stops moving: it
        // moves while the archive's worker runs and stands still once the worker has ended.
        [Fact]
        public void ArchiveWorkTickMovesOnlyWhileTheWorkerRuns()
        {
            var dir = Path.Combine(Path.GetTempPath(), "archive-watchdog-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                ArchiveManager2 archive = new ArchiveManager2(new ArchiveConfig(Path.Combine(dir, "archive.xml")), true, new ArchiveDrivesService(), new ArchiveEngineTests.NoDecoding(), new ConfigReader());
                Assert.Equal(0, archive.LastWorkTickCount);
                archive.Start();
                for (var i = 0; i < 50 && archive.LastWorkTickCount == 0; i++)
                    Thread.Sleep(100);
                var first = archive.LastWorkTickCount;
                for (var i = 0; i < 50 && archive.LastWorkTickCount == first; i++)
                    Thread.Sleep(100);
                Assert.NotEqual(first, archive.LastWorkTickCount);

                archive.Release();
                Assert.True(archive.WaitWorkerStop(5000));
                var stalled = archive.LastWorkTickCount;
                Thread.Sleep(1500);
                Assert.Equal(stalled, archive.LastWorkTickCount);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
