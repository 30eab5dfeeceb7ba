/*
 * Holds the set of mobile push devices: it lists them and registers, updates or removes one, and
 * each change returns a bool.
 */
using System.Collections.Generic;
using Gardalor;
using Gardalor.MobilePush;

public interface IMobilePushService : IService
{
  IEnumerable<MobilePushDeviceInfo> Devices { get; }

  bool RegisterDevice(MobilePushDeviceInfo deviceInfo);

  bool UpdateDevice(MobilePushDeviceInfo deviceInfo);

  bool RemoveDevice(MobilePushDeviceInfo deviceInfo);
}
