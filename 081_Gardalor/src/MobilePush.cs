/*
 * Contracts for mobile push: a sender for batches of runnable messages, and a device registry
 * whose register, unregister and update calls return a bool result.
 */
using System.Collections.Generic;
using Gardalor;
using Gardalor.MobilePush;

public interface IMobilePushSender : IService
{
    void SendMessages(IEnumerable<MobilePushRunnableMessage> messages);
}

public interface IMobilePushDeviceRegistry : IService
{
    IEnumerable<MobilePushDeviceInfo> Devices { get; }

    bool RegisterDevice(MobilePushDeviceInfo device);

    bool UnregisterDevice(MobilePushDeviceInfo device);

    bool UpdateDevice(MobilePushDeviceInfo device);
}
