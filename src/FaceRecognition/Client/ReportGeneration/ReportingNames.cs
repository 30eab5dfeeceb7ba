// The face clients' name for 013's maker of a scheduled report's settings editor (as 013's ScheduledReportNames.cs).
global using IReportingPluginExtender = IReportSettingsControlFactory;

// Named by LightClient's usings; its report types stand in FaceRecognition.Client.ScheduledReports.
namespace FaceRecognition.Client.ReportGeneration
{
}
