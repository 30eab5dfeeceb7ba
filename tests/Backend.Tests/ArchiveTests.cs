using System;
using System.Collections.Generic;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.NewArchive;
using FirebirdSql.Data.FirebirdClient;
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
        public void ActivityToSyncIsFoundThenDroppedOnceSyncedAndKeptAcrossSaveAndLoad()
        {
            var tracker = new SyncIntervalTracker(2000);
            var finder = new SyncIntervalFinder();
            foreach (var s in new[] { 0, 1, 3 })
                tracker.RecordActivity(T(0, s)); // within 2 s of each other: one interval

            // With one interval, nothing is due until twice the margin has passed; then it runs up to a margin before now.
            Assert.False(finder.TryFindInterval(tracker.GetIntervals(), T(0, 1), 1000, out _));
            Assert.True(finder.TryFindInterval(tracker.GetIntervals(), T(0, 5), 1000, out var due));
            Assert.Equal(T(0), due.Start);
            Assert.Equal(T(0, 4), due.End);

            tracker.RecordActivity(T(0, 5));
            tracker.RecordActivity(T(0, 6));
            tracker.MergeInterval(due); // synced: what is left starts where the synced part ended

            var reloaded = new SyncIntervalTracker(2000);
            reloaded.LoadFromBytes(tracker.SaveToBytes());
            var left = Assert.Single(reloaded.GetIntervals());
            Assert.Equal(T(0, 4), left.Start);
            Assert.Equal(T(0, 6), left.End);
        }

        [Fact]
        public void ArchiveReadersWaitForAFreeSlotAndTimeOut()
        {
            var locker = new ULocker(new SemaphoreOptions { Enable = true, MaxReadCount = 1, TimeOutMs = 50 });

            using (locker.GetCursor())
                Assert.Throws<TimeoutException>(() => locker.GetCursor());
            using (locker.GetCursor(0)) { } // the slot is free again once the first reader is done
        }
            // Needs a Firebird 3 server on 127.0.0.1:3050 whose SYSDBA password is "masterkey" (or FIREBIRD_PASSWORD);
        // .ci/run installs firebird3.0-server and starts it.
        [Fact]
        public void TrackSearchProcedureFindsTheTrackElementsThatCrossTheLine()
        {
            var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "archive-fb-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dir);
            new System.IO.DirectoryInfo(dir).Attributes &= ~System.IO.FileAttributes.ReadOnly;
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                System.Diagnostics.Process.Start("chmod", "777 " + dir).WaitForExit(); // the server process writes the file
            var connection = new FbConnectionStringBuilder
            {
                DataSource = "127.0.0.1", Port = 3050, UserID = "SYSDBA",
                Password = Environment.GetEnvironmentVariable("FIREBIRD_PASSWORD") ?? "masterkey",
                Database = System.IO.Path.Combine(dir, "events.fdb"), Charset = "UTF8", Pooling = false,
            }.ToString();
            FbConnection.CreateDatabase(connection);
            try
            {
                using (var db = new FbConnection(connection))
                {
                    db.Open();
                    var source = Guid.NewGuid();
                    using (var cmd = db.CreateCommand())
                    {
                        cmd.CommandText = "CREATE TABLE trackelement (TIMESTMP BIGINT, SRCID CHAR(16) CHARACTER SET OCTETS, " +
                            "COMMENT BLOB SUB_TYPE TEXT, ALARM INTEGER, ID CHAR(16) CHARACTER SET OCTETS, FIRSTTIME BIGINT, " +
                            "x INTEGER, y INTEGER, w INTEGER, h INTEGER, xnext INTEGER, ynext INTEGER, wnext INTEGER, hnext INTEGER)";
                        cmd.ExecuteNonQuery();

                        var search = TrackSearchCommandBase.Create(false);
                        search.DeployProcedure(cmd, source, new CommandOptions());

                        var crossing = Guid.NewGuid();
                        // Moves right along y = 50 from x = 0 to x = 100: crosses the line x = 50.
                        Insert(cmd, source, crossing, 100, 0, 50, 100, 50);
                        // Stays left of the line; another source's element crosses it but is not asked for.
                        Insert(cmd, source, Guid.NewGuid(), 200, 0, 10, 20, 10);
                        Insert(cmd, Guid.NewGuid(), Guid.NewGuid(), 300, 0, 50, 100, 50);

                        Assert.Equal(new[] { crossing }, Find(cmd, search.ProcedureName, source, 0));
                        // Crossing the line (50,0)->(50,100) moving right gives Z < 0: direction -1 drops it, +1 keeps it.
                        Assert.Empty(Find(cmd, search.ProcedureName, source, -1));
                        Assert.Equal(new[] { crossing }, Find(cmd, search.ProcedureName, source, 1));
                    }
                }
            }
            finally
            {
                FbConnection.DropDatabase(connection);
                System.IO.Directory.Delete(dir, true);
            }
        }

        static void Insert(FbCommand cmd, Guid source, Guid track, long time, int x, int y, int xnext, int ynext)
        {
            cmd.Parameters.Clear();
            cmd.CommandText = "INSERT INTO trackelement VALUES (@t, @src, 'c', 0, @id, @t, @x, @y, 10, 10, @xn, @yn, 10, 10)";
            cmd.Parameters.AddWithValue("@t", time);
            cmd.Parameters.AddWithValue("@src", source);
            cmd.Parameters.AddWithValue("@id", track);
            cmd.Parameters.AddWithValue("@x", x);
            cmd.Parameters.AddWithValue("@y", y);
            cmd.Parameters.AddWithValue("@xn", xnext);
            cmd.Parameters.AddWithValue("@yn", ynext);
            cmd.ExecuteNonQuery();
        }

        static List<Guid> Find(FbCommand cmd, string procedure, Guid source, int direction)
        {
            cmd.Parameters.Clear();
            cmd.CommandText = "SELECT TRACKIDRES FROM " + procedure +
                "(50, 0, 50, 100, @dir, 0, 1000, @src, 10, -1000, 1000, -1000, 1000, 0, 1000, 0, 1000)";
            cmd.Parameters.AddWithValue("@dir", direction);
            cmd.Parameters.AddWithValue("@src", source);
            var found = new List<Guid>();
            using (var reader = cmd.ExecuteReader())
                while (reader.Read())
                    found.Add(reader.GetGuid(0)); // CHAR(16) OCTETS reads back as a Guid
            return found;
        }
    }
}
