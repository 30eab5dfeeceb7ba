/// <summary>
/// Monitor with Start and Stop calls and a settable DeviceFound callback of type DeviceHandler.
/// </summary>
public interface IDeviceMonitor
{
    void Start();
    void Stop();
    DeviceHandler DeviceFound { get; set; }
}
