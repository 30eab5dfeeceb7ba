using System;

namespace PlateRecognition.Report.Parking.Counting
{
    /// <summary>One step of the parking counting report: the cars that came in and went out of the zones in it (UTC).</summary>
    public class ParkingCountingGeneralRecord
    {
        public DateTime TimeFrom { get; set; }
        public DateTime TimeTo { get; set; }
        public int InCount { get; set; }
        public int OutCount { get; set; }
    }
}
