// The queue counter report's marks (obfuscated names, not decoded) are the report marks 019's heat map report uses:
// the analyst id it is attached to (AFB97843, 053's QueueCounterPlugin) and its short name's localization key.
global using _adteHAfCnuhxfwTdpM4RD1fxPWu = Gardalor.GUI.Reports.ReportPluginAttribute;
global using _0kgJOTBUks6ZDrV9VnrUuDM7sfb = Gardalor.GUI.Reports.ReportShortNameAttribute;
