using System;

namespace PlateRecognition.Report.Parking.Counting
{
    /// <summary>The number of cars in the zones at one moment (UTC) of the parking counting report.</summary>
    public class ParkingCountingCompactRecord
    {
        public DateTime TimeStampUtc { get; set; }
        public int CarCount { get; set; }
    }
}
