/*
 * Pairs Start and Stop with a settable DeviceChanged handler for device events.
 */
using Basic.Device.Doorphone;



public interface IDeviceNotifier
{
  void Start();
  void Stop();
  DeviceEventHandler DeviceChanged
  {
    get;
    set;
  }

}
