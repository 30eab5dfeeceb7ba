using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using AutoVPRSPlugin;
using CommonTools.RegistryKey;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Archiving;
using Gardalor.Config;
using Microsoft.Win32;
using PlateRecognition.Client.Common;
using PlateRecognition.Commands;
using PlateRecognition.Common;
using PlateRecognition.Common.Settings.LannoNia;
using AutoVPRSPlugin.Core.Commands.Database;
using AutoVPRSPlugin.Database;
using PlateRecognition.Common.Database;
using FaceRecognition;
using FaceRecognition.Commands;
using FaceRecognition.Common;
using FaceRecognition.Events;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Part serve11 (issue 43): the file window's catalogue client (070 DbClient over DatabaseCommandProcessor) sends its
    // database commands to a plate channel; 068's CarPlateAnalyst (the plug-in's analyst, loaded by the host) carries
    // them out as its car commands on the Firebird catalogue (.ci/run's server on 127.0.0.1:3050).
    [Collection("Environment.ExitCode")]
    public class Serve11Tests : IDisposable
    {
        private static readonly Guid AnalystId = new Guid("5E779E1C-6AC9-4561-A004-1F4B11760B31");
        readonly string _dir = Path.Combine(Path.GetTempPath(), "serve11-" + Guid.NewGuid().ToString("N"));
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
            PlateRecognitionCommon.HostToolSet = null;
            DatabaseCommandProcessor.HostToolSet = null;
            try { RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).DeleteSubKeyTree(_key, false); } catch (Exception) { }
            try { Directory.Delete(_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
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

        // Part serve11 (issue 42): the client's visitor report (111 VisitorsReport) sends BuildVisitorReportCommand to the
        // first selected channel's face analyst (075 FaceAnalyst, loaded by the host); the analyst reads the channel's
        // face events of the period from the archive (its tool set's reader) and counts them an hour at a time, in all
        // and once a visitor.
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

    }
}
