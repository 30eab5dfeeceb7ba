using System.Collections.Generic;

namespace Gardalor.ScheduledReports
{
	/// <summary>
	/// The forms of scheduled report a plugin can produce.
	/// </summary>
	public interface IScheduledReportCapability
	{
		IEnumerable<ScheduledReportType> AvailableReportTypes { get; }
	}
}
