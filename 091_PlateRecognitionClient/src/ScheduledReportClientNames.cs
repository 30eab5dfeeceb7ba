// The names 091's newer VitClient gives to 013's scheduled-report contracts (as ScheduledReportNames.cs, 013): the editor
// of the report settings is an IReportSettingsController, the analyst client that makes one an IReportSettingsControlFactory.
global using BasicScheduledReportSettingsControl = IReportSettingsController;
global using IScheduledReportsAnalyst = IReportSettingsControlFactory;
