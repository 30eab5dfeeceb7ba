using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;
using PlateRecognition.Common;
using PlateRecognition.Events;
using PlateRecognition.Report.Parking.Counting;
using PlateRecognition.Settings;
using Xunit;

namespace Backend.Tests
{
    // Part plates14 (issue 43): 091's parking counting report reads the zones' status events of the period from the
    // archive (DbEventFinder, page by page, once per query option set) and turns them into its rows (CountingReportDataGenerator):
    // cars in and out per chart step, the cars in all configured zones after each change. The report itself holds WPF
    // views, so its own internal data classes are reached here as BaseParkingCountingReport joins them.
    public class Plates14Tests
    {
        private sealed class ZoneArchive : IArchiveEventsReader
        {
            public readonly List<IArchiveEvent> Events = new List<IArchiveEvent>();
            public readonly List<SpecialEventsSearchParams> Asked = new List<SpecialEventsSearchParams>();
            public List<RawChannelInfo> GetChannels(Guid? filteredPlugin) { return new List<RawChannelInfo>(); }
            public List<EventTypeInfo> GetEventTypes(bool? onlyUnifiedLogEvents, bool isOnlyWithGuiName) { return new List<EventTypeInfo>(); }
            public FindUnifiedLogEventsResult FindUnifiedLogEvents(UnifiedLogEventsSearchParams searchParams) { return new FindUnifiedLogEventsResult(); }
            public System.Threading.Tasks.Task<FindUnifiedLogEventsResult> FindUnifiedLogEventsAsync(UnifiedLogEventsSearchParams searchParams) { return System.Threading.Tasks.Task.FromResult(new FindUnifiedLogEventsResult()); }
            public FindSpecialEventsResult FindSpecialEvents(SpecialEventsSearchParams searchParams)
            {
                Asked.Add(searchParams);
                return new FindSpecialEventsResult(null, Events.Skip(searchParams.Offset).Take(searchParams.Limit).ToArray());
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

        private sealed class Archived : IArchiveEvent
        {
            public Guid ChannelId { get; set; }
            public RawEvent RawEvent { get; set; }
            public EventCategories EventCategory { get { return EventCategories.None; } }
        }

        private static readonly Assembly Lib = typeof(ParkingZoneSettings).Assembly;

        private static Archived ZoneEvent(Guid zone, DateTime timeUtc, int direction, long count)
        {
            return new Archived
            {
                RawEvent = new ParkingZoneStatusUpdatedEvent { ZoneId = zone, EventTime = timeUtc, Direction = direction, CarCount = count, PlateText = "A123BC" }
            };
        }

        private static List<RawEvent> Find(ZoneArchive archive, int optionSets, DateTime from, DateTime to)
        {
            var finder = Lib.GetType("PlateRecognition.Client.Report.DbEventFinder");
            var options = Enumerable.Range(0, optionSets).Select(i => new RawQueryOptions()).ToList();
            return (List<RawEvent>)finder.GetMethod("GetAllEventsInTimePeriod").Invoke(null, new object[]
            {
                archive, SelectedItemsStrict<Guid>.CreateStrictSelective(new List<Guid> { Guid.NewGuid() }),
                typeof(ParkingZoneStatusUpdatedEvent).GUID, options, from, to
            });
        }

        private static ParkingCountingReportData Generate(Dictionary<Guid, ParkingZoneSettings> zones, List<RawEvent> events, ChartStep step)
        {
            var type = Lib.GetType("PlateRecognition.Client.Report.Parking.Counting.CountingReportDataGenerator");
            var generator = Activator.CreateInstance(type, zones, new Dictionary<string, CarRecord>());
            return (ParkingCountingReportData)type.GetMethod("ConvertRawEventsToParkingData").Invoke(generator, new object[] { events, step });
        }

        [Fact]
        public void CountingReportCountsCarsInAndOutPerStepFromTheArchivedZoneEvents()
        {
            var zoneA = new ParkingZoneSettings { ZoneId = Guid.NewGuid(), ZoneName = "A", MaxCount = 10 };
            var zoneB = new ParkingZoneSettings { ZoneId = Guid.NewGuid(), ZoneName = "B", MaxCount = 10 };
            var zones = new Dictionary<Guid, ParkingZoneSettings> { { zoneA.ZoneId, zoneA }, { zoneB.ZoneId, zoneB } };
            var hour = new DateTime(2026, 3, 2, 10, 0, 0, DateTimeKind.Utc);
            var archive = new ZoneArchive();
            archive.Events.Add(ZoneEvent(zoneA.ZoneId, hour.AddMinutes(5), 1, 1));
            archive.Events.Add(ZoneEvent(zoneB.ZoneId, hour.AddMinutes(10), 1, 1));
            archive.Events.Add(ZoneEvent(Guid.NewGuid(), hour.AddMinutes(12), 1, 7));
            archive.Events.Add(ZoneEvent(zoneA.ZoneId, hour.AddMinutes(70), -1, 0));
            archive.Events.Add(new Archived { RawEvent = new AutoVPRSPlugin.SignBarrierOpenedEvent { EventTime = hour } });

            var events = Find(archive, 1, hour, hour.AddHours(2));
            var data = Generate(zones, events, ChartStep.Hour);

            Assert.Equal(new[] { 1, 2, 1 }, data.CompactRecords.Select(r => r.CarCount).ToArray());
            Assert.Equal(2, data.GeneralRecords.Count);
            Assert.Equal(2, data.GeneralRecords[0].InCount);
            Assert.Equal(0, data.GeneralRecords[0].OutCount);
            Assert.Equal(1, data.GeneralRecords[1].OutCount);
            Assert.Equal(TimeSpan.FromHours(1), data.GeneralRecords[0].TimeTo - data.GeneralRecords[0].TimeFrom);
            Assert.True(data.GeneralRecords[0].TimeFrom <= hour.AddMinutes(5) && hour.AddMinutes(5) < data.GeneralRecords[0].TimeTo);
        }

        [Fact]
        public void ArchiveIsReadPageByPageForEachQueryOptionSet()
        {
            var zone = Guid.NewGuid();
            var start = new DateTime(2026, 3, 2, 10, 0, 0, DateTimeKind.Utc);
            var archive = new ZoneArchive();
            for (var i = 0; i < 1001; i++)
                archive.Events.Add(ZoneEvent(zone, start.AddSeconds(1001 - i), 1, i));

            var events = Find(archive, 2, start, start.AddHours(1));

            Assert.Equal(2002, events.Count);
            Assert.Equal(4, archive.Asked.Count);
            Assert.Equal(new[] { 0, 1000, 0, 1000 }, archive.Asked.Select(p => p.Offset).ToArray());
            Assert.True(events.Zip(events.Skip(1), (a, b) => a.EventTime <= b.EventTime).All(x => x));
        }
    }
}
