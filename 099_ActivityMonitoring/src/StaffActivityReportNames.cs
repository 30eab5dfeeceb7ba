// 099's staff activity report's marks: its id mark is the report mark 019's reports carry (the analyst it is attached
// to, C1E048A3, the activity monitoring analyst). Its zone data is ActivityMonitoringDataContext (the report's
// ActivityReportData holds one a zone; ActivityReportBuilder reads them back as such).
global using PluginIdAttribute = Gardalor.GUI.Reports.ReportPluginAttribute;
global using ZoneActivity = ActivityMonitoringDataContext;

// ActivityMonitoringReport.cs aliases these two (unused there); they stand in no other file: empty namespaces.
namespace Macroscop.SDK.Channel { }
namespace Macroscop.SDK.Server { }
