using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using GUISDK;
using System.Windows.Controls.DataVisualization.Charting;
using ShelfFullness.Common;
using ShelfFullness.Common.Events;
using Xunit;

namespace Backend.Tests
{
    // Issue 41, part hats9: the shelf report's chart step (028's ShelfReportBuilder, ArchiveReportView.xaml.cs) and its
    // CSV export (028's CsvReportExporter), as ShelfReport joins them to the buckets and events of ReportDataExtractor;
    // the shelf zone editor's model (028's ShelfZonesViewModel, ChannelSettingsVM.cs).
    public class Hats9Tests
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
    }
}
