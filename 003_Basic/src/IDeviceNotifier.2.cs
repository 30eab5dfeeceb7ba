/// <summary>
/// Starts and stops discovery, reporting devices through an assignable DeviceDiscovered delegate.
/// </summary>
public interface IDeviceNotifier
{
    void Subscribe();

    void Unsubscribe();

    DeviceDiscoveredHandler DeviceDiscovered { get; set; }
}
