using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls.DataVisualization.Charting;
using ShelfFullness.Common;
using ShelfFullness.Common.Events;
using Xunit;

namespace Backend.Tests
{
    // Issue 41, part hats9: the shelf report's chart step (028's ShelfReportBuilder, ArchiveReportView.xaml.cs) and its
    // CSV export (028's CsvReportExporter), as ShelfReport joins them to the buckets and events of ReportDataExtractor.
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
    }
}
