using System.Collections.Generic;
using Gardalor.ScheduledReports;

namespace PlateRecognition
{
   
    public class PlateScheduledReportCapability : IScheduledReportCapability
    {
        /// <summary>
        /// Offers two report types: a default-constructed ScheduledReportType, and Xlsx.
        /// </summary>
        public IEnumerable<ScheduledReportType> AvailableReportTypes => new[]
        {
            new ScheduledReportType(),
            ScheduledReportType.Xlsx
        };

        /// <summary>What the report holds, as the report editor chose it (091's VitClient keeps it in step).</summary>
        public PlateRecognition.Report.Parking.Counting.ScheduledReportContentType ScheduledReportContentType { get; set; }
    }
}
