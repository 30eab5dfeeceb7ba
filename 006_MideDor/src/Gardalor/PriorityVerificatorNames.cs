// PriorityDeviceVerificator, as the 006 plug-ins name it (`new PriorityDeviceVerificator(priority, brandRegex, modelRegex,
// flags)`: AxisDevicePlugin, VeldedorPlugin.2, NoviCamPlugin, ...), is 003's PrioritizedRegexVerificator (the same
// constructor: brand and model regexes ordered by the priority's value).
global using PriorityDeviceVerificator = PrioritizedRegexVerificator;
