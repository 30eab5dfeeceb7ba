/// <summary>
/// Receives one device's IDeviceInfo; IDeviceNotifier exposes it as DeviceChanged.
/// </summary>
public delegate void DeviceEventHandler(IDeviceInfo device);
