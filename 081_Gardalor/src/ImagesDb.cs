/*
 * Declares two service contracts. ILicenseReplicationProvider extends IReplicationArchiveProvider
 * with events for availability, replication servers added or removed by Guid and single-server
 * config changes, plus members for license parameters and server state. IMobilePushService lists
 * push devices and tries to register, unregister or update one, reporting success as a bool.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.MobilePush;
using ArchiveChannel;
using Common;
using Common.Service;
using GlobalConsts;
using ServiceContainer = Gardalor.ServiceContainer;

public interface ILicenseReplicationProvider : IReplicationArchiveProvider
{
    event Action<AvailabilityStatus> AvailabilityChanged;
    event Action<Guid> ReplicationServerRemoved;
    event Action<Guid> ReplicationServerAdded;
    event Action<SingleServerConfig> SingleServerConfigChanged; 
    IArchiveProvider ArchiveProvider { get; }
    void SaveLicenseParams(LicParams licParams);
    void SetServerState(ServerStates state);
    bool IsLicenseParamsIncorrect(LicParams licParams);
}

public interface IMobilePushService : IService
{
    IEnumerable<MobilePushDeviceInfo> PushDevices { get; }
    bool TryRegisterDevice(MobilePushDeviceInfo device);
    bool TryUnregisterDevice(MobilePushDeviceInfo device);
    bool TryUpdateDevice(MobilePushDeviceInfo device);
}
