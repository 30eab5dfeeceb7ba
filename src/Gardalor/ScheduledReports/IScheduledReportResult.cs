namespace Gardalor.ScheduledReports
{
	/// <summary>
	/// What a scheduled report produces: its form and the summary text sent with it.
	/// </summary>
	public interface IScheduledReportResult
	{
		ScheduledReportType ReportType { get; }

		string ResultSummary { get; }
	}
}
