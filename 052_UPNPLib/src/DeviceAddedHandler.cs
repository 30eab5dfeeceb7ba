/// <summary>
/// Обработчик добавления устройства UPnP.
/// </summary>
public delegate void DeviceAddedHandler(UpnpDeviceEventArgs e);
