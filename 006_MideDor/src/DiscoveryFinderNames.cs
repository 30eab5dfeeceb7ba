// The discovery finders as the camera plug-ins name them, joined to the built finders doing that work: DeviceDiscoveryKit
// pairs DefaultDeviceFinder, OnvifDeviceFinder and AdditionalDeviceFinder as OnvifDiscoveryKit pairs 003's UpnpFinder,
// OnvifDeviceFinder and BonjourFinder (the default UPnP search of RegexDiscoveryKit, and the additional Bonjour one).
global using DefaultDeviceFinder = UpnpFinder;
global using AdditionalDeviceFinder = BonjourFinder;
