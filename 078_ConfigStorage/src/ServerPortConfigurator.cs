/*
 * Sets up the config storage plugin for one server port. ApplyServerPort runs the steps in a fixed
 * order. It logs which storage files exist and builds every component. It loads the videowall
 * license from active storage, upgrades or drops an old config, and applies the port. It then
 * attaches the storage server and starts a background task. That task pushes the port either into
 * local storage or to the remote storage, then starts the periodic sync loop. Events from the
 * synchronizer restart config loading. Each call to ApplyServerPort builds a fresh set of
 * components.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using ConfigStorage.StorageProviding;

internal class ServerPortConfigurator:
    IService,
    IPortConfigurator
    {
        private readonly IPlatformServicesProvider _platformServicesProvider;
        private readonly IRequestProcessorLocator _requestProcessorLocator;
        private readonly IAuthorizator _authorizator;
        private readonly ISingleServerConfigService _serverProvidingService;
        private readonly IConfigStorageService _configStorageService;
        private readonly ArchiveFramesReceiverFabric _archiveFramesReceiverFabric;

        /// <summary>
        /// These fields are assigned only in InitializeComponents, so they stay null until
        /// ApplyServerPort has run.
        /// </summary>
        private IServerConfigHandler _serverConfigHandler;
        private ConnectionTimeTracker _connectionTimeTracker;
        private VideowallLicenseChecker _videowallLicenseChecker;
        private ServerConfigCoordinator _serverConfigCoordinator;
        private ServerAvailabilityManager _serverAvailabilityManager;
        private ServerAvailabilityMonitor _serverAvailabilityMonitor;
        private SingleServerConfigSynchronizer _singleServerConfigSynchronizer;
        private ClientInfoReporter _clientInfoReporter;
        
        /// <summary>
        /// Set before InitializeComponents, which logs it. It is read later by the background port
        /// task and by OnStorageLocationChanged.
        /// </summary>
        private int _serverPort;

    public ServerPortConfigurator(
        ISingleServerConfigService serverProvidingService,
        IConfigStorageService configStorageService,
        ArchiveFramesReceiverFabric archiveFramesReceiverFabric,
        IPlatformServicesProvider platformServicesProvider,
        IRequestProcessorLocator requestProcessorLocator,
        IAuthorizator authorizator)
    {
        _platformServicesProvider = platformServicesProvider;
        _requestProcessorLocator = requestProcessorLocator;
        _authorizator = authorizator;
        _serverProvidingService = serverProvidingService;
        _configStorageService = configStorageService;
        _archiveFramesReceiverFabric = archiveFramesReceiverFabric;
    }

    /// <summary>
    /// InitializeComponents must come first, because every later step reads the fields it sets.
    /// StartPortSynchronization does not block, so the call returns while the port is still being
    /// written.
    /// </summary>
    public IPortSynchronizationResult ApplyServerPort(int port)
    {
        // Runs before any other step, so the log shows the files as they were at startup.
        LogStorageFiles();
        _serverPort = port;
        InitializeComponents();
        // Needs _configStorageService registered and _serverAvailabilityManager built, because a
        // corrupted storage sets its status to Error.
        InitializeVideowallLicense();
        UpgradeOldConfig();
        _serverConfigCoordinator.ApplyPort(port);
        AttachConfigStorageServer();
        StartPortSynchronization();
        _clientInfoReporter.StartReporting();
        _serverAvailabilityMonitor.StartLoadingConfig();

        // The availability manager itself is the result. The caller gets it while port
        // synchronization is still running in the background.
        return _serverAvailabilityManager;
    }

    private void LogStorageFiles()
    {
        var log = ApplicationLog.GetLogger("Application");

        // Paths are relative to the working directory. The storage info file sits under a doubled
        // "ServerConfigs" folder, while the other two sit under StoragePaths.StorageFolderName.
        var pathToStorageInfoCmnConfFile = Path.Combine("ServerConfigs", "ServerConfigs", StoragePaths.StorageInfoName);
        var existsStorageInfoCmnConfFile = File.Exists(pathToStorageInfoCmnConfFile);
        var pathToStorageStatusCmnConfFile = Path.Combine("ServerConfigs", StoragePaths.StorageFolderName, StoragePaths.StorageStatusName);
        var existsStorageStatusCmnConfFile = File.Exists(pathToStorageStatusCmnConfFile);
        var pathToMultiServerConfigCmnConfFile = Path.Combine("ServerConfigs", StoragePaths.StorageFolderName, StoragePaths.ConfigFileName);
        var existsMultiServerConfigCmnConfFile = File.Exists(pathToMultiServerConfigCmnConfFile);

        log.LogInfo("storage files: " +
                          $"\n\t 1) storage info: ({pathToStorageInfoCmnConfFile}) - {existsStorageInfoCmnConfFile}" +
                          $"\n\t 2) storage status: ({pathToStorageStatusCmnConfFile}) - {existsStorageStatusCmnConfFile}" +
                          $"\n\t 3) multi server config: ({pathToMultiServerConfigCmnConfFile}) - {existsMultiServerConfigCmnConfFile}");
    }

    private void InitializeComponents()
    {
        // The single server service and the config storage service get this one adapter instance,
        // so both work through the same config provider.
        var storingTasksExecutor = new ConfigStorageAdapter();
        // This single proxy is shared by the config handler, the availability manager and the
        // availability monitor.
        var storageActionProxy = new StorageConfigHandle(_platformServicesProvider.GetStorageActionExecutor());
        _serverConfigHandler = new IServerConfigHandler(storageActionProxy);
        _connectionTimeTracker = new ConnectionTimeTracker();
        _videowallLicenseChecker = new VideowallLicenseChecker(_serverProvidingService.GetDisabledFeaturesInfo());
        // In ServerProvidingService, Register is what sets the storage provider, so it comes
        // before every GetStorageProvider call below.
        _serverProvidingService.Register(storingTasksExecutor, _serverConfigHandler);
        // In ConfigStorageService2, GetStorage returns null until Register has run.
        // InitializeVideowallLicense relies on this call having happened.
        _configStorageService.Register(
            storingTasksExecutor,
            _connectionTimeTracker,
            _videowallLicenseChecker,
            _serverProvidingService.GetDisabledFeaturesInfo());
        _serverConfigCoordinator =
            new ServerConfigCoordinator(_serverProvidingService, _configStorageService);
        var proxyAwareLocator = new ProxyAwareRequestProcessorLocator(_requestProcessorLocator, _authorizator,
            _configStorageService, _serverProvidingService);
        _serverAvailabilityManager = new ServerAvailabilityManager(
            _serverProvidingService.GetStorageProvider(),
            _archiveFramesReceiverFabric,
            storageActionProxy,
            _serverProvidingService.SingleServerConfigReader,
            _configStorageService,
            proxyAwareLocator);
        // The notifier wraps the manager, so availability changes found by the monitor reach the
        // manager.
        var availabilityNotifier = new AvailabilityNotifier(_serverAvailabilityManager);
        _serverAvailabilityMonitor =
            new ServerAvailabilityMonitor(_serverProvidingService.GetStorageProvider(),
                _serverProvidingService.SingleServerConfigReader, availabilityNotifier,
                storageActionProxy);
        var singleServerConfigReader = _serverProvidingService.SingleServerConfigReader;
        var serverId = singleServerConfigReader.TryGetServerId();
        // A Guid.Empty id means no id is stored yet. A new one is generated, and this local value
        // is used for the synchronizer and the log line.
        if (Guid.Empty == serverId)
        {
            serverId = _serverProvidingService.SingleServerConfigWriter.GenerateNewServerId();
        }
        _singleServerConfigSynchronizer = new SingleServerConfigSynchronizer(
            _serverProvidingService.GetStorageProvider(),
            serverId,
            _serverAvailabilityManager,
            singleServerConfigReader);
        // Both handlers restart config loading on the monitor built above. They must be attached
        // before the sync loop starts in SynchronizeServerPort.
        _singleServerConfigSynchronizer.NewerSingleServerConfigDetected += OnNewerSingleServerConfigDetected;
        _singleServerConfigSynchronizer.StorageLocationChanged += OnStorageLocationChanged;
        _clientInfoReporter =
            new ClientInfoReporter(_serverProvidingService, _configStorageService);
        LoggerProvider.ServerLogger.LogInfo(
            $"Плагин ConfigStorage. serverId = {serverId}, serverPort = {_serverPort}");
    }

    /// <summary>
    /// Config loading is restarted first, and only then is the manager told about the newer config.
    /// </summary>
    private void OnNewerSingleServerConfigDetected(SingleServerConfig singleServerConfig)
    {
        _serverAvailabilityMonitor.StartLoadingConfig();
        _serverAvailabilityManager.NotifyAboutSingleServerConfigChanged(singleServerConfig);
    }

    private void StartPortSynchronization()
    {
        // LongRunning lets the scheduler give SynchronizeServerPort its own thread. The task is
        // neither stored nor awaited, so an exception that escapes its catch clauses faults the
        // task without reaching ApplyServerPort.
        Task task = new Task(SynchronizeServerPort, TaskCreationOptions.LongRunning);
        task.Start();
    }

    private void AttachConfigStorageServer()
    {
        // Must run after InitializeComponents, because both the storage provider and
        // _serverConfigHandler come from there.
        var executor = _serverProvidingService.GetStorageProvider().GetConfigStorageServer();
        _serverConfigHandler.SetConfigStorageServer(executor);
    }

    private void SendServerPortToStorage()
    {
        try
        {
            var serverId = _serverProvidingService.SingleServerConfigReader.TryGetServerId();
            _serverProvidingService.GetStorageProvider().GetConfigStorageServer().UpdateServerStatus(serverId, _serverPort);
        }
        catch (ConfigStorageException e)
        {
            LoggerProvider.LogException(e, "Ошибка при попытке отправить порт сервера на ЕХК.");
        }
    }

    private void EditPortInLocalStorage()
    {
        var serverId = _serverProvidingService.SingleServerConfigReader.TryGetServerId();
        var storageManager = _serverProvidingService.GetStorageProvider();
        var storageInfo = storageManager.GetStorageInfo();
        // The new address is the stored storage URL with its port replaced by _serverPort. The
        // auth info and storage id are carried over unchanged.
        var newUri = AddressHelper.ReplacePort(ClientConfigProvider.GetAddress(storageInfo.StorageUrl), _serverPort);
        var newStorageInfo = new StorageInfo(storageInfo.StorageAuthInfo, newUri, storageInfo.StorageId);
        LoggerProvider.ServerLogger.LogInfo($"ModifyStorageLocation from EditPortInLocalStorage: {newStorageInfo.StorageUrl}");
        // The edited info is saved first, and then the server status with the new port is written
        // through the config storage handler.
        storageManager.SaveStorageInfo(storageInfo.StorageAuthInfo, newStorageInfo);
        _configStorageService.GetStorageHandler().UpdateServerStatus(serverId, _serverPort);
    }

    private void OnStorageLocationChanged()
    {
        // A changed storage location means the port has to be applied again and the config
        // reloaded.
        _serverConfigCoordinator.ApplyPort(_serverPort);
        _serverAvailabilityMonitor.StartLoadingConfig();
    }

    private void UpgradeOldConfig()
    {
        var oldConfig = ServerConfigUpgrader.FindOldConfig();
        // Null means there is no old config, so there is nothing to upgrade or remove.
        if (oldConfig == null)
        {
            return;
        }

        var existsCmnConfFile = File.Exists(Path.Combine("ServerConfigs", "ServerConfigs", "SingleServerConfig.CmnConf"));
        // There are three cases. If the upgrade is forced, it runs. If it is not forced and
        // SingleServerConfig.CmnConf is absent, it runs. If it is not forced and the file exists,
        // the old config is removed instead. Both operands are evaluated, because & does not
        // short-circuit.
        if (!ClientConfigProvider.IsUpgradeForced() & existsCmnConfFile)
        {
            LoggerProvider.ServerLogger.LogInfo("Старый конфиг есть, но апгрейда не будет, так как есть singleServerConfFile. Удаляем старый конфиг.");
            ServerConfigUpgrader.RemoveOldConfig();
            return;
        }
        try
        {
            var serverId = _serverProvidingService.SingleServerConfigReader.TryGetServerId();

            var upgrader = new ServerConfigUpgrader(_serverProvidingService, _configStorageService);
            upgrader.Upgrade(serverId, oldConfig, _serverPort);
        }
        catch (Exception e)
        {
            ApplicationLog.LogException(e, "ЕХК: Ошибка при апгрейде старой конфигурации.");
        }
    }

    private void InitializeVideowallLicense()
    {
        var configStorage = _configStorageService.GetStorage();
        // When the storage is inactive, the license checker is left as constructed.
        if (!configStorage.GetStorageStatus().IsActive)
        {
            return;
        }
        try
        {
            var config = configStorage.GetConfig();
            _videowallLicenseChecker.UpdateVideowallLicense(config);
        }
        catch (ConfigStorageCorruptedException e)
        {
            ApplicationLog.LogException(e, "ЕХК: Ошибка при запуске хранилища конфигураций. Хранилище повреждено.");
            _serverAvailabilityManager.SetAvailabilityStatus(AvailabilityStatus.Error);
        }
    }

    private void SynchronizeServerPort()
    {
        try
        {
            // When the storage provider reports available, the port is edited in local storage.
            // Otherwise it is sent to the remote storage server.
            var isSingleServer = _serverProvidingService.GetStorageProvider().IsAvailable();

            if (isSingleServer)
            {
                EditPortInLocalStorage();
            }
            else
            {
                SendServerPortToStorage();
            }
        }
        catch (ConfigStorageCorruptedException e)
        {
            ApplicationLog.LogException(e, "ЕХК: Хранилище повреждено. Не смогли актуализировать в нем порт текущего сервера.");
            _serverAvailabilityManager.SetAvailabilityStatus(AvailabilityStatus.Error);
        }
        catch(ConfigStorageException e)
        {
            LoggerProvider.LogException(e, "Ошибка при проверке актуальности серверного порта в ЕХК.");
        }
        finally
        {
            // The sync loop starts whatever the outcome above, even after an escaping exception.
            // It receives the synchronizer built in InitializeComponents and 5000 as its second
            // argument. The loop is not awaited.
            Task.Run(async () => await SingleServerConfigSynchronizer.RunSyncLoopAsync(_singleServerConfigSynchronizer, 5000));
        }
    }
}
