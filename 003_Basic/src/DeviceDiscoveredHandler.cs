/// <summary>
/// Callback signature that receives the information for one discovered device.
/// </summary>
public delegate void DeviceDiscoveredHandler(IDeviceInfo device);
