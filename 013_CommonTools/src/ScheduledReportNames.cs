// The names that the plug-ins' clients give to 013's scheduled-report contracts: a plug-in's editor of its report
// settings is an IReportSettingsController, the analyst client that makes one an IReportSettingsControlFactory
// (091's VitClient names it IScheduledReportsClient).
global using IScheduledReportSettingsControl = IReportSettingsController;
global using IPluginSettingsProvider = IReportSettingsControlFactory;
global using IScheduledReportsClient = IReportSettingsControlFactory;
