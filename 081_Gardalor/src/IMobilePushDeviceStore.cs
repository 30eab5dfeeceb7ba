/*
 * Declares a store of mobile push device records with enumeration, a membership test, and add and
 * remove methods that each return a boolean.
 */
using Gardalor;
using Gardalor.MobilePush;
using System.Collections.Generic;

public interface IMobilePushDeviceStore : IService
{
    IEnumerable<MobilePushDeviceInfo> Devices { get; }

    bool Contains(MobilePushDeviceInfo deviceInfo);

    bool Add(MobilePushDeviceInfo deviceInfo);

    bool Remove(MobilePushDeviceInfo deviceInfo);
}
