// The queue counter report's marks are the report marks 019's heat map report uses:
// the analyst id it is attached to (AFB97843, 053's QueueCounterPlugin) and its short name's localization key.
global using ReportPluginAttribute = Gardalor.GUI.Reports.ReportPluginAttribute;
global using ReportShortNameAttribute = Gardalor.GUI.Reports.ReportShortNameAttribute;
