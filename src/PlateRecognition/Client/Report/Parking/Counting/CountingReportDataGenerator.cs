using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.RealTimeFrameProviding;
using PlateRecognition.Common;
using PlateRecognition.Events;
using PlateRecognition.Report.Parking.Counting;
using PlateRecognition.Settings;

namespace PlateRecognition.Client.Report.Parking.Counting
{
    /// <summary>
    /// Turns the zones' status events of a period into the counting report's data: for each chart step the cars that
    /// came in and went out, and after each event the cars in all the configured zones together.
    /// </summary>
    internal class CountingReportDataGenerator
    {
        private readonly Dictionary<Guid, ParkingZoneSettings> _parkingZones;
        private readonly Dictionary<string, CarRecord> _carRecords;

        public CountingReportDataGenerator(Dictionary<Guid, ParkingZoneSettings> parkingZones, Dictionary<string, CarRecord> carRecords)
        {
            _parkingZones = parkingZones;
            _carRecords = carRecords;
        }

        public ParkingCountingReportData ConvertRawEventsToParkingData(IEnumerable<RawEvent> rawEvents, ChartStep chartStep)
        {
            var data = new ParkingCountingReportData();
            var events = rawEvents.OfType<ParkingZoneStatusUpdatedEvent>()
                .Where(e => _parkingZones.ContainsKey(e.ZoneId))
                .OrderBy(e => e.EventTime)
                .ToList();

            var zoneCounts = new Dictionary<Guid, long>();
            foreach (var zoneEvent in events)
            {
                zoneCounts[zoneEvent.ZoneId] = zoneEvent.CarCount;
                data.CompactRecords.Add(new ParkingCountingCompactRecord
                {
                    TimeStampUtc = zoneEvent.EventTime,
                    CarCount = (int)zoneCounts.Values.Sum()
                });
            }

            // Steps are cut on local time (as the rows show them) and kept in UTC.
            foreach (var step in events.GroupBy(e => chartStep.TruncateDateTime(e.EventTime.ToLocalTime())))
            {
                var timeFrom = step.Key.ToUniversalTime();
                data.GeneralRecords.Add(new ParkingCountingGeneralRecord
                {
                    TimeFrom = timeFrom,
                    TimeTo = timeFrom + chartStep.ConvertToTimeSpan(),
                    InCount = step.Count(e => e.Direction > 0),
                    OutCount = step.Count(e => e.Direction < 0)
                });
            }

            return data;
        }
    }
}
