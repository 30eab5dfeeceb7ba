/// <summary>
/// Callback type that takes the descriptor of a discovered device.
/// </summary>
public delegate void DeviceFoundHandler(IDeviceDescriptor device);
