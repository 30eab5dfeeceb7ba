/*
 * A service that exposes registered push devices and tells, for given device info, whether it is
 * registered, active or blocked.
 */
using System.Collections.Generic;
using Gardalor;
using Gardalor.MobilePush;

public interface IMobilePushRegistry : IService
{
    IEnumerable<MobilePushDeviceInfo> Devices { get; }

    bool HasDevice(MobilePushDeviceInfo mobilePushDeviceInfo);

    bool IsDeviceActive(MobilePushDeviceInfo newInfo);

    bool IsDeviceBlocked(MobilePushDeviceInfo newData);
}
