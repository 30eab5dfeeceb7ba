/*
 * Keeps the storage connection details (URL, storage id, credentials) in a file-backed keeper and
 * builds connections to the configuration storage from them. SaveStorageInfo checks that the
 * caller may configure and persists the new details. For a non-empty URL it then opens a
 * connection and starts the time sync handler with it. Reads fall back to an empty info when the
 * keeper cannot return data. When the current server's id equals the stored storage id,
 * connections use a local URL on the stored port instead of the stored URL.
 */
using System;
using Gardalor.AsyncHelper;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Util;
using ConfigStorage.StorageProviding;

internal class StorageLocationService : IStorageSessionManager
{
    private readonly ISingleServerConfigReader _singleServerConfigReader;
    private readonly IServerConfigHandler _serverTimeSyncRunner;
    private readonly CycledFileKeeper<StorageInfo> _storageUrlKeeper = new CycledFileKeeper<StorageInfo>(StoragePaths.ServerConfigsPath, LoggerProvider.ServerLogger, true, false);
    private readonly global::Gardalor.IMcLogger _logger = LoggerProvider.ServerLogger;

    public StorageLocationService(ISingleServerConfigReader singleServerConfigReader, IServerConfigHandler serverTimeSyncRunner)
    {
        _singleServerConfigReader = singleServerConfigReader;
        _serverTimeSyncRunner = serverTimeSyncRunner;
    }

    public void SaveStorageInfo(Gardalor.AuthInfo authInfo, StorageInfo storageInfo)
    {
        SingleServerConfig singleServerConfig = _singleServerConfigReader.TryGetSingleServerConfig();
        // Without a stored single-server config the rights check is skipped and any caller may
        // save.
        if (singleServerConfig != null && !ConfigExtensions.CanConfigure(singleServerConfig.Config, authInfo))
        {
            throw new ConfigStorageAuthException($"User {authInfo} has no access rigths to configure (ModifyStorageLocation)");
        }

        _logger.LogInfo($"Сохраняем доступ к ЕХК. Url: {storageInfo.StorageUrl}, StorageId: {storageInfo.StorageId}.");
        // The info is saved before the empty-URL check, so an empty URL is stored too, and then no
        // connection or time sync is started. A failed save throws before either.
        if (!_storageUrlKeeper.TrySaveData(storageInfo))
        {
            _logger.LogInfo("Ошибка при сохранении storageInfo");
            throw new ConfigStorageException("Failed to save storage info");
        }
        if (storageInfo.StorageUrl == string.Empty)
        {
            return;
        }

        IConfigStorageServer storageWebService = GetConfigStorageServer();
        _serverTimeSyncRunner.Run(storageWebService);
    }

    public StorageInfo GetStorageInfo()
    {
        if (_storageUrlKeeper.TryGetData(out StorageInfo storageInfo))
        {
            return storageInfo;
        }

        _logger.LogInfo("Ошибка при чтении storageInfo");
        // Every read of the info ends here when the keeper fails, so callers get an empty URL,
        // empty credentials and Guid.Empty instead of an exception.
        return new StorageInfo(Gardalor.AuthInfo.CreateFromStrings("", ""), string.Empty, Guid.Empty);
    }

    public bool IsAvailable()
    {
        // True when the server id equals the stored storage id, which is the same case in which
        // CreateConfigStorageServer connects to a local URL.
        Guid serverId = _singleServerConfigReader.TryGetServerId();
        Guid storageId = GetStorageInfo().StorageId;
        if (serverId.Equals(storageId))
        {
            return true;
        }

        return false;
    }

    public IConfigStorageServer GetConfigStorageServer()
    {
        Gardalor.AuthInfo authInfo = GetStorageInfo().StorageAuthInfo;
        return CreateConfigStorageServer(authInfo);
    }

    public IConfigStorageServer GetConfigStorageServer(Gardalor.AuthInfo authInfo)
    {
        return CreateConfigStorageServer(authInfo);
    }

    public IConfigStorageServer GetConfigStorageServer(Gardalor.AuthInfo authInfo, string url)
    {
        // Uses the given URL as it is, without the local-URL substitution done in
        // CreateConfigStorageServer, and with the same 60000 timeout argument.
        return new StorageConnection(url, authInfo, 60000);
    }

    private IConfigStorageServer CreateConfigStorageServer(Gardalor.AuthInfo authInfo)
    {
        string serverUrl;
        Guid id = _singleServerConfigReader.TryGetServerId();
        // GetStorageInfo reads the keeper on every call, so one connection may read it two or
        // three times.
        Guid storageId = GetStorageInfo().StorageId;
        if (!id.Equals(storageId))
        {
            serverUrl = GetStorageInfo().StorageUrl;
        }
        else
        {
            string localUrl = GetStorageInfo().StorageUrl;
            // The port comes from the stored URL through GetPortFromUrl, with 8080 as its default.
            // An empty or null URL skips parsing and uses 8080 directly.
            int storagePort = string.IsNullOrEmpty(localUrl) ? 8080 : ClientConfigProvider.GetPortFromUrl(localUrl, 8080);
            serverUrl = AddressHelper.GetLocalUrl(storagePort);
        }

        return new StorageConnection(serverUrl, authInfo, 60000);
    }
}
