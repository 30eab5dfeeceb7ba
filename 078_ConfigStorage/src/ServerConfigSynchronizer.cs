/*
 * Keeps this server's cached single-server configuration in step with the shared storage by
 * polling it. RunSyncLoopAsync calls TrySynchronizeConfigWithStorage repeatedly. Each pass first
 * checks whether the server is still attached to the storage; if not, it clears the saved storage
 * location and raises StorageChanged. Otherwise it compares the storage's common-config RevId with
 * the cached SingleServerConfig, and on a difference it fetches the full common config, backs it
 * up, cuts out this server's part, caches it and publishes it through
 * NewerSingleServerConfigDetected. On a ConfigStorageException the pass probes for a moved storage
 * address, may re-save storage credentials and reports the server as Damaged.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using ConfigStorage.Common;
using ConfigStorage.StorageProviding;

internal class ServerConfigSynchronizer
{
    #region Private members

    /// <summary>
    /// Identifies this server in the storage's attachment status and common config. It is used to
    /// cut out the single-server config and in the HasServer checks.
    /// </summary>
    private readonly Guid _serverId;
    private readonly IStorageService _storageLocationService;
    private readonly IConfigChangeListener _singleServerController;
    private readonly ISingleServerConfigReader _singleServerConfigReader;
    private readonly IConfigStorageService _multiServerBackuper;
    /// <summary>
    /// Cache behind the SingleServerConfig property. SynchronizeConfigFromStorage replaces it when
    /// a newer revision is fetched.
    /// </summary>
    private SingleServerConfig _singleServerConfig;

    private SingleServerConfig SingleServerConfig
    {
        get
        {
            // Lazy load: while the reader keeps returning null, every access asks the reader
            // again, and callers must handle a null result.
            if (_singleServerConfig != null)
                return _singleServerConfig;

            _singleServerConfig = _singleServerConfigReader.TryGetSingleServerConfig();
            return _singleServerConfig;
        }
    }

    private readonly IMcLogger _logger = LoggerHub.ConfigStorageServerLogger;

    #endregion

    #region Interface

    /// <summary>
    /// All four services are required and a null one throws ArgumentNullException. serverId is
    /// stored as given, including Guid.Empty.
    /// </summary>
    public ServerConfigSynchronizer(
        IStorageService storageLocationService,
        Guid serverId,
        IConfigChangeListener singleServerController,
        ISingleServerConfigReader singleServerConfigReader,
        IConfigStorageService multiServerBackuper)
    {
        _serverId = serverId;
        if (storageLocationService == null)
            throw new ArgumentNullException(nameof(storageLocationService));

        _storageLocationService = storageLocationService;
        _multiServerBackuper = multiServerBackuper ?? throw new ArgumentNullException(nameof(multiServerBackuper));
        _singleServerController = singleServerController ?? throw new ArgumentNullException(nameof(singleServerController));
        _singleServerConfigReader = singleServerConfigReader ?? throw new ArgumentNullException(nameof(singleServerConfigReader));
    }

    /// <summary>
    /// Raised only by IsServerDetachedFromStorage, after the saved location has been replaced with
    /// StorageInfo.Empty. Handlers run synchronously on the sync pass's thread.
    /// </summary>
    public event Action StorageChanged;

    /// <summary>
    /// Событие произойдет если будет обнаружен факт того, что в хранилище появилась более новая версия SingleServerConfig
    /// </summary>
    public event Action<SingleServerConfig> NewerSingleServerConfigDetected;

    /// <summary>
    /// Returns once the server is Stopped (its stop). Each pass runs on its own long-running task, so a slow store call
    /// doesn't hold a pool thread. Any exception is logged and the loop goes on after the delay.
    /// </summary>
    public static async Task RunSyncLoopAsync(ServerConfigSynchronizer synchronizer, int delayMilliseconds = 5000)
    {
        // The state is re-read before every pass, so a switch to Stopped during the delay ends the
        // loop once that delay completes. Stopping does not end the loop; passes simply return
        // early in that state.
        while (synchronizer._singleServerController.GetServerState() != ServerStates.Stopped)
        {
            try
            {
                // TrySynchronizeConfigWithStorage handles ConfigStorageException itself, so only
                // other exceptions come out of the await and reach the catch below.
                Task task = new Task(synchronizer.TrySynchronizeConfigWithStorage, TaskCreationOptions.LongRunning);
                task.Start();
                await task.ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex)
            {
                LoggerHub.LogExceptionWithMessage(
                    ex,
                    string.Format("Синхронизатор конфигурации. Непредвиденная ошибка, продолжаем синхронизацию через {0} ms {1}",
                        delayMilliseconds, ex));

            }

            // The delay follows both success and failure, so with the default 5000 ms a new pass
            // starts about 5 s after the previous one ended.
            await Task.Delay(delayMilliseconds).ConfigureAwait(continueOnCapturedContext: false);
        }
    }

    /// <summary>
    /// Order is state check, then attachment check, then revision check. Only
    /// ConfigStorageException is handled here; anything else propagates to the caller.
    /// </summary>
    public void TrySynchronizeConfigWithStorage()
    {
        // The sync check runs only outside the Stopped and Stopping states.
        if (_singleServerController.GetServerState() == ServerStates.Stopped ||
            _singleServerController.GetServerState() == ServerStates.Stopping)
            return;

        try
        {
            // A detached server returns here, so it never compares revisions against a storage it
            // no longer belongs to.
            if (IsServerDetachedFromStorage())
                return;

            CheckCommonConfigRevIdAndSynchronizeIfNeed();
        }
        catch (ConfigStorageException ex)
        {
            // The address probe logs and swallows its own errors, so the damage handling and
            // Damaged notice below still run.
            OnThereFailedConfigStorageOperation();
            // MarkServerAsDamaged runs only when the classifier returns the default value of its
            // result type. For every other classification the pass goes straight to the Damaged
            // notice.
            if (SingleServerConfigModifier.ClassifyException(ex) == default)
                MarkServerAsDamaged();
            // Damaged is sent for every ConfigStorageException. A later pass that loads the
            // storage settings successfully sends Ok again.
            _singleServerController.NotifyAvailabilityChanged(AvailabilityStatus.Damaged);
            LoggerHub.LogExceptionWithMessage(ex, "Не удалось проверить, нужно ли обновлять серверный конфиг.");
        }
    }

    private void OnThereFailedConfigStorageOperation()
    {
        try
        {
            CheckOutdatedStorageAddress();
        }
        catch (Exception ex)
        {
            LoggerHub.LogExceptionWithMessage(ex, "Ошибка при проверке актуальный ли адрес ЕХК.");
        }
    }

    private bool IsServerDetachedFromStorage()
    {
        // Settings are loaded fresh on each call. Only the Attached status counts as attached; any
        // other status is treated as detached.
        if (_storageLocationService.LoadStorageSettings().ReceiveServerAttachmentStatus(_serverId) == ServerAttachmentStatus.Attached)
            return false;

        // The current auth info is passed along with StorageInfo.Empty, so the location is
        // replaced while the auth value given to SaveStorageInfo stays the one already saved.
        AuthInfo authInfo = _storageLocationService.GetStorageInfo().StorageAuthInfo;
        _logger.LogInfo($"ModifyStorageLocation from IsServerDetachedFromStorage: {StorageInfo.Empty.StorageUrl}");
        _storageLocationService.SaveStorageInfo(
            authInfo,
            StorageInfo.Empty);
        OnItemChanged();
        return true;
    }

    private void CheckCommonConfigRevIdAndSynchronizeIfNeed()
    {
        // If this load throws, Ok is not sent and the exception reaches
        // TrySynchronizeConfigWithStorage's handler.
        CommonConfigInfo storageCommonConfigInfo = _storageLocationService.LoadStorageSettings().ReceiveStorageCommonConfigInfo();
        _singleServerController.NotifyAvailabilityChanged(AvailabilityStatus.Ok);

        // Compares the storage's RevId with the cached config. The cached value may be null when
        // the reader had none.
        bool isRevIdChange = SingleServerConfigModifier.IsRevIdChange(
            storageCommonConfigInfo.RevId,
            SingleServerConfig);

        if (!isRevIdChange)
            return;

        // Reached only when the revisions differ; an equal RevId leaves the cache and events
        // untouched.
        SynchronizeConfigFromStorage();
    }

    /// <summary>
    /// Fetches the whole common config, then backs it up, logs it, caches this server's cut and
    /// raises the event, in that order. An exception at any step skips the remaining ones, so the
    /// event fires only after the backup succeeded.
    /// </summary>
    private void SynchronizeConfigFromStorage()
    {
        //здесь получаем не односерверный конфиг
        CommonConfig thereCommonConfig = _storageLocationService.LoadStorageSettings().ReceiveConfig();

        //извлекаем односерверный конфиг, который надо сохранить
        SingleServerConfig storageSingleServerConfig =
            CommonConfigExtensions.CutToSingleServersConfig(thereCommonConfig, _serverId);

        //делаем бекап конфигурации из репозитория в локальную папку
        CommonConfig backuperCommonConfig = thereCommonConfig.GetDeepCopy();
        // The backuper receives the GetDeepCopy result, not the fetched object that the
        // single-server config was cut from.
        _multiServerBackuper.MakeBackup(backuperCommonConfig);
        // Reads the channel count and RevId from the cut config, so a null Config or
        // ChannelsConfig would throw here, before the cache is updated.
        _logger.LogInfo($"SYNCRONIZER detected new singleServerConfig. secChannelsCount: {storageSingleServerConfig.Config.ChannelsConfig.SecChannels.Count()}, " +
                       $"revId: {storageSingleServerConfig.Config.RevId}");

        //далее, запоминаем односерверный конфиг и сигнализируем о том,
        //что обнаружена более новая конфигурация
        _singleServerConfig = storageSingleServerConfig;
        // The cache was replaced just above, before raising. The next pass therefore compares
        // against this RevId and does not report the same revision again.
        RaiseNewerConfigDetected(storageSingleServerConfig);
    }

    /// <summary>
    /// Asks the storage at the saved URL which URL it reports. If that URL differs from the saved
    /// one and IsCurrentServerUrl does not match it, the common config is read from the reported
    /// URL. If that config lists this server, the reported URL is saved as the new location.
    /// </summary>
    private void CheckOutdatedStorageAddress()
    {
        //проверим, а вдруг это старый ЕХК? Это возможно, когда сеть только поднялась,
        //а ЕХК отключен. Проверим его на предмет сохранившегося в нём IP ЕХК (возможно, он устарел)
        StorageInfo storageInfo = _storageLocationService.GetStorageInfo();
        string storageUrl = storageInfo.StorageUrl;
        AuthInfo authInfo = storageInfo.StorageAuthInfo;
        ConfigProvider configProvider = new ConfigProvider(storageUrl, authInfo, 60000);
        string url = configProvider.GetStorageUrl(false);
        // The IsCurrentServerUrl test keeps the saved location from being switched to a URL
        // recognised as this server's own.
        if (url != storageUrl && !ServerEndpoints.IsCurrentServerUrl(url))
        {
            // The storage id is requested from the provider built on the old URL and is stored
            // with the new location.
            Guid storageId = configProvider.GetStorageId();
            var hereConfigService = _storageLocationService.LoadStorageSettings(authInfo, new ServerUrls(url));
            CommonConfig storageCommonConfig = hereConfigService.ReceiveConfig();
            //если сервер есть в конфиге ЕХК по новому адресу, то изменим информацию о местоположении ЕХК
            if (storageCommonConfig.HasServer(_serverId))
            {
                StorageInfo newStorageInfo = new StorageInfo(authInfo, new ServerLocation(url, null), storageId);
                _logger.LogInfo($"ModifyStorageLocation from ModifyStorageLocationIfNeed: {newStorageInfo.StorageUrl}");
                _storageLocationService.SaveStorageInfo(authInfo, newStorageInfo);
            }
        }
    }

    /// <summary>
    /// Authenticates as the first user in the cached config whose group can configure. It reads the
    /// storage's common config and saves the existing location and id with the super-user
    /// credentials from that config. It returns without saving when there is no cached config or
    /// when the config at the saved URL does not list this server. Any exception is logged.
    /// </summary>
    private void MarkServerAsDamaged()
    {
        if (SingleServerConfig == null)
            return;

        try
        {
            // First throws InvalidOperationException when no user's group can configure; the catch
            // below logs it.
            User regularUser = SingleServerConfig.Config.Users.First(user => user.Group.CanConfigure);

            AuthInfo authInfo = regularUser.GetAuthInfo();
            CommonConfig storageCommonConfig = _storageLocationService.LoadStorageSettings(authInfo).ReceiveConfig();
            StorageInfo existingStorageInfo = _storageLocationService.GetStorageInfo();

            Guid storageId = existingStorageInfo.StorageId;
            string storageUrl = existingStorageInfo.StorageUrl;
            AuthInfo storageAuthInfo =
                AuthInfo.CreateFromStrings(storageCommonConfig.SuperUser, storageCommonConfig.SuperPass);

            // This second read targets the saved URL explicitly, and nothing is saved unless that
            // config contains this server.
            if (!_storageLocationService.LoadStorageSettings(authInfo, new ServerUrls(storageUrl)).ReceiveConfig().HasServer(_serverId))
                return;

            // Location and id are kept; only the auth part changes to the super-user credentials
            // read above.
            StorageInfo newStorageInfo = new StorageInfo(storageAuthInfo, existingStorageInfo.StorageLocation, storageId);
            _logger.LogInfo($"ModifyStorageLocation from TryModifyStorageLocationForFirstUserInConfig: {newStorageInfo.StorageUrl}");
            // The configuring user's auth is passed as the first argument, while the saved info
            // carries the super-user auth.
            _storageLocationService.SaveStorageInfo(authInfo, newStorageInfo);
        }
        catch (Exception ex)
        {
            LoggerHub.LogExceptionWithMessage(ex,
                "Синхронизатор конфигурации. Ошибка при модификации хранилища с первым пользователем");
        }
    }

    private void OnItemChanged()
    {
        StorageChanged?.Invoke();
    }

    private void RaiseNewerConfigDetected(SingleServerConfig newConfig)
    {
        NewerSingleServerConfigDetected?.Invoke(newConfig);
    }

    #endregion
}
