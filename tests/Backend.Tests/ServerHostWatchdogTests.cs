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

        // The server's archive watchdog asks for a reboot when the archive's pass counter stops moving: it moves
        // while the archive's worker runs and stands still once the worker has ended.
        [Fact]
        public void ArchivePassCounterMovesOnlyWhileTheWorkerRuns()
        {
            var dir = Path.Combine(Path.GetTempPath(), "archive-watchdog-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                ArchiveManager2 archive = new ArchiveManager2(new ArchiveConfig(Path.Combine(dir, "archive.xml")), true, new ArchiveDrivesService(), null, new ConfigReader());
                Assert.Equal(0, archive.WorkerPassCount);
                ((ArchiveManager2)archive).Start();
                for (var i = 0; i < 50 && archive.WorkerPassCount < 2; i++)
                    Thread.Sleep(100);
                Assert.True(archive.WorkerPassCount >= 2);

                ((ArchiveManager2)archive).Release();
                Assert.True(archive.WaitWorkerStop(5000));
                var stalled = archive.WorkerPassCount;
                Thread.Sleep(1500);
                Assert.Equal(stalled, archive.WorkerPassCount);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
