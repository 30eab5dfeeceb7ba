using System;
using System.Collections.Generic;
using System.Windows;
using Gardalor.Analysis.CrossCameraTracking;
using Gardalor.Archiving;
using Xunit;

namespace Backend.Tests
{
    public class CrossCameraTrackingTests
    {
        private static ArchiveFramePartResult Found(Guid channel, DateTime time, double x, double colorDistance)
        {
            var link = new FramePartLink(Guid.NewGuid(), channel, time, null, new Rect(x, 0.2, 0.1, 0.4), null,
                FramePartLinkType.MotionObject) { ColorDistance = colorDistance };
            return new ArchiveFramePartResult(link, time, false);
        }

        // The search's found parts of one person walking on one camera (five frames half a second apart, the middle one
        // nearest in colour) and of one seen once on another camera, handed to the tracking worker as the step
        // processor hands them: once the search says it is over, the worker gives each track's representatives (the
        // nearest and the ends, a second apart) marked with their track's id, then the end of the results.
        [Fact]
        public void SearchWorkerGivesEachTrackItsRepresentatives()
        {
            var start = new DateTime(2026, 1, 1, 10, 0, 0, DateTimeKind.Utc);
            Guid first = Guid.NewGuid(), second = Guid.NewGuid();
            var walk = new List<ArchiveFramePartResult>();
            for (int i = 0; i < 5; i++)
                walk.Add(Found(first, start.AddSeconds(i * 0.5), 0.1 + i * 0.02, i == 2 ? 0.05 : 0.1));
            var other = Found(second, start.AddSeconds(1), 0.6, 0.1);

            using (var worker = new CrossCameraTrackingSearchWorker())
            {
                foreach (var found in walk)
                    worker.AddNewArchiveFramePartResult(found);
                worker.AddNewArchiveFramePartResult(other);
                Assert.False(worker.ThatsAllObjects);
                worker.AddNewArchiveFramePartResult(new ArchiveFramePartResult(null, start.AddSeconds(3), true));
                Assert.True(worker.ThatsAllObjects);

                var results = new List<FramePartLink>();
                ArchiveFramePartResult next;
                while ((next = worker.GetNext(1000)) != null && next.FramePart != null)
                    results.Add(next.FramePart);

                Assert.NotNull(next);
                Assert.True(next.SearchState.SearchFinished);
                Assert.Equal(new[] { walk[0].FramePart, walk[2].FramePart, walk[4].FramePart, other.FramePart }, results);
                Assert.All(results.GetRange(0, 3), l => Assert.Equal(walk[0].FramePart.id, l.GroupId));
                Assert.Equal(5, walk[4].FramePart.GroupMemberCount);
                Assert.Equal(other.FramePart.id, other.FramePart.GroupId);
            }
        }
    }
}
