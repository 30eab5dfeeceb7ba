using System;
using ActivityMonitoring.Common;

namespace Gardalor.Analysis.ActivityMonitoring
{
    /// <summary>
    /// One archived activity reading of a zone (used by ActivityReportBuilder and
    /// ActivityMonitoringDataContext.UpdateSegments): its local time and the zone's activity.
    /// </summary>
    internal class ActivityEvent
    {
        public DateTime EventTime;
        public Activity ActMonActivity;
    }
}
