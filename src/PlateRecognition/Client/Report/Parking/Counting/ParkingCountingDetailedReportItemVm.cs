/*
 * Row view model for one counting record: it copies the car count and converts the record's UTC
 * timestamp to local time for display.
 */
using System;
using GUISDK.Helpers;
using PlateRecognition.Report.Parking.Counting;

namespace PlateRecognition.Client.Report.Parking.Counting
{
    internal class ParkingCountingDetailedReportItemVm : BaseViewModel
    {
        public DateTime TimeStamp { get; }
        public int CarCount { get; }

        public ParkingCountingDetailedReportItemVm(ParkingCountingCompactRecord record)

        {
            TimeStamp = record.TimeStampUtc.ToLocalTime();
            CarCount = record.CarCount;
        }
    }
}
