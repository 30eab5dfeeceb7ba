/// <summary>The one-line summary a scheduled report's mail carries: the report's name and its period.</summary>
public static class ReportSummaryHelper
{
    public static string GetSummary(Gardalor.ScheduledReports.IScheduledReportSettings settings, string reportName)
    {
        return string.Format("{0}: {1} - {2}", reportName, settings.Period.StartTimeUtc.ToLocalTime(), settings.Period.EndTimeUtc.ToLocalTime());
    }
}
