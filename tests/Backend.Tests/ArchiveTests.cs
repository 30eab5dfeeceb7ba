using System;
using System.Collections.Generic;
using Gardalor.Archiving;
using Gardalor.NewArchive;
using Xunit;

namespace Backend.Tests
{
    public class ArchiveTests
    {
        static DateTime T(int minute, int second = 0) => new DateTime(2026, 12, 1, 10, minute, second, DateTimeKind.Utc);

        [Fact]
        public void RecordedFragmentsReadBackAsTheirUnionJoiningSmallGaps()
        {
            // [10:00,10:03] and [10:02,10:05] overlap; [10:05:02,10:06] starts 2 s after; [10:10,10:11] stands apart.
            var fragments = new List<RecordFragment>
            {
                new RecordFragment(T(2), T(5), FragmentTypes.Alarm),
                new RecordFragment(T(0), T(3), FragmentTypes.Alarm),
                new RecordFragment(T(10), T(11), FragmentTypes.Alarm),
                new RecordFragment(T(6), T(5, 2), FragmentTypes.Alarm), // written end first
            };

            var merged = FragmentMerger.MergeFragments(fragments, 2);

            Assert.Equal(2, merged.Count);
            Assert.Equal(T(0), merged[0].FromTimeUtc);
            Assert.Equal(T(6), merged[0].ToTimeUtc);
            Assert.Equal(T(10), merged[1].FromTimeUtc);
            Assert.Equal(T(11), merged[1].ToTimeUtc);
            Assert.All(merged, f => Assert.Equal(FragmentTypes.Alarm, f.FragmentType));
            Assert.Empty(FragmentMerger.MergeFragments(new List<RecordFragment>(), 2));
        }

        [Fact]
        public void IntervalsOfOneDayJoinAndTheNextDayStaysApart()
        {
            var channel = Guid.NewGuid();
            var intervals = new List<ArchiveDateTimeInterval>
            {
                new ArchiveDateTimeInterval(T(30), T(40), channel),
                new ArchiveDateTimeInterval(T(0), T(10), channel),
                new ArchiveDateTimeInterval(T(0).AddDays(1), T(5).AddDays(1), channel),
            };

            var merged = FragmentMerger.MergeSameDayIntervals(intervals);

            Assert.Equal(2, merged.Count);
            Assert.Equal(T(0), merged[0].StartArchiveDateTime);
            Assert.Equal(T(40), merged[0].EndArchiveDateTime);
            Assert.Equal(T(0).AddDays(1), merged[1].StartArchiveDateTime);
        }
    }
}
