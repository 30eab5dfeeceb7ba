using System.Collections.Generic;
using Gardalor.Action_;

namespace Gardalor.ScheduledReports
{
	/// <summary>
	/// What a plugin's scheduled report is asked for: the period, the form of the result and the
	/// times of day it counts.
	/// </summary>
	public interface IScheduledReportSettings
	{
		ReportPeriod Period { get; }

		ScheduledReportType ScheduledReportType { get; }

		List<TimeInterval> Intervals { get; }
	}
}
