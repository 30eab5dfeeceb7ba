/*
 * Turns one parking counting record into a display row: both bounds are converted to local time,
 * but only the start is truncated to the chart step, so rows line up on step boundaries while the
 * end stays exact; counts are copied unchanged.
 */
using System;
using GUISDK.Helpers;
using PlateRecognition.Report.Parking.Counting;

namespace PlateRecognition.Client.Report.Parking.Counting
{
    internal class ParkingCountingGeneralReportItemVm : BaseViewModel
    {
        public ParkingCountingGeneralReportItemVm(ParkingCountingGeneralRecord record, ChartStep chartStep)
        {
            var timeLocal = record.TimeFrom.ToLocalTime();
            var timeFromTruncated = chartStep.TruncateDateTime(timeLocal);
            var timeToLocal = record.TimeTo.ToLocalTime();

            TimeFrom = timeFromTruncated;
            TimeTo = timeToLocal;
            InCount = record.InCount;
            OutCount = record.OutCount;
        }

        public DateTime TimeFrom { get; }
        public DateTime TimeTo { get; }
        public int InCount { get; }
        public int OutCount { get; }
    }
}
