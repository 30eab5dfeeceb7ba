/*
 * Tells the scheduled-report framework that face reports can be grouped by indexes or by groups;
 * the getter builds a new array on every read.
 */
using System.Collections.Generic;
using Gardalor.ScheduledReports;

namespace FaceRecognition
{
    public class FaceScheduledReportCapability : IScheduledReportCapability
    {
        public IEnumerable<ScheduledReportType> AvailableReportTypes
        {
            get { return new[] {ScheduledReportType.GroupedByIndexes, ScheduledReportType.GroupedByGroups}; }
        }
    }
}
