/*
 * Processes raw alarm-input data of a device-specific type TData and later frees its resources.
 */
using Basic.Device.Alarm;


using Basic.Device;



using System.Runtime.CompilerServices;


using System.Runtime.Versioning;

namespace Basic.Device.Alarm.DigitalInputs
{
  public interface IDigitalInputsHelper<TData>
  {
    void ProcessAlarmInData(TData rawAlarmInData);
    void FreeResources();
  }
}
