using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ActivityMonitoring.Common;
using ActivityMonitoring.Common.Report;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.ScheduledReports;
using Gardalor.ScheduledReports.ReportResults;
using OfficeOpenXml;
using Xunit;

namespace Backend.Tests
{
    // Issue 41: activity monitoring (077): its common plug-in, loaded by PluginFactory, registers its events; its
    // scheduled report (ActivityMonitoringReportGenerator): the zones the report
    // names, read from each channel's analyst settings, their report events read from the archive in pages, folded
    // into active periods and written to the workbook's activity sheet.
    public class ActivityMonitoringReportTests
    {
        private sealed class Archive : IArchiveEventsReader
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

        private sealed class ArchivedEvent : IArchiveEvent
        {
            public Guid ChannelId { get; set; }
            public RawEvent RawEvent { get; set; }
            public EventCategories EventCategory => EventCategories.None;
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
            var archive = new Archive();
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
    }
}
