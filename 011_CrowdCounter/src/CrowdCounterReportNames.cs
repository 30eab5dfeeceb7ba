// The crowd counter report's marks are the report marks 019's heat map report uses: its short name's localization key
// and the analyst id it is attached to (65051ABD, the crowd counter's analyst client).
global using PluginShortNameAttribute = Gardalor.GUI.Reports.ReportShortNameAttribute;
global using PluginGuidAttribute = Gardalor.GUI.Reports.ReportPluginAttribute;
