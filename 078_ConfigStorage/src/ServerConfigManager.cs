/*
 * Starts the configuration-storage side of a server. Create stores the port settings and builds
 * the dependent components in SetupModules. It then checks storage availability, upgrades any
 * legacy configuration and makes sure storage exists. After that it updates the stored common
 * config if needed, starts time sync, a background monitoring task and the client-info,
 * server-list and monitoring loops, and returns the replication service. The same replication
 * service is later handed out through the provider-source interface, which throws until Create has
 * run. Event handlers wired in SetupModules re-run bootstrapping, restart the server-list updater
 * or restart time sync when the synchronizer or storage raises them.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Gardalor.Config;
using Gardalor.Util;

using ConfigStorage.StorageProviding;

using Gardalor;
using Gardalor.Util.TaskUtility;
using Gardalor.Network;
using Gardalor.ClientServer;

using Gardalor.ConfigProviding;
using Gardalor.Common;

internal class ServerConfigManager : Gardalor.IService, IServerConfigProviderSource
{
    /// <summary>
    /// Used both as the pause between retries in ActualizeServerStorageInformation and as the
    /// default delay given to the single-server sync loop.
    /// </summary>
    private const int DefaultUpdateIntervalMs = 5000;
    /// <summary>
    /// Chosen as the sync-loop delay only when the stored common config reports
    /// NeedUseIncreasedUpdateIntervals as true.
    /// </summary>
    private const int IncreasedUpdateIntervalMs = 60_000;
    private readonly PlatformServicesProvider _platformServicesProvider;
    private readonly IRequestProcessorLocator _requestProcessorLocator;
    private readonly IAuthorizator _authorizator;
    private readonly ServerConfigUpdaterProvider _serverConfigUpdaterProvider;
    private readonly IConfigService _configService;
    private readonly IConfigSynchronizer _configSynchronizer;
    private readonly IArchiveFramesReceiverFactory _archiveFramesReceiverFactory;
    private readonly PlatformInfoSource _platformInfoSource;
    private readonly CoreEventsDistributor _coreEventsDistributor;
    private readonly IServerReserving _serverReserving;
    private readonly IBlockHistory _connectedClientsInfoStorage;
    private readonly ServersUrlAvailabilityMonitor _serversUrlAvailabilityMonitor;
    private readonly ISingleUserConfigHashService _configHashService;

    /// <summary>
    /// These component fields are assigned in SetupModules and stay null until Create has called
    /// it.
    /// </summary>
    private TimeSyncScheduler _timeSyncScheduler;
    private TimedServersConnections _timedServersConnections;
    private VideowallLicenseChecker _videowallLicenseChecker;
    private StorageBootstrapper _storageBootstrapper;
    private ReplicationService _replicationService;
    private ServerAvailabilityReceiver _serverAvailabilityReceiver;
    private SingleServerConfigSynchronizer _singleServerConfigSynchronizer;
    private MonitoringPushLoop _monitoringPushLoop;
    private ServerClientsInfoService _serverClientsInfoService;
    /// <summary>
    /// Assigned at the start of Create, before SetupModules, which already reads the ports for its
    /// log line.
    /// </summary>
    private PortSettings _portSettings;

    /// <summary>
    /// Only stores the dependencies; the platform info source is fetched once here and reused for
    /// every later platform-information send.
    /// </summary>
    public ServerConfigManager(IConfigService serverProvidingService, IConfigSynchronizer configStorageService, IArchiveFramesReceiverFactory archiveFramesReceiverFabric, PlatformServicesProvider platformServicesProvider, IRequestProcessorLocator requestProcessorLocator, IAuthorizator authorizator, ServerConfigUpdaterProvider serverConfigUpdaterProvider, CoreEventsDistributor coreEventsDistributor, IServerReserving serverReserving, IBlockHistory singleServerConnectedClientsInfoStorage, ServersUrlAvailabilityMonitor serversUrlAvailabilityMonitor, ISingleUserConfigHashService synchronizedSingleUserConfigHashProvider)
    {
        _platformServicesProvider = platformServicesProvider;

        _configService = serverProvidingService;
        _configSynchronizer = configStorageService;
        _archiveFramesReceiverFactory = archiveFramesReceiverFabric;
        _requestProcessorLocator = requestProcessorLocator;
        _authorizator = authorizator;

        _serverConfigUpdaterProvider = serverConfigUpdaterProvider;

        _platformInfoSource = platformServicesProvider.GetPlatformInfoSource();
        _coreEventsDistributor = coreEventsDistributor;

        _serverReserving = serverReserving;
        _connectedClientsInfoStorage = singleServerConnectedClientsInfoStorage;
        _serversUrlAvailabilityMonitor = serversUrlAvailabilityMonitor;
        _configHashService = synchronizedSingleUserConfigHashProvider;
    }

    /// <summary>
    /// The order of steps matters. Port settings must be set before SetupModules. SetupModules must
    /// run before UpdateStorageLocationIfInternalServerInformationChange, which uses the videowall
    /// checker and replication service it creates. The returned object is the same replication
    /// service later served by GetServerConfigProvider.
    /// </summary>
    public ILicenseManager Create(PortSettings portSettings)
    {
        PrintFilesInfo();
        _portSettings = portSettings;

        SetupModules();
        UpdateStorageLocationIfInternalServerInformationChange();

        try
        {
            // Any exception from the availability check or from deactivation is ignored here so
            // startup carries on to the upgrade and bootstrap steps.
            if (!_configService.StorageService.IsStorageAvailable())
            {
                _configSynchronizer.ConfigSaver.DeactivateStorage();
            }
        }
        catch (Exception)
        { }
        
        // Legacy configuration is migrated before EnsureStorageAvailable runs, so the bootstrapper
        // sees the upgraded state.
        UpgradeOldConfigs();

        _storageBootstrapper.EnsureStorageAvailable(_portSettings);
        
        UpdateServerConfigIfNeeded();
        PassServerInformationToExternalStorage();
        // Starts the background task that pushes this server's ports and platform info to storage
        // and then launches the single-server sync loop; Create does not wait for it.
        RunServerServicesMonitoring();
        _serverClientsInfoService.Start();
        _serverAvailabilityReceiver.StartServerListUpdater();
        _monitoringPushLoop.Start();

        return _replicationService;
    }

    /// <summary>
    /// Leaves the config untouched when storage is inactive or when reading reports it corrupted or
    /// inactive. Otherwise the updater decides whether an update is needed, and the same object
    /// passed to Update is saved. Exceptions of other types from GetConfig propagate out of Create.
    /// </summary>
    private void UpdateServerConfigIfNeeded()
    {
        if (!_configSynchronizer.ConfigProvider.GetStorageStatus().IsActive)
        {
            return;
        }

        IServerConfigProvider configProvidingService = _configSynchronizer.ConfigProvider;

        CommonConfig commonConfig;
        try
        {
            commonConfig = configProvidingService.GetConfig();
        }
        catch (ConfigStorageCorruptedException)
        {
            return;
        }
        catch (ConfigStorageInactiveException)
        {
            return;
        }

        var serverConfigUpdater = _serverConfigUpdaterProvider.GetUpdater();

        if (!serverConfigUpdater.NeedToUpdate(commonConfig))
        {
            return;
        }

        serverConfigUpdater.Update(commonConfig);

        _configSynchronizer.ConfigSaver.SaveConfig(commonConfig);
    }

    /// <summary>
    /// Explicit interface implementation; the replication service exists only after Create has run
    /// SetupModules, so earlier calls throw.
    /// </summary>
    ILicenseManager IServerConfigProviderSource.GetServerConfigProvider()
    {
        if (_replicationService == null)
        {
            throw new GardalorException("Провайдер серверной конфиги не был создан с помощью функции Create до его получения.");
        }

        return _replicationService;
    }

    /// <summary>
    /// Logs whether three storage files exist, using paths relative to the current working
    /// directory; the result is only logged and changes nothing.
    /// </summary>
    private void PrintFilesInfo()
    {
        IMcLogger logger = ErrorReporter.GetLogger("Application");

        // Unlike the other two files, the storage info file is looked up under the nested
        // ServerConfigs folder rather than under the config storage folder.
        string storageMetaInfoPath = Path.Combine(
            "ServerConfigs",
            "ServerConfigs",
            StoragePaths.StorageInfoFileName);

        bool storageInfoFileExists = File.Exists(storageMetaInfoPath);

        string storageActivityParametersPath = Path.Combine(
            "ServerConfigs",
            StoragePaths.ConfigStorageFolderName,
            StoragePaths.StorageStatusFileName);

        bool storageStatusFileExists = File.Exists(storageActivityParametersPath);

        string storageMultiServerConfigPath = Path.Combine(
            "ServerConfigs",
            StoragePaths.ConfigStorageFolderName,
            StoragePaths.ConfigFileName);

        bool storageMultiServerConfigExists = File.Exists(storageMultiServerConfigPath);

        logger.LogInfo(
            $"storage files: " +
            $"\n\t 1) storage info: ({storageMetaInfoPath}) - {storageInfoFileExists}" +
            $"\n\t 2) storage status: ({storageActivityParametersPath}) - {storageStatusFileExists}" +
            $"\n\t 3) multi server config: ({storageMultiServerConfigPath}) - {storageMultiServerConfigExists}");
    }
    
    /// <summary>
    /// Builds every component and connects them. The config hash is refreshed before the shared
    /// ConfigService is handed to the config service and the synchronizer. The replication service
    /// is built before the reserving channel launcher, the server availability receiver and the
    /// single-server synchronizer, because each of them takes it directly or indirectly.
    /// </summary>
    private void SetupModules()
    {
        ConnectionSettings configStorageAccessor = _configService.ConnectionSettings;

        // This single instance is shared by the config service, the synchronizer, the replication
        // service, the availability receiver and the single-server synchronizer.
        var consoleMasterScenarios = new ConfigService(_configService);

        var backoffGenerationStragety = new TimeSynchronizer(_platformServicesProvider.GetTimeService());

        _timeSyncScheduler = new TimeSyncScheduler(backoffGenerationStragety);
        _timedServersConnections = new TimedServersConnections();
        _videowallLicenseChecker = new VideowallLicenseChecker(configStorageAccessor);

        var hrtimer = new MonitoringInfoSender();
        // The same pusher goes to the synchronizer and to the monitoring push loop, so both feed
        // one monitoring path.
        var reservingOptimizationsChecker = new MonitoringInfoPusher(_serversUrlAvailabilityMonitor, hrtimer);

#pragma warning disable
        _configHashService.RefreshConfigHash();

        _configService.HandleConfigUpdate(consoleMasterScenarios, _timeSyncScheduler);
        _configSynchronizer.SynchronizeServerConfig(consoleMasterScenarios, _timedServersConnections, _videowallLicenseChecker, configStorageAccessor, reservingOptimizationsChecker);
#pragma warning restore

        _storageBootstrapper = new StorageBootstrapper(_configService, _configSynchronizer, _platformInfoSource);

        var consoleServerRequestsProcessingOperators = new ProxyRequestRouter(_requestProcessorLocator, _authorizator, _configSynchronizer, _configService);

        _replicationService = new ReplicationService(_configService.StorageService, _archiveFramesReceiverFactory,
            consoleMasterScenarios, _configService.SingleServerConfigReader, _configSynchronizer, consoleServerRequestsProcessingOperators);

        var consoleEventsProcessingOperators = new ReservingChannelLauncher(_replicationService, _coreEventsDistributor);

        _serverAvailabilityReceiver = new ServerAvailabilityReceiver(_configService.StorageService,
            _configService.SingleServerConfigReader, consoleEventsProcessingOperators, consoleMasterScenarios, _serverReserving);

        _monitoringPushLoop = new MonitoringPushLoop(configStorageAccessor, _configService.StorageService,
           reservingOptimizationsChecker, _configSynchronizer.ConfigProvider);

        ISingleServerConfigReader singleServerConfigReader = _configService.SingleServerConfigReader;

        // Guid.Empty means no server id could be read; a freshly generated id is then used for the
        // synchronizer and the log line below.
        Guid serverId = singleServerConfigReader.TryGetServerId();

        if (Guid.Empty == serverId)
        {
            serverId = _configService.ServerIdProvider.GenerateServerId();
        }

        _singleServerConfigSynchronizer = new SingleServerConfigSynchronizer(_configService.StorageService, serverId,
            _replicationService, singleServerConfigReader, consoleMasterScenarios, _configService.SingleServerConfigWriter);

        // A newer single-server config restarts the server-list updater and is forwarded to
        // replication; a storage location change re-runs bootstrapping.
        _singleServerConfigSynchronizer.NewerSingleServerConfigDetected += OnNewerSingleServerConfigDetected;
        _singleServerConfigSynchronizer.StorageLocationChanged += OnArchiveDatabaseFormattedOnExternalStorage;

        IStorageService storageAccessor = _configService.StorageService;
        // A change of storage settings reloads the storage client and restarts periodic time sync
        // with it.
        storageAccessor.StorageSettingsChanged += RefreshArchiveFramesReceiver;

        _serverClientsInfoService = new ServerClientsInfoService(_configService, _configSynchronizer, _connectedClientsInfoStorage);

        ConfigStorageLoggers.ConfigStorageServerLogger.LogInfo(
            $"Плагин ConfigStorage. serverId = {serverId}, " +
            $"serverPort = {_portSettings.GetHttpPort()}, " +
            $"sslServerPort = {_portSettings.GetHttpsPort()}");
    }

    /// <summary>
    /// Restarts the server-list updater before notifying replication, passing the detected config
    /// unchanged.
    /// </summary>
    private void OnNewerSingleServerConfigDetected(SingleServerConfig singleServerConfig)
    {
        _serverAvailabilityReceiver.StartServerListUpdater();
        _replicationService.NotifyAboutSingleServerConfigChanged(singleServerConfig);
    }

    private void RunServerServicesMonitoring()
    {
        // Because LookAfterServerServices is async void, this task completes as soon as that
        // method reaches its first await; the remaining work continues without being tracked by
        // the task.
        var serverServiceTask = new Task(LookAfterServerServices, TaskCreationOptions.LongRunning);
        serverServiceTask.Start();
    }

    /// <summary>
    /// Loads the current storage client settings and starts periodic time sync against them.
    /// </summary>
    private void PassServerInformationToExternalStorage()
    {
        IServerConfigClient configStorageServerInformationProvider = _configService.StorageService.LoadStorageSettings();

        _timeSyncScheduler.StartPeriodicSync(configStorageServerInformationProvider);
    }

    /// <summary>
    /// Retries without an attempt limit until both the server state and the platform info are
    /// accepted. The server id, storage service and client settings are re-read on every pass, so
    /// changes made between attempts are picked up. Each failed attempt waits
    /// DefaultUpdateIntervalMs before the next one.
    /// </summary>
    private async Task ActualizeServerStorageInformation()
    {
        bool externalStorageServerInformationSuccessfullyPassed = false;

        while (!externalStorageServerInformationSuccessfullyPassed)
        {
            Guid serverId = _configService.SingleServerConfigReader.TryGetServerId();

            IStorageService storageService = _configService.StorageService;

            StorageInfo storageInfo = storageService.GetStorageInfo();

            // Storage info may be null here; it is then only not logged, and sending still
            // proceeds.
            if (storageInfo != null)
            {
                ConfigStorageLoggers.ConfigStorageServerLogger.LogInfo(
                    $"StorageLocation from EditPortInRemoteStorage: . Url: {storageInfo.StorageUrl}, " +
                    $"StorageId: {storageInfo.StorageId}");
            }

            IServerConfigClient configStorageServerInformationProvider = storageService.LoadStorageSettings();

            // The send runs through TaskLauncher as a long-running task so the blocking storage
            // calls do not occupy the awaiting context.
            externalStorageServerInformationSuccessfullyPassed = await TaskLauncher.RunLongRunningTaskAsync(
                () => SendServerInformation(configStorageServerInformationProvider, serverId));

            if (!externalStorageServerInformationSuccessfullyPassed)
            {
                await Task.Delay(DefaultUpdateIntervalMs);
            }
        }
    }

    /// <summary>
    /// Returns true only when both calls succeed. A ConfigStorageException is logged and yields
    /// false so the caller retries. Exceptions of other types propagate.
    /// </summary>
    private bool SendServerInformation(IServerConfigClient configStorageServerInformationProvider, Guid serverId)
    {
        try
        {
            configStorageServerInformationProvider.SaveServerState(serverId, _portSettings);
            configStorageServerInformationProvider.SendServerPlatformInformation(serverId, _platformInfoSource.PlatformInformation);

            return true;
        }
        catch (ConfigStorageException exception)
        {
            ConfigStorageLoggers.LogExceptionInfo(exception, "Ошибка при попытке актуализировать параметры сервера на ЕХК.");
            return false;
        }
    }

    /// <summary>
    /// Used when storage is available. It rebuilds this server's storage location from the host of
    /// the stored HttpUrl combined with this server's own HTTP and HTTPS ports, keeping the
    /// external URLs, auth info and storage id. It saves that location, then writes server state
    /// and platform info through the config saver.
    /// </summary>
    private void IsStorageServerInformationActual()
    {
        Guid serverId = _configService.SingleServerConfigReader.TryGetServerId();

        IStorageService storageService = _configService.StorageService;

        StorageInfo storageInfo = storageService.GetStorageInfo();

        string storageHost = storageInfo.StorageLocation.HttpUrl;

        string httpExternalUrl = storageInfo.StorageLocation.HttpExternalUrl;
        string httpsExternalUrl = storageInfo.StorageLocation.HttpsExternalUrl;

        string storageHostname = UrlHelper.GetHostFromUrl(storageHost);

        // The hostname comes from the storage URL, but the ports come from this server's port
        // settings, so a stored location with stale ports is rewritten with the current ones.
        string httpServerLocation = UrlBuilder.BuildUrl(storageHostname, _portSettings.GetHttpPort(), NetworkProtocol.HTTP);
        string httpServerIpcLocation = UrlBuilder.BuildUrl(storageHostname, _portSettings.GetHttpsPort(), NetworkProtocol.HTTPS);

        ServerLocation serverLocation = new ServerLocation(httpServerLocation, httpServerIpcLocation, httpExternalUrl, httpsExternalUrl);

        StorageInfo onLocalStorageServerStorageInfo = new StorageInfo(storageInfo.StorageAuthInfo, serverLocation, storageInfo.StorageId);

        ConfigStorageLoggers.ConfigStorageServerLogger.LogInfo($"ModifyStorageLocation from EditPortInLocalStorage: {onLocalStorageServerStorageInfo.StorageLocation.HttpUrl}");

        storageService.SaveStorageInfo(storageInfo.StorageAuthInfo, onLocalStorageServerStorageInfo);

        IConfigSaver externalStorageInformationProvider = _configSynchronizer.ConfigSaver;

        externalStorageInformationProvider.SaveServerState(serverId, _portSettings);
        externalStorageInformationProvider.SaveServerPlatformInformation(serverId, _platformInfoSource.PlatformInformation);
    }

    /// <summary>
    /// Storage being formatted or moved triggers the same bootstrap as startup, with the port
    /// settings from Create, followed by a restart of the server-list updater.
    /// </summary>
    private void OnArchiveDatabaseFormattedOnExternalStorage()
    {
        _storageBootstrapper.EnsureStorageAvailable(_portSettings);
        _serverAvailabilityReceiver.StartServerListUpdater();
    }

    /// <summary>
    /// With no legacy config nothing happens. Without global archive access but with an existing
    /// single-server config file, the legacy config is deleted without upgrading. Otherwise it is
    /// upgraded using the stored server id and HTTP port. Failures are logged and swallowed so
    /// startup continues.
    /// </summary>
    private void UpgradeOldConfigs()
    {
        CommonConfig commonConfigFromOldStorageSystem = ConfigUpgrader.FindOldConfig();

        if (commonConfigFromOldStorageSystem == null)
        {
            return;
        }

        string singleServerConfigFile = Path.Combine(
            "ServerConfigs",
            "ServerConfigs",
            "SingleServerConfig.CmnConf");

        bool singleServerConfigFileExists = File.Exists(singleServerConfigFile);

        bool storageActive = ArchiveAccessControl.HasGlobalArchiveAccess();

        if (!storageActive && singleServerConfigFileExists)
        {
            ConfigStorageLoggers.ConfigStorageServerLogger.LogInfo($"Старый конфиг есть, но апгрейда не будет, так как есть singleServerConfFile. Удаляем старый конфиг.");
            ConfigUpgrader.DeleteOldConfig();

            return;
        }

        try
        {
            Guid serverId = _configService.SingleServerConfigReader.TryGetServerId();

            var upgradeRunner =
                new ConfigUpgrader(_configService, _configSynchronizer);

            upgradeRunner.Upgrade(serverId, commonConfigFromOldStorageSystem, _portSettings.GetHttpPort());
        }
        catch (Exception exception)
        {
            ErrorReporter.LogError(exception, "ЕХК: Ошибка при апгрейде старой конфигурации.");
        }
    }

    /// <summary>
    /// Deactivates storage when it is unavailable, logging rather than throwing on failure. If
    /// storage is still active afterwards, the current config refreshes the videowall license. A
    /// corrupted store is reported to replication as Corrupted; other exceptions from GetConfig
    /// propagate to Create.
    /// </summary>
    private void UpdateStorageLocationIfInternalServerInformationChange()
    {
        try
        {
            bool actualized = _configService.StorageService.IsStorageAvailable();

            if (!actualized)
            {
                _configSynchronizer.ConfigSaver.DeactivateStorage();
            }
        }
        catch (Exception exception)
        {
            ErrorReporter.LogError(exception, "не удалось проверить, является ли текущий сервер ЕХК и деактивировать при необходимости");
        }

        IServerConfigProvider configProvidingService = _configSynchronizer.ConfigProvider;

        if (!configProvidingService.GetStorageStatus().IsActive)
        {
            return;
        }

        try
        {
            CommonConfig commonConfig = configProvidingService.GetConfig();

            _videowallLicenseChecker.UpdateVideowallLicense(commonConfig);
        }
        catch (ConfigStorageCorruptedException exception)
        {
            ErrorReporter.LogError(exception, "ЕХК: Ошибка при запуске хранилища конфигураций. Хранилище повреждено.");
            _replicationService.OnAvailabilityChanged(AvailabilityStatus.Corrupted);
        }
    }

    /// <summary>
    /// Does the same as PassServerInformationToExternalStorage, reloading the settings each time
    /// the storage settings change.
    /// </summary>
    private void RefreshArchiveFramesReceiver()
    {
        IServerConfigClient configStorageServerInformationProvider = _configService.StorageService.LoadStorageSettings();

        _timeSyncScheduler.StartPeriodicSync(configStorageServerInformationProvider);
    }

    /// <summary>
    /// Reads the interval flag first; a null config yields null and any read failure yields false,
    /// and both lead to the default delay. It then updates server information in storage, directly
    /// when storage is available or through the retry loop otherwise. Only ConfigStorageException
    /// types are caught there.
    /// </summary>
    private async void LookAfterServerServices()
    {
        bool? useIncreasedUpdateIntervals;
        try
        {
            useIncreasedUpdateIntervals = _configSynchronizer.ConfigProvider.GetConfig()?.NeedUseIncreasedUpdateIntervals;
        }
        catch
        {
            useIncreasedUpdateIntervals = false;
        }

        try
        {
            bool actualized = _configService.StorageService.IsStorageAvailable();

            if (actualized)
            {
                IsStorageServerInformationActual();
            }
            else
            {
                await ActualizeServerStorageInformation();
            }
        }
        catch (ConfigStorageCorruptedException exception)
        {
            ErrorReporter.LogError(exception, "ЕХК: Хранилище повреждено. Не смогли актуализировать в нем порт текущего сервера и список нереализованных на платформе функций.");
            _replicationService.OnAvailabilityChanged(AvailabilityStatus.Corrupted);
        }
        catch (ConfigStorageException exception)
        {
            ConfigStorageLoggers.LogExceptionInfo(exception, "Ошибка при проверке актуальности серверного порта и списка нереализованных на платформе функций в ЕХК.");
        }
        finally
        {
            // Only an explicit true selects the long delay: true gives 60000 ms, while false or
            // null gives 5000 ms.
            int delayTime = useIncreasedUpdateIntervals == true ? IncreasedUpdateIntervalMs : DefaultUpdateIntervalMs;

            // Runs in finally, so the sync loop starts whether the storage update succeeded or
            // failed with a caught exception; the returned task is discarded and not awaited.
            _ = Task.Run(() => SingleServerConfigSynchronizer.RunSyncLoopAsync(_singleServerConfigSynchronizer, delayTime));
        }
    }
}
