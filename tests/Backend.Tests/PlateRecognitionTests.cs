using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using AutoVPRSPlugin;
using AutoVPRSPlugin.Core.Commands.Database;
using AutoVPRSPlugin.Database;
using CommonTools.RegistryKey;
using FaceRecognition;
using FaceRecognition.Commands;
using FaceRecognition.Common;
using FaceRecognition.Events;
using FirebirdSql.Data.FirebirdClient;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using Microsoft.Win32;
using PlateRecognition.Client.CarDatabase;
using PlateRecognition.Client.Common;
using PlateRecognition.Client.Configurator.Common;
using PlateRecognition.Client.Report;
using PlateRecognition.Client.Report.Export;
using PlateRecognition.Commands;
using PlateRecognition.Common;
using PlateRecognition.Common.Database;
using PlateRecognition.Common.Export;
using PlateRecognition.Common.Settings.LannoNia;
using PlateRecognition.Events;
using PlateRecognition.Report.Parking.Counting;
using PlateRecognition.Settings;
using Xunit;

namespace Backend.Tests
{
    // Plate recognition. The plug-in (005's RecognitionPlugin), loaded by the server's plug-in host, registers its
    // analyst once the engine is installed (its registry key and folders). The analyst, on 068's CarPlateAnalyst, keeps
    // the car catalogue in Firebird (.ci/run's server on 127.0.0.1:3050) through the clients' car commands; a plate the
    // engine (the Recar2 stand-in) reads on a frame is identified from the catalogue, and its group opens the barrier.
    // The file window's catalogue client (070 DbClient over DatabaseCommandProcessor) sends its database commands to a
    // plate channel, whose analyst carries them out as its car commands on the catalogue; its export writes the plates
    // found in the archive as CSV through 070's exporter. 091's client plug-in
    // (PlateRecognition.Client.PluginDefinition), loaded by the plug-in host from the library, registers its
    // visualizer, the car catalogue's menu item and the analyst clients of the two plate engines; the clients, created
    // by type name as the host creates them, hand the host copies of a channel's settings (the visualizer, catalogue
    // window and settings editors are WPF, followed through the code). 091's reports: the parking counting report reads
    // the zones' status events of the period from the archive (DbEventFinder, page by page, once per query option set)
    // and turns them into its rows (CountingReportDataGenerator: cars in and out per chart step, the cars in all
    // configured zones after each change; the report holds WPF views, so its internal data classes are reached as
    // BaseParkingCountingReport joins them); the car report's export (CarReportExport's button) writes the plate events
    // of the report's channels and period into the file the user chose; the unified search's direction filter. The
    // settings editor's database check (091's DataBaseSettingsVm, 070's CheckFirebirdConnection) sends
    // CheckRemoteDbConnCommand to the channel's analyst, which answers it by opening the catalogue on the edited server
    // as a dedicated setup opens it (068's CarCatalogStorage): true only when it opens. Also the client's visitor
    // report, counted by the face analyst.
    public class PlateRecognitionTests : IDisposable
    {
        private static readonly Guid AnalystId = new Guid("5E779E1C-6AC9-4561-A004-1F4B11760B31");

        readonly string _dir = Path.Combine(Path.GetTempPath(), "plates-" + Guid.NewGuid().ToString("N"));

