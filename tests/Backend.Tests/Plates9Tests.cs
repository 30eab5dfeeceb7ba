using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AutoVPRSPlugin;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using PlateRecognition.Client.CarDatabase;
using PlateRecognition.Client.Common;
using PlateRecognition.Client.Configurator.Common;
using PlateRecognition.Commands;
using PlateRecognition.Client.Report;
using PlateRecognition.Client.Report.Export;
using PlateRecognition.Common;
using Xunit;

namespace Backend.Tests
{
    // Issue 43, 091's car report (session 9): the report's export (CarReportExport's button) writes the plate events of
    // the report's channels and period, read from the archive, into the file the user chose.
    public class Plates9Tests : IDisposable
    {
        readonly string _file = Path.Combine(Path.GetTempPath(), "plates9-" + Guid.NewGuid().ToString("N") + ".csv");

        private sealed class ToolSet : IPluginClientToolSet, IPluginsConfigReader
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
            public IPluginClientToolSet PluginToolSet { get; } = new ToolSet();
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

        public void Dispose()
        {
            try { File.Delete(_file); } catch (IOException) { }
        }

        // The report's state as VitCarReport/LannoNialCarReport build it (the reports' search form, the plate event
        // type), handed to the export after the save dialog chose a CSV file: the period's plates are written, the
        // plate outside the period is not.
        [Fact]
        public void ReportExportWritesThePeriodsPlatesToTheChosenFile()
        {
            var archive = new Archive();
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
            var vm = new DataBaseSettingsVm(Guid.NewGuid(), new ToolSet(), saved, new ChannelSettings(), host);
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
    }
}
