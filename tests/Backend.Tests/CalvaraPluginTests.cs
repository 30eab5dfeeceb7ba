using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AutoVPRSPlugin;
using CommonTools.RegistryKey;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.VideoAnalysts;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Microsoft.Win32;
using PlateRecognition.Common;
using PlateRecognition.Common.Settings.LannoNia;
using PlateRecognition.Common.Settings.Vit.Feature;
using PlateRecognition.Settings;
using PlateRecognition.Settings.Vit.Settings;
using Xunit;

namespace Backend.Tests
{
    // The Calvara plate recognition: 034's Calvara plug-in (AutoVprsPlugin), loaded by the server's plug-in host with
    // the engine and its SDK installed in a temp folder: its analyst (PlateAnalystPlugin on 068's CarPlateAnalyst)
    // answers the Vit client's settings window (091's VitSettingsWindow with VitSettingsVm, which the built VitClient
    // opens; WPF: followed through the code) with its settings, the countries the engine's licence allows, whether a
    // key is loaded and whether the SDK is installed; it takes the channel's frames with motion to its recognizer,
    // which loads its modules only for the features of a HASP key, so with no key (no licence manager here) it is not
    // opened and no plate is read. Also 091's Vit client, created by type name as the host creates it (its parking
    // zones as the host's general zones, copies of a channel's settings), and 070's export of the archived plates.
    public class CalvaraPluginTests : IDisposable
    {
        private static readonly Guid CalvaraAnalystId = new Guid("b102c212-4e53-3ba0-83a3-e761274bcba9");

        private const string SdkKey = @"SOFTWARE\Brirarel\BrirarelAuto\";

        readonly string _dir = Path.Combine(Path.GetTempPath(), "calvara-plugin-" + Guid.NewGuid().ToString("N"));

