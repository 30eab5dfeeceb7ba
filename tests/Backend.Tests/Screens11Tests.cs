using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ActivityMonitoring.Common;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.ActivityMonitoring;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using ShelfFullness.Common;
using Xunit;

namespace Backend.Tests
{
    // Issue 41, part screens11: 099's staff activity report (StaffActivityReport, WPF: its type is read, not made) is
    // registered by the activity monitoring plug-in; the report's builder (ActivityReportBuilder, internal: reached by
    // its name in the library) folds each zone's archived activity events into periods, which the report charts and
    // its Excel export sums.
    public class Screens11Tests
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

        // 028's shelf fullness client plug-in (700B7D96), loaded by the plug-in host: its analyst client (the settings
        // editor's side, 4DB4D1D7), its visualiser and its report for that client's id (WPF: named, not made). The client copies a
        // channel's settings whole (the editor edits the copy) and names their zones.
        [Fact]
        public void ShelfClientPluginRegistersItsAnalystClientAndVisualiser()
        {
            var registry = PluginFactory.GetDeviceRegistry();
            var clientId = new Guid("4DB4D1D7-1F67-440F-9ED2-182C78184105");
            var clientType = registry.AnalystClientTypes.Single(t => t.GUID == clientId);
            Assert.Equal("ShelfVideoAnalysisClient", clientType.Name);
            Assert.Equal(new[] { clientId }, registry.RTVisualizers.Single(p => p.Key.Name == "ShelfFullnessVisualiser").Value);
            var report = Assert.Single(registry.ReportTypes, t => t.FullName == "ShelfFullness.Client.GUI.Report.ShelfReport");
            Assert.Equal(clientId, report.GetCustomAttributes(typeof(Gardalor.GUI.Reports.ReportAttachToPluginAttribute), false)
                .Cast<Gardalor.GUI.Reports.ReportAttachToPluginAttribute>().Single().PluginId);

            var client = (IVideoAnalystClient)Activator.CreateInstance(clientType);
            var zone = new ShelfFullnessZone(Guid.NewGuid(), new[] { new System.Windows.Point(0.1, 0.1), new System.Windows.Point(0.5, 0.1), new System.Windows.Point(0.5, 0.5) },
                "Shelf 1", Threshold.Threshold40, CheckInterval.CheckInterval30Sec, null, new System.Drawing.Size(640, 480));
            var settings = new ShelfFullnessSettings(new List<ShelfFullnessZone> { zone });
            var copy = (ShelfFullnessSettings)client.GetChannelSpecificSettingsCopy(settings);

            Assert.NotSame(settings.DetectionZones, copy.DetectionZones);
            var named = Assert.Single(client.GetZones(copy));
            Assert.Equal(zone.Id, named.Id);
            Assert.Equal("Shelf 1", named.Name);
        }
    }
}
