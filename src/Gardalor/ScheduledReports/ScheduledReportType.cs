namespace Gardalor.ScheduledReports
{
	/// <summary>
	/// Form of a scheduled report's result; the server's mail builder picks the result class by it
	/// (HtmlTableReportResult, ChartReportResult, CsvReportResult, XlsxReportResult).
	/// </summary>
	public enum ScheduledReportType
	{
		HtmlTable,
		Chart,
		Csv,
		Xlsx,
		GroupedByIndexes,
		GroupedByGroups
	}
}
