using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Gardalor;
using Gardalor.Action_;
using Gardalor.Analysis;
using Gardalor.Analysis.TrackerNS;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.ScheduledReports;
using Gardalor.ScheduledReports.ReportResults;
using PeopleCounting.Client.GUI.Configurator;
using PeopleCounting.Common;
using Xunit;
using TrackerSettings = Gardalor.Analysis.TrackerNS.ChannelSettings;

namespace Backend.Tests
{
    // Issue 37: the 2D people counting configurator (004's settings editor view model, as the analyst client's ShowSettings
    // makes it from the channel's settings and the client's settings host and reads the edited alert back from it); the
    // server analyst's scheduled report (089's generator, which the analyst hands its channel and archive).
    public class People17Tests
    {
        private static readonly Guid AnalystId = new Guid("3FD6A594-8795-44F9-B1E1-8D53112E518C");

        // The archive of the analyst's server: the channel's counter readings (running totals) as the analyst stored them.
        private sealed class Archive : IArchiveEventsReader
        {
            public readonly Guid Channel = Guid.NewGuid();
            public readonly List<PeopleCountingEvent> Readings = new List<PeopleCountingEvent>();
            public List<RawChannelInfo> GetChannels(Guid? filteredPlugin) { return new List<RawChannelInfo> { new RawChannelInfo(Channel, "Entrance", "127.0.0.1") }; }
            public List<EventTypeInfo> GetEventTypes(bool? onlyUnifiedLogEvents, bool isOnlyWithGuiName) { throw new NotSupportedException(); }
            public FindUnifiedLogEventsResult FindUnifiedLogEvents(UnifiedLogEventsSearchParams searchParams) { throw new NotSupportedException(); }
            public System.Threading.Tasks.Task<FindUnifiedLogEventsResult> FindUnifiedLogEventsAsync(UnifiedLogEventsSearchParams searchParams) { throw new NotSupportedException(); }
            public bool FindVideoFrameNearest(Guid srcId, DateTime time, out int width, out int height, out int stride, out int format,
                out byte[] bytes, out DateTime? frameTime, FrameSearchDirection dir = FrameSearchDirection.Nearest) { throw new NotSupportedException(); }

            // The readings of the asked type and channel within the times, the earliest first or the latest first.
            public FindSpecialEventsResult FindSpecialEvents(SpecialEventsSearchParams p)
            {
                IEnumerable<PeopleCountingEvent> found = Readings.Where(e => p.SelectedChannels.Contains(Channel) && e.GetType().GUID == p.SelectedEventTypeId
                    && e.EventTime >= p.StartTime && e.EventTime <= p.FinishTime).OrderBy(e => e.EventTime);
                if (!p.IsSearchFromBegin)
                    found = found.Reverse();
                return new FindSpecialEventsResult(null, found.Skip(p.Offset).Take(p.Limit)
                    .Select(e => (IArchiveEvent)new ArchivedEvent { ChannelId = Channel, RawEvent = e }).ToArray());
            }
        }

        private sealed class ArchivedEvent : IArchiveEvent
        {
            public Guid ChannelId { get; set; }
            public RawEvent RawEvent { get; set; }
            public EventCategories EventCategory => EventCategories.None;
        }

        private sealed class Host : ISettingsHost
        {
            public object CommonConfig { get { return null; } }
            public void SetFramesHandler(OnFrameReceivedHandler handler) { }
            public string ServerUrl { get { return "127.0.0.1"; } }
            public object GetAdditionalInfoFromServer() { return null; }
            public object GetAdditionalInfoFromServer(object request) { return null; }
            public ChannelSettingsInfo GetChannelSettingsInfo() { return new ChannelSettingsInfo(); }
        }