        readonly string _key = RegistryPathHelper.AddKeyToRegistryId(@"Auto\", RegistryKeyLocation.Info, RegistryKeyLocationMode.Id);

        private sealed class Log : IMcLogger
        {
            public string Name { get { return "AutoVPRS"; } }
            public void LogInfo(string info) { }
            public void LogError(string info) { }
            public void LogException(Exception e, string info) { }
            public void LogDebug(string info) { }
            public void LogDebugException(Exception ex, string info) { }
            public void LogInfoException(Exception ex, string info) { }
        }

        // The SDK's paths are read once (logged): read again with a logger, the one before kept.
        private static void ReadSdkPaths()
        {
            var logger = PlateRecognitionCommon.Logger;
            PlateRecognitionCommon.Logger = logger ?? new Log();
            try { typeof(SpecialPaths).TypeInitializer.Invoke(null, null); }
            finally { PlateRecognitionCommon.Logger = logger; }
        }

        public void Dispose()
        {
            var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            try { machine.DeleteSubKeyTree(_key, false); } catch (Exception) { }
            try { machine.DeleteSubKeyTree(SdkKey, false); } catch (Exception) { }
            ReadSdkPaths();
            typeof(EngineLibraryPaths).GetField("_isModuleExist", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            try { Directory.Delete(_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        [Fact]
        public void CalvaraAnalystTellsTheSettingsWindowNoKeyAndNoLicensedCountry()
        {
            var host = PluginFactory.GetDeviceRegistry();
            var plugin = host.Plugins.Single(p => p.GetType().Name == "AutoVprsPlugin");
            // The engine and the SDK installed, with one country's templates folder.
            Directory.CreateDirectory(Path.Combine(_dir, "engine", "modules"));
            var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            using (var key = machine.CreateSubKey(_key))
                key.SetValue("Path", Path.Combine(_dir, "engine"));
            using (var key = machine.CreateSubKey(SdkKey))
                key.SetValue("Path", Path.Combine(_dir, "sdk"));
            ReadSdkPaths();
            Directory.CreateDirectory(SpecialPaths.AaotbFolderPath);
            Directory.CreateDirectory(SpecialPaths.EoawtFolderPath);
            Directory.CreateDirectory(Path.Combine(SpecialPaths.TypesForDocsFolderPath, "(7) Russia"));
            Directory.CreateDirectory(Path.GetDirectoryName(SpecialPaths.SdkVersionFilePath));
            File.WriteAllText(SpecialPaths.SdkVersionFilePath, SpecialPaths.RequiredSdkVersion);
            typeof(EngineLibraryPaths).GetField("_isModuleExist", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            var logger = PlateRecognitionCommon.Logger;
            var appInfo = PlateRecognitionCommon.AppInfo;
            try
            {
                plugin.Initialize(host);
                var analyst = host.CreateAnalyst(CalvaraAnalystId);
                try
                {
                    var answer = Assert.IsType<SettingsTranslationOutput>(analyst.GetAdditionalInfo());
                    Assert.True(answer.IsInstalledSdk);
                    Assert.False(answer.IsLoadedKey);
                    Assert.Empty(answer.Settings.AllAllowedCountries ?? new List<VitCountry>());

                    // Another SDK version than the plug-in's: the window is told the SDK is not installed.
                    File.WriteAllText(SpecialPaths.SdkVersionFilePath, "0.0");
                    Assert.False(((SettingsTranslationOutput)analyst.GetAdditionalInfo()).IsInstalledSdk);
                }
                finally
                {
                    analyst.Dispose();
                }
            }
            finally
            {
                PlateRecognitionCommon.Logger = logger;
                PlateRecognitionCommon.AppInfo = appInfo;
            }
        }

        [Fact]
        public void VitClientGivesItsParkingZonesAsGeneralZones()
        {
            var type = typeof(ParkingZoneSettings).Assembly.GetType("PlateRecognition.Client.Configurator.VitSettingsEditor.VitClient", true);
            var client = (IGeneralZonesAnalyst)Activator.CreateInstance(type, true);
            var north = Guid.NewGuid();
            var south = Guid.NewGuid();
            var settings = new GeneralSettings
            {
                ParkingZones = new List<ParkingZoneSettings>
                {
                    new ParkingZoneSettings { ZoneId = north, ZoneName = "North", MaxCount = 40 },
                    new ParkingZoneSettings { ZoneId = south, ZoneName = "South", MaxCount = 10 }
                }
            };

            var zones = client.GetGeneralZones(settings);

            Assert.Equal(new[] { north, south }, zones.Select(z => z.Id));
            Assert.Equal(new[] { "North", "South" }, zones.Select(z => z.Name));
            Assert.Empty(client.GetGeneralZones(new GeneralSettings()));
            Assert.Empty(client.GetGeneralZones(null));
        }

        private sealed class AppInfo : IPluginAppInfo
        {
            public string AppPath { get; set; }
            public string CommonApplicationConfigPath { get; set; }
        }

        // A logger that keeps every line it is given.
        private sealed class RecordingLog : IMcLogger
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
            public bool Has(string text) { lock (Lines) return Lines.Any(l => l.Contains(text)); }
        }

        private sealed class ToolSet : IPluginAnalystToolSet, IPluginsConfigReader
        {
            public IArchiveEventsReader ArchiveEventsReader { get { return null; } }
            public IPluginsConfigReader ConfigReader { get { return this; } }
            public IImageResizer ImageResizer { get { return null; } }
            public Gardalor.RealTimeFrameProviding.IToStringConverter ToStringConverter { get { return null; } }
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

        [Fact]
        public void CalvaraAnalystTakesFramesButOpensNoRecognizerWithoutAKey()
        {
            var host = PluginFactory.GetDeviceRegistry();
            var plugin = host.Plugins.Single(p => p.GetType().Name == "AutoVprsPlugin");

            // The engine (its key names its folder, with its modules) and the SDK (its key names its folder: modules for
            // both key vendors, the version file) installed. The SDK's paths are read once: read again.
            Directory.CreateDirectory(Path.Combine(_dir, "engine", "modules"));
            Directory.CreateDirectory(Path.Combine(_dir, "app", "Databases"));
            var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            using (var key = machine.CreateSubKey(_key))
                key.SetValue("Path", Path.Combine(_dir, "engine"));
            using (var key = machine.CreateSubKey(SdkKey))
                key.SetValue("Path", Path.Combine(_dir, "sdk"));
            typeof(SpecialPaths).TypeInitializer.Invoke(null, null);
            Directory.CreateDirectory(SpecialPaths.AaotbFolderPath);
            Directory.CreateDirectory(SpecialPaths.EoawtFolderPath);
            Directory.CreateDirectory(Path.GetDirectoryName(SpecialPaths.SdkVersionFilePath));
            File.WriteAllText(SpecialPaths.SdkVersionFilePath, SpecialPaths.RequiredSdkVersion);
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                Process.Start("chmod", "-R 777 " + _dir).WaitForExit(); // the Firebird server writes the catalogue there
            typeof(EngineLibraryPaths).GetField("_isModuleExist", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

            plugin.Initialize(host);
            var analyst = host.CreateAnalyst(CalvaraAnalystId);
            Assert.Equal("PlateAnalystPlugin", analyst.GetType().Name);
            var log = new RecordingLog();
            PlateRecognitionCommon.Logger = log;
            PlateRecognitionCommon.AppInfo = new AppInfo { AppPath = Path.Combine(_dir, "app"), CommonApplicationConfigPath = _dir };
            var events = new List<object>();
            analyst.GenerateEvent = (e, alarm) => { lock (events) events.Add(e); };
            var settings = new PluginSettings { channelSpecificSettings = new ChannelSettings(), generalSettings = new GeneralSettings() };
            analyst.Initialize(Guid.NewGuid(), new ToolSet(), new PluginEnvironment { pluginSettings = settings });
            try
            {
                // Frames with motion, as the channel's analyser hands them on, until the recognizer is tried (its worker
                // waits 10 s before it starts).
                var motion = new MotionMap(new short[100, 200], new List<MotionObject>());
                var watch = Stopwatch.StartNew();
                while (!log.Has("Не удалось открыть распознаватель номеров.") && watch.ElapsedMilliseconds < 30000)
                {
                    analyst.ProcessFrame(new ImageData(200, 100, new byte[200 * 100], DateTime.UtcNow, 8, 200), motion, null);
                    Thread.Sleep(200);
                }
                Assert.True(log.Has("Не удалось открыть распознаватель номеров."));
                Assert.True(log.Has("Не удалось прочитать информацию о hasp-ключах."));
                lock (events)
                    Assert.Empty(events.OfType<PlateRecognizedEvent>());
            }
            finally
            {
                analyst.Dispose();
            }
        }

        private sealed class ArchivedEvent : IArchiveEvent
        {
            public Guid ChannelId { get; set; }
            public RawEvent RawEvent { get; set; }
            public EventCategories EventCategory => EventCategories.None;
        }

        // The archive as the server's reader answers a search: the channel's events from the start time on, in time
        // order, the offset skipped, at most the limit.
        private sealed class Archive : IArchiveEventsReader
        {
            public readonly Guid Channel = Guid.NewGuid();
            public readonly List<IArchiveEvent> Events = new List<IArchiveEvent>();
            public List<RawChannelInfo> GetChannels(Guid? filteredPlugin) { return new List<RawChannelInfo> { new RawChannelInfo(Channel, "gate", "127.0.0.1") }; }
            public List<EventTypeInfo> GetEventTypes(bool? onlyUnifiedLogEvents, bool isOnlyWithGuiName) { return new List<EventTypeInfo>(); }
            public FindUnifiedLogEventsResult FindUnifiedLogEvents(UnifiedLogEventsSearchParams searchParams) { throw new NotSupportedException(); }
            public System.Threading.Tasks.Task<FindUnifiedLogEventsResult> FindUnifiedLogEventsAsync(UnifiedLogEventsSearchParams searchParams) { throw new NotSupportedException(); }
            public FindSpecialEventsResult FindSpecialEvents(SpecialEventsSearchParams p)
            {
                var found = Events.Where(e => p.SelectedChannels.Contains(e.ChannelId) && (p.StartTime == null || e.RawEvent.EventTime >= p.StartTime))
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

        // 070's export of the plates in the archive (the client's export and report call it): every plate event of the
        // period, read page by page, once each, in time order, the catalogue's owner and groups filled in for a known car.
        [Fact]
        public void ExportReadsEachArchivedPlateOnceWithTheCataloguesOwner()
        {
            var archive = new Archive();
            var start = new DateTime(2026, 3, 1, 8, 0, 0, DateTimeKind.Utc);
            foreach (var (text, minutes) in new[] { ("B777OP99", 5), ("A123BC77", 0), ("C001AA50", 9) })
                archive.Events.Add(new ArchivedEvent
                {
                    ChannelId = archive.Channel,
                    RawEvent = new PlateRecognizedEvent(text, "ru", start.AddMinutes(minutes), 0.1, 0.1, 0.3, 0.2, 0, 90, 0)
                });
            var car = new CarRecord { LicensePlateNumber = "A123BC77", CarOwnerSecondName = "Ivanov" };
            car.Groups.Add(new CarGroup(Guid.NewGuid(), "Staff", 0));
            car.Groups.Add(new CarGroup(Guid.NewGuid(), "Guests", 0));

            var results = new List<AutoVPRSExportResult>();
            var finished = false;
            var helper = new PlateRecognition.Export.AutoVPRSExportHelper(new ToolSet(), archive, new List<CarRecord> { car },
                SelectedItemsStrict<Guid>.CreateStrictSelective(new List<Guid> { archive.Channel }), start, start.AddHours(1),
                new List<RawQueryOptions> { null }, results.Add, () => finished = true, CancellationToken.None);
            Assert.True(helper.ExportAsync().Wait(10000));

            Assert.True(finished);
            Assert.Equal(new[] { "A123BC77", "B777OP99", "C001AA50" }, results.Select(r => r.PlateText));
            Assert.Equal("Ivanov", results[0].LastName);
            Assert.Equal("Staff, Guests", results[0].Groups);
            Assert.Equal("gate", results[0].Channels);
            Assert.Null(results[1].LastName);
        }

        [Fact]
        public void VitClientHandsTheHostACopyOfTheChannelsSettings()
        {
            var client = PlateRecognitionTests.CreateClient("PlateRecognition.Client.Configurator.VitSettingsEditor.VitClient");
            var settings = new AutoVPRSPlugin.ChannelSettings { PlateProbabilityMin = 35 };

            var copy = (AutoVPRSPlugin.ChannelSettings)client.GetChannelSpecificSettingsCopy(settings);
            copy.PlateProbabilityMin = 50;

            Assert.Equal(35u, settings.PlateProbabilityMin);
        }
    }
}
