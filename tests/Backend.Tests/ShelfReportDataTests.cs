using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using GUISDK.Reports;
using ShelfFullness.Common;
using ShelfFullness.Common.Events;
using Xunit;

namespace Backend.Tests
{
    // Issue 41 (client reports): the shelf report's build step (028's ReportDataExtractor, run by ShelfReport's
    // BuildReportInBackgroundThread): a zone's shelf state events read from the archive, cut into the report's steps,
    // each step the share of it the shelf stood empty, its empty intervals, or no data.
    public class ShelfReportDataTests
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
