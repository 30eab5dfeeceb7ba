// IoDeviceBase, as 006 output controllers name their base (Capabilities, Address, ConParams, GetOutputsStates; each
// names its switching hook its own way: SetOutputState, SetAlarmOutput, SwitchOutput, renamed SetOutput where it comes in),
// is 003's DigitalOutputsControllerBase.
global using IoDeviceBase = DigitalOutputsControllerBase;
