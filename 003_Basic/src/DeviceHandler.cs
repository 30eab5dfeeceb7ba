/// <summary>
/// Callback type that takes one device descriptor; IDeviceMonitor exposes it as DeviceFound.
/// </summary>
public delegate void DeviceHandler(IDeviceDescriptor device);
