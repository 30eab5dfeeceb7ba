/*
 * Builds a report settings controller from scheduled report settings and a plugin client tool set.
 */
using Gardalor;
using Gardalor.ScheduledReports;

public interface IReportSettingsControlFactory
{
	IReportSettingsController CreateReportSettingsControl(IScheduledReportSettings reportSettings, IPluginClientToolSet pluginClientToolSet);
}
