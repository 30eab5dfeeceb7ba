using System.Collections.Generic;

namespace PlateRecognition.Report.Parking.Traffic
{
    /// <summary>The traffic report's result: the complete stays (entry and exit) of the period.</summary>
    public class ParkingTrafficReportData
    {
        public List<ParkingTrafficRecord> CompleteRecords { get; set; } = new List<ParkingTrafficRecord>();
    }
}