        // A line counted by optical flow, its first direction the entry, counts saved hourly in daily files: the user turns
        // the direction round and asks for weekly sums. The alert handed back keeps the method, the line as loaded and the
        // folder, has the other direction, and its file period follows the longer sums (a file never holds less than a sum).
        [Fact]
        public void ConfiguratorHandsBackTheEditedAlert()
        {
            var channel = TrackerSettings.GetDefaultSettings();
            var alert = channel.Alerts[0];
            alert.PCMethod = PeopleCountingMethod.OpticalFlow;
            alert.IsFirstDirectionEnter_PeopleCounting = true;
            alert.Points = new System.Collections.Generic.List<Point> { new Point(0.2, 0.3), new Point(0.8, 0.6) };
            alert.IsSavePCData = true;
            alert.PathToSavedPCData = "/var/tmp/pc";
            alert.SavePCDataDuration = PeopleCountingReportPeriodDuration.Hour;
            alert.SavePCDataUnloadFrequency = PeopleCountingReportPeriodDuration.Day;

            var vm = new PeopleCountingSettingsEditorVm(new PluginSettings { channelSpecificSettings = channel, generalSettings = new GeneralSettings() }, new Host());
            Assert.True(vm.IsOpticalFlowSelected);
            vm.ChangeDirectionCommand.Execute(null);
            vm.SavePCDataDuration = PeopleCountingReportPeriodDuration.Week;

            var edited = vm.GetChannelSettings();
            Assert.Equal(AlertType.PeopleCounting, edited.AlertType);
            Assert.Equal(PeopleCountingMethod.OpticalFlow, edited.PCMethod);
            Assert.False(edited.IsFirstDirectionEnter_PeopleCounting);
            Assert.Equal(new Point(0.2, 0.3), edited.Points[0]);
            Assert.Equal(new Point(0.8, 0.6), edited.Points[1]);
            Assert.True(edited.IsSavePCData);
            Assert.Equal("/var/tmp/pc", edited.PathToSavedPCData);
            Assert.Equal(PeopleCountingReportPeriodDuration.Week, edited.SavePCDataDuration);
            Assert.Equal(PeopleCountingReportPeriodDuration.Week, edited.SavePCDataUnloadFrequency);
            Assert.Empty(vm.GetGeneralSettings().CountingZones);
        }
    
        // A three-hour CSV report in hours: the analyst the plug-in host makes for the channel (as its channel analyser makes
        // and starts it) answers with one row an hour, each the rise of the running totals within its hour measured from
        // the last reading before it (the one before the report for the first hour); an hour without readings counts none.
        [Fact]
        public void ScheduledReportCountsEachHourFromTheArchivedTotals()
        {
            var archive = new Archive();
            var nine = new DateTime(2026, 11, 3, 9, 0, 0, DateTimeKind.Local).ToUniversalTime();
            foreach (var r in new[] { new[] { -30, 5, 2 }, new[] { 20, 7, 2 }, new[] { 50, 9, 3 }, new[] { 130, 12, 6 } })
                archive.Readings.Add(new PeopleCountingEvent { EventTime = nine.AddMinutes(r[0]), InCount = r[1], OutCount = r[2] });

            // The server's plug-in host loaded the analyst's plug-in and both common ones, which register its readings' event.
            var host = PluginFactory.GetDeviceRegistry();
            foreach (var name in new[] { "PeopleCounting.Server", "PeopleCounting.Common", "PeopleCounting3D.Common" })
                Assert.Contains(host.Plugins, p => p.Name == name);
            Assert.Contains(typeof(PeopleCountingEvent), host.ExternalEventTypes);
            var analyst = host.CreateAnalyst(AnalystId);
            analyst.GenerateEvent = (rawEvent, isAlarm) => { };
            analyst.ReplaceMotionDetector = detector => { };
            analyst.Initialize(archive.Channel, new AnalystToolSet(new CommonConfigHolder(new CommonConfig()), archive), new PluginEnvironment
            {
                pluginSettings = new PluginSettings { channelSpecificSettings = TrackerSettings.GetDefaultSettings() },
                // The channel analyser's motion zone: the whole picture.
                channelSettings = new PluginChannelSettings { mdZones = new List<MDZone> { new MDZone(new byte[,] { { 1 } }, 10f, 0f, 0f, Guid.NewGuid()) } }
            });
            try
            {
                var settings = new PeopleCountingScheduledReportSettings(TimeSpan.FromHours(1))
                {
                    Period = new ReportPeriod(nine.AddHours(3), TimeSpan.FromHours(3)), ScheduledReportType = ScheduledReportType.Csv,
                    ChannelIds = new List<Guid> { archive.Channel },
                    Intervals = new List<TimeInterval> { new TimeInterval(DateTime.MinValue, DateTime.MinValue.AddDays(1)) },
                };
                var task = ((IScheduledReportGenerator)analyst).GenerateReportAsync(settings, CancellationToken.None);
                Assert.True(task.Wait(30000));
                var report = Assert.Single(Assert.IsType<CsvReportResult>(task.Result).CsvReports);
                Assert.Equal("Entrance", report.CameraName);
                var rows = report.CsvString.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                var counts = rows.SkipWhile(row => row != "From;To;In;Out").Skip(1).Select(row => string.Join(";", row.Split(';').Skip(2))).ToList();
                Assert.Equal(new[] { "4;1", "0;0", "3;3" }, counts);
            }
            finally
            {
                analyst.Dispose();
            }
        }
    }
}
