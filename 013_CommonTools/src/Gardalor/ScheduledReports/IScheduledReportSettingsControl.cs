using System;

namespace Gardalor.ScheduledReports
{
	/// <summary>
	/// A plug-in's editor of its scheduled-report settings: the client shows it and takes the settings back from it.
	/// </summary>
	public interface IScheduledReportSettingsControl
	{
		event Action<IScheduledReportCapability> CapabilityChanged;

		IScheduledReportCapability Capability { get; }

		bool AreSettingsValid { get; }

		IScheduledReportSettings GetReportSettings();

		void SetReportPeriod(TimeSpan period);
	}
}
