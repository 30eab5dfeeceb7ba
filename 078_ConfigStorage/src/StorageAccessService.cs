/*
 * Keeps track of which config storage this server is attached to, persisting a StorageInfo through
 * a CycledFileKeeper at StoragePaths.ServerConfigsPath. Callers save or read that record, and the
 * LoadStorageSettings overloads turn it into ConfigStorageServerClient instances. When the stored
 * storage id equals this server's own id, the server is its own storage and clients are pointed at
 * localhost. Saving a non-detaching record notifies ConfigChangedCallback and then
 * AttachmentChanged.
 */
using System;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Util;
using ConfigStorage.Common;
using ConfigStorage.StorageProviding;
using Localization;

public class StorageAccessService : IService, IStorageService
{
    /// <summary>
    /// Single callback slot: assigning a new value replaces the previous one rather than adding to
    /// it.
    /// </summary>
    public Action ConfigChangedCallback
    {
        get => _configChangedCallback;
        set => _configChangedCallback = value;
    }

    private readonly CycledFileKeeper<StorageInfo> _storageUrlKeeper;
    private readonly ISingleServerConfigReader _singleServerConfigReader;
    private Action _configChangedCallback;

    public event Action AttachmentChanged;


    private readonly IMcLogger _logger = ConfigStorageLoggers.ConfigStorageServerLogger;

    public StorageAccessService(ISingleServerConfigReader singleServerConfigReader)
    {
        _singleServerConfigReader = singleServerConfigReader;
        _storageUrlKeeper = new CycledFileKeeper<StorageInfo>(StoragePaths.ServerConfigsPath, ConfigStorageLoggers.ConfigStorageServerLogger, false, false);
    }

    /// <summary>
    /// The rights check applies only when a single-server config can be read. If none exists, any
    /// caller may save storage info.
    /// </summary>
    public void SaveStorageInfo(AuthInfo authInfo, StorageInfo storageInfo)
    {
        var x = _singleServerConfigReader.TryGetSingleServerConfig();
        if (x != null && !CommonConfigExtensions.CanConfigure(x.Config, authInfo))
        {
            throw new ConfigStorageNoRigthsToConfigureException($@"User {authInfo} has no access rigths to configure (ModifyStorageLocation)");
        }
        // Сохраняем информацию о текущем ЕХК, к которому мы подключились.
        _logger.LogInfo($"Сохраняем доступ к ЕХК. Url: {storageInfo.StorageUrl}, StorageId: {storageInfo.StorageId}.");
        // A failed save is logged and then thrown, and no listeners are notified.
        if (!_storageUrlKeeper.TrySaveData(storageInfo))
        {
            _logger.LogInfo("Ошибка при сохранении storageInfo");
            throw new ConfigStorageException("Failed to save storage info");
        }
        // Saving an entry whose URL is empty, such as StorageInfo.Empty, means detaching, so
        // listeners are not told that the config changed. They are told only after the save
        // succeeded.
        if (storageInfo.StorageUrl != String.Empty)
        {
            ConfigChangedCallback?.Invoke();
            AttachmentChanged?.Invoke();
        }
    }

    /// <summary>
    /// Returns StorageInfo.Empty when the stored record cannot be read, so callers always get an
    /// object, never null.
    /// </summary>
    public StorageInfo GetStorageInfo()
    {
        if (_storageUrlKeeper.TryGetData(out StorageInfo storageInfo))
        {
            return storageInfo;
        }
        _logger.LogInfo("Ошибка при чтении storageInfo");
        return StorageInfo.Empty;
    }
    
    /// <summary>
    /// True only when this server's id equals the stored storage id, meaning this server is itself
    /// the storage.
    /// </summary>
    public bool IsStorageAvailable()
    {
        var serverId = _singleServerConfigReader.TryGetServerId();
        var currentStorageId = GetStorageInfo().StorageId;
        if(serverId.Equals(currentStorageId))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Uses the credentials saved with the storage record. The other overload lets the caller
    /// supply different ones.
    /// </summary>
    public IServerConfigClient LoadStorageSettings()
    {
        var authInfo = GetStorageInfo().StorageAuthInfo;
        return CreateClient(authInfo);
    }

    public IServerConfigClient LoadStorageSettings(AuthInfo authInfo)
    {
        return CreateClient(authInfo);
    }

    /// <summary>
    /// Skips CreateClient's localhost logic and uses the given URLs as they are, with the default
    /// 60 s timeout.
    /// </summary>
    public IServerConfigClient LoadStorageSettings(AuthInfo authInfo, ServerUrls serverUrls)
    {
        return new ConfigStorageServerClient(serverUrls, authInfo);
    }

    /// <summary>
    /// Reads the stored record twice, once for the location and once for the id, and picks the
    /// target URLs from whether this server is the storage.
    /// </summary>
    private IServerConfigClient CreateClient(AuthInfo authInfo)
    {
        var storageLocation = GetStorageInfo().StorageLocation;
        var networkProtocol = NetworkProtocolProvider.GetNetworkProtocol();
        var serverId = _singleServerConfigReader.TryGetServerId();
        var currentStorageId = GetStorageInfo().StorageId;
        ServerUrls urls;
        if (!serverId.Equals(currentStorageId))
        {
            urls = new ServerUrls(storageLocation, networkProtocol);
        }
        else
        {
            var serverUrl = storageLocation.GetServerUrl(networkProtocol);
            // When this server is the storage, the port comes from its own URL for the current
            // protocol, with 8080 as the fallback. For example, an empty URL gives localhost:8080.
            int localP2PPort = String.IsNullOrEmpty(serverUrl) ? 8080 : UrlHelper.GetPortFromUrl(serverUrl, 8080);
            urls = new ServerUrls(UrlBuilder.Localhost(localP2PPort));
        }
        return new ConfigStorageServerClient(urls, authInfo);
    }
}
