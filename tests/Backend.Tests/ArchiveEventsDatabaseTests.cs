using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Alrelin.ZalraRo.Lib;
using Basic.Device.Analysts.AccessControl;
using FirebirdSql.Data.FirebirdClient;
using Gardalor;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.Archiving.InteractiveSearch;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // The archive's events database, on the Firebird 3 server of .ci/run on 127.0.0.1:3050 (SYSDBA, "masterkey" or
    // FIREBIRD_PASSWORD): as the server's archive keeps it (ArchiveManager2 over its drive collection; the query
    // service started by StartArchiveWriter); its event tables, savers (DbSaverBase), track search and nbackup restore;
    // and the events writer as the server starts its archive. The server's start calls only the archive's Init
    // (ServerHost's first run); an archive that uses its database then starts its events database and takes the running
    // server's system events into it, as the archive engine's constructor subscribes. The running server here is the
    // main server without a key (as ServerStartTests runs it): it registers itself and its system events channel.
    public class ArchiveEventsDatabaseTests : IDisposable
    {
        readonly string _dir = Path.Combine(Path.GetTempPath(), "archive-events-" + Guid.NewGuid().ToString("N"));

        sealed class ConfigReader : ICommonConfigReader
        {
            public CommonConfig GetCommonConfig() { return new CommonConfig(); }
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            try { Directory.Delete(_serverDir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        // A drive loaded from disk (ArchiveDriveLoader) is a video drive of the drive collection: the archive's start
        // gives it a database part, an event written to the archive (a tracked object's step) is saved into that part's
        // Firebird database, and the special-events search over the video drives' parts finds it again.
        [Fact]
        public void EventWrittenToTheArchiveIsFoundInItsVideoDrivesDatabase()
        {
            Guid channel = Guid.NewGuid(), driveId = Guid.NewGuid(), track = Guid.NewGuid();
            var baseDir = Path.Combine(_dir, "drive1");
            Directory.CreateDirectory(Path.Combine(baseDir, "db"));
            new ArchiveLogicDriveConfig(Path.Combine(baseDir, "ArchiveLogicDrive.xml"), driveId, ArchiveManager2.ServerSourceId, baseDir).Serialize();
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                System.Diagnostics.Process.Start("chmod", "-R 777 " + _dir).WaitForExit(); // the server process writes there
            var config = new ArchiveConfig(Path.Combine(_dir, "archive.xml"));
            config.FirebirdConfig.User = "SYSDBA";
            config.FirebirdConfig.Password = Environment.GetEnvironmentVariable("FIREBIRD_PASSWORD") ?? "masterkey";
            config.FirebirdConfig.Pooling = false;
            var archive = new ArchiveManager2(config, true, new ArchiveDrivesService(), new ArchiveEngineTests.NoDecoding(), new ConfigReader());
            archive.SetArchiveEnabled(ArchiveManager2.ServerSourceId, true);
            var drives = new List<ArchiveDriveSettings>
            {
                new ArchiveDriveSettings { DriveName = _dir, Path = "drive1", DriveStatus = ArchiveDriveStatus.Correct, DriveId = driveId, MinFreeSpace = 1000, MaxArchiveSize = 1000 },
            };
            ArchiveDriveLoader.LoadLogicDrivesFromDisks(archive, new ArchiveHoleSizeProvider(archive.CommonConfigReader, config), drives, drives, new List<Guid>(), new List<string>(), config, ArchiveManager2.ServerSourceId);

            Assert.True(archive.StartArchiveWriter());
            try
            {
                // A tracked object moving right along the frame's middle, from x 0.25 to 0.75 (tracker units 0..65000).
                var time = DateTime.UtcNow;
                var element = new TrackElementEvent
                {
                    ID = track, FirstTime = time.ToFileTimeUtc(), EventTime = time,
                    XLib = 16250, YLib = 32500, WLib = 6500, HLib = 6500,
                    XNextLib = 48750, YNextLib = 32500, WNextLib = 6500, HNextLib = 6500,
                };
                archive.QueryService.SaveEvent(time, ArchiveDbConverter.TryConvertToArchiveDbData(CoreEvent.CreateChannelEvent(channel, element, null, EventCategories.System)), ArchiveTypes.Video);
                var options = new FindSpecialEventsOptions(SelectedItemsStrict<Guid>.CreateStrictSelective(new List<Guid> { channel }),
                    typeof(TrackElementEvent).GUID, null, time.AddMinutes(-1), time.AddMinutes(1), true, 0, 10, null, ArchiveTypes.Video, null);
                // The save thread takes one record off its queue a pass: flush until the record is found (or 4 s passed).
                List<IArchiveEvent> events;
                var deadline = DateTime.UtcNow.AddSeconds(60);
                do
                    Assert.True(archive.QueryService.IsReady());
                while (archive.QueryService.FindSpecialEvents(options, out events) == 0 && DateTime.UtcNow < deadline);
                IArchiveEvent found = Assert.Single(events);
                Assert.Equal(channel, found.ChannelId);
                var foundElement = Assert.IsType<TrackElementEvent>(found.RawEvent);
                Assert.Equal(track, foundElement.ID);
                Assert.Equal(48750, foundElement.XNextLib);
            }
            finally
            {
                archive.QueryService.Stop();
                archive.QueryService.IsChannelActive(10000);
            }
        }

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

        // A saver made here that saves a buffer the way the program's Firebird saver (FirebirdArchiveDbManager) does,
        // creating the table on first use and writing the rows in one transaction.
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

        // Needs the Firebird 3 server of .ci/run on 127.0.0.1:3050 (SYSDBA, "masterkey" or FIREBIRD_PASSWORD).
        // Track elements are archived the way the tracker's events are (ArchiveQueryService.SaveEvent into the FDB0
        // manager's TRACKELEMENT table); the archive's track search (FindTrackedElements -> FirebirdArchiveDbManager's
        // FINDTRACKS search) finds the one whose step crosses the drawn line, with its box in parts of the frame.
        [Fact]
        public void TrackSearchFindsTheArchivedTrackElementThatCrossesTheLine()
        {
            var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "archive-db-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(dir, "db"));
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                System.Diagnostics.Process.Start("chmod", "-R 777 " + dir).WaitForExit(); // the server process writes there
            Guid drive = Guid.NewGuid(), channel = Guid.NewGuid(), crossing = Guid.NewGuid();
            var time = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
            var config = new ArchiveConfig();
            config.FirebirdConfig.User = "SYSDBA";
            config.FirebirdConfig.Password = Environment.GetEnvironmentVariable("FIREBIRD_PASSWORD") ?? "masterkey";
            config.FirebirdConfig.Pooling = false;
            var service = new ArchiveQueryService(new OneDriveArchive(drive, dir, time.AddHours(-1), time.AddHours(1)), config, null, false);
            service.StartRun();
            try
            {
                // Moves right along the frame's middle, from x 0.25 to 0.75 (tracker units 0..65000), a 0.1 x 0.1 box.
                Save(service, channel, crossing, time, 16250, 48750);
                // Stays in the frame's left quarter.
                Save(service, channel, Guid.NewGuid(), time.AddSeconds(1), 3000, 6000);
                // A flush saves the records the save thread has taken off its queue (one a pass): one flush a record,
                // and one more.
                for (int i = 0; i < 3; i++)
                    Assert.True(service.IsReady());

                var search = new InteractiveSearchParams
                {
                    fromTime = time.AddMinutes(-1), toTime = time.AddMinutes(1), objectsNum = 10, forward = true,
                    ChannelParams = new List<InteractiveSearchChannelParams>
                    {
                        new InteractiveSearchChannelParams { Channel = channel, FromTime = time.AddMinutes(-1), ToTime = time.AddMinutes(1) },
                    },
                    // The vertical line through the frame's middle.
                    TrackerSearchParams = new TrackerSearchParams { Left = 0.5, Top = 0, Right = 0.5, Bottom = 1, Mode = RequestMode.LineCrossBoth },
                };
                Assert.Equal(1, service.FindTrackedElements(Guid.Empty, new List<Guid> { channel }, search, ArchiveTypes.Archive, out List<FramePartLink> links));
                FramePartLink link = Assert.Single(links);
                Assert.Equal(crossing, link.id);
                Assert.Equal(channel, link.srcid);
                Assert.Equal(time, link.timestmp);
                Assert.Equal(0.2, link.position.X, 6); // centre 0.25, width 0.1
                Assert.Equal(0.45, link.position.Y, 6);
                Assert.Equal(0.1, link.position.Width, 6);

                // Moving right across a line drawn downwards is the tripwire's first direction only.
                search.TrackerSearchParams.Mode = RequestMode.LineCrossDir2;
                Assert.Equal(0, service.FindTrackedElements(Guid.Empty, new List<Guid> { channel }, search, ArchiveTypes.Archive, out links));
                search.TrackerSearchParams.Mode = RequestMode.LineCrossDir1;
                Assert.Equal(1, service.FindTrackedElements(Guid.Empty, new List<Guid> { channel }, search, ArchiveTypes.Archive, out links));
            }
            finally
            {
                service.IsChannelActive(10000);
                System.IO.Directory.Delete(dir, true);
            }
        }

        static void Save(ArchiveQueryService service, Guid channel, Guid track, DateTime time, int x, int xNext)
        {
            var element = new TrackElementEvent
            {
                ID = track, FirstTime = time.ToFileTimeUtc(), EventTime = time,
                XLib = (ushort)x, YLib = 32500, WLib = 6500, HLib = 6500,
                XNextLib = (ushort)xNext, YNextLib = 32500, WNextLib = 6500, HNextLib = 6500,
            };
            service.SaveEvent(time, ArchiveDbConverter.TryConvertToArchiveDbData(
                CoreEvent.CreateChannelEvent(channel, element, null, EventCategories.System)), ArchiveTypes.Archive);
        }

        // The archive's drives as the event databases see them: one drive, holding one part over the given hours.
        sealed class OneDriveArchive : IArchiveService
        {
            readonly Guid _drive;
            readonly string _directory;
            readonly DateTime _start, _finish;

            public OneDriveArchive(Guid drive, string directory, DateTime start, DateTime finish)
            {
                _drive = drive; _directory = directory; _start = start; _finish = finish;
            }

            public Guid CreateArchiveDrive(DateTime time, bool isNew, ArchiveTypes archiveType) { return _drive; }
            public ArchiveLogicDriveConfig GetDriveConfig(Guid driveId)
            {
                return driveId == _drive ? new ArchiveLogicDriveConfig { ArchiveBaseDirectory = _directory } : null;
            }
            public List<ArchiveLogicDrivePart> GetLogicDriveParts(ArchiveTypes archiveType)
            {
                return new List<ArchiveLogicDrivePart> { new ArchiveLogicDrivePart(_drive, _drive, _start, _finish) };
            }
            public DateTime? GetLastArchiveTime(Guid driveId) { return _start; }
            public bool IsReady() { return true; }
            public bool TryGetDriveSize(Guid driveId, out long size) { throw new NotSupportedException(); }
            public void DeleteOlderThan(double days) { throw new NotSupportedException(); }
            public void Refresh() { throw new NotSupportedException(); }
            public void SetArchiveStart(DateTime time) { throw new NotSupportedException(); }
            public bool TryGetArchiveStart(Guid driveId, out DateTime time) { throw new NotSupportedException(); }
            public List<ArchiveLogicDrivePart> GetLogicDriveParts() { throw new NotSupportedException(); }
        }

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
                    SaveToEventTable(db, Event(otherChannel, time, "someone else"));
                    SaveToEventTable(db, Event(channel, time.AddSeconds(1), "Ivan Petrov"));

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
        static void SaveToEventTable(FbConnection db, CoreEvent coreEvent)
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

        readonly string _serverDir = Path.Combine(Path.GetTempPath(), "archive-events-server-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void StartedArchiveSavesTheRunningServersSystemEventsAndShutdownStopsItsWriter()
        {
            Guid driveId = Guid.NewGuid(), track = Guid.NewGuid();
            var baseDir = Path.Combine(_serverDir, "drive1");
            Directory.CreateDirectory(Path.Combine(baseDir, "db"));
            new ArchiveLogicDriveConfig(Path.Combine(baseDir, "ArchiveLogicDrive.xml"), driveId, ArchiveManager2.ServerSourceId, baseDir).Serialize();
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                System.Diagnostics.Process.Start("chmod", "-R 777 " + _serverDir).WaitForExit(); // the Firebird server writes there
            var config = new ArchiveConfig(Path.Combine(_serverDir, "archive.xml"));
            config.FirebirdConfig.User = "SYSDBA";
            config.FirebirdConfig.Password = Environment.GetEnvironmentVariable("FIREBIRD_PASSWORD") ?? "masterkey";
            config.FirebirdConfig.Pooling = false;

            var run = CameraServiceFactory.RunService<SingleServerConfigModule>(new ServiceWrapper(new ServerHost(), new ServiceInstaller("GalsaVel")), new CommandLineOptions(new[] { "Server.exe" }, true));
            run.Start();
            try
            {
                var state = ServerRuns.WaitForStart(run);

                // As the server's archive start makes it (its settings name the drive, with the archive and its database on it): its ring archive enabled, the drives loaded from disk, Init.
                var archive = new ArchiveManager2(config, true, new ArchiveDrivesService(), new ArchiveEngineTests.NoDecoding(), new ConfigReader());
                archive.SetArchiveEnabled(ArchiveManager2.ServerSourceId, true);
                var drives = new List<ArchiveDriveSettings>
                {
                    new ArchiveDriveSettings { DriveName = _serverDir, Path = "drive1", DriveStatus = ArchiveDriveStatus.Correct, DriveId = driveId, MinFreeSpace = 1000, MaxArchiveSize = 1000, EnableArchiveOnDrive = true, EnableDatabaseOnDrive = true },
                };
                ServerContext.ServerSettings.archiveDrivesList.AddRange(drives);
                ArchiveDriveLoader.LoadLogicDrivesFromDisks(archive, new ArchiveHoleSizeProvider(archive.CommonConfigReader, config), drives, drives, new List<Guid>(), new List<string>(), config, ArchiveManager2.ServerSourceId);
                archive.Init();
                try
                {
                    Assert.NotNull(archive.QueryService);
                    var time = DateTime.UtcNow;
                    var element = new TrackElementEvent
                    {
                        ID = track, FirstTime = time.ToFileTimeUtc(), EventTime = time,
                        XLib = 16250, YLib = 32500, WLib = 6500, HLib = 6500,
                        XNextLib = 48750, YNextLib = 32500, WNextLib = 6500, HNextLib = 6500,
                    };
                    ServerContext.DistributeCoreEvent(CoreEvent.CreateSystemEvent(element, null, EventCategories.System));
                    var options = new FindSpecialEventsOptions(SelectedItemsStrict<Guid>.CreateStrictSelective(new List<Guid> { CoreEvent.SystemEventId }),
                        typeof(TrackElementEvent).GUID, null, time.AddMinutes(-1), time.AddMinutes(1), true, 0, 10, null, ArchiveTypes.Video, null);
                    List<IArchiveEvent> events;
                    var deadline = DateTime.UtcNow.AddSeconds(60);
                    do
                        Assert.True(archive.QueryService.IsReady());
                    while (archive.QueryService.FindSpecialEvents(options, out events) == 0 && DateTime.UtcNow < deadline);
                    IArchiveEvent found = Assert.Single(events);
                    Assert.Equal(track, Assert.IsType<TrackElementEvent>(found.RawEvent).ID);
                }
                finally
                {
                    archive.Shutdown();
                    foreach (var drive in drives)
                        ServerContext.ServerSettings.archiveDrivesList.Remove(drive);
                }
                Assert.Equal(ArchiveSystemState.Stop, archive.GetSystemState());
            }
            finally
            {
                run.Terminator.Terminate(0, "test");
                run.Stop();
            }
        }

        static readonly Assembly Backend = typeof(ArchiveConfig).Assembly;

        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static object New(string type, params object[] args)
        {
            return Activator.CreateInstance(Backend.GetType(type, true), Any, null, args, null);
        }

        // Needs the Firebird 3 server on 127.0.0.1:3050 (SYSDBA, "masterkey" or FIREBIRD_PASSWORD) and its nbackup tool
        // on PATH; .ci/run installs firebird3.0-server, which holds both.
        [Fact]
        public void DamagedEventDatabaseIsRestoredFromItsNbackupCopy()
        {
            var dir = Path.Combine(Path.GetTempPath(), "archive-restore-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // The server process writes there, and opens the files nbackup (run by this process) makes: they take the
                // server's group from the folder.
                System.Diagnostics.Process.Start("chgrp", "firebird " + dir).WaitForExit();
                System.Diagnostics.Process.Start("chmod", "2777 " + dir).WaitForExit();
            }
            var dbPath = Path.Combine(dir, "events.FDB0");
            var path = Environment.GetEnvironmentVariable("PATH");
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // The server's own account runs the tool, as on a server where both run as one service: the files it
                // makes must be writable by the server.
                var tools = Path.Combine(dir, "tools");
                Directory.CreateDirectory(tools);
                File.WriteAllText(Path.Combine(tools, "nbackup"), "#!/bin/sh\nexec runuser -u firebird -- /usr/bin/nbackup \"$@\"\n");
                System.Diagnostics.Process.Start("chmod", "755 " + tools + " " + Path.Combine(tools, "nbackup")).WaitForExit();
                Environment.SetEnvironmentVariable("PATH", tools + Path.PathSeparator + path);
            }
            var password = Environment.GetEnvironmentVariable("FIREBIRD_PASSWORD") ?? "masterkey";
            var connection = new FbConnectionStringBuilder
            {
                DataSource = "127.0.0.1", Port = 3050, UserID = "SYSDBA", Password = password,
                Database = dbPath, Charset = "UTF8", Pooling = false,
            }.ToString();
            FbConnection.CreateDatabase(connection);
            try
            {
                using (var db = new FbConnection(connection))
                {
                    db.Open();
                    using (var cmd = db.CreateCommand())
                    {
                        cmd.CommandText = "CREATE TABLE fragments (ID INTEGER)";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = "INSERT INTO fragments (ID) VALUES (@id)";
                        cmd.Parameters.AddWithValue("@id", 42);
                        cmd.ExecuteNonQuery();
                    }
                }

                var config = new ArchiveConfig();
                config.FirebirdConfig.User = "SYSDBA";
                config.FirebirdConfig.Password = password;
                config.FirebirdConfig.Pooling = false;
                var handler = New("FirebirdBackupHandler", null, config, new ArchiveDrivesService());
                var file = New("DatabaseFile", dbPath);

                // The backup routine's level-0 copy, then the file is damaged.
                handler.GetType().GetMethod("BackupFile").Invoke(handler, new[] { file, 60000 });
                Assert.True(File.Exists(dbPath + ".BKP0"));
                File.WriteAllBytes(dbPath, new byte[16384]);

                var task = New("DatabaseRestoreTask", file, handler);
                task.GetType().GetMethod("PerformBackup").Invoke(task, new object[] { 120000 });

                using (var db = new FbConnection(connection))
                {
                    db.Open();
                    using (var cmd = db.CreateCommand())
                    {
                        cmd.CommandText = "SELECT ID FROM fragments";
                        Assert.Equal(42, Convert.ToInt32(cmd.ExecuteScalar()));
                    }
                }
                Assert.False(File.Exists(dbPath + ".CRPT")); // the damaged copy goes once the restored file opens
                Assert.False(File.Exists(dbPath + ".RST"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                FbConnection.ClearAllPools();
                Directory.Delete(dir, true);
            }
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