        readonly string _key = RegistryPathHelper.AddKeyToRegistryId(@"Auto\", RegistryKeyLocation.Info, RegistryKeyLocationMode.Id);

        private sealed class AppInfo : IPluginAppInfo
        {
            public string AppPath { get; set; }
            public string CommonApplicationConfigPath { get; set; }
        }

        private sealed class ToolSet : IPluginAnalystToolSet, IPluginClientToolSet, IPluginsConfigReader
        {
            public readonly Guid ChannelId = Guid.NewGuid();
            public readonly PluginSettings Settings = new PluginSettings
            {
                channelSpecificSettings = new LannoNiaChannelSettings { PluginBarrierControlEnabled = true, PluginBarrierAutomaticControlEnabled = true, PluginBarrierManualControlEnabled = true },
                generalSettings = new LannoNiaGeneralSettings { CheckedCountries = new Dictionary<string, List<string>> { { "ru", new List<string> { "ru" } } } }
            };
            public VideoAnalyst Analyst;
            public IArchiveEventsReader ArchiveEventsReader { get { return new Archive(); } }
            public IPluginsConfigReader ConfigReader { get { return this; } }
            public IInteractionController InteractionController { get { throw new NotSupportedException(); } }
            public IImageResizer ImageResizer { get { return null; } }
            public Gardalor.RealTimeFrameProviding.IToStringConverter ToStringConverter { get { return null; } }
            public bool CanUseDatabase { get { return true; } }
            public bool CanUseReports { get { return true; } }
            public bool CanAccessEditingAnalystPluginsInClient { get { return true; } }
            // The client's command reaches the channel's analyst as the server hands it on.
            public Dictionary<Guid, object> SendChannelsCommand(Guid pluginId, List<Guid> channelIds, object command)
            {
                return channelIds.ToDictionary(id => id, id => pluginId == AnalystId && id == ChannelId ? Analyst.ProcessCommand(command) : null);
            }
            public void SetEventsHandler(Guid subscriberId, Guid channelId, Action<Guid, Gardalor.RealTimeFrameProviding.RawEvent, bool> handler) { }
            public SecChannel FindChannel(Guid channelId) { return new SecChannel { Id = channelId, Name = "gate" }; }
            public PluginSettings GetFullPluginSettingsForChannel(Guid pluginId, Guid channelId) { return Settings; }
            public object FindGeneralPluginSettings(Guid pluginId) { return null; }
            public bool ConfigExists { get { return true; } }
            public IEnumerable<SecChannel> GetChannels() { return new[] { new SecChannel { Id = ChannelId, Name = "gate", AnalyticModules = new List<Guid> { AnalystId } } }; }
            public ISecObjectDescription RootSecObjectDescription { get { return new ConfigRootDescription(GetChannels()); } }
            public IEnumerable<IPlanDescription> GetPlans() { throw new NotSupportedException(); }
            public Guid GetServerIdByChannel(Guid channelId) { return Guid.Empty; }
            public string GetServerName(Guid serverId) { return "Server 1"; }
            public Guid GetSystemIdByServer(Guid serverId) { return Guid.Empty; }
            public string GetSystemName(Guid systemId) { return "Office"; }
        }

        private sealed class Archive : IArchiveEventsReader
        {
            public List<RawChannelInfo> GetChannels(Guid? filteredPlugin) { return new List<RawChannelInfo>(); }
            public List<EventTypeInfo> GetEventTypes(bool? onlyUnifiedLogEvents, bool isOnlyWithGuiName) { return new List<EventTypeInfo>(); }
            public FindUnifiedLogEventsResult FindUnifiedLogEvents(UnifiedLogEventsSearchParams searchParams) { return new FindUnifiedLogEventsResult(); }
            public System.Threading.Tasks.Task<FindUnifiedLogEventsResult> FindUnifiedLogEventsAsync(UnifiedLogEventsSearchParams searchParams) { return System.Threading.Tasks.Task.FromResult(new FindUnifiedLogEventsResult()); }
            public FindSpecialEventsResult FindSpecialEvents(SpecialEventsSearchParams searchParams) { return new FindSpecialEventsResult(); }
            public bool FindVideoFrameNearest(Guid srcId, DateTime time, out int width, out int height, out int stride, out int format,
                out byte[] bytes, out DateTime? frameTime, FrameSearchDirection dir = FrameSearchDirection.Nearest)
            {
                width = height = stride = format = 0;
                bytes = null;
                frameTime = null;
                return false;
            }
        }

        public void Dispose()
        {
            try { RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).DeleteSubKeyTree(_key, false); } catch (Exception) { }
            try { Directory.Delete(_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            try { File.Delete(_file); } catch (IOException) { }
            PlateRecognitionCommon.HostToolSet = null;
            DatabaseCommandProcessor.HostToolSet = null;
        }

        [Fact]
        public void PlateSeenIsIdentifiedFromTheCatalogueAndOpensTheBarrier()
        {
            var tools = new ToolSet();
            var events = new List<object>();
            var analyst = StartAnalyst(tools, events);
            try
            {
                var staff = new CarGroup(Guid.NewGuid(), "Staff", unchecked((int)0xFF00FF00), false, true);
                Assert.False(((CarCommandResult)analyst.ProcessCommand(new AddGroupCommand(staff))).IsCommandFail);
                var car = new CarRecord { LicensePlateNumber = "A123BC77", CarOwnerSecondName = "Ivanov", Groups = { staff } };
                Assert.False(((CarCommandResult)analyst.ProcessCommand(new AddRecordCommand(car))).IsCommandFail);
                Assert.Contains(((GetRecordsComandResult)analyst.ProcessCommand(new GetRecordsComand())).Records, r => r.Id == car.Id);

                // The camera shows the plate (lower case, "#" for a doubtful sign, as the engine gives it) on a 200x100 frame.
                var channel = (Recar2.VideoChannel)typeof(PlateRecognitionAnalyst).GetField("_videoChannel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(analyst);
                channel.PlateInSight("a123bc77", new Rectangle(50, 25, 100, 50), Recar2.MovementDirection.Down);
                analyst.ProcessFrame(new ImageData(200, 100, new byte[200 * 100 * 3], DateTime.UtcNow, 24, 600), null, null);
                var plate = WaitFor<PlateRecognizedEvent>(events);
                Assert.Equal("A123BC77", plate.PlateText);
                Assert.True(plate.IsIdentified);
                Assert.Equal(car.Id, plate.CatalogId);
                Assert.Equal("Staff", plate.Groups);
                Assert.Equal("Ivanov", plate.LastName);
                Assert.True(WaitFor<CmdUpBarrierEvent>(events).IsGeneratedAutomatic);

                // The client closes the barrier by hand, then takes the car off the catalogue.
                analyst.ProcessCommand(new ManualCloseBarrierCommand());
                Assert.False(WaitFor<CmdDownBarrierEvent>(events).IsGeneratedAutomatic);
                Assert.False(((CarCommandResult)analyst.ProcessCommand(new RemoveRecordCommand(car))).IsCommandFail);
                Assert.DoesNotContain(((GetRecordsComandResult)analyst.ProcessCommand(new GetRecordsComand())).Records, r => r.Id == car.Id);
            }
            finally
            {
                analyst.Dispose();
            }
        }

        private VideoAnalyst StartAnalyst(ToolSet tools, List<object> events)
        {
            var host = PluginFactory.GetDeviceRegistry();
            var plugin = host.Plugins.OfType<RecognitionPlugin>().Single();
            Assert.Contains(typeof(PlateRecognizedEvent), host.ExternalEventTypes); // 070's common plug-in registers the events

            // The engine installed: its key gives its folder, which holds its modules (none needed by the stand-in).
            Directory.CreateDirectory(Path.Combine(_dir, "engine", "modules", "recar2"));
            Directory.CreateDirectory(Path.Combine(_dir, "app", "Databases"));
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start("chmod", "-R 777 " + _dir).WaitForExit(); // the Firebird server writes the catalogue there
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).CreateSubKey(_key))
                key.SetValue("Path", Path.Combine(_dir, "engine"));
            // What the host found when it loaded the plug-in (no engine yet) is kept for the process: found again.
            typeof(EngineLibraryPaths).GetField("_isModuleExist", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            plugin.Initialize(host);
            var analyst = host.CreateAnalyst(AnalystId);
            Assert.IsType<PlateRecognitionAnalyst>(analyst);
            PlateRecognitionCommon.AppInfo = new AppInfo { AppPath = Path.Combine(_dir, "app"), CommonApplicationConfigPath = _dir };

            analyst.GenerateEvent = (e, alarm) => { lock (events) events.Add(e); };
            analyst.Initialize(tools.ChannelId, tools, new PluginEnvironment { pluginSettings = tools.Settings });
            return tools.Analyst = analyst;
        }

        // 091's client: its catalogue provider finds the channel with the analyst, names the channel's database after the
        // system and server, and sends its commands to that channel's analyst.
        [Fact]
        public void ClientsCatalogueGoesToTheChannelsAnalyst()
        {
            var tools = new ToolSet();
            var analyst = StartAnalyst(tools, new List<object>());
            try
            {
                var type = typeof(PlateDatabaseDescription).Assembly.GetType("PlateRecognition.Client.Common.CarDatabaseRemoteProvider");
                var provider = Activator.CreateInstance(type, tools, AnalystId, Guid.Empty);
                Func<string, object, object> call = (name, arg) => type.GetMethod(name).Invoke(provider, arg == null ? new object[0] : new[] { arg });
                Assert.Equal("Office - Server 1", ((PlateDatabaseDescription)type.GetProperty("PlateDatabaseDescription").GetValue(provider)).DatabaseName);

                var guests = new CarGroup(Guid.NewGuid(), "Guests", unchecked((int)0xFF0000FF), false, false);
                ((System.Threading.Tasks.Task)call("AddGroupAsync", guests)).Wait();
                var car = new CarRecord { LicensePlateNumber = "B777OP99", Groups = { guests } };
                ((System.Threading.Tasks.Task)call("AddRecordAsync", car)).Wait();
                Assert.Contains(((System.Threading.Tasks.Task<List<CarGroup>>)call("GetGroupsAsync", null)).Result, g => g.Id == guests.Id);
                Assert.Contains(((System.Threading.Tasks.Task<List<CarRecord>>)call("GetRecordsAsync", null)).Result, r => r.Id == car.Id);
            }
            finally
            {
                analyst.Dispose();
            }
        }

        // The catalogue's server for 091's client cache: its answer to a read of the cars is the list as it stood when
        // asked, given once Hold is set.
        private sealed class SlowCatalogue : ICarDatabaseRemoteProvider
        {
            public readonly List<CarRecord> Records = new List<CarRecord>();
            public System.Threading.Tasks.TaskCompletionSource<bool> Hold;
            public PlateDatabaseDescription PlateDatabaseDescription { get { return null; } }
            public System.Threading.Tasks.Task<List<CarGroup>> GetGroupsAsync() { return System.Threading.Tasks.Task.FromResult(new List<CarGroup>()); }
            public System.Threading.Tasks.Task AddGroupAsync(CarGroup carGroup) { return System.Threading.Tasks.Task.FromResult(0); }
            public System.Threading.Tasks.Task RemoveGroupAsync(CarGroup carGroup) { return System.Threading.Tasks.Task.FromResult(0); }
            public System.Threading.Tasks.Task UpdateGroupAsync(CarGroup carGroup) { return System.Threading.Tasks.Task.FromResult(0); }
            public async System.Threading.Tasks.Task<List<CarRecord>> GetRecordsAsync()
            {
                var records = Records.ToList();
                if (Hold != null)
                    await Hold.Task;
                return records;
            }
            public System.Threading.Tasks.Task AddRecordAsync(CarRecord carRecord) { Records.Add(carRecord); return System.Threading.Tasks.Task.FromResult(0); }
            public System.Threading.Tasks.Task RemoveRecordAsync(CarRecord carRecord) { Records.Remove(carRecord); return System.Threading.Tasks.Task.FromResult(0); }
            public System.Threading.Tasks.Task UpdateRecordAsync(CarRecord carRecord) { return System.Threading.Tasks.Task.FromResult(0); }
        }

        // 091's client cache: a car added while the cache is being refreshed from the server stays in the cache; the
        // refresh's answer, older than the addition, does not replace it.
        [Fact]
        public void CarAddedWhileTheClientCacheRefreshesStaysInTheCache()
        {
            PlateRecognitionCommon.Logger = new Log();
            var server = new SlowCatalogue();
            var cache = new PlateDatabaseClientCache(new PlateDatabaseDescription(Guid.NewGuid(), Guid.Empty, "Office - Server 1"));
            Assert.True(cache.InitializeAsync(server).Wait(10000));

            server.Hold = new System.Threading.Tasks.TaskCompletionSource<bool>();
            var refresh = cache.UpdateCacheAsync();
            var car = new CarRecord { LicensePlateNumber = "A123BC77" };
            Assert.True(cache.AddRecordAsync(car).Wait(10000));
            server.Hold.SetResult(true);

            Assert.True(refresh.Wait(10000));
            Assert.Contains(cache.GetRecordsAsync().Result, r => r.Id == car.Id);
        }

        private static T WaitFor<T>(List<object> events)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 10000)
            {
                lock (events)
                {
                    var found = events.OfType<T>().ToList();
                    if (found.Count > 0)
                        return found[0];
                }
                Thread.Sleep(20);
            }
            throw new TimeoutException(typeof(T).Name);
        }

