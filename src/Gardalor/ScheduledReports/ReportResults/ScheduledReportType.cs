/*
 * Defines result holders for CSV, XLSX and HTML-table scheduled reports, each with a fixed
 * ReportType, its content and a summary. CsvReport pairs a camera name with that camera's CSV
 * text.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gardalor.ScheduledReports.ReportResults
{
	public class CsvReport
	{
		public CsvReport(string cameraName, string csvString)
		{
			CameraName = cameraName;
			CsvString = csvString;
		}

		public string CameraName { get; }
		public string CsvString { get; }
	}

	public class XlsxReportResult : IScheduledReportResult
	{
		public XlsxReportResult(List<byte[]> booksBytes, string resultSummary)
		{
			// Copies the list, so later changes to the caller's list are not seen here; a null
			// list makes ToList throw instead of yielding null.
			XlsxBytes = booksBytes.ToList();
			ResultSummary = resultSummary;
		}

		#region Implementation of IScheduledReportResult

		public ScheduledReportType ReportType => ScheduledReportType.Xlsx;
		public List<byte[]> XlsxBytes { get; }
		public string ResultSummary { get; }

		#endregion
	}

	public class CsvReportResult : IScheduledReportResult
	{
		public CsvReportResult(List<CsvReport> csvReports, string resultSummary)
		{
			// Copies the list, but the CsvReport objects inside it are shared with the caller; a
			// null argument throws.
			CsvReports = new List<CsvReport>(csvReports);
			ResultSummary = resultSummary;
		}

		#region Implementation of IScheduledReportResult

		public ScheduledReportType ReportType => ScheduledReportType.Csv;
		public List<CsvReport> CsvReports { get; }
		public string ResultSummary { get; }

		#endregion
	}

	public class HtmlTableReportResult : IScheduledReportResult
	{
		public HtmlTableReportResult(List<string> htmlFormattedStrings, string resultSummary)
		{
			// Null-conditional copy: a null argument leaves HtmlFormattedStrings null instead of
			// throwing.
			HtmlFormattedStrings = htmlFormattedStrings?.ToList ();
			ResultSummary = resultSummary;
		}

		#region Implementation of IScheduledReportResult

		public ScheduledReportType ReportType => ScheduledReportType.HtmlTable;
		public List<string> HtmlFormattedStrings { get; }
		public string ResultSummary { get; }

		#endregion
	}
}
