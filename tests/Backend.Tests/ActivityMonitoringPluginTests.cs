using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ActivityMonitoring.Common;
using ActivityMonitoring.Common.Report;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.ActivityMonitoring;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.ScheduledReports;
using Gardalor.ScheduledReports.ReportResults;
using OfficeOpenXml;
using ShelfFullness.Common;
using Xunit;
using Point = System.Windows.Point;

namespace Backend.Tests
{
    // Activity monitoring (077, 086, 099), its plug-ins loaded by the server's plug-in host (PluginFactory):
    // - 099's staff activity report (StaffActivityReport, WPF: its type is read, not made), registered by the plug-in; the
    //   report's builder (ActivityReportBuilder, internal: reached by its name in the library) folds each zone's archived
    //   activity events into periods, which the report charts and its Excel export sums;
    // - the scheduled report (ActivityMonitoringReportGenerator): the zones the report names, read from each channel's
    //   analyst settings, their report events read from the archive in pages, folded into active periods and written to
    //   the workbook's activity sheet;
    // - the analyst, run by a channel's analyser (wired as ServerHost.InitOneChannel wires one with the server's motion
    //   detector) on decoded pictures made here;
    // - 086's client plug-in: its analyst client's copy of a channel's settings.
    public class ActivityMonitoringPluginTests
    {
        private sealed class Archive : IArchiveEventsReader
        {
            public readonly List<IArchiveEvent> Events = new List<IArchiveEvent>();
            public List<RawChannelInfo> GetChannels(Guid? filteredPlugin) { throw new NotSupportedException(); }
            public List<EventTypeInfo> GetEventTypes(bool? onlyUnifiedLogEvents, bool isOnlyWithGuiName) { throw new NotSupportedException(); }
            public FindUnifiedLogEventsResult FindUnifiedLogEvents(UnifiedLogEventsSearchParams searchParams) { throw new NotSupportedException(); }
            public Task<FindUnifiedLogEventsResult> FindUnifiedLogEventsAsync(UnifiedLogEventsSearchParams searchParams) { throw new NotSupportedException(); }
            public bool FindVideoFrameNearest(Guid srcId, DateTime time, out int width, out int height, out int stride, out int format,
                out byte[] bytes, out DateTime? frameTime, FrameSearchDirection dir = FrameSearchDirection.Nearest) { throw new NotSupportedException(); }

            public FindSpecialEventsResult FindSpecialEvents(SpecialEventsSearchParams p)
            {
                var found = Events.Where(e => p.SelectedChannels.Contains(e.ChannelId) && e.RawEvent.GetType().GUID == p.SelectedEventTypeId
                    && e.RawEvent.EventTime >= p.StartTime && e.RawEvent.EventTime <= p.FinishTime).Take(p.Limit).ToArray();
                return new FindSpecialEventsResult(null, found);
            }
        }

        private sealed class ArchivedEvent : IArchiveEvent
        {
            public Guid ChannelId { get; set; }
            public RawEvent RawEvent { get; set; }
            public EventCategories EventCategory => EventCategories.None;
        }

        private sealed class Building : GUISDK.Reports.IReportBuildingContext
        {
            public void InvokeUiSync(Action action) { action(); }
            public void ThrowIfCancellationRequested() { }
        }

        [Fact]
        public void ActivityMonitoringPluginRegistersTheStaffActivityReportForItsAnalyst()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var analyst = new Guid("C1E048A3-362B-4902-B588-51EA50A4B497");

            Assert.True(registry.Analysts.ContainsKey(analyst));
            var report = Assert.Single(registry.ReportTypes, t => t.FullName == "ActivityMonitoring.GUI.Report.StaffActivityReport");
            var attached = report.GetCustomAttributes(typeof(Gardalor.GUI.Reports.ReportPluginAttribute), false)
                .Cast<Gardalor.GUI.Reports.ReportPluginAttribute>().Single();
            Assert.Equal(analyst, attached.PluginId);
        }

