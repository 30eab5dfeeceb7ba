using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.DataVisualization.Charting;
using ActivityMonitoring.Common;
using CommonTools.Algorithms.Tracking;
using GUISDK;
using GUISDK.Reports;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.ActivityMonitoring;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using HardHatDetection.Common;
using HardHatDetection.Common.Events;
using Localization;
using MaskDetection.Common;
using ShelfFullness.Common;
using ShelfFullness.Common.Events;
using Xunit;
using Point = System.Windows.Point;

namespace Backend.Tests
{
    // The shelf fullness plug-ins. The common plug-in (087), loaded by the server's plug-in host (PluginFactory),
    // registers its events; the server's event catalog describes them, and its alert tells what is missing and where.
    // 028's client plug-in: its analyst client, visualiser and report; the report's build step (028's ReportDataExtractor,
    // run by ShelfReport's BuildReportInBackgroundThread: a zone's shelf state events read from the archive, cut into the
    // report's steps, each step the share of it the shelf stood empty, its empty intervals, or no data), its chart step
    // (028's ShelfReportBuilder, ArchiveReportView.xaml.cs) and its CSV export (028's CsvReportExporter), as ShelfReport
    // joins them; the shelf zone editor's model (028's ShelfZonesViewModel, ChannelSettingsVM.cs) and its check of the
    // zones before they are saved (028's ShelfImageValidator over ShelfZone and ZoneGeometryChecker): one message a
    // failed check, naming its zones; a zone failing one check is not tried by the later ones.
    public class ShelfFullnessPluginTests
    {
        private static ZoneDescription Zone(string channelName)
        {
            var zone = new ShelfFullnessZone(Guid.NewGuid(), new[] { new System.Windows.Point(0, 0), new System.Windows.Point(1, 1) },
                "Milk", Threshold.Threshold40, CheckInterval.CheckInterval30Sec, null, new System.Drawing.Size(320, 240));
            return new ZoneDescription(channelName, Guid.NewGuid(), zone);
        }

        [Fact]
        public void HourlyChartShowsEmptyMinutesAndANoDataStepAsAFullBar()
        {
            var start = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
            var zone = Zone("Shop");
            var builder = new ShelfReportBuilder(start, start.AddHours(2), new List<ZoneDescription> { zone });
            var buckets = new List<ReportBucket>
            {
                new ReportBucket(0.25f, start, TimeSpan.FromMinutes(15),
                    new List<EmptyInterval> { new EmptyInterval(start.AddMinutes(5), start.AddMinutes(20)) }, false),
                new ReportBucket(0f, start.AddHours(1), TimeSpan.Zero, new List<EmptyInterval>(), true),
            };

            // Two hours are charted by the hour: a step's value is its empty minutes; a step with no readings fills the hour.
            Assert.Equal(DateTimeIntervalType.Hours, builder.SelectReportBlock(zone.Zone.Id).IntervalTypeX);
            var items = builder.GetChartItems(buckets, DateTimeIntervalType.Hours);
            Assert.Equal(15f, items[0].Value);
            Assert.Equal(60f, items[1].Value);
            Assert.Throws<NullReferenceException>(() => builder.SelectReportBlock(Guid.NewGuid()));
        }