        private static List<AutoVPRSExportResult> Plates()
        {
            return new List<AutoVPRSExportResult>
            {
                new AutoVPRSExportResult { TimeUtc = new DateTime(2026, 1, 2, 3, 4, 5), PlateText = "A123BC", Groups = "Staff",
                    LastName = "Ivanov", FirstName = "Ivan", CarBrand = "Lada", Channels = "Gate", Direction = "In" },
                new AutoVPRSExportResult { TimeUtc = new DateTime(2026, 1, 2, 3, 5, 0), PlateText = "B456DE", Groups = "" },
            };
        }

        [Fact]
        public void ShortExportHoldsTimePlateAndGroupsOnly()
        {
            var csv = new AutoVPRSExportCsvAndXls<AutoVPRSExportResult>(Plates(), true).ExportCsv();
            var lines = csv.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            Assert.Equal(3, lines.Length);
            Assert.All(lines, line => Assert.Equal(3, line.Split(';').Length));
            Assert.Contains("A123BC", lines[1]);
            Assert.DoesNotContain("Ivanov", csv);
        }

        [Fact]
        public void LongExportAddsOwnerCarChannelAndDirection()
        {
            var csv = new AutoVPRSExportCsvAndXls<AutoVPRSExportResult>(Plates(), false).ExportCsv(false);
            var lines = csv.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            Assert.Equal(2, lines.Length);
            Assert.Equal(11, lines[0].Split(';').Length);
            foreach (var value in new[] { "A123BC", "Staff", "Ivanov", "Ivan", "Lada", "Gate", "In" })
                Assert.Contains(value, lines[0].Split(';').Select(v => v.Trim('"')));
        }

