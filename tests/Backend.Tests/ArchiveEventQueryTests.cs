using System;
using Basic.Device.Analysts.AccessControl;
using FirebirdSql.Data.FirebirdClient;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    public class ArchiveEventQueryTests
    {
        // Needs the Firebird 3 server of .ci/run on 127.0.0.1:3050 (SYSDBA, "masterkey" or FIREBIRD_PASSWORD).
        // An event goes the way ArchiveQueryService.SaveEvent and FirebirdArchiveDbManager.TrySaveTable take it
        // (ArchiveDbConverter -> ArchiveTableCompiler -> the event type's table) and is found again the way
        // FirebirdArchiveDbManager.FindSpecialEvents reads it (the type's compiled table, by channel, decompiled).
        [Fact]
        public void EventWrittenToItsTableIsFoundAgainByChannel()
        {
            var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "archive-query-" + Guid.NewGuid().ToString("N"));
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
                Guid channel = Guid.NewGuid(), otherChannel = Guid.NewGuid();
                var time = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
                using (var db = new FbConnection(connection))
                {
                    db.Open();
                    Save(db, Event(otherChannel, time, "someone else"));
                    Save(db, Event(channel, time.AddSeconds(1), "Ivan Petrov"));

                    var description = EventCatalog.GetInstance().EventDescriptions[typeof(CameraBuiltInAccessControlEvent).GUID];
                    FirebirdTable table = ArchiveTableCompiler.CompileSpecialLogTable(ArchiveDbConverter.CompileDefault(description), true);
                    var query = new RawQueryOptions();
                    query.AddComparison(1, ArchiveDbDataComparisonTypes.EqualIn, channel);
                    using (var cmd = new FbCommand("", db))
                    using (FbDataReader reader = table.SelectRaw(cmd, query))
                    {
                        Assert.True(table.ReadRecord(reader));
                        CoreEvent found = ArchiveDbConverter.DecompileToEvent(description, ArchiveTableCompiler.ToArchiveData(table), true);
                        var raw = Assert.IsType<CameraBuiltInAccessControlEvent>(found.RawEvent);
                        Assert.Equal(channel, found.ChannelId);
                        Assert.Equal(time.AddSeconds(1), raw.EventTime);
                        Assert.Equal("Ivan Petrov", raw.PersonFullName);
                        Assert.Equal("card 7", raw.CardNumber);
                        Assert.Equal((int)AccessControlEventType.FaceAuthenticationPassed, raw.EventType);
                        Assert.False(table.ReadRecord(reader));
                    }
                }
            }
            finally
            {
                FbConnection.DropDatabase(connection);
                System.IO.Directory.Delete(dir, true);
            }
        }

        // The unified log's row of an event keeps the shared columns and names the event's type, and none of the
        // type's own fields (the unified table is one for all types).
        [Fact]
        public void UnifiedLogRowNamesTheEventTypeAndLeavesItsFieldsOut()
        {
            ArchiveDbData data = ArchiveDbConverter.TryConvertToArchiveDbData(Event(Guid.NewGuid(), DateTime.UtcNow, "Ivan Petrov"));
            FirebirdTable unified = ArchiveTableCompiler.CompileUnifiedLogTable(data);
            Assert.Equal(typeof(UnifiedLogEvent).GUID, unified.GetValType());
            Assert.Equal(8, unified.GetFieldCount());
            Assert.Equal(typeof(CameraBuiltInAccessControlEvent).GUID, unified.GetColumnValue(7));
            Assert.Equal(data.DataSource, unified.DataSource);
        }

        static CoreEvent Event(Guid channel, DateTime time, string person)
        {
            var raw = new CameraBuiltInAccessControlEvent(AccessControlEventType.FaceAuthenticationPassed, "42", person, "staff", "card 7",
                AccessControlCombinedAuthenticationMode.None, AccessControlCombinedAuthenticationFailureReason.None) { EventTime = time };
            return CoreEvent.CreateChannelEvent(channel, raw, null, EventCategories.System);
        }

        // TrySaveTable's steps: create the table on first use, prepare the insert once, write the row.
        static void Save(FbConnection db, CoreEvent coreEvent)
        {
            FirebirdTable row = ArchiveTableCompiler.CompileSpecialLogTable(ArchiveDbConverter.TryConvertToArchiveDbData(coreEvent), true);
            using (var cmd = new FbCommand("", db))
                if (!row.TableExists(cmd))
                    row.CreateTable(cmd);
            using (var tr = db.BeginTransaction())
            {
                using (var cmd = new FbCommand("", db, tr))
                {
                    row.InsertRow(cmd);
                    Assert.True(row.WriteRow(cmd));
                }
                tr.Commit();
            }
        }
    }
}
