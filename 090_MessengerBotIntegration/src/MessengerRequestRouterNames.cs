// MessengerRequestRouter's contracts stand under these names: the server status service is registered as
// IAvailabilityStatus (SingleServerConfigModule), the IP device pack info is 095's IpDevicePackInfo.
global using IServerStatusService = IAvailabilityStatus;
global using IIpDevicePackInfo = IpDevicePackInfo;