        [Fact]
        public void CsvHoldsAHeaderAndOneRowPerShelfEventOfEachZone()
        {
            var start = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
            var milk = Zone("Shop");
            var log = new ShelfEventLog(start, start.AddHours(1));
            log.Add(new ShelfStateEvent(milk.Zone.Id, 80, start));
            log.Add(new ShelfStateEvent(milk.Zone.Id, 20, start.AddMinutes(10)));
            log.Add(new ShelfStateEvent(Guid.NewGuid(), 50, start));
            string file = Path.GetTempFileName();
            try
            {
                ShelfCsvReportExporter.SaveCsv(log, new List<ZoneDescription> { milk }, file);
                string[] lines = File.ReadAllLines(file);
                Assert.Equal(3, lines.Length);
                Assert.StartsWith("Shop;Milk;", lines[1]);
                Assert.EndsWith(";80", lines[1]);
                Assert.EndsWith(";20", lines[2]);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ZoneEditorStartsWithTheCentredSquareAddsShiftedCopiesAndKeepsOneZone()
        {
            var editor = new ShelfZonesViewModel { MaxZoneCount = 2 };
            var deleted = new List<Guid>();
            editor.ZoneDeleted += deleted.Add;

            editor.SetZones(new ObservableCollection<ZonePolygon>());
            Assert.Single(editor.Zones);
            Assert.Equal(0.34, editor.Zones[0].Points.Min(p => p.X), 6);
            Assert.Equal(0.66, editor.Zones[0].Points.Max(p => p.Y), 6);
            Assert.False(editor.DeleteZoneCommand.CanExecute(null));

            // A new zone is the selected one moved by 4 % of the frame, and becomes the selection.
            editor.AddNewZoneCommand.Execute(null);
            Assert.Equal(2, editor.Zones.Count);
            Assert.Equal(0.38, editor.Zones[1].Points.Min(p => p.X), 6);
            Assert.Equal(1, editor.PolygonEditorVm.SelectedZoneIndex);
            Assert.False(editor.AddNewZoneCommand.CanExecute(null));

            Guid second = editor.Zones[1].Id;
            editor.DeleteZoneCommand.Execute(null);
            Assert.Single(editor.Zones);
            Assert.Equal(new[] { second }, deleted);
            Assert.Equal(0, editor.SelectedZoneIndex);
        }

        [Fact]
        public void ZoneEditorWithNoZoneSelectedAddsTheCentredSquare()
        {
            var editor = new ShelfZonesViewModel { MaxZoneCount = 2 };
            editor.SetZones(new ObservableCollection<ZonePolygon>());
            editor.SelectedZoneIndex = -1;

            editor.AddNewZoneCommand.Execute(null);
            Assert.Equal(2, editor.Zones.Count);
            Assert.Equal(0.34, editor.Zones[1].Points.Min(p => p.X), 6);
            Assert.Equal(1, editor.SelectedZoneIndex);
        }

        [Fact]
        public void ReportPeriodWithTheStartMovedPastTheEndIsInvalid()
        {
            var report = new ReportViewModel();
            Assert.False(report.IsInvalidIntervalDateTime);

            report.LocalStartTime = report.LocalEndTime.AddHours(1);
            Assert.True(report.IsInvalidIntervalDateTime);
        }

        // The shelf fullness common plug-in (087): its alert, an event or alarm, tells which shelf is empty and how full.
        [Fact]
        public void ShelfAlertIsRegisteredAndNamesTheShelfAndItsFullness()
        {
            Assert.Contains(typeof(ShelfFullness.Common.Events.ShelfStateEvent), PluginFactory.GetDeviceRegistry().ExternalEventTypes);
            var description = EventCatalog.GetReadOnlyECD().EventDescriptions[typeof(ShelfFullness.Common.Events.ShelfAlertEvent).GUID];
            Assert.Equal(EventSaveMode.EventOrAlarm, description.SaveMode);
            var text = new ShelfFullness.Common.Events.ShelfAlertEvent(Guid.NewGuid(), "Milk", 12, DateTime.UtcNow).GetDescription(new HardHatDetectionPluginTests.Zones()).ToString();
            Assert.Equal(Localization.Strings.Plugins.ShelfFullness.ShelfIsEmpty + ": Milk. " + Localization.Strings.Plugins.ShelfFullness.Fullness + ": 12%", text);
        }

        // A shelf zone as the editor holds it: its polygon, with or without the shelf's picture.
        private static ShelfZone EditorZone(string name, bool withPicture, params Point[] points)
        {
            var polygon = new GUISDK.ZonePolygon(name) { Points = points.ToList() };
            var picture = withPicture ? new ImageData(4, 4, new byte[48], DateTime.MinValue, 24, 12) : null;
            return new ShelfZone(polygon, default(Threshold), CheckInterval.CheckInterval5Sec, picture,
                new System.Drawing.Size(1000, 1000));
        }

        private static Point[] Square(double from, double to) =>
            new[] { new Point(from, from), new Point(to, from), new Point(to, to), new Point(from, to) };

        [Fact]
        public void ShelfValidatorNamesEachZoneUnderItsFirstFailedCheck()
        {
            var noPicture = EditorZone("Zone1", false, Square(0.1, 0.5));
            var tooSmall = EditorZone("Zone2", true, Square(0.1, 0.15));
            var moved = EditorZone("Zone3", true, Square(0.1, 0.5));
            var good = EditorZone("Zone4", true, Square(0.2, 0.6));
            var shelves = new List<ShelfZone> { noPicture, tooSmall, moved, good };
            var scaled = new List<Point[]> { Square(0.1, 0.5), Square(0.1, 0.15), Square(0.1, 0.52), Square(0.2, 0.6) };

            Assert.False(new ShelfImageValidator(shelves, scaled).TryValidate(out var message));
            // Each failed zone named once, under the checks in their order: picture missing, too small, moved.
            foreach (var name in new[] { "Zone1", "Zone2", "Zone3" })
                Assert.Single(message.Split(' ', ',', '\n', '\r').Where(word => word == name));
            Assert.True(message.IndexOf("Zone1") < message.IndexOf("Zone2") && message.IndexOf("Zone2") < message.IndexOf("Zone3"));
            Assert.DoesNotContain("Zone4", message);

            Assert.True(new ShelfImageValidator(new List<ShelfZone> { good }, new List<Point[]> { Square(0.2, 0.6) })
                .TryValidate(out message));
            Assert.Equal(string.Empty, message);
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

        private sealed class Context : IReportBuildingContext
        {
            public void InvokeUiSync(Action action) { action(); }
            public void ThrowIfCancellationRequested() { }
        }

        [Fact]
        public void StepsHoldTheShareTheShelfStoodEmpty()
        {
            var channel = Guid.NewGuid();
            var zone = new ShelfFullnessZone(Guid.NewGuid(), new[] { new System.Windows.Point(0, 0), new System.Windows.Point(1, 1) },
                "Milk", Threshold.Threshold40, CheckInterval.CheckInterval30Sec, null, new System.Drawing.Size(320, 240));
            var start = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
            var archive = new Archive();
            // Full, empty from 10:10, full again at 10:40; empty again at 11:50 to the step's end; no readings after 12:00.
            foreach (var reading in new[] { Tuple.Create(0, 80), Tuple.Create(10, 20), Tuple.Create(40, 90), Tuple.Create(110, 10) })
                archive.Events.Add(new ArchivedEvent { ChannelId = channel, RawEvent = new ShelfStateEvent(zone.Id, reading.Item2, start.AddMinutes(reading.Item1)) });
            var state = new PluginReportState(start, start.AddHours(3), TimeSpan.FromHours(1),
                new List<ZoneDescription> { new ZoneDescription("Shop", channel, zone) });

            var extractor = new ReportDataExtractor();
            var buckets = extractor.GetReportDataHandler(state, archive, new Context()).ZoneSeries[zone.Id].Items;

            Assert.Equal(new[] { start, start.AddHours(1), start.AddHours(2) }, buckets.Select(b => b.Timestamp));
            Assert.Equal(0.5f, buckets[0].Value, 3);
            Assert.Equal(TimeSpan.FromMinutes(30), buckets[0].Duration);
            Assert.Equal(start.AddMinutes(10), buckets[0].Samples.Single().GetStartTime());
            Assert.Equal(start.AddMinutes(40), buckets[0].Samples.Single().GetEndTime());
            // A run still open at its last reading lasts one check interval (at least a minute) past it.
            Assert.Equal(TimeSpan.FromMinutes(1), buckets[1].Duration);
            Assert.False(buckets[1].NoData);
            Assert.True(buckets[2].NoData);
            Assert.Equal(4, extractor.EventStore.GetEventsFor(zone.Id).Count);
        }
    }
}
