// PtzDeviceBase, the base 18 of 006's PTZ drivers name, is 003's PtzControllerBase (the built base of the CGI PTZ
// controllers: address, credentials, capabilities, presets, the continuous-move hooks); each file uses its names for the
// hooks (README).
global using PtzDeviceBase = PtzControllerBase;
