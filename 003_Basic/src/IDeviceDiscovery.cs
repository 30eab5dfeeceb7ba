/// <summary>
/// Raises DeviceFound for devices seen between StartDiscovery and StopDiscovery.
/// </summary>
public interface IDeviceDiscovery
{
    void StartDiscovery();
    void StopDiscovery();
    /// <summary>
    /// Делегат для обработки новых устройств
    /// </summary>
    DeviceFoundHandler DeviceFound
    {
        get; set;
    }
}
