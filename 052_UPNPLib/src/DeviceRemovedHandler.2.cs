/// <summary>
/// Обработчик удаления устройства UPnP.
/// </summary>
/// <param name="UDN">Полный путь устройства в UPNP</param>
public delegate void DeviceRemovedHandler(string UDN);