        [Fact]
        public void ReportBuilderSplitsAZonesActivityAtPausesOfTwoMinutes()
        {
            var channel = Guid.NewGuid();
            var zone = Guid.NewGuid();
            var start = new DateTime(2026, 12, 1, 9, 0, 0, DateTimeKind.Utc);
            var archive = new Archive();
            // Active 10:00 to 10:04, again at 10:10 after a pause of over two minutes, inactive at 10:11; another zone's event dropped.
            foreach (var at in new[] { 60, 61, 62, 63, 64, 70 })
                archive.Events.Add(new ArchivedEvent { ChannelId = channel, RawEvent = new ActivityMonitoringReportEvent(zone, Activity.Active) { EventTime = start.AddMinutes(at) } });
            archive.Events.Add(new ArchivedEvent { ChannelId = channel, RawEvent = new ActivityMonitoringReportEvent(zone, Activity.Inactive) { EventTime = start.AddMinutes(71) } });
            archive.Events.Add(new ArchivedEvent { ChannelId = channel, RawEvent = new ActivityMonitoringReportEvent(Guid.NewGuid(), Activity.Active) { EventTime = start.AddMinutes(65) } });

            var state = new ActivityReportState(start, start.AddHours(3),
                new List<ActivityZoneDescription> { new ActivityZoneDescription("Counter", channel, zone) });
            var builder = typeof(ActivityZoneDescription).Assembly.GetType("ActivityReportBuilder");
            var data = builder.GetMethod("BuildReportData").Invoke(null, new object[] { state, archive, new Building() });

            var active = (TimeSpan)data.GetType().GetMethod("GetActiveDuration").Invoke(data, new object[] { zone, start, start.AddHours(3) });
            Assert.Equal(TimeSpan.FromMinutes(5), active);
        }

        // The staff activity report's Excel export over a time the zone was never active: the title stays in the first
        // row and the totals go below the column captions.
        [Fact]
        public void ExcelExportOfAReportWithoutActivityPutsTheTotalsBelowTheCaptions()
        {
            var start = new DateTime(2026, 12, 1, 9, 0, 0, DateTimeKind.Utc);
            var state = new ActivityReportState(start, start.AddHours(3),
                new List<ActivityZoneDescription> { new ActivityZoneDescription("Counter", Guid.NewGuid(), Guid.NewGuid()) });
            var library = typeof(ActivityZoneDescription).Assembly;
            var data = library.GetType("ActivityReportBuilder").GetMethod("BuildReportData").Invoke(null, new object[] { state, new Archive(), new Building() });
            var writer = library.GetType("ExcelReportWriter");
            var file = Path.Combine(Path.GetTempPath(), "activity-report-" + Guid.NewGuid().ToString("N") + ".xlsx");
            try
            {
                writer.GetMethod("SaveToFile").Invoke(Activator.CreateInstance(writer, data), new object[] { file });
                using (var book = new ExcelPackage(new FileInfo(file)))
                {
                    var sheet = book.Workbook.Worksheets[1];
                    Assert.StartsWith(Localization.Strings.Plugins.ActivityMonitoring.XLSRepHead, (string)sheet.Cells[1, 1].Value);
                    Assert.Equal(Localization.Strings.Plugins.ActivityMonitoring.XLSRepActStart, sheet.Cells[3, 1].Value);
                    Assert.Equal(Localization.Strings.Plugins.ActivityMonitoring.XLSRepTotal, sheet.Cells[4, 1].Value);
                    Assert.Equal("00.00:00:00", sheet.Cells[5, 2].Value);
                }
            }
            finally
            {
                File.Delete(file);
            }
        }

        // 099's settings editor of the analyst with its only zone deleted: a zone added then takes the default inactive
        // time (a minute).
        [Fact]
        public void AZoneAddedAfterTheLastOneWasDeletedTakesTheDefaultInactiveTime()
        {
            var viewModel = new global::ActivityMonitoring.GUI.AnalystSettingsViewModel(ActivityMonitoringSettings.DefaultSettings(), Guid.NewGuid());
            viewModel.PropertyChanged += (sender, e) => { };
            viewModel.RemoveZone(viewModel.GetSettings().MonitoringZones.Single().Id);

            var added = new GUISDK.ZoneBase();
            viewModel.OnAddNewZoneAction(added);
            var zone = Assert.Single(viewModel.GetSettings().MonitoringZones);
            Assert.Equal(added.Id, zone.Id);
            Assert.Equal(TimeSpan.FromMinutes(1), zone.InactiveTime);
        }

        // The archive as Archive, which also lists the report's channel (Hall).
        private sealed class ArchiveWithChannel : IArchiveEventsReader
        {
            public readonly List<IArchiveEvent> Events = new List<IArchiveEvent>();
            public List<RawChannelInfo> GetChannels(Guid? filteredPlugin) { return new List<RawChannelInfo> { new RawChannelInfo(Channel, "Hall", "127.0.0.1") }; }
            public List<EventTypeInfo> GetEventTypes(bool? onlyUnifiedLogEvents, bool isOnlyWithGuiName) { throw new NotSupportedException(); }
            public FindUnifiedLogEventsResult FindUnifiedLogEvents(UnifiedLogEventsSearchParams searchParams) { throw new NotSupportedException(); }
            public Task<FindUnifiedLogEventsResult> FindUnifiedLogEventsAsync(UnifiedLogEventsSearchParams searchParams) { throw new NotSupportedException(); }
            public bool FindVideoFrameNearest(Guid srcId, DateTime time, out int width, out int height, out int stride, out int format,
                out byte[] bytes, out DateTime? frameTime, FrameSearchDirection dir = FrameSearchDirection.Nearest) { throw new NotSupportedException(); }

