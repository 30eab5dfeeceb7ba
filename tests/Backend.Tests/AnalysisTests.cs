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
    }
}
