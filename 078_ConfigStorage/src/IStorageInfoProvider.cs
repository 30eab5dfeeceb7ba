/*
 * Reports whether storage info exists, returns it or sets it together with auth info, and creates
 * storage clients with no arguments, with auth info, or with auth info and a URL.
 */
using Gardalor;
using ConfigStorage.StorageProviding;

internal interface IStorageInfoProvider
{
    bool HasStorageInfo();
    StorageInfo GetStorageInfo();
    void SetStorageInfo(AuthInfo authInfo, StorageInfo storageInfo);
    IStorageClient CreateStorageClient();
    IStorageClient CreateStorageClient(AuthInfo authInfo);
    IStorageClient CreateStorageClient(AuthInfo authInfo, string url);
}
