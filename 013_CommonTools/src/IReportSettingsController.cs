/*
 * Scheduled report settings controller contract: capability and data change events, a readiness
 * flag, the current capability, settings retrieval and a report period setter.
 */
using System;
using Gardalor.ScheduledReports;

public interface IReportSettingsController
{
	event Action<IScheduledReportCapability> CapabilityChanged;

	event Action DataChanged;

	bool IsReady { get; }

	IScheduledReportCapability Capability { get; }

	IScheduledReportSettings GetReportSettings();

	void SetReportPeriod(TimeSpan period);
}
