/*
 * A Start and Stop contract plus a settable DeviceFound callback for discovered devices.
 */
namespace Basic
{
    public interface IDeviceNotifier
    {
        void Start();

        void Stop();

        DeviceFoundHandler DeviceFound { get; set; }
    }
}
