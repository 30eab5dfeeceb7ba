using System;
using System.Collections.Generic;
using Gardalor.Archiving;
using FirebirdSql.Data.FirebirdClient;
using Xunit;

namespace Backend.Tests
{
    public class ArchiveCleanupTests
    {
        // Needs the Firebird 3 server of .ci/run on 127.0.0.1:3050 (SYSDBA, "masterkey" or FIREBIRD_PASSWORD).
        [Fact]
        public void EventTableFindsEventsBySourceAndTimeAndDropsTheOldOnes()
        {
            var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "archive-events-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dir);
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                System.Diagnostics.Process.Start("chmod", "777 " + dir).WaitForExit(); // the server process writes the file
            var connection = new FbConnectionStringBuilder
            {
                DataSource = "127.0.0.1", Port = 3050, UserID = "SYSDBA",
                Password = Environment.GetEnvironmentVariable("FIREBIRD_PASSWORD") ?? "masterkey",
                Database = System.IO.Path.Combine(dir, "events.fdb"),
                Charset = "UTF8", Pooling = false,
            }.ToString();
            FbConnection.CreateDatabase(connection);
            try
            {
                using (var db = new FbConnection(connection))
                {
                    db.Open();
                    Guid a = Guid.NewGuid(), b = Guid.NewGuid();
                    var t0 = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
                    var table = new FirebirdTable(Guid.NewGuid(), a, "specialevents");
                    table.AddField(0, new ArchiveEventRecord { name = "TIMESTMP", type = ArchiveDbDataType.DateTime, indexed = true });
                    table.AddField(1, new ArchiveEventRecord { name = "SRCID", type = ArchiveDbDataType.Guid, indexed = true });
                    table.AddField(2, new ArchiveEventRecord { name = "COMMENT", type = ArchiveDbDataType.String });
                    using (var cmd = db.CreateCommand())
                    {
                        Assert.False(table.TableExists(cmd));
                        table.CreateTable(cmd);
                    }
                    using (var cmd = db.CreateCommand())
                    {
                        table.InsertRow(cmd);
                        foreach (var row in new[] { Tuple.Create(0, a, "old a"), Tuple.Create(10, b, "b"), Tuple.Create(20, a, "new a"), Tuple.Create(30, Guid.NewGuid(), "other") })
                        {
                            table.AddField(0, new ArchiveEventRecord { name = "TIMESTMP", type = ArchiveDbDataType.DateTime, indexed = true, value = t0.AddMinutes(row.Item1) });
                            table.AddField(1, new ArchiveEventRecord { name = "SRCID", type = ArchiveDbDataType.Guid, indexed = true, value = row.Item2 });
                            table.AddField(2, new ArchiveEventRecord { name = "COMMENT", type = ArchiveDbDataType.String, value = row.Item3 });
                            Assert.True(table.WriteRow(cmd));
                        }
                    }

                    // Sources a or b (one OR group), newest first.
                    var query = new RawQueryOptions();
                    query.AddComparison(new List<int> { 1, 1 },
                        new List<ArchiveDbDataComparisonTypes> { ArchiveDbDataComparisonTypes.EqualIn, ArchiveDbDataComparisonTypes.EqualIn },
                        new List<object> { a, b });
                    query.AddOrderBy(0, false);
                    Assert.Equal(new[] { "new a", "b", "old a" }, Comments(db, table, query));

                    // Events older than the kept depth go; the rest stay.
                    var old = new RawQueryOptions();
                    old.AddComparison(0, ArchiveDbDataComparisonTypes.LessOrEqual, t0.AddMinutes(10));
                    using (var cmd = db.CreateCommand())
                        Assert.Equal(2, table.DeleteRows(cmd, old));
                    var all = new RawQueryOptions();
                    all.AddOrderBy(0, true);
                    Assert.Equal(new[] { "new a", "other" }, Comments(db, table, all));
                }
            }
            finally
            {
                FbConnection.DropDatabase(connection);
                System.IO.Directory.Delete(dir, true);
            }
        }

        // ArchiveDispatcher and ArchiveQueryService merge the events of several drive parts with List.Sort():
        // the events must come out by time, system events filed under SystemEventId.
        [Fact]
        public void FoundEventsSortByTimeAndSystemEventsGoUnderTheSystemId()
        {
            var t0 = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            var later = new Basic.Device.Analysts.Tampering.CameraBuiltInTamperingEvent(Basic.Device.Analysts.Tampering.TamperingType.Tampering) { EventTime = t0.AddSeconds(5) };
            var earlier = new Basic.Device.Analysts.Tampering.CameraBuiltInTamperingEvent(Basic.Device.Analysts.Tampering.TamperingType.Tampering) { EventTime = t0 };
            var channel = Guid.NewGuid();
            var events = new List<Gardalor.RealTimeFrameProviding.IArchiveEventWithInitiator>
            {
                Gardalor.RealTimeFrameProviding.CoreEvent.CreateChannelEvent(channel, later, null, Gardalor.RealTimeFrameProviding.EventCategories.Error),
                Gardalor.RealTimeFrameProviding.CoreEvent.CreateSystemEvent(earlier, null, Gardalor.RealTimeFrameProviding.EventCategories.System),
            };
            events.Sort();
            Assert.Same(earlier, events[0].RawEvent);
            Assert.Equal(Gardalor.RealTimeFrameProviding.CoreEvent.SystemEventId, events[0].ChannelId);
            Assert.Equal(channel, events[1].ChannelId);
        }

        static List<string> Comments(FbConnection db, FirebirdTable table, RawQueryOptions query)
        {
            var result = new List<string>();
            using (var cmd = db.CreateCommand())
            using (var reader = table.SelectRaw(cmd, query))
                while (table.ReadRecord(reader))
                    result.Add((string)table.GetColumnValue(2));
            return result;
        }
    }
}
