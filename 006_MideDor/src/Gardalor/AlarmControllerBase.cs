// AlarmControllerBase, as 006 alarm output controllers name their base (the constructor on the connection parameters,
// GetOutputsStates and a switching hook each names its own way), is 003's DigitalOutputsControllerBase.
global using AlarmControllerBase = DigitalOutputsControllerBase;
