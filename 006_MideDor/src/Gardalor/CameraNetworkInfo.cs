// The drivers' name (006 UniviewNvr, EventsHelpers, OnvifFrameProvider.2) for 003's ConnectionParametersExtensions:
// the camera's IP address and ports read from ConnectionParameters (GetIpAddress, GetNetworkPortFromAddress,
// GetExternalNetworkPort).
global using CameraNetworkInfo = ConnectionParametersExtensions;
