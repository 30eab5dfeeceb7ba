// The capability providers' base as the 006 drivers name it: 003's NetworkDeviceBase.
global using CapabilitiesProviderBase = NetworkDeviceBase;
