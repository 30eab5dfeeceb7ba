using Gardalor;
using Gardalor.ScheduledReports;

/// <summary>
/// An analyst client that makes the editor of its scheduled report settings (the older form of IReportSettingsControlFactory).
/// </summary>
public interface IPluginSettingsHandler
{
    IControlableReportSettings CreateReportSettingsControl(IScheduledReportSettings reportSettings, IPluginClientToolSet pluginClientToolSet);
}
