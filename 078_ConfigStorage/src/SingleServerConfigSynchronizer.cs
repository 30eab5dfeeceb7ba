/*
 * Keeps this server's local slice of a shared storage configuration in step with the storage, one
 * pass at a time. RunSyncLoopAsync calls SynchronizeServer endlessly with a pause between passes.
 * Each pass first checks that the server is still attached. It then compares the storage revision
 * with the cached single-server config and, on a change, downloads, backs up and cuts the full
 * config before raising NewerSingleServerConfigDetected. Finally it checks that the saved location
 * still reports the saved storage id, and otherwise tries to move to the location the storage
 * reports.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.ClientServer;
using Gardalor.Network;
using ConfigStorage.StorageProviding;

// ReSharper disable TryCastAlwaysSucceeds
// ReSharper disable ConvertIfStatementToConditionalTernaryExpression
// ReSharper disable InconsistentlySynchronizedField
// ReSharper disable RedundantNameQualifier
// ReSharper disable ConvertToAutoPropertyWhenPossible

/// <summary>
/// Глобальный синхронизатор
/// </summary>
internal class SingleServerConfigSynchronizer
{
    private readonly Guid _thisServerId;
    private readonly IStorageService _storageLocationService;
    private readonly ISingleServerNotifier _singleServerController;
    private readonly IConfigFileStorage _multiServerBackuper;
    private readonly IMcLogger _logger = ConfigStorageLoggers.ConfigStorageServerLogger;
    private readonly ISingleServerConfigReader _singleServerConfigReader;
    private readonly IUserConfigProvider _clientsConfigGetter;
    /// <summary>
    /// Shared by the revision check and the first-user fallback; filled lazily through
    /// SingleServerConfig and replaced on each new revision.
    /// </summary>
    private SingleServerConfig _singleServerConfig;

    public event Action StorageLocationChanged;
    public event Action<SingleServerConfig> NewerSingleServerConfigDetected;

    /// <summary>
    /// A null result from the reader is not cached, so the reader is asked again on every access
    /// until it returns a config.
    /// </summary>
    private SingleServerConfig SingleServerConfig
    {
        get
        {
            if (_singleServerConfig != null)
                return _singleServerConfig;
            _singleServerConfig = _singleServerConfigReader.TryGetSingleServerConfig();
            return _singleServerConfig;
        }
    }

    /// <summary>
    /// serverId is a Guid value type, so only the interface arguments need null checks.
    /// </summary>
    public SingleServerConfigSynchronizer(IStorageService storageLocationService, Guid serverId, ISingleServerNotifier singleServerController,
        ISingleServerConfigReader singleServerConfigReader, IConfigFileStorage multiServerBackuper, IUserConfigProvider clientsConfigGetter)
    {
        if (storageLocationService == null)
            throw new ArgumentNullException("storageLocationService");
        if (clientsConfigGetter == null)
            throw new ArgumentNullException("clientsConfigGetter");
        if (multiServerBackuper == null)
            throw new ArgumentNullException("multiServerBackuper");
        if (singleServerController == null)
            throw new ArgumentNullException("singleServerController");
        if (singleServerConfigReader == null)
            throw new ArgumentNullException("singleServerConfigReader");
        _storageLocationService = storageLocationService;
        _singleServerController = singleServerController;
        _singleServerConfigReader = singleServerConfigReader;
        _multiServerBackuper = multiServerBackuper;
        _clientsConfigGetter = clientsConfigGetter;
        _thisServerId = serverId;
    }

    /// <summary>
    /// Never returns; the returned task stays pending for the life of the process.
    /// </summary>
    public static async Task RunSyncLoopAsync(SingleServerConfigSynchronizer configSyncronizer, int delayMs = 5000)
    {
        while (true)
        {
            try
            {
                // The await ends only when the pass ends, so passes started by one loop never
                // overlap.
                await Task.Factory.StartNew(configSyncronizer.SynchronizeServer,
                  TaskCreationOptions.LongRunning).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                ConfigStorageLoggers.LogExceptionInfo(ex, string.Format("Синхронизатор конфигурации. Непредвиденная ошибка, продолжаем синхронизацию через {0} ms {1}", delayMs, ex));
            }
            // The pause follows every pass, failed or not; with the default 5000 a failing storage
            // is retried about every five seconds plus the pass time.
            await Task.Delay(delayMs).ConfigureAwait(false);
        }
        // ReSharper disable once FunctionNeverReturns
    }

    public void SynchronizeServer()
    {
        var stateChecker = _singleServerController;
        // While stopping or constructing, the pass is skipped without touching availability or
        // storage.
        if (stateChecker.ServerState == ServerStates.Stopping || stateChecker.ServerState == ServerStates.Constructing)
            return;
        try
        {
            if (IsServerDetachedFromStorage())
                return;
            // If the revision check throws ConfigStorageException, the location check below is
            // skipped for this pass; other exception types reach the catch in RunSyncLoopAsync.
            CheckAndGetNewerConfigIfNeed();
            CheckAndUseActualStorageUrl();
        }
        catch (ConfigStorageException cse)
        {
            // For this error kind, a new login is attempted with the first configuring user from
            // the cached config before availability is lowered.
            if (cse.Kind == StorageProvidingError.BadLogoffNoMoreExists)
                TryModifyStorageLocationForFirstUserInConfig();
            _singleServerController.OnAvailabilityChanged(Gardalor.Common.AvailabilityStatus.DelayedMessage);
            ConfigStorageLoggers.LogExceptionInfo(cse, "Не удалось проверить, нужно ли обновлять серверный конфиг.");
        }
    }

    private void CheckAndUseActualStorageUrl()
    {
        try
        {
            // Any failure here is logged and treated like a mismatched id, so
            // ModifyStorageLocationIfNeed still runs.
            var currentStorageInfo = _storageLocationService.GetStorageInfo();
            var currentLocation = currentStorageInfo.StorageLocation;
            var currentAuthInfo = currentStorageInfo.StorageAuthInfo;
            var protocol = NetworkProtocolProvider.GetNetworkProtocol();
            var configProvider = new ConfigProvider(new ServerUrls(currentLocation, protocol), currentAuthInfo);
            var serverId = configProvider.GetStorageId();
            // Equal ids mean the saved location still answers for the expected storage, so nothing
            // changes.
            if (currentStorageInfo.StorageId == serverId)
                return;
        }
        catch (Exception ex)
        {
            ConfigStorageLoggers.LogExceptionInfo(ex, "Ошибка при проверке актуальный ли адрес ЕХК.");
        }

        try
        {
            ModifyStorageLocationIfNeed();
        }
        catch (Exception ex)
        {
            ConfigStorageLoggers.LogExceptionInfo(ex, "Ошибка при попытке актуализировать адрес ЕХК.");
        }
    }

    private bool IsServerDetachedFromStorage()
    {
        // Any status other than AttachedToStorage counts as detached.
        var serverInfo = _storageLocationService.LoadStorageSettings().GetServerAttachmentStatus(_thisServerId);
        if (serverInfo == ServerAttachmentStatus.AttachedToStorage)
            return false;

        var authInfo = _storageLocationService.GetStorageInfo().StorageAuthInfo;
        ConfigStorageLoggers.ConfigStorageServerLogger.LogInfo(string.Format("ModifyStorageLocation from IsServerDetachedFromStorage: {0}",
            StorageInfo.Empty.StorageUrl));
        // The saved location is cleared but the current auth info is kept, then
        // StorageLocationChanged is raised.
        _storageLocationService.SaveStorageInfo(authInfo, StorageInfo.Empty);
        RaiseBadStorageUrlDetected();
        return true;
    }

    private void CheckAndGetNewerConfigIfNeed()
    {
        var commonConfigInfo = _storageLocationService.LoadStorageSettings().ReceiveStorageCommonConfigInfo();
        // Receiving the revision info is enough to report the server as available, before any
        // comparison.
        _singleServerController.OnAvailabilityChanged(Gardalor.Common.AvailabilityStatus.Available);

        var revId = commonConfigInfo.RevId;
        // When no config is cached yet, the lazy property reads one first, and that result is
        // passed to IsRevIdChange.
        if (!StorageExceptionHelper.IsRevIdChange(revId, SingleServerConfig))
            return;

        GetConfigAndCutToSingleServerAndSave();
    }

    private void GetConfigAndCutToSingleServerAndSave()
    {
        // The full config is unzipped once for the backup, while the cut works on the result of a
        // second unzip call.
        var zippedConfig = _storageLocationService.LoadStorageSettings().ReceiveStorageConfig();
        var unzippedCommonConfig = CommonConfigUnzipper.GetUnzippedConfig(zippedConfig);

        var singleServerConfig = CommonConfigExtensions.CutToSingleServersConfig(CommonConfigUnzipper.GetUnzippedConfig(zippedConfig),
            _thisServerId);

        // If the backup or ApplyConfigBytes throws, the cache is not replaced, so the same
        // revision is fetched again next pass.
        _multiServerBackuper.MakeBackup(unzippedCommonConfig);
        _clientsConfigGetter.ApplyConfigBytes(zippedConfig);

        _logger.LogInfo(string.Format("SYNCRONIZER detected new singleServerConfig. secChannelsCount: {0}, ",
            singleServerConfig.Config.ChannelsConfig.SecChannels.Count()) +
                        string.Format("revId: {0}", singleServerConfig.Config.RevId));
        // The cache is replaced before the event is raised, so later revision checks compare
        // against this revision.
        _singleServerConfig = singleServerConfig;
        _singleServerConfig.Config.CheckChannelBindingsInConfig();
        RaiseNewerConfigDetected(singleServerConfig);
    }

    
    private void ModifyStorageLocationIfNeed()
    {
        var storageInfo = _storageLocationService.GetStorageInfo();
        var currentLocation = storageInfo.StorageLocation;
        var protocol = NetworkProtocolProvider.GetNetworkProtocol();

        var currentServerUrls = new ServerUrls(currentLocation, protocol);
        var currentAutInfo = storageInfo.StorageAuthInfo;
        var configProvider = new ConfigProvider(currentServerUrls, currentAutInfo);
        // The current location is asked which location it reports for the storage.
        var netLocation = configProvider.GetStorageLocation(false);
        bool isDifferentLocation = !netLocation.Equals(currentLocation);
        bool isLocationIsMissing = UrlBuilder.IsEmptyLocation(netLocation);
        // A switch needs both a different location and a non-empty one; otherwise nothing is
        // saved.
        if (isDifferentLocation && !isLocationIsMissing)
        {
            var storageId = configProvider.GetStorageId();

            var serverUrls = new ServerUrls(netLocation, protocol);
            var storageService = _storageLocationService.LoadStorageSettings(
                currentAutInfo, serverUrls);
            var config = storageService.ReceiveConfig();
            // The new location is saved only if its config lists this server, together with the
            // storage id read from the old location.
            if (config.HasServer(_thisServerId))
            {
                var newStorageInfo = new StorageInfo(currentAutInfo, netLocation, storageId);
                ConfigStorageLoggers.ConfigStorageServerLogger.LogInfo(string.Format("ModifyStorageLocation from ModifyStorageLocationIfNeed: {0}", newStorageInfo.StorageLocation.HttpUrl));
                _storageLocationService.SaveStorageInfo(currentAutInfo, newStorageInfo);
            }
        }
    }

    private void TryModifyStorageLocationForFirstUserInConfig()
    {
        // Without a cached config there is no user list to fall back on.
        if (SingleServerConfig == null)
            return;
        try
        {
            // First throws when no user's group can configure; that exception is caught and logged
            // below.
            var configurator = SingleServerConfig.Config.Users.First(user => user.Group.CanConfigure);
            var authInfo = configurator.GetAuthInfo();
            var commonConfig = _storageLocationService.LoadStorageSettings(authInfo)
                .ReceiveConfig();
            var storageInfo = _storageLocationService.GetStorageInfo();
            var storageId = storageInfo.StorageId;
            var location = storageInfo.StorageLocation;
            // The saved storage info takes the super user credentials from the received config,
            // while the save call itself is made with the configurator's auth info.
            var authlessAuthInfo = AuthInfo.CreateFromStrings(
                commonConfig.SuperUser, commonConfig.SuperPass);
            var protocol = NetworkProtocolProvider.GetNetworkProtocol();
            var serverUrls = new ServerUrls(location, protocol);
            var storageService = _storageLocationService.LoadStorageSettings(authInfo, serverUrls);
            var config = storageService.ReceiveConfig();
            // The location and storage id stay as saved; only the credentials change, and only if
            // the config at that location lists this server.
            if (config.HasServer(_thisServerId))
            {
                var newStorageInfo = new StorageInfo(authlessAuthInfo, location, storageId);
                _logger.LogInfo(String.Format("ModifyStorageLocation from TryModifyStorageLocationForFirstUserInConfig: {0}", newStorageInfo.StorageUrl));
                _storageLocationService
                    .SaveStorageInfo(authInfo, newStorageInfo);
            }
        }
        catch (Exception ex)
        {
            ConfigStorageLoggers.LogExceptionInfo(ex, "Синхронизатор конфигурации. Ошибка при модификации хранилища с первым пользователем");
        }
    }

    private void RaiseBadStorageUrlDetected()
    {
        // Copying the delegate first keeps the null check and the call on the same subscriber
        // list.
        var handler = StorageLocationChanged;
        if (handler != null) handler();
    }

    private void RaiseNewerConfigDetected(SingleServerConfig newConfig)
    {
        var handler = NewerSingleServerConfigDetected;
        if (handler != null) handler(newConfig);
    }
}
