/*
 * Carries chart images and a summary as a scheduled report result of type Chart; the constructor
 * copies the list, and a null list leaves Charts null.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gardalor.ScheduledReports.ReportResults
{
	public class ChartReportResult : IScheduledReportResult
	{
		public ChartReportResult(List<ImageAsset> charts, string resultSummary)
		{
			Charts = charts?.ToList ();
			ResultSummary = resultSummary;
		}

		#region Implementation of IScheduledReportResult

		public ScheduledReportType ReportType => ScheduledReportType.Chart;
		public List<ImageAsset> Charts { get; }
		public string ResultSummary { get; }

		#endregion
	}
}
