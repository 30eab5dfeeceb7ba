// The 2D analyst client's names for built classes: its preview analyst is 008's server analyst (same id 3FD6A594),
// the channel part of its environment the analysts' PluginChannelSettings, its report editor 013's controller.
global using PeopleCountingVideoAnalyst = PeopleCountingAnalyst;
global using AnalystEnvironment = Gardalor.PluginChannelSettings;
global using IReportSettingsControl = IReportSettingsController;
