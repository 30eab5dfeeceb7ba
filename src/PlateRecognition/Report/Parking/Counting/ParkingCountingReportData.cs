using System.Collections.Generic;

namespace PlateRecognition.Report.Parking.Counting
{
    /// <summary>The counting report's result: cars in and out per chart step, and the cars in the zones after each change.</summary>
    public class ParkingCountingReportData
    {
        public List<ParkingCountingGeneralRecord> GeneralRecords { get; set; } = new List<ParkingCountingGeneralRecord>();
        public List<ParkingCountingCompactRecord> CompactRecords { get; set; } = new List<ParkingCountingCompactRecord>();
    }
}