            // The report events of the asked type on the asked channels from the asked time on, a page at most.
            public FindSpecialEventsResult FindSpecialEvents(SpecialEventsSearchParams p)
            {
                var found = Events.Where(e => p.SelectedChannels.Contains(e.ChannelId) && e.RawEvent.GetType().GUID == p.SelectedEventTypeId
                    && e.RawEvent.EventTime >= p.StartTime && e.RawEvent.EventTime <= p.FinishTime).Take(p.Limit).ToArray();
                return new FindSpecialEventsResult(null, found);
            }
        }

        private sealed class Config : IPluginsConfigReader
        {
            public ActivityMonitoringSettings Settings;
            public SecChannel FindChannel(Guid channelId) { throw new NotSupportedException(); }
            public PluginSettings GetFullPluginSettingsForChannel(Guid pluginId, Guid channelId)
            {
                return new PluginSettings { channelSpecificSettings = channelId == Channel ? Settings : null };
            }
            public object FindGeneralPluginSettings(Guid pluginId) { return null; }
            public bool ConfigExists { get { return true; } }
            public IEnumerable<SecChannel> GetChannels() { throw new NotSupportedException(); }
            public ISecObjectDescription RootSecObjectDescription { get { return new ConfigRootDescription(GetChannels()); } }
            public Guid GetServerIdByChannel(Guid channelId) { throw new NotSupportedException(); }
            public string GetServerName(Guid serverId) { throw new NotSupportedException(); }
            public Guid GetSystemIdByServer(Guid serverId) { throw new NotSupportedException(); }
            public string GetSystemName(Guid systemId) { throw new NotSupportedException(); }
            public IEnumerable<IPlanDescription> GetPlans() { throw new NotSupportedException(); }
        }

        private static readonly Guid Channel = Guid.NewGuid();

        // A time cell of the workbook read back (stored as a date number).
        private static DateTime At(object cell)
        {
            return cell is DateTime time ? time : DateTime.FromOADate((double)cell);
        }

        [Fact]
        public void ReportHasTheZonesActivePeriodsFromItsArchivedEvents()
        {
            Assert.Contains(typeof(ActivityMonitoringActiveEvent), PluginFactory.GetDeviceRegistry().ExternalEventTypes);
            var settings = new ActivityMonitoringSettings(null);
            var zone = settings.MonitoringZones[0];
            var start = new DateTime(2026, 12, 1, 9, 0, 0, DateTimeKind.Utc);
            var archive = new ArchiveWithChannel();
            // Active each minute from 10:00 to 10:04, a pause of over two minutes, active again at 10:10, inactive 10:11.
            foreach (var at in new[] { 60, 61, 62, 63, 64, 70 })
                archive.Events.Add(new ArchivedEvent { ChannelId = Channel, RawEvent = new ActivityMonitoringReportEvent(zone.Id, Activity.Active) { EventTime = start.AddMinutes(at) } });
            archive.Events.Add(new ArchivedEvent { ChannelId = Channel, RawEvent = new ActivityMonitoringReportEvent(zone.Id, Activity.Inactive) { EventTime = start.AddMinutes(71) } });
            archive.Events.Add(new ArchivedEvent { ChannelId = Channel, RawEvent = new ActivityMonitoringReportEvent(Guid.NewGuid(), Activity.Active) { EventTime = start.AddMinutes(65) } });

            var reportSettings = new ActivityMonitoringScheduledReportSettings
            {
                ChannelIds = new List<Guid> { Channel }, ZoneIds = new List<Guid> { zone.Id },
                Period = new ReportPeriod(start.AddHours(3), TimeSpan.FromHours(3)), ScheduledReportType = ScheduledReportType.Xlsx,
            };
            var result = (XlsxReportResult)ActivityMonitoringReportGenerator.Instance
                .GenerateReportAsync(reportSettings, archive, new Config { Settings = settings }, CancellationToken.None).Result;

            using (var book = new ExcelPackage(new System.IO.MemoryStream(result.XlsxBytes.Single())))
            {
                var sheet = book.Workbook.Worksheets[1];
                Assert.Equal("Hall", sheet.Cells[3, 1].Value);
                Assert.Equal(zone.Name, sheet.Cells[3, 2].Value);
                Assert.Equal(start.AddMinutes(60).ToLocalTime(), At(sheet.Cells[3, 4].Value));
                Assert.Equal(start.AddMinutes(64).ToLocalTime(), At(sheet.Cells[3, 5].Value));
                Assert.Equal(start.AddMinutes(70).ToLocalTime(), At(sheet.Cells[4, 4].Value));
                Assert.Equal(start.AddMinutes(71).ToLocalTime(), At(sheet.Cells[4, 5].Value));
                Assert.Null(sheet.Cells[5, 1].Value);
            }
        }

