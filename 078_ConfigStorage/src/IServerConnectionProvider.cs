using Gardalor;
using Gardalor.ClientServer;
using ConfigStorage.StorageProviding;

/// <summary>
/// Declares a service that hands out server connections and holds storage info, which
/// SetStorageInfo replaces together with credentials.
/// </summary>
internal interface IServerConnectionProvider : IService
{
    bool IsConnectionReady();

    StorageInfo GetStorageInfo();

    void SetStorageInfo(AuthInfo authInfo, StorageInfo storageInfo);

    /// <summary>
    /// The three overloads differ only in how much is supplied: nothing, credentials, or
    /// credentials plus server URLs.
    /// </summary>
    IServerConnection GetServerConnection();

    IServerConnection GetServerConnection(AuthInfo authInfo);

    IServerConnection GetServerConnection(AuthInfo authInfo, ServerUrls serverUrls);
}
