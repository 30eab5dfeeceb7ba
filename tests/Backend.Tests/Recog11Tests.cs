using System;
using System.Collections.Generic;
using System.Linq;
using FaceRecognition;
using FaceRecognition.Common;
using FaceRecognition.Events;
using FirebirdSql.Data.FirebirdClient;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    public class Recog11Tests
    {
        // The face report's filters as FaceReportSettings builds them (QueryOptionsHelper: name, gender, age ranges,
        // emotions) become the WHERE clause of the face events' table on the Firebird 3 server of .ci/run
        // (127.0.0.1:3050, SYSDBA, "masterkey" or FIREBIRD_PASSWORD): rows written the way TrySaveTable writes them,
        // read the way FirebirdArchiveDbManager.FindSpecialEvents reads them (the caller's columns shifted past the 4
        // shared ones). Only identified women named "...ova...", 18 to 30 or over 45, not negative, are found.
        [Fact]
        public void FaceReportFiltersSelectTheMatchingFaceEvents()
        {
            var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "recog11-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dir);
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                System.Diagnostics.Process.Start("chmod", "777 " + dir).WaitForExit();
            var connection = new FbConnectionStringBuilder
            {
                DataSource = "127.0.0.1", Port = 3050, UserID = "SYSDBA",
                Password = Environment.GetEnvironmentVariable("FIREBIRD_PASSWORD") ?? "masterkey",
                Database = System.IO.Path.Combine(dir, "faces.fdb"),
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
                    Save(db, Face(channel, time, true, "Petrova", 25, FaceGender.Female, FaceEmotion.Happiness));
                    Save(db, Face(channel, time.AddSeconds(1), true, "Sidorova", 60, FaceGender.Female, FaceEmotion.Neutral));
                    Save(db, Face(channel, time.AddSeconds(2), true, "Annenkova", 35, FaceGender.Female, FaceEmotion.Neutral));
                    Save(db, Face(channel, time.AddSeconds(3), true, "Orlova", 25, FaceGender.Female, FaceEmotion.Sadness));
                    Save(db, Face(channel, time.AddSeconds(4), true, "Ivanova", 12, FaceGender.Male, FaceEmotion.Neutral));
                    Save(db, Face(channel, time.AddSeconds(5), false, "Lvova", 25, FaceGender.Female, FaceEmotion.Neutral));
                    Save(db, Face(channel, time.AddSeconds(6), true, "Ivanov", 25, FaceGender.Female, FaceEmotion.Neutral));

                    var query = QueryOptionsHelper.AddQueryOptionsName(new RawQueryOptions(), "ova", null, null);
                    query = QueryOptionsHelper.AddQueryOptionsFilter(query, SelectedGender.Female,
                        new Dictionary<SelectedAgeRangeUpperValue, bool>
                        {
                            { SelectedAgeRangeUpperValue.Young, false }, { SelectedAgeRangeUpperValue.Adult, true },
                            { SelectedAgeRangeUpperValue.MiddleAged, false }, { SelectedAgeRangeUpperValue.Senior, true },
                        },
                        SelectedEmotion.Positive | SelectedEmotion.Neutral);
                    foreach (var group in query.Comparisons)
                        foreach (var item in group)
                            item.ColIndex += 4;

                    var description = EventCatalog.GetInstance().EventDescriptions[typeof(FaceDetectedNotifyEvent).GUID];
                    FirebirdTable table = ArchiveTableCompiler.CompileSpecialLogTable(ArchiveDbConverter.CompileDefault(description), true);
                    var found = new List<string>();
                    using (var cmd = new FbCommand("", db))
                    using (FbDataReader reader = table.SelectRaw(cmd, query))
                        while (table.ReadRecord(reader))
                        {
                            var face = (FaceDetectedNotifyEvent)ArchiveDbConverter.DecompileToEvent(description, ArchiveTableCompiler.ToArchiveData(table), true).RawEvent;
                            found.Add(face.LastName);
                        }
                    Assert.Equal(new[] { "Petrova", "Sidorova" }, found.OrderBy(n => n).ToArray());
                }
            }
            finally
            {
                FbConnection.DropDatabase(connection);
                System.IO.Directory.Delete(dir, true);
            }
        }

        static CoreEvent Face(Guid channel, DateTime time, bool identified, string lastName, int age, FaceGender gender, FaceEmotion emotion)
        {
            var raw = new FaceDetectedNotifyEvent(time, Guid.NewGuid(), null, identified, lastName, "Anna", null, null, null,
                new System.Windows.Rect(0.1, 0.1, 0.2, 0.2), null, 0.9, age, gender, null, emotion, 0.8, Guid.NewGuid(), false, false);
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
