namespace Gardalor.ScheduledReports
{
	/// <summary>
	/// Form of a scheduled report's result.
	/// </summary>
	public enum ScheduledReportType
	{
		HTML,
		CSV,
		EXCEL,
		CHART_EXCEL
	}
}
