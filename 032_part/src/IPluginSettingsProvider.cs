using Gardalor.ScheduledReports;

namespace Gardalor.Analysis
{
    /// <summary>
    /// An analyst client that also gives the editor of its scheduled-report settings.
    /// </summary>
    public interface IPluginSettingsProvider
    {
        IScheduledReportSettingsControl CreateReportSettingsControl(IScheduledReportSettings reportSettings, IPluginClientToolSet pluginClientToolSet);
    }
}