        // The autosave's hourly CSV: appending the plates writes them and reports success, so the cached rows are dropped
        // instead of being written again on every flush.
        [Fact]
        public void AppendedPlatesAreWrittenAndReportedAsSaved()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            try
            {
                Assert.True(new AutoVPRSExportCsvAndXls<AutoVPRSExportResult>(Plates(), true).ExportCsvToFile(path, true));

                var lines = File.ReadAllLines(path);
                Assert.Equal(2, lines.Length);
                Assert.Contains("A123BC", lines[0]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        // Needs the Firebird 3 server of .ci/run on 127.0.0.1:3050 (SYSDBA, "masterkey" or FIREBIRD_PASSWORD).
        // 091's unified search (AutoSearchLogic.GetArchiveFiltersOptions) keeps the chosen directions by leaving the others
        // out, a NOT LIKE on the plate event's direction field (16) each. Plates written to their table as the archive
        // writes an event type's rows are read back by those comparisons as FirebirdArchiveDbManager.FindSpecialEvents
        // puts them (field numbers moved past the table's 4 common columns): only the plate of the chosen direction.
        [Fact]
        public void UnifiedSearchDirectionFilterFindsOnlyTheChosenDirection()
        {
            var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "plate-recognition-" + Guid.NewGuid().ToString("N"));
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

        private sealed class ZoneArchive : IArchiveEventsReader
        {
            public readonly List<IArchiveEvent> Events = new List<IArchiveEvent>();
            public readonly List<SpecialEventsSearchParams> Asked = new List<SpecialEventsSearchParams>();
            public List<RawChannelInfo> GetChannels(Guid? filteredPlugin) { return new List<RawChannelInfo>(); }
            public List<EventTypeInfo> GetEventTypes(bool? onlyUnifiedLogEvents, bool isOnlyWithGuiName) { return new List<EventTypeInfo>(); }
            public FindUnifiedLogEventsResult FindUnifiedLogEvents(UnifiedLogEventsSearchParams searchParams) { return new FindUnifiedLogEventsResult(); }
            public System.Threading.Tasks.Task<FindUnifiedLogEventsResult> FindUnifiedLogEventsAsync(UnifiedLogEventsSearchParams searchParams) { return System.Threading.Tasks.Task.FromResult(new FindUnifiedLogEventsResult()); }
            public FindSpecialEventsResult FindSpecialEvents(SpecialEventsSearchParams searchParams)
            {
                Asked.Add(searchParams);
                return new FindSpecialEventsResult(null, Events.Skip(searchParams.Offset).Take(searchParams.Limit).ToArray());
            }
            public bool FindVideoFrameNearest(Guid srcId, DateTime time, out int width, out int height, out int stride, out int format,
                out byte[] bytes, out DateTime? frameTime, FrameSearchDirection dir = FrameSearchDirection.Nearest)
            {
                width = height = stride = format = 0;
                bytes = null;
                frameTime = null;
                return false;
            }
        }

        private sealed class Archived : IArchiveEvent
        {
            public Guid ChannelId { get; set; }
            public RawEvent RawEvent { get; set; }
            public EventCategories EventCategory { get { return EventCategories.None; } }
        }

        private static readonly Assembly Lib = typeof(ParkingZoneSettings).Assembly;

        private static Archived ZoneEvent(Guid zone, DateTime timeUtc, int direction, long count)
        {
            return new Archived
            {
                RawEvent = new ParkingZoneStatusUpdatedEvent { ZoneId = zone, EventTime = timeUtc, Direction = direction, CarCount = count, PlateText = "A123BC" }
            };
        }

        private static List<RawEvent> Find(ZoneArchive archive, int optionSets, DateTime from, DateTime to)
        {
            var finder = Lib.GetType("PlateRecognition.Client.Report.DbEventFinder");
            var options = Enumerable.Range(0, optionSets).Select(i => new RawQueryOptions()).ToList();
            return (List<RawEvent>)finder.GetMethod("GetAllEventsInTimePeriod").Invoke(null, new object[]
            {
                archive, SelectedItemsStrict<Guid>.CreateStrictSelective(new List<Guid> { Guid.NewGuid() }),
                typeof(ParkingZoneStatusUpdatedEvent).GUID, options, from, to
            });
        }

        private static ParkingCountingReportData Generate(Dictionary<Guid, ParkingZoneSettings> zones, List<RawEvent> events, ChartStep step)
        {
            var type = Lib.GetType("PlateRecognition.Client.Report.Parking.Counting.CountingReportDataGenerator");
            var generator = Activator.CreateInstance(type, zones, new Dictionary<string, CarRecord>());
            return (ParkingCountingReportData)type.GetMethod("ConvertRawEventsToParkingData").Invoke(generator, new object[] { events, step });
        }

        [Fact]
        public void CountingReportCountsCarsInAndOutPerStepFromTheArchivedZoneEvents()
        {
            var zoneA = new ParkingZoneSettings { ZoneId = Guid.NewGuid(), ZoneName = "A", MaxCount = 10 };
            var zoneB = new ParkingZoneSettings { ZoneId = Guid.NewGuid(), ZoneName = "B", MaxCount = 10 };
            var zones = new Dictionary<Guid, ParkingZoneSettings> { { zoneA.ZoneId, zoneA }, { zoneB.ZoneId, zoneB } };
            var hour = new DateTime(2026, 3, 2, 10, 0, 0, DateTimeKind.Utc);
            var archive = new ZoneArchive();
            archive.Events.Add(ZoneEvent(zoneA.ZoneId, hour.AddMinutes(5), 1, 1));
            archive.Events.Add(ZoneEvent(zoneB.ZoneId, hour.AddMinutes(10), 1, 1));
            archive.Events.Add(ZoneEvent(Guid.NewGuid(), hour.AddMinutes(12), 1, 7));
            archive.Events.Add(ZoneEvent(zoneA.ZoneId, hour.AddMinutes(70), -1, 0));
            archive.Events.Add(new Archived { RawEvent = new AutoVPRSPlugin.SignBarrierOpenedEvent { EventTime = hour } });

            var events = Find(archive, 1, hour, hour.AddHours(2));
            var data = Generate(zones, events, ChartStep.Hour);

            Assert.Equal(new[] { 1, 2, 1 }, data.CompactRecords.Select(r => r.CarCount).ToArray());
            Assert.Equal(2, data.GeneralRecords.Count);
            Assert.Equal(2, data.GeneralRecords[0].InCount);
            Assert.Equal(0, data.GeneralRecords[0].OutCount);
            Assert.Equal(1, data.GeneralRecords[1].OutCount);
            Assert.Equal(TimeSpan.FromHours(1), data.GeneralRecords[0].TimeTo - data.GeneralRecords[0].TimeFrom);
            Assert.True(data.GeneralRecords[0].TimeFrom <= hour.AddMinutes(5) && hour.AddMinutes(5) < data.GeneralRecords[0].TimeTo);
        }

        [Fact]
        public void ArchiveIsReadPageByPageForEachQueryOptionSet()
        {
            var zone = Guid.NewGuid();
            var start = new DateTime(2026, 3, 2, 10, 0, 0, DateTimeKind.Utc);
            var archive = new ZoneArchive();
            for (var i = 0; i < 1001; i++)
                archive.Events.Add(ZoneEvent(zone, start.AddSeconds(1001 - i), 1, i));

            var events = Find(archive, 2, start, start.AddHours(1));

            Assert.Equal(2002, events.Count);
            Assert.Equal(4, archive.Asked.Count);
            Assert.Equal(new[] { 0, 1000, 0, 1000 }, archive.Asked.Select(p => p.Offset).ToArray());
            Assert.True(events.Zip(events.Skip(1), (a, b) => a.EventTime <= b.EventTime).All(x => x));
        }

        [Fact]
        public void PlateClientPluginRegistersVisualizerMenuItemAndBothEnginesClients()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var engineIds = new[] { new Guid("B102C212-4E53-3BA0-83A3-E761274BCBA9"), new Guid("5E779E1C-6AC9-4561-A004-1F4B11760B31") };

            Assert.Equal(engineIds, registry.RTVisualizers.Single(p => p.Key.FullName == "PlateRecognition.Client.Visualizing.CarVisualizer").Value);
            Assert.Equal(engineIds, registry.MenuItems.Single(p => p.Key.FullName == "PlateRecognition.Client.CarDatabase.CarDatabaseToolPanelButton").Value);
            var clients = registry.AnalystClientTypes.Where(t => t.Namespace != null && t.Namespace.StartsWith("PlateRecognition.Client.Configurator")).ToList();
            Assert.Equal(engineIds.OrderBy(id => id), clients.Select(t => t.GUID).OrderBy(id => id));
        }

        internal static IVideoAnalystClient CreateClient(string typeName)
        {
            var type = typeof(LannoNiaChannelSettings).Assembly.GetType(typeName, true);
            return (IVideoAnalystClient)Activator.CreateInstance(type, true);
        }

        [Fact]
        public void LannoNiaClientHandsTheHostADeepCopyOfTheChannelsSettings()
        {
            var client = CreateClient("PlateRecognition.Client.Configurator.LannoNiaSettingsEditor.LannoNiaClient");
            var settings = new LannoNiaChannelSettings
            {
                MaxPlateWidth = 0.3,
                MinPlateWidth = 0.1,
                CheckedCountries = new Dictionary<string, List<string>> { { "ru", new List<string> { "ru" } } }
            };

            var copy = (LannoNiaChannelSettings)client.GetChannelSpecificSettingsCopy(settings);
            copy.CheckedCountries["ru"].Add("by");
            copy.MinPlateWidth = 0.2;

            Assert.NotSame(settings, copy);
            Assert.Equal(new[] { "ru" }, settings.CheckedCountries["ru"]);
            Assert.Equal(0.1, settings.MinPlateWidth);
            Assert.Equal(0.3, copy.MaxPlateWidth);
            Assert.Null(client.GetChannelSpecificSettingsCopy(null));
        }

        readonly string _file = Path.Combine(Path.GetTempPath(), "plate-recognition-" + Guid.NewGuid().ToString("N") + ".csv");

        private sealed class EmptyClientToolSet : IPluginClientToolSet, IPluginsConfigReader
        {
            public IArchiveEventsReader ArchiveEventsReader { get { return null; } }
            public IPluginsConfigReader ConfigReader { get { return this; } }
            public IInteractionController InteractionController { get { throw new NotSupportedException(); } }
            public IImageResizer ImageResizer { get { return null; } }
            public IToStringConverter ToStringConverter { get { return null; } }
            public bool CanUseDatabase { get { return true; } }
            public bool CanUseReports { get { return true; } }
            public bool CanAccessEditingAnalystPluginsInClient { get { return true; } }
            public Dictionary<Guid, object> SendChannelsCommand(Guid pluginId, List<Guid> channelIds, object command) { throw new NotSupportedException(); }
            public void SetEventsHandler(Guid subscriberId, Guid channelId, Action<Guid, RawEvent, bool> handler) { }
            public SecChannel FindChannel(Guid channelId) { return new SecChannel { Id = channelId, Name = "gate" }; }
            public PluginSettings GetFullPluginSettingsForChannel(Guid pluginId, Guid channelId) { return new PluginSettings(); }
            public object FindGeneralPluginSettings(Guid pluginId) { return null; }
            public bool ConfigExists { get { return true; } }
            public IEnumerable<SecChannel> GetChannels() { return new SecChannel[0]; }
            public ISecObjectDescription RootSecObjectDescription { get { return null; } }
            public IEnumerable<IPlanDescription> GetPlans() { throw new NotSupportedException(); }
            public Guid GetServerIdByChannel(Guid channelId) { return Guid.Empty; }
            public string GetServerName(Guid serverId) { return "Server 1"; }
            public Guid GetSystemIdByServer(Guid serverId) { return Guid.Empty; }
            public string GetSystemName(Guid systemId) { return "Office"; }
        }

        private sealed class Context : ICarContext
        {
            public IPluginClientToolSet PluginToolSet { get; } = new EmptyClientToolSet();
            public PlateDatabaseClientCache ClientCache { get; } = new PlateDatabaseClientCache(new PlateDatabaseDescription(Guid.NewGuid(), Guid.Empty, "Office - Server 1"));
            public ICarDatabasePresenter DatabasePresenter { get { return null; } }
        }

        private sealed class ArchivedEvent : IArchiveEvent
        {
            public Guid ChannelId { get; set; }
            public RawEvent RawEvent { get; set; }
            public EventCategories EventCategory => EventCategories.None;
        }

        // The archive as the server's reader answers a search: the channel's events of the period, in time order,
        // the offset skipped, at most the limit.
        private sealed class EventsArchive : IArchiveEventsReader
        {
            public readonly Guid Channel = Guid.NewGuid();
            public readonly List<IArchiveEvent> Events = new List<IArchiveEvent>();
            public List<RawChannelInfo> GetChannels(Guid? filteredPlugin) { return new List<RawChannelInfo> { new RawChannelInfo(Channel, "gate", "127.0.0.1") }; }
            public List<EventTypeInfo> GetEventTypes(bool? onlyUnifiedLogEvents, bool isOnlyWithGuiName) { return new List<EventTypeInfo>(); }
            public FindUnifiedLogEventsResult FindUnifiedLogEvents(UnifiedLogEventsSearchParams searchParams) { throw new NotSupportedException(); }
            public System.Threading.Tasks.Task<FindUnifiedLogEventsResult> FindUnifiedLogEventsAsync(UnifiedLogEventsSearchParams searchParams) { throw new NotSupportedException(); }
            public FindSpecialEventsResult FindSpecialEvents(SpecialEventsSearchParams p)
            {
                var found = Events.Where(e => p.SelectedChannels.Contains(e.ChannelId)
                        && (p.StartTime == null || e.RawEvent.EventTime >= p.StartTime) && (p.FinishTime == null || e.RawEvent.EventTime <= p.FinishTime))
                    .OrderBy(e => e.RawEvent.EventTime).Skip(p.Offset).Take(p.Limit).ToArray();
                return new FindSpecialEventsResult(null, found);
            }
            public bool FindVideoFrameNearest(Guid srcId, DateTime time, out int width, out int height, out int stride, out int format,
                out byte[] bytes, out DateTime? frameTime, FrameSearchDirection dir = FrameSearchDirection.Nearest)
            {
                width = height = stride = format = 0;
                bytes = null;
                frameTime = null;
                return false;
            }
        }

        // The report's state as VitCarReport/LannoNialCarReport build it (the reports' search form, the plate event
        // type), handed to the export after the save dialog chose a CSV file: the period's plates are written, the
        // plate outside the period is not.
        [Fact]
        public void ReportExportWritesThePeriodsPlatesToTheChosenFile()
        {
            var archive = new EventsArchive();
            var start = new DateTime(2026, 3, 1, 8, 0, 0, DateTimeKind.Utc);
            foreach (var (text, minutes) in new[] { ("B777OP99", 5), ("A123BC77", 0), ("E555EE55", 120) })
                archive.Events.Add(new ArchivedEvent
                {
                    ChannelId = archive.Channel,
                    RawEvent = new PlateRecognizedEvent(text, "ru", start.AddMinutes(minutes), 0.1, 0.1, 0.3, 0.2, 0, 90, 0)
                });
            var search = new UnifiedLogEventsSearchParams(
                SelectedItemsStrict<Guid>.CreateStrictSelective(new List<Guid> { archive.Channel }),
                SelectedItems<EventCategories>.CreateNothing(),
                SelectedItemsStrict<Guid>.CreateStrictSelective(new List<Guid> { CarReportArchiveProvider.EventId }),
                start, start.AddHours(1), SelectedItems<EventInitiatorTypes>.CreateNothing(), SelectedItems<Guid>.CreateNothing(), true);

            var export = new ReportExport(new Context(), archive);
            // What ShowFileSaveDialogSynchronously keeps of the user's choice (the first filter: CSV).
            typeof(ReportExport).GetField("_fullPathFileName", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(export, _file);
            typeof(ReportExport).GetField("_exportToCsv", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(export, true);
            Assert.True(export.ExportAsync(new CarReportSearchOptions(new List<RawQueryOptions> { new RawQueryOptions() }, search)).Wait(10000));

            var written = File.ReadAllText(_file);
            Assert.Contains("A123BC77", written);
            Assert.Contains("B777OP99", written);
            Assert.DoesNotContain("E555EE55", written);
            Assert.True(written.IndexOf("A123BC77", StringComparison.Ordinal) < written.IndexOf("B777OP99", StringComparison.Ordinal));
        }

    
        // The settings window's host: the request goes to the plug-in on the channel's server, whose answer comes back.
        private sealed class SettingsHost : ISettingsHost
        {
            public readonly List<object> Requests = new List<object>();
            public object Answer;
            public object CommonConfig { get { return null; } }
            public void SetFramesHandler(OnFrameReceivedHandler handler) { }
            public string ServerUrl { get { return "127.0.0.1"; } }
            public object GetAdditionalInfoFromServer() { return null; }
            public object GetAdditionalInfoFromServer(object request) { lock (Requests) Requests.Add(request); return Answer; }
            public ChannelSettingsInfo GetChannelSettingsInfo() { return null; }
        }

        private sealed class Log : IMcLogger
        {
            public readonly List<string> Lines = new List<string>();
            public string Name { get { return "AutoVPRS"; } }
            private void Add(string line) { lock (Lines) Lines.Add(line); }
            public void LogInfo(string info) { Add(info); }
            public void LogError(string info) { Add(info); }
            public void LogException(Exception e, string info) { Add(info + " " + e); }
            public void LogDebug(string info) { Add(info); }
            public void LogDebugException(Exception ex, string info) { Add(info + " " + ex); }
            public void LogInfoException(Exception ex, string info) { Add(info + " " + ex); }
        }

        private static string CheckConnection(DataBaseSettingsVm vm)
        {
            vm.CheckDbConnectionCommand.Execute(null);
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (vm.CheckDbResult == Localization.Strings.FaceRecognitionPlugin.SettingsWindow.CheckingInProgress && watch.ElapsedMilliseconds < 10000)
                System.Threading.Thread.Sleep(20);
            return vm.CheckDbResult;
        }

        // The database settings' check (091's configurator): the server is asked about the address being edited, not
        // the saved one, and the saved settings stay as they were; the server's true is shown as success, anything
        // else (no answer) as the server being unavailable.
        [Fact]
        public void DatabaseCheckAsksTheServerAboutTheEditedAddress()
        {
            // The client plug-in's log (its PluginDefinition sets it when the client loads it).
            var log = new Log();
            PlateRecognitionCommon.Logger = log;
            var saved = new GeneralSettings { IsDedicated = true, IpAddress = "127.0.0.1", Port = 3050 };
            var host = new SettingsHost { Answer = true };
            var vm = new DataBaseSettingsVm(Guid.NewGuid(), new EmptyClientToolSet(), saved, new ChannelSettings(), host);
            vm.Port = 3051;

            Assert.Equal(Localization.Strings.FaceRecognitionPlugin.SettingsWindow.Success, CheckConnection(vm));
            var request = Assert.IsType<CheckRemoteDbConnCommand>(Assert.Single(host.Requests));
            Assert.Equal(3051, request.GeneralSettings.Port);
            Assert.Equal("127.0.0.1", request.GeneralSettings.IpAddress);
            Assert.Equal(3050, saved.Port);

            host.Answer = null;
            Assert.Equal(Localization.Strings.FaceRecognitionPlugin.SettingsWindow.ServerIsNotAvailable, CheckConnection(vm));
            lock (log.Lines)
                Assert.Contains(log.Lines, l => l.Contains("127.0.0.1:3051"));
        }

        [Fact]
        public void AnalystAnswersTheDatabaseCheckForTheEditedServer()
        {
            var host = PluginFactory.GetDeviceRegistry();
            var plugin = host.Plugins.OfType<RecognitionPlugin>().Single();
            Directory.CreateDirectory(Path.Combine(_dir, "engine", "modules", "recar2"));
            Directory.CreateDirectory(Path.Combine(_dir, "app", "Databases"));
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).CreateSubKey(_key))
                key.SetValue("Path", Path.Combine(_dir, "engine"));
            typeof(EngineLibraryPaths).GetField("_isModuleExist", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            plugin.Initialize(host);
            var analyst = host.CreateAnalyst(AnalystId);
            PlateRecognitionCommon.AppInfo = new AppInfo { AppPath = Path.Combine(_dir, "app"), CommonApplicationConfigPath = _dir };

            // A port no server listens on: the check answers false (not null, as for a command it does not take).
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var settings = new GeneralSettings { IsDedicated = true, IpAddress = "127.0.0.1", Port = closedPort };
            var watch = Stopwatch.StartNew();
            Assert.Equal(false, analyst.ProcessCommand(new CheckRemoteDbConnCommand(settings)));
            Assert.True(watch.ElapsedMilliseconds < 30000);
            Assert.Null(analyst.ProcessCommand(settings));
        }

        // 091's parking zone row: over 85 % taken flags the zone, and the free places never go below zero.
        [Fact]
        public void ParkingZoneRowFlagsAFullZone()
        {
            var type = typeof(ParkingZoneSettings).Assembly.GetType("PlateRecognition.Client.Visualizing.Parking.ParkingZoneVm");
            var zone = new ParkingZoneSettings { ZoneId = Guid.NewGuid(), ZoneName = "gate", MaxCount = 20 };
            Func<long, object> row = count => Activator.CreateInstance(type, zone, count, true);
            Func<object, string, object> get = (vm, name) => type.GetProperty(name).GetValue(vm);
            Assert.Equal(false, get(row(17), "IsSpaceNotEnough"));
            Assert.Equal(true, get(row(18), "IsSpaceNotEnough"));
            Assert.Equal(2L, get(row(18), "FreePlaceCount"));
            Assert.Equal(0L, get(row(22), "FreePlaceCount"));
        }

        // The count dialog takes a whole number from 0 to the zone's places and a comment; a wrong entry keeps the last count.
        [Fact]
        public void ParkingCountDialogTakesOnlyACountWithinTheZone()
        {
            var type = typeof(ParkingZoneSettings).Assembly.GetType("PlateRecognition.Client.Visualizing.Parking.ParkingZoneCountChangeAcceptorVm");
            var vm = (GUISDK.GuiEngine.ViewModelWithOkCancelOptions)Activator.CreateInstance(type, "count", 5L, 50L);
            Action<string, object> set = (name, value) => type.GetProperty(name).SetValue(vm, value);
            set("NewAutoCountString", "50");
            Assert.False(vm.OkCommand.CanExecute(null));
            set("Comment", "recount");
            Assert.True(vm.OkCommand.CanExecute(null));
            set("NewAutoCountString", "51");
            Assert.False(vm.OkCommand.CanExecute(null));
            Assert.Equal(50L, type.GetProperty("NewAutoCount").GetValue(vm));
            set("NewAutoCountString", "-1");
            Assert.False(vm.OkCommand.CanExecute(null));
            set("NewAutoCountString", "0");
            vm.OkCommand.Execute(null);
            Assert.True(vm.IsOkPressed);
        }

        // A comment alone, with the count never entered, does not let the dialog set the zone's count to 0.
        [Fact]
        public void ParkingCountDialogNeedsACount()
        {
            var type = typeof(ParkingZoneSettings).Assembly.GetType("PlateRecognition.Client.Visualizing.Parking.ParkingZoneCountChangeAcceptorVm");
            var vm = (GUISDK.GuiEngine.ViewModelWithOkCancelOptions)Activator.CreateInstance(type, "count", 5L, 50L);
            type.GetProperty("Comment").SetValue(vm, "recount");
            Assert.False(vm.OkCommand.CanExecute(null));
        }

        static readonly Guid VitEngine = new Guid("B102C212-4E53-3BA0-83A3-E761274BCBA9");

        // The client's tool set with three channels carrying the Vit plate engine and one without: the channel a
        // catalogue command reaches answers it through the Vit engine (the other engine answers nothing).
        private sealed class VitChannelsToolSet : IPluginClientToolSet, IPluginsConfigReader
        {
            public readonly List<SecChannel> Channels = new List<SecChannel>();
            public readonly List<Tuple<Guid, List<Guid>, object>> Sent = new List<Tuple<Guid, List<Guid>, object>>();
            public Func<object, object> Answer;

            public IArchiveEventsReader ArchiveEventsReader { get { return null; } }
            public IPluginsConfigReader ConfigReader { get { return this; } }
            public IInteractionController InteractionController { get { throw new NotSupportedException(); } }
            public IImageResizer ImageResizer { get { return null; } }
            public IToStringConverter ToStringConverter { get { return null; } }
            public bool CanUseDatabase { get { return true; } }
            public bool CanUseReports { get { return true; } }
            public bool CanAccessEditingAnalystPluginsInClient { get { return true; } }
            public Dictionary<Guid, object> SendChannelsCommand(Guid pluginId, List<Guid> channelIds, object command)
            {
                Sent.Add(Tuple.Create(pluginId, new List<Guid>(channelIds), command));
                return channelIds.ToDictionary(id => id, id => pluginId == VitEngine ? Answer(command) : null);
            }
            public void SetEventsHandler(Guid subscriberId, Guid channelId, Action<Guid, RawEvent, bool> handler) { }
            public SecChannel FindChannel(Guid channelId) { return Channels.FirstOrDefault(c => c.Id == channelId); }
            public PluginSettings GetFullPluginSettingsForChannel(Guid pluginId, Guid channelId) { return new PluginSettings(); }
            public object FindGeneralPluginSettings(Guid pluginId) { return null; }
            public bool ConfigExists { get { return true; } }
            public IEnumerable<SecChannel> GetChannels() { return Channels; }
            public ISecObjectDescription RootSecObjectDescription { get { return null; } }
            public IEnumerable<IPlanDescription> GetPlans() { throw new NotSupportedException(); }
            public Guid GetServerIdByChannel(Guid channelId) { return Guid.Empty; }
            public string GetServerName(Guid serverId) { return "Server 1"; }
            public Guid GetSystemIdByServer(Guid serverId) { return Guid.Empty; }
            public string GetSystemName(Guid systemId) { return "Office"; }
        }

        private static VitChannelsToolSet Install()
        {
            var toolSet = new VitChannelsToolSet();
            for (int i = 0; i < 3; i++)
                toolSet.Channels.Add(new SecChannel { Id = Guid.NewGuid(), Name = "gate " + i, AnalyticModules = new List<Guid> { VitEngine } });
            toolSet.Channels.Add(new SecChannel { Id = Guid.NewGuid(), Name = "hall", AnalyticModules = new List<Guid>() });
            PlateRecognitionCommon.HostToolSet = toolSet;
            DatabaseCommandProcessor.HostToolSet = toolSet;
            return toolSet;
        }

        private static void Uninstall()
        {
            PlateRecognitionCommon.HostToolSet = null;
            DatabaseCommandProcessor.HostToolSet = null;
        }

        // The file window's catalogue client (070 DbClient over DatabaseCommandProcessor): the groups are read from one
        // plate channel; a car added there is followed by a reload of the cars' cache on the other two plate channels
        // (not on the channel without a plate engine), tagged with the command's id; a refused change asks no reload.
        [Fact]
        public void CatalogueCommandsReachOnePlateChannelAndChangesReloadTheOthers()
        {
            var toolSet = Install();
            try
            {
                var staff = new DBGroup { Id = Guid.NewGuid(), Name = "Staff" };
                toolSet.Answer = cmd => cmd is GetGroupsCmd ? new GetGroupsCmdResult(new List<DBGroup> { staff })
                    : cmd is GetCarsCmd ? new GetCarsCmdResult(new List<DbCar>(), false)
                    : (object)new CarsCmdResult(true, true);
                Assert.True(DbClient.GroupsReInitialize());
                Assert.Equal(new[] { "Staff" }, DbClient.GetGroups().Select(g => g.Name).ToArray());

                toolSet.Sent.Clear();
                var add = new AddCarsCmd(new List<DbCar> { new DbCar { Id = Guid.NewGuid(), SourcePlateString = "A123BC77" } });
                var result = DatabaseCommandProcessor.Process(add);
                Assert.True(result.IsOk);
                var target = toolSet.Sent.Single(s => s.Item1 == VitEngine && s.Item3 == add).Item2.Single();
                var reloads = toolSet.Sent.Where(s => s.Item3 is ReloadCarsCacheCmd).ToList();
                Assert.All(reloads, s => Assert.Equal(add.Id, ((ReloadCarsCacheCmd)s.Item3).Id));
                var reloaded = reloads.Where(s => s.Item1 == VitEngine).SelectMany(s => s.Item2).OrderBy(id => id).ToArray();
                Assert.Equal(toolSet.Channels.Take(3).Select(c => c.Id).Where(id => id != target).OrderBy(id => id).ToArray(), reloaded);

                toolSet.Sent.Clear();
                toolSet.Answer = cmd => new CarsCmdResult(false, false);
                Assert.False(DatabaseCommandProcessor.Process(new RemoveCarsCmd(new List<Guid> { Guid.NewGuid() })).IsOk);
                Assert.DoesNotContain(toolSet.Sent, s => s.Item3 is ReloadCarsCacheCmd);
            }
            finally
            {
                Uninstall();
            }
        }

        // With no channel carrying a plate engine the command goes nowhere and gets no answer.
        [Fact]
        public void WithoutPlateChannelsNoCommandIsSent()
        {
            var toolSet = Install();
            try
            {
                toolSet.Channels.RemoveRange(0, 3);
                toolSet.Answer = cmd => new GetGroupsCmdResult(new List<DBGroup>());
                Assert.Null(DatabaseCommandProcessor.Process(new GetGroupsCmd()));
                Assert.False(DbClient.GroupsReInitialize());
                Assert.Empty(toolSet.Sent);
            }
            finally
            {
                Uninstall();
            }
        }

        [Fact]
        public void FileWindowsCatalogueIsKeptByTheChannelsAnalyst()
        {
            var tools = new ToolSet();
            var analyst = StartAnalyst(tools, new List<object>());
            PlateRecognitionCommon.HostToolSet = tools;
            DatabaseCommandProcessor.HostToolSet = tools;
            try
            {
                var staff = new DBGroup { Id = Guid.NewGuid(), Name = "Staff", IsBarrierAccess = true };
                staff.SetColor(unchecked((int)0xFF00FF00));
                Assert.True(DatabaseCommandProcessor.Process(new AddGroupsCmd(new List<DBGroup> { staff })).IsOk);
                var car = new DbCar { Id = Guid.NewGuid(), SourcePlateString = "A123BC77", OwnerLastName = "Ivanov", GroupsIds = { staff.Id } };
                var added = (CarsCmdResult)DatabaseCommandProcessor.Process(new AddCarsCmd(new List<DbCar> { car }));
                Assert.True(added.IsOk && added.IsPatternBuilt);
                var other = new DbCar { Id = Guid.NewGuid(), SourcePlateString = "B777OP99" };
                DatabaseCommandProcessor.Process(new AddCarsCmd(new List<DbCar> { other }));

                Assert.True(DbClient.GroupsReInitialize());
                Assert.Equal("Staff", DbClient.GetGroup(staff.Id).Name);
                Assert.True(DbClient.GetGroup(staff.Id).IsBarrierAccess);
                Assert.True(DbClient.CarsReInitialize(null, 0, 0));
                var stored = DbClient.GetCar(car.Id);
                Assert.Equal("Ivanov", stored.OwnerLastName);
                Assert.Equal(new List<Guid> { staff.Id }, stored.GroupsIds);

                // A filtered page: only the matching car, one at a time.
                Assert.True(DbClient.CarsReInitialize(new DbFilter { PlateString = "a123" }, 0, 1));
                Assert.Equal(new[] { car.Id }, DbClient.GetCars().Select(c => c.Id).ToArray());
                Assert.False(DbClient.CarsMapCanBeExtended);

                Assert.True(DatabaseCommandProcessor.Process(new RemoveCarsCmd(new List<Guid> { car.Id, other.Id })).IsOk);
                Assert.True(DbClient.CarsReInitialize(null, 0, 0));
                Assert.Null(DbClient.GetCar(car.Id));
            }
            finally
            {
                analyst.Dispose();
            }
        }

        // A command the catalogue does not know is refused; a car command keeps its own path.
        [Fact]
        public void UnknownCatalogueCommandIsRefused()
        {
            var tools = new ToolSet();
            var analyst = StartAnalyst(tools, new List<object>());
            try
            {
                Assert.False(((DatabaseCommandResult)analyst.ProcessCommand(new UnknownCmd())).IsOk);
                Assert.IsType<GetRecordsComandResult>(analyst.ProcessCommand(new GetRecordsComand()));
            }
            finally
            {
                analyst.Dispose();
            }
        }

        // The client's visitor report (111 VisitorsReport) sends BuildVisitorReportCommand to the first selected
        // channel's face analyst (075 FaceAnalyst, loaded by the host); the analyst reads the channel's face events of
        // the period from the archive (its tool set's reader) and counts them an hour at a time, in all and once a
        // visitor.
        private sealed class FaceArchive : IArchiveEventsReader
        {
            public readonly List<IArchiveEvent> Events = new List<IArchiveEvent>();
            public readonly List<SpecialEventsSearchParams> Asked = new List<SpecialEventsSearchParams>();
            public List<RawChannelInfo> GetChannels(Guid? filteredPlugin) { return new List<RawChannelInfo>(); }
            public List<EventTypeInfo> GetEventTypes(bool? onlyUnifiedLogEvents, bool isOnlyWithGuiName) { return new List<EventTypeInfo>(); }
            public FindUnifiedLogEventsResult FindUnifiedLogEvents(UnifiedLogEventsSearchParams searchParams) { return new FindUnifiedLogEventsResult(); }
            public System.Threading.Tasks.Task<FindUnifiedLogEventsResult> FindUnifiedLogEventsAsync(UnifiedLogEventsSearchParams searchParams) { return System.Threading.Tasks.Task.FromResult(new FindUnifiedLogEventsResult()); }
            public FindSpecialEventsResult FindSpecialEvents(SpecialEventsSearchParams searchParams)
            {
                Asked.Add(searchParams);
                return new FindSpecialEventsResult(null, Events.Skip(searchParams.Offset).Take(searchParams.Limit).ToArray());
            }
            public bool FindVideoFrameNearest(Guid srcId, DateTime time, out int width, out int height, out int stride, out int format,
                out byte[] bytes, out DateTime? frameTime, FrameSearchDirection dir = FrameSearchDirection.Nearest)
            {
                width = height = stride = format = 0;
                bytes = null;
                frameTime = null;
                return false;
            }
        }

        private sealed class FaceTools : IPluginAnalystToolSet
        {
            public FaceArchive Archive = new FaceArchive();
            public IArchiveEventsReader ArchiveEventsReader { get { return Archive; } }
            public IPluginsConfigReader ConfigReader { get { return null; } }
            public IImageResizer ImageResizer { get { return null; } }
        }

        private sealed class ArchivedFace : IArchiveEvent
        {
            public Guid ChannelId { get; set; }
            public RawEvent RawEvent { get; set; }
            public EventCategories EventCategory { get { return EventCategories.None; } }
        }

        private static ArchivedFace Face(Guid channel, DateTime time, Guid person, Guid trajectory, int age, FaceGender gender, FaceEmotion emotion)
        {
            return new ArchivedFace
            {
                ChannelId = channel,
                RawEvent = new FaceDetectedNotifyEvent(time, person, "", person != Guid.Empty, "", "", "", "", "", new System.Windows.Rect(0, 0, 10, 10),
                    null, 0, age, gender, null, emotion, 1, trajectory, false, false)
            };
        }

        [Fact]
        public void VisitorReportIsCountedFromTheChannelsFaceEvents()
        {
            var host = PluginFactory.GetDeviceRegistry();
            var analyst = host.CreateAnalyst(new Guid("a202c213-5e53-4ba0-93a3-a761274bcba8"));
            var sdkPath = (string)typeof(FaceAnalyst).GetMethod("GetSdkPath", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(analyst, null);
            var serverDir = Path.Combine("/tmp", sdkPath);
            foreach (var dir in new[] { sdkPath, serverDir })
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(Path.Combine(sdkPath, "etc"));
            File.WriteAllText(Path.Combine(sdkPath, "etc", "frsdk.cfg"), "FRSDK.Substitutions.INSTALLDIR = MAINDIR\n");
            Directory.CreateDirectory(serverDir);
            var chmod = new ProcessStartInfo("sh", "-c \"chmod 777 $DIR\"") { UseShellExecute = false };
            chmod.EnvironmentVariables["DIR"] = serverDir; // the Firebird server writes there
            Process.Start(chmod).WaitForExit();
            var tools = new FaceTools();
            var channel = Guid.NewGuid();
            var start = new DateTime(2026, 3, 2, 9, 0, 0, DateTimeKind.Utc);
            Guid person = Guid.NewGuid(), trajectory = Guid.NewGuid();
            tools.Archive.Events.Add(Face(channel, start.AddMinutes(10), person, Guid.Empty, 25, FaceGender.Male, FaceEmotion.Happiness));
            tools.Archive.Events.Add(Face(channel, start.AddMinutes(20), person, Guid.Empty, 25, FaceGender.Male, FaceEmotion.Happiness));
            tools.Archive.Events.Add(Face(channel, start.AddMinutes(70), Guid.Empty, trajectory, 50, FaceGender.Female, FaceEmotion.Neutral));
            tools.Archive.Events.Add(Face(channel, start.AddMinutes(80), person, Guid.Empty, 25, FaceGender.Male, FaceEmotion.Sadness));
            try
            {
                analyst.Initialize(channel, tools, new PluginEnvironment
                {
                    pluginSettings = new PluginSettings { channelSpecificSettings = new FaceRecognition.Settings.ChannelSettings(), generalSettings = new FaceRecognition.Settings.GeneralSettings() }
                });
                var ages = new Dictionary<SelectedAgeRangeUpperValue, bool>
                {
                    { SelectedAgeRangeUpperValue.Young, true }, { SelectedAgeRangeUpperValue.Adult, true },
                    { SelectedAgeRangeUpperValue.MiddleAged, true }, { SelectedAgeRangeUpperValue.Senior, true }
                };
                var reportId = Guid.NewGuid();
                var all = SelectedEmotion.Positive | SelectedEmotion.Neutral | SelectedEmotion.Negative;
                var result = (BuildVisitorReportCommandResult)analyst.ProcessCommand(new BuildVisitorReportCommand(start, start.AddHours(2),
                    new List<Guid> { channel }, SelectedTimeStep.Hour, ages, SelectedGender.Both, all, new List<FaceGroup>(), reportId, false));

                Assert.False(result.IsCommandFail);
                Assert.Equal(reportId, result.ReporId);
                Assert.False(result.IsReportBuildingExecuting);
                Assert.Equal(new[] { 2, 2 }, result.VisitorsCounts);
                Assert.Equal(new[] { 1, 2 }, result.UniqueVisitorsCounts);
                Assert.Equal(3, result.GenderCounts[FaceGender.Male]);
                Assert.Equal(1, result.UniqueGenderCounts[FaceGender.Male]);
                Assert.Equal(1, result.UniqueAgeCounts[SelectedAgeRangeUpperValue.Senior]);
                Assert.Equal(2, result.EmotionCounts[SelectedEmotion.Positive]);
                Assert.Equal(1, result.UniqueEmotionCounts[SelectedEmotion.Positive]);
                var asked = tools.Archive.Asked.Single();
                Assert.Equal(typeof(FaceDetectedNotifyEvent).GUID, asked.SelectedEventTypeId);
                Assert.Equal(new[] { channel }, asked.SelectedChannels.Items);
                Assert.Equal(start, asked.StartTime);

                // No emotion chosen: the filter cannot be built, and the report is refused.
                var refused = (BuildVisitorReportCommandResult)analyst.ProcessCommand(new BuildVisitorReportCommand(start, start.AddHours(2),
                    new List<Guid> { channel }, SelectedTimeStep.Hour, ages, SelectedGender.Both, SelectedEmotion.Unknown, new List<FaceGroup>(), reportId, false));
                Assert.True(refused.IsCommandFail);
            }
            finally
            {
                analyst.Dispose();
                foreach (var dir in new[] { sdkPath, serverDir })
                    if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Serializable]
        private sealed class UnknownCmd : DatabaseCommand { }
    }
}
