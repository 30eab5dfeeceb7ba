/*
 * Callback signature that hands one discovered device, as IDeviceInfo, to a subscriber.
 */
namespace Basic
{
    public delegate void DeviceFoundHandler(IDeviceInfo device);
}
