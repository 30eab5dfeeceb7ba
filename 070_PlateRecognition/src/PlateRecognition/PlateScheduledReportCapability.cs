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
    }
}
