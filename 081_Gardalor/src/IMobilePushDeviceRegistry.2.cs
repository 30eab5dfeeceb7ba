/*
 * Declares a service that checks, registers and unregisters a MobilePushDeviceInfo, each call
 * returning a bool, and enumerates the registered devices.
 */
using System.Collections.Generic;

using Gardalor.Extensions;
using Gardalor.MobilePush;

public interface IMobilePushDeviceRegistry : Gardalor.IService
{
  bool IsRegistered(MobilePushDeviceInfo deviceInfo);
  bool Register(MobilePushDeviceInfo deviceInfo);
  bool Unregister(MobilePushDeviceInfo deviceInfo);
  System.Collections.Generic.IEnumerable<MobilePushDeviceInfo> Devices { get; }
}
