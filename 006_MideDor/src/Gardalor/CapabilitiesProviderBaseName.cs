// The capability providers' base as the 006 drivers name it: the first commit's NetworkDeviceBase (003).
global using CapabilitiesProviderBase = NetworkDeviceBase;
