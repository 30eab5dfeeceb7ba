/*
 * Declares a service that reports storage availability and info, updates that info with
 * credentials, and returns server clients using default credentials, given credentials, or
 * credentials plus URLs.
 */
using Gardalor;
using Gardalor.ClientServer;
using ConfigStorage.StorageProviding;

internal interface IStorageInfoService : IService
{
    bool IsStorageAvailable();
    StorageInfo GetStorageInfo();
    void SetStorageInfo(AuthInfo authInfo, StorageInfo storageInfo);
    IServerConfigClient GetServerConnection();
    IServerConfigClient GetServerConnection(AuthInfo authInfo);
    IServerConfigClient GetServerConnection(AuthInfo authInfo, ServerUrls serverUrls);
}
