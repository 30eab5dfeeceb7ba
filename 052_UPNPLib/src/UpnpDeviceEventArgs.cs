using System;

/// <summary>
/// A found UPnP device, as handed to DeviceAddedHandler.
/// </summary>
public class UpnpDeviceEventArgs : EventArgs
{
    /// <summary>
    /// Описание устройства.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Тип устройства UPnP.
    /// </summary>
    public string Type { get; set; }
}
