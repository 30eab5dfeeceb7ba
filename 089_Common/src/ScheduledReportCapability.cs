/*
 * Advertises three scheduled report types, HTML table, CSV and chart, returning a new array on
 * every read.
 */
using System.Collections.Generic;
using Gardalor.ScheduledReports;

public class ScheduledReportCapability : IScheduledReportCapability
{
    public IEnumerable<ScheduledReportType> AvailableReportTypes {
        get
        {
            return new[] { ScheduledReportType.HtmlTable, ScheduledReportType.Csv, ScheduledReportType.Chart };
        }
    }
}
