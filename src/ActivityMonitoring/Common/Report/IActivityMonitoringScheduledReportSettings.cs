using System.Collections.Generic;
using Gardalor.Action_;

namespace ActivityMonitoring.Common.Report
{
    /// <summary>A scheduled activity report's settings as the report builder reads them: the times of day it covers.</summary>
    public interface IActivityMonitoringScheduledReportSettings
    {
        List<TimeInterval> Intervals { get; }
    }
}
