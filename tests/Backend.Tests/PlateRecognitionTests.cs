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
using Xunit;

namespace Backend.Tests
{
    // Issue 43: the plate recognition plug-in (005's RecognitionPlugin), loaded by the server's plug-in host, registers its
    // analyst once the engine is installed (its registry key and folders). The analyst, on 068's CarPlateAnalyst, keeps
    // the car catalogue in Firebird (.ci/run's server on 127.0.0.1:3050) through the clients' car commands; a plate the
    // engine (the Recar2 stand-in) reads on a frame is identified from the catalogue, and its group opens the barrier.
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
    }
}
