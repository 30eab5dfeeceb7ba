/*
 * Scheduled report settings control for activity monitoring. GetReportSettings hands back,
 * unchanged, the settings object the control was built with.
 */
using System;
using System.Windows.Controls;
using Gardalor.ScheduledReports;
using ReportCapability = ActivityMonitoringReportCapability;

public partial class ActivityScheduledReportSettingsControl : UserControl, IControlableReportSettings
{
    /// <summary>
    /// This is the same instance the caller passed in; GetReportSettings returns it rather than a
    /// copy.
    /// </summary>
    private readonly ActivityMonitoring.Common.Report.ActivityMonitoringScheduledReportSettings settings;

    public ActivityScheduledReportSettingsControl(ActivityMonitoring.Common.Report.ActivityMonitoringScheduledReportSettings settings)
    {
        InitializeComponent();
        this.settings = settings;
    }

    public event Action<IScheduledReportCapability> CapabilityChanged;

    public event Action ReportPeriodChanged;

    public bool IsPeriodSupported { get { return true; } }

    /// <summary>
    /// A new capability instance is created on each read.
    /// </summary>
    public IScheduledReportCapability Capability { get { return new ReportCapability(); } }

    public IScheduledReportSettings GetReportSettings()
    {
        return settings;
    }

    public void SetReportPeriod(TimeSpan period)
    {
    }
}