        // The activity monitoring analyst (099, its server plug-in ActivityMonitoringServerPlugin) with its
        // default zone (the whole frame), which starts active: after the motion of a box (the zones are laid over the
        // motion map's size then), a still scene (no motion map) lets the zone's activity fade over its inactive time (a
        // minute) until the zone's inactivity alarm is raised.
        [Fact]
        public void StillSceneMakesTheActivityZoneInactive()
        {
            var analystId = new Guid("C1E048A3-362B-4902-B588-51EA50A4B497");
            var start = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);
            using (var channel = new SmokeFireDetectorPluginTests.AnalysedChannel(analystId))
            {
                channel.Frame(SmokeFireDetectorPluginTests.Scene(), start);
                channel.Frame(SmokeFireDetectorPluginTests.Scene(20, 16, 12, 12), start.AddSeconds(10));
                for (int i = 2; i <= 30; i++)
                    channel.Frame(SmokeFireDetectorPluginTests.Scene(), start.AddSeconds(10 * i));
                var inactive = channel.Next<ActivityMonitoring.Common.ActivityMonitoringInactiveEvent>();
                Assert.NotNull(inactive);
                Assert.Equal(analystId, Assert.IsType<ExternalEventInitiator>(inactive.EventInitiator).ExternalPluginId);
            }
        }

        // 086's client plug-in of the activity monitoring analyst, initialized by the server's plug-in host: its analyst
        // client (the settings editor's side) copies a channel's settings with new zone ids and names their zones.
        [Fact]
        public void ActivityMonitoringClientCopiesSettingsWithNewZoneIds()
        {
            var host = new ServerPluginHost(new McLogMgr(Path.Combine(Path.GetTempPath(), "activity-monitoring-plugin-log-" + Guid.NewGuid().ToString("N")), "Cameras"));
            new ActivityMonitoringClientPlugin().Initialize(host);
            var analystId = new Guid("C1E048A3-362B-4902-B588-51EA50A4B497");
            var client = (IVideoAnalystClient)Activator.CreateInstance(host.AnalystClientTypes.Single(t => t.GUID == analystId));
            Assert.Contains(host.RTVisualizers, v => v.Value.Contains(analystId));

            var settings = ActivityMonitoringSettings.DefaultSettings();
            var copy = (ActivityMonitoringSettings)client.GetChannelSpecificSettingsCopy(settings);
            Assert.Equal(settings.MonitoringZones.Count, copy.MonitoringZones.Count);
            Assert.NotEqual(settings.MonitoringZones[0].Id, copy.MonitoringZones[0].Id);
            Assert.Equal(copy.MonitoringZones.Select(z => z.Id), client.GetZones(copy).Select(z => z.Id));
        }

        // 077's scheduled report cuts a period out of the listed ranges: a range it covers whole is removed, and so is
        // the range after it.
        [Fact]
        public void ReportMergeRemovesEachRangeThePeriodCovers()
        {
            var day = new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Local);
            var list = new List<TimeOfDayRange>
            {
                new TimeOfDayRange { StartTime = day.AddHours(10), EndTime = day.AddHours(10.5) },
                new TimeOfDayRange { StartTime = day.AddHours(10.75), EndTime = day.AddHours(11) },
            };
            var merge = typeof(global::ActivityReport).GetMethod("Merge", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            merge.Invoke(null, new object[] { list, new TimeOfDayRange { StartTime = day.AddHours(9), EndTime = day.AddHours(12) } });
            Assert.Empty(list);
        }

        // 077's scheduled report splits a period over two midnights into three rows, one for each date.
        [Fact]
        public void ReportSplitsAPeriodAtEachMidnight()
        {
            var day = new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Local);
            var split = typeof(global::ActivityReport).GetMethod("SplitPeriodsIfDayChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            var pieces = ((IEnumerable<TimeOfDayRange>)split.Invoke(null, new object[] {
                new[] { new TimeOfDayRange { StartTime = day.AddHours(22), EndTime = day.AddDays(2).AddHours(2) } } })).ToList();
            Assert.Equal(new[] { day.AddHours(22), day.AddDays(1), day.AddDays(2) }, pieces.Select(p => p.StartTime));
            Assert.Equal(new[] { day.AddDays(1), day.AddDays(2), day.AddDays(2).AddHours(2) }, pieces.Select(p => p.EndTime));
        }
    }
}
