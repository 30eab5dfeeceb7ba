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

        // Events buffered by the saver (DbSaverBase: queue -> per-table buffer -> TrySaveTable) reach the Firebird
        // event table when the saver stops, and read back in order.
        [Fact]
        public void SaverWritesBufferedEventsToTheEventTable()
        {
            var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "archive-saver-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dir);
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                System.Diagnostics.Process.Start("chmod", "777 " + dir).WaitForExit();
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
                Guid archive = Guid.NewGuid(), channel = Guid.NewGuid();
                var t0 = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
                var saver = new FirebirdSaver(connection);
                saver.Start();
                foreach (var i in new[] { 0, 1, 2 })
                    saver.EnqueueRecord(Row(archive, channel, t0.AddMinutes(i), "event " + i));
                Assert.True(saver.StopAndWait(10000));
                Assert.Equal(0, saver.PendingCount);

                using (var db = new FbConnection(connection))
                {
                    db.Open();
                    var all = new RawQueryOptions();
                    all.AddOrderBy(0, true);
                    Assert.Equal(new[] { "event 0", "event 1", "event 2" }, Comments(db, Row(archive, channel, t0, null), all));
                }
            }
            finally
            {
                FbConnection.DropDatabase(connection);
                System.IO.Directory.Delete(dir, true);
            }
        }

        static FirebirdTable Row(Guid archive, Guid channel, DateTime time, string comment)
        {
            var row = new FirebirdTable(archive, channel, "specialevents");
            row.AddField(0, new ArchiveEventRecord { name = "TIMESTMP", type = ArchiveDbDataType.DateTime, indexed = true, value = time });
            row.AddField(1, new ArchiveEventRecord { name = "SRCID", type = ArchiveDbDataType.Guid, indexed = true, value = channel });
            row.AddField(2, new ArchiveEventRecord { name = "COMMENT", type = ArchiveDbDataType.String, value = comment });
            return row;
        }

        // The program's Firebird saver (FirebirdArchiveDbManager) is not built yet: this one saves a buffer the same
        // way, creating the table on first use and writing the rows in one transaction.
        class FirebirdSaver : DbSaverBase
        {
            readonly string _connection;

            public FirebirdSaver(string connection) : base(null, "test") { _connection = connection; }

            protected override bool TrySaveTable(Guid archiveId, string tableName)
            {
                var buffer = TableBuffers[archiveId][tableName];
                buffer.LastResetTime = DateTime.UtcNow;
                using (var db = new FbConnection(_connection))
                {
                    db.Open();
                    var first = (FirebirdTable)buffer.Frames.Peek();
                    using (var cmd = db.CreateCommand())
                        if (!first.TableExists(cmd))
                            first.CreateTable(cmd);
                    using (var tx = db.BeginTransaction())
                    {
                        while (buffer.Count > 0)
                        {
                            var row = (FirebirdTable)buffer.Frames.Dequeue();
                            using (var cmd = new FbCommand(null, db, tx))
                            {
                                row.InsertRow(cmd);
                                if (!row.WriteRow(cmd))
                                    return false;
                            }
                        }
                        tx.Commit();
                    }
                }
                return true;
            }

            protected override void DeleteTable(string archiveName, Guid archiveId) { throw new NotSupportedException(); }
            public override int FindUnifiedLogEvents(Guid dbId, FindUnifiedLogEventsOptions options, out List<Gardalor.RealTimeFrameProviding.CoreEvent> events) { throw new NotSupportedException(); }
            public override int FindSpecialEvents(Guid dbId, FindSpecialEventsOptions options, out List<Gardalor.RealTimeFrameProviding.CoreEvent> events) { throw new NotSupportedException(); }
            public override int FindInteractiveLinks(Guid dbId, Gardalor.Archiving.InteractiveSearch.InteractiveSearchParams searchParams, out List<FramePartLink> links) { throw new NotSupportedException(); }
            public override int FindInteractiveLinksArray(Guid dbId, Gardalor.Archiving.InteractiveSearch.InteractiveSearchParams searchParams, out FramePartLink[] links) { throw new NotSupportedException(); }
            public override int FindFrameLink(Guid dbId, Guid sourceId, Guid fileId, DateTime timestamp, bool forward, bool strict, out FramePartLink link) { throw new NotSupportedException(); }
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
