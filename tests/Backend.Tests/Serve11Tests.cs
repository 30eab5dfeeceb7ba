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
