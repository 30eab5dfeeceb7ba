/*
 * Declares a service that applies configuration to servers, given the storage, cache, license
 * checker and pusher.
 */
using Gardalor;

internal interface IConfigSyncHandler : IService
{
    void ApplyConfigToServers(IConfigFileStorage fileStorage, ConnectionTimeCache connectionTimeCache, VideowallLicenseChecker videowallLicenseChecker, IConfigStoragePrivate configStorage, IMonitoringInfoPusher monitoringInfoPusher);
}
