using System;
using System.Collections.Generic;
using Gardalor.Archiving;
using Gardalor.Config;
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
            sealed class ServerRole : IReplicationServerInfo
        {
            public bool IsReplicationServer => true;
            public bool IsArchiveServer { get; set; }
        }

        [Fact]
        public void ExternalSyncRunsOnlyInsideTheScheduledWindowAndKeepsItsOwnCopy()
        {
            // One window for every enabled day: from midnight, 24 hours long, so it is open now whatever the time.
            var schedule = new ReplicationSheduler
            {
                IsActive = true,
                IsDay1 = true, IsDay2 = true, IsDay3 = true, IsDay4 = true, IsDay5 = true, IsDay6 = true, IsDay7 = true,
                StartTime = new DateTime(2000, 1, 1, 0, 0, 0),
                MaxDurationInHoursD = 24,
                MaxDaysBeforeReplicationD = 7,
                MinHoursAfterReplicationD = 2,
            };
            var replicationServer = new ServerRole();

            var synchronizer = new ReplicationSynchronizer(schedule, replicationServer);
            schedule.IsActive = false; // the synchronizer works on its own copy

            Assert.True(synchronizer.IsSyncDue);
            Assert.InRange((DateTime.UtcNow.AddDays(-7) - synchronizer.MinStartTime).TotalSeconds, -60, 60);
            Assert.InRange((DateTime.UtcNow.AddHours(-2) - synchronizer.MaxEndTime).TotalSeconds, -60, 60);

            Assert.False(new ReplicationSynchronizer(schedule, replicationServer).IsSyncDue); // schedule off
            schedule.IsActive = true;
            schedule.IsDay1 = schedule.IsDay2 = schedule.IsDay3 = schedule.IsDay4 = schedule.IsDay5 = schedule.IsDay6 = schedule.IsDay7 = false;
            Assert.False(new ReplicationSynchronizer(schedule, replicationServer).IsSyncDue); // no day enabled
            replicationServer.IsArchiveServer = true;
            Assert.True(new ReplicationSynchronizer(schedule, replicationServer).IsSyncDue); // an archive server always syncs
        }

        [Fact]
        public void ArchiveReadersWaitForAFreeSlotAndTimeOut()
        {
            var locker = new ULocker(new SemaphoreOptions { Enable = true, MaxReadCount = 1, TimeOutMs = 50 });

            using (locker.GetCursor())
                Assert.Throws<TimeoutException>(() => locker.GetCursor());
            using (locker.GetCursor(0)) { } // the slot is free again once the first reader is done
        }
    }
}
