using System;
using Gardalor.ScheduledReports;

/// <summary>
/// A plug-in's editor of its scheduled report settings (the older form of IReportSettingsController): the report's
/// settings, the report forms it can make, and the period of the schedule.
/// </summary>
public interface IControlableReportSettings
{
    event Action<IScheduledReportCapability> CapabilityChanged;

    event Action ReportPeriodChanged;

    bool IsPeriodSupported { get; }

    IScheduledReportCapability Capability { get; }

    IScheduledReportSettings GetReportSettings();

    void SetReportPeriod(TimeSpan period);
}
