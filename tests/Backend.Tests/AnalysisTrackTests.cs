using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using Xunit;

namespace Backend.Tests
{
    // The tracker: whether a sighting continues a person's track (TrajectoryMatcher, by place, time, box size and clothes)
    // and the matching of one frame's points to the next's (TrackMatching.MatchPoints).
    public class AnalysisTrackTests
    {
        private static readonly DateTime Start = new DateTime(2026, 1, 1, 12, 0, 0);

        private static MacroscopIndex Person(double[] top, double[] legs)
        {
            var person = new Gardalor.Analysis.ObjectIndexing.HumanIndex();
            person.Parts.Add(new ClusterStatistics(0.5, 0.3, top[0], top[1], top[2], 0.6, 2));
            person.Parts.Add(new ClusterStatistics(0.5, 0.8, legs[0], legs[1], legs[2], 0.4, 3));
            return new MacroscopIndex(true) { Pattern = person };
        }

        private static MacroscopIndex RedAndBlue()
        {
            return Person(new double[] { 200, 30, 30 }, new double[] { 20, 30, 180 });
        }

        private static MacroscopIndex GreenAndGrey()
        {
            return Person(new double[] { 30, 200, 30 }, new double[] { 128, 128, 128 });
        }

        private static List<HistoryFrame> SeenOnce()
        {
            return new List<HistoryFrame> { new HistoryFrame(new RectangleF(0.30f, 0.40f, 0.10f, 0.30f), Start, RedAndBlue()) };
        }

        // The tracker's trajectory check: the person in the red top and blue trousers, seen again 200 ms later a little
        // to the right, continues the track, and the likeness of the clothes is handed back.
        [Fact]
        public void SameDressedPersonAFewStepsOnContinuesTheTrack()
        {
            double similarity;
            bool matched = TrajectoryMatcher.MatchesTrajectory(
                new HistoryFrame(new RectangleF(0.34f, 0.41f, 0.10f, 0.30f), Start.AddMilliseconds(200), RedAndBlue()),
                SeenOnce(), true, out similarity);

            Assert.True(matched);
            Assert.True(similarity > 0.99);
        }

        // The same person walking on at a steady pace, seen three times 200 ms apart and again 200 ms later where the
        // track leads, continues the track.
        [Fact]
        public void SameDressedPersonWalkingOnContinuesALongerTrack()
        {
            var seen = new List<HistoryFrame>();
            for (int i = 0; i < 3; i++)
                seen.Add(new HistoryFrame(new RectangleF(0.30f + i * 0.02f, 0.40f, 0.10f, 0.30f), Start.AddMilliseconds(i * 200), RedAndBlue()));

            double similarity;
            Assert.True(TrajectoryMatcher.MatchesTrajectory(
                new HistoryFrame(new RectangleF(0.36f, 0.40f, 0.10f, 0.30f), Start.AddMilliseconds(600), RedAndBlue()),
                seen, true, out similarity));
        }

        // Another person in other clothes at the same place whose box is twice as large is no continuation: the clothes
        // do not decide, so the box size does.
        [Fact]
        public void OtherDressedPersonWithADoubledBoxIsNoContinuation()
        {
            double similarity;
            bool matched = TrajectoryMatcher.MatchesTrajectory(
                new HistoryFrame(new RectangleF(0.30f, 0.40f, 0.20f, 0.30f), Start.AddMilliseconds(200), GreenAndGrey()),
                SeenOnce(), true, out similarity);

            Assert.False(matched);
            Assert.True(similarity < 0.5);
        }

        // A sighting more than ten seconds after the last one never continues a track, even at the same place.
        [Fact]
        public void SightingAfterTenSecondsStartsAnew()
        {
            double similarity;
            Assert.False(TrajectoryMatcher.MatchesTrajectory(
                new HistoryFrame(new RectangleF(0.30f, 0.40f, 0.10f, 0.30f), Start.AddSeconds(11), RedAndBlue()),
                SeenOnce(), true, out similarity));
        }

        // A track seen without clothes data gives no likeness to accept by: another person whose box is twice as large
        // at the same place is no continuation.
        [Fact]
        public void DoubledBoxIsNoContinuationOfTrackWithoutClothes()
        {
            var seen = new List<HistoryFrame> { new HistoryFrame(new RectangleF(0.30f, 0.40f, 0.10f, 0.30f), Start, new MacroscopIndex(true)) };
            double similarity;
            Assert.False(TrajectoryMatcher.MatchesTrajectory(
                new HistoryFrame(new RectangleF(0.30f, 0.40f, 0.20f, 0.30f), Start.AddMilliseconds(200), GreenAndGrey()),
                seen, true, out similarity));
        }

        // Sightings 200 ms apart after a ten second pause are split at the pause, also when the pause comes first.
        [Fact]
        public void SplitByTimeGapsSplitsAtALongFirstGap()
        {
            var items = new List<int> { 0, 1, 2, 3 };
            var times = new List<DateTime> { Start, Start.AddSeconds(10), Start.AddSeconds(10.2), Start.AddSeconds(10.4) };

            var groups = TrackMatching.SplitByTimeGaps(items, times, 0.5);

            Assert.Equal(2, groups.Count);
            Assert.Equal(new[] { 0 }, groups[0]);
            Assert.Equal(new[] { 1, 2, 3 }, groups[1]);
        }

        // Tracker: the points of one frame are matched to the moved points of the next (Kuhn-Munkres on distances).
        [Fact]
        public void MatchPointsFollowsEachPointToItsMovedPosition()
        {
            var before = new[] { new System.Windows.Point(0, 0), new System.Windows.Point(10, 0), new System.Windows.Point(0, 10) };
            var after = new[] { new System.Windows.Point(1, 11), new System.Windows.Point(0, 1), new System.Windows.Point(11, 0) };
            Assert.Equal(new[] { 1, 2, 0 }, TrackMatching.MatchPoints(before, after));
        }

        // More points before than after: the point that left the scene is matched to nothing (-1).
        [Fact]
        public void MatchPointsLeavesAVanishedPointUnmatched()
        {
            var before = new[] { new System.Windows.Point(0, 0), new System.Windows.Point(50, 50), new System.Windows.Point(100, 0) };
            var after = new[] { new System.Windows.Point(99, 1), new System.Windows.Point(1, 1) };
            Assert.Equal(new[] { 1, -1, 0 }, TrackMatching.MatchPoints(before, after));
        }
    }
}
