// PtzDeviceBase, the base 18 of the first commit's 006 PTZ drivers name, is 003's PtzControllerBase (the built base of
// the CGI PTZ controllers: address, credentials, capabilities, presets, the continuous-move hooks); each file's own
// names for its hooks are renamed in it to the built ones (README).
global using PtzDeviceBase = PtzControllerBase;
