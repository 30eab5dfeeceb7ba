using System;
using System.Collections.Generic;
using AutoVPRSPlugin;
using FirebirdSql.Data.FirebirdClient;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    public class Plates12Tests
    {
        // Needs the Firebird 3 server of .ci/run on 127.0.0.1:3050 (SYSDBA, "masterkey" or FIREBIRD_PASSWORD).
        // 091's unified search (AutoSearchLogic.GetArchiveFiltersOptions) keeps the chosen directions by leaving the others
        // out, a NOT LIKE on the plate event's direction field (16) each. Plates written to their table as the archive
        // writes an event type's rows are read back by those comparisons as FirebirdArchiveDbManager.FindSpecialEvents
        // puts them (field numbers moved past the table's 4 common columns): only the plate of the chosen direction.
        [Fact]
        public void UnifiedSearchDirectionFilterFindsOnlyTheChosenDirection()
        {
            var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "plates12-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dir);
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                System.Diagnostics.Process.Start("chmod", "777 " + dir).WaitForExit();
            var connection = new FbConnectionStringBuilder
            {
                DataSource = "127.0.0.1", Port = 3050, UserID = "SYSDBA",
                Password = Environment.GetEnvironmentVariable("FIREBIRD_PASSWORD") ?? "masterkey",
                Database = System.IO.Path.Combine(dir, "plates.fdb"),
                Charset = "UTF8", Pooling = false,
            }.ToString();
            FbConnection.CreateDatabase(connection);
            try
            {
                Guid channel = Guid.NewGuid();
                var time = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
                using (var db = new FbConnection(connection))
                {
                    db.Open();
                    Save(db, channel, "A111AA", time, 1);
                    Save(db, channel, "B222BB", time.AddSeconds(1), -1);
                    Save(db, channel, "C333CC", time.AddSeconds(2), 0);

                    // "In" chosen: "Out" (-1) and "Unknown" (0) left out, as the search's direction list gives them.
                    var query = new RawQueryOptions();
                    query.AddComparison(16 + 4, ArchiveDbDataComparisonTypes.NotLike, -1);
                    query.AddComparison(16 + 4, ArchiveDbDataComparisonTypes.NotLike, 0);
                    var description = EventCatalog.GetInstance().EventDescriptions[typeof(PlateRecognizedEvent).GUID];
                    FirebirdTable table = ArchiveTableCompiler.CompileSpecialLogTable(ArchiveDbConverter.CompileDefault(description), true);
                    var found = new List<string>();
                    using (var cmd = new FbCommand("", db))
                    using (FbDataReader reader = table.SelectRaw(cmd, query))
                        while (table.ReadRecord(reader))
                            found.Add(((PlateRecognizedEvent)ArchiveDbConverter.DecompileToEvent(description, ArchiveTableCompiler.ToArchiveData(table), true).RawEvent).PlateText);
                    Assert.Equal(new[] { "A111AA" }, found);
                }
            }
            finally
            {
                FbConnection.DropDatabase(connection);
                System.IO.Directory.Delete(dir, true);
            }
        }

        // TrySaveTable's steps: create the table on first use, prepare the insert once, write the row.
        static void Save(FbConnection db, Guid channel, string text, DateTime time, int direction)
        {
            var plate = new PlateRecognizedEvent(text, "ru", time, 0.1, 0.1, 0.3, 0.2, 0, 90, direction) { EventTime = time };
            FirebirdTable row = ArchiveTableCompiler.CompileSpecialLogTable(ArchiveDbConverter.TryConvertToArchiveDbData(
                CoreEvent.CreateChannelEvent(channel, plate, null, EventCategories.System)), true);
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
