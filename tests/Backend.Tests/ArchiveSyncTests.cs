using System;
using System.Collections.Generic;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Archiving.ExternalSync;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Downloading a stretch of a camera's own archive into the server's archive (external archive sync).
    public class ArchiveSyncTests
    {
        static readonly BytesMemoryManager Bytes = new BytesMemoryManager(1024 * 1024, 1024);

        static DateTime T(int minute, int second = 0) => new DateTime(2026, 12, 1, 10, minute, second, DateTimeKind.Utc);

        static RawFrameWrapper Frame(DateTime time, bool key)
        {
            var data = Bytes.CreateReferencedBytesFrom(new byte[] { 1, 2, 3 });
            var frame = RawFrameWrapper.CreateFromRawFrame(key ? (RawFrame)new RawH264IFrame(data) : new RawH264PFrame(data));
            frame.TimeStamp = time;
            frame.DependenciesCount = key ? 0 : 1;
            return frame;
        }

        static IArchiveTimeRange Window(DateTime from, DateTime to)
        {
            Assert.True(new SyncWindow(from, to).TryDequeue(out var range));
            return range;
        }

        [Fact]
        public void DownloadResumesAtTheFirstKeyFrameAfterTheLastSyncedOneAndSavesWholeGroups()
        {
            // The window 10:00-10:10 was synced up to 10:02: the camera is asked from a second before that.
            var buffer = new ArchiveFrameBuffer(Window(T(0), T(10)), T(2));
            Assert.Equal(T(2).AddSeconds(-1), buffer.DownloadStartTime);
            RawFrameWrapper[] saved;

            buffer.ProcessFrameForArchiveSave(Frame(T(2, 1), false)); // dependent frame before any key frame
            buffer.ProcessFrameForArchiveSave(Frame(T(2), true));     // the key frame already synced
            Assert.Equal(DownloadedState.WaitFirstSuitableIFrame, buffer.State);
            Assert.False(buffer.QueryFrameForArchiveSave(out saved, false));

            buffer.ProcessFrameForArchiveSave(Frame(T(2, 2), true));
            buffer.ProcessFrameForArchiveSave(Frame(T(2, 3), false));
            Assert.Equal(DownloadedState.Processed, buffer.State);
            Assert.False(buffer.QueryFrameForArchiveSave(out saved, false)); // the group is still open

            buffer.ProcessFrameForArchiveSave(Frame(T(2, 4), true)); // the next key frame closes it
            Assert.True(buffer.QueryFrameForArchiveSave(out saved, false));
            Assert.Equal(new[] { T(2, 2), T(2, 3) }, saved.Select(f => f.TimeStamp));

            buffer.ProcessFrameForArchiveSave(Frame(T(10, 1), true)); // a key frame past the window's end
            Assert.Equal(DownloadedState.Completed, buffer.State);
            Assert.True(buffer.QueryFrameForArchiveSave(out saved, true)); // the source's end releases the tail
            Assert.Equal(new[] { T(2, 4), T(10, 1) }, saved.Select(f => f.TimeStamp));
        }

        [Fact]
        public void AWindowAlreadySyncedIsCompleteAndASourceThatJumpsBackIsALoop()
        {
            Assert.Equal(DownloadedState.Completed, new ArchiveFrameBuffer(Window(T(0), T(10)), T(11)).State);

            // Nothing synced yet: start 15 s before the window; a jump back of more than 5 minutes is a loop.
            var buffer = new ArchiveFrameBuffer(Window(T(0), T(10)), null);
            Assert.Equal(T(0).AddSeconds(-15), buffer.DownloadStartTime);
            buffer.ProcessFrameForArchiveSave(Frame(T(8), true));
            buffer.ProcessFrameForArchiveSave(Frame(T(3, 30), true)); // 4.5 minutes back: still fine
            Assert.Equal(DownloadedState.Processed, buffer.State);
            buffer.ProcessFrameForArchiveSave(Frame(T(8), true));
            buffer.ProcessFrameForArchiveSave(Frame(T(2), true));
            Assert.Equal(DownloadedState.LoopErrorDetected, buffer.State);
        }

        [Fact]
        public void ChannelsOfOneServerShareTheSyncBudgetAndTheOneBehindGoesFirst()
        {
            var server = Guid.NewGuid();
            var coordinator = SyncCoordinator.GetInstance(server, Guid.NewGuid());
            Assert.Same(coordinator, SyncCoordinator.GetInstance(server, Guid.NewGuid()));

            using (var first = coordinator.ToArchiveTime(0.6))
            using (var second = coordinator.ToArchiveTime(0.6))
            {
                var lease = first.BeginScope(100, 60000);
                Assert.NotNull(lease);
                Assert.Null(second.BeginScope(100, 60000)); // 0.6 + 0.6 is over the budget

                lease.SetEndTime(T(5));
                lease.Dispose();

                // Both are free now; the one that has synced nothing yet is let in, the other waits.
                using (var secondLease = second.BeginScope(100, 60000))
                {
                    Assert.NotNull(secondLease);
                    Assert.Null(first.BeginScope(100, 60000));
                }
            }
        }

        [Fact]
        public void ActivityToSyncIsFoundThenDroppedOnceSyncedAndKeptAcrossSaveAndLoad()
        {
            var tracker = new SyncIntervalTracker(2000);
            var finder = new SyncIntervalFinder();
            foreach (var s in new[] { 0, 1, 3 })
                tracker.RecordActivity(ArchiveEngineTests.T(0, s)); // within 2 s of each other: one interval

            // With one interval, nothing is due until twice the margin has passed; then it runs up to a margin before now.
            Assert.False(finder.TryFindInterval(tracker.GetIntervals(), ArchiveEngineTests.T(0, 1), 1000, out _));
            Assert.True(finder.TryFindInterval(tracker.GetIntervals(), ArchiveEngineTests.T(0, 5), 1000, out var due));
            Assert.Equal(ArchiveEngineTests.T(0), due.Start);
            Assert.Equal(ArchiveEngineTests.T(0, 4), due.End);

            tracker.RecordActivity(ArchiveEngineTests.T(0, 5));
            tracker.RecordActivity(ArchiveEngineTests.T(0, 6));
            tracker.MergeInterval(due); // synced: what is left starts where the synced part ended

            var reloaded = new SyncIntervalTracker(2000);
            reloaded.LoadFromBytes(tracker.SaveToBytes());
            var left = Assert.Single(reloaded.GetIntervals());
            Assert.Equal(ArchiveEngineTests.T(0, 4), left.Start);
            Assert.Equal(ArchiveEngineTests.T(0, 6), left.End);
        }
    }
}
