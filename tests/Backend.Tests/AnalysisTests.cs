using System.Windows;
using Xunit;

namespace Backend.Tests
{
    public class AnalysisTests
    {
        // Tracker: the points of one frame are matched to the moved points of the next (Kuhn-Munkres on distances).
        [Fact]
        public void MatchPointsFollowsEachPointToItsMovedPosition()
        {
            var before = new[] { new Point(0, 0), new Point(10, 0), new Point(0, 10) };
            var after = new[] { new Point(1, 11), new Point(0, 1), new Point(11, 0) };
            Assert.Equal(new[] { 1, 2, 0 }, TrackMatching.MatchPoints(before, after));
        }

        // More points before than after: the point that left the scene is matched to nothing (-1).
        [Fact]
        public void MatchPointsLeavesAVanishedPointUnmatched()
        {
            var before = new[] { new Point(0, 0), new Point(50, 50), new Point(100, 0) };
            var after = new[] { new Point(99, 1), new Point(1, 1) };
            Assert.Equal(new[] { 1, -1, 0 }, TrackMatching.MatchPoints(before, after));
        }
            // Frame pre-filter: a 3x3 median removes a single bright pixel; the border, without a full window, stays zero.
        [Fact]
        public void MedianFilterRemovesAnImpulse()
        {
            var frame = new byte[5 * 5 * 3];
            for (int i = 0; i < frame.Length; i += 3) { frame[i] = 10; frame[i + 1] = 20; frame[i + 2] = 30; }
            int centre = (2 * 5 + 2) * 3;
            frame[centre] = frame[centre + 1] = frame[centre + 2] = 255;

            var filtered = MedianFilter.ApplyMedianFilter(5, 5, frame, 1);

            Assert.Equal(new byte[] { 10, 20, 30 }, new[] { filtered[centre], filtered[centre + 1], filtered[centre + 2] });
            Assert.Equal(new byte[] { 0, 0, 0 }, new[] { filtered[0], filtered[1], filtered[2] });
        }

        // The queue of the seeded region growing (DetectionMerger): smallest value first, equal values in insertion
        // order, and a removed entry never comes out.
        [Fact]
        public void PriorityQueueGivesSmallestFirstAndEqualValuesInOrder()
        {
            var queue = new PriorityQueue();
            var nodes = new[] { new PriorityQueueNode(0, 5f), new PriorityQueueNode(1, 3f), new PriorityQueueNode(2, 5f),
                                new PriorityQueueNode(3, 1f), new PriorityQueueNode(4, 4f) };
            foreach (var n in nodes) queue.Insert(n);
            queue.Remove(nodes[4]);

            var order = new System.Collections.Generic.List<int>();
            while (queue.Count > 0) order.Add(queue.RemoveMin().Index);
            Assert.Equal(new[] { 3, 1, 0, 2 }, order);
        }
    }
}
