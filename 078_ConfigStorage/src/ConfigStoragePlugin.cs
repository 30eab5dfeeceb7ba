/*
 * Builds and starts the config storage side of a server. Create wires storage, replication,
 * availability, monitoring and sync objects from the injected services, runs the startup steps in
 * a fixed order, and returns the replication service as the license store. The constructor only
 * stores dependencies, so every worker field stays null until Create calls CreateCoreMembers. The
 * synchronizer and storage events feed handlers that re-ensure storage, refresh availability or
 * restart the sync processor. The port update runs on a long-running task whose finally block
 * starts the periodic config sync loop.
 */
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Network;
using Gardalor.Util;
using ConfigStorage.StorageProviding;
using System;
using System.IO;
using System.Threading.Tasks;
using IArchiveFramesReceiverFabric = ArchiveFramesReceiverFabric;

internal class ConfigStoragePlugin : Gardalor.IService, IServerConfigProviderSource
{
   private readonly IPlatformServicesProvider _platformServicesProvider;
   private readonly IRequestProcessorLocator requestProcessorLocator;
   private readonly IAuthorizator _authorizator;
   private readonly IConfigServiceHost _serverProvidingService;
   private readonly IServiceInitializer _configStorageService;
   private readonly IArchiveFramesReceiverFabric _archiveFramesReceiverFabric;
   private readonly DisabledFeaturesInfo _disabledFeaturesInfo;
   private readonly ICommonConfigReader _commonConfigReader;

   /// <summary>
   /// Set in CreateCoreMembers and null before Create, which is why Stop uses null-conditional
   /// calls.
   /// </summary>
   private ServerProvidingWorker _storageSyncProcessor;
   private TimedServersConnectionsTracker _serversConnectionsTracker;
   private VideowallLicenseProtector _videowallLicenseProtector;
   private ServerStorageInitializer _serverStorageInitializer;
   private ClusterReplicationService _clusterReplicationService;
   private ServerAvailabilityReceiver _serverAvailabilityReceiver;
   private ServerConfigSynchronizer _singleServerConfigProvider;
   private MonitoringReporter _monitoringReporter;
   private ServerClientsInfoSender _serverClientsInfoSender;
   /// <summary>
   /// Port given to Create; CreateCoreMembers logs it, and the upgrade, the port updates and
   /// OnStorageChanged read it, so it must be set before any of them.
   /// </summary>
   private int _serverPort;

   public ConfigStoragePlugin(
      IConfigServiceHost serverProvidingService,
      IServiceInitializer configStorageService,
      IArchiveFramesReceiverFabric archiveFramesReceiverFabric,
      IPlatformServicesProvider platformServicesProvider,
      DisabledFeaturesInfo disabledFeaturesInfo,
      IRequestProcessorLocator requestProcessorLocator,
      IAuthorizator authorizator,
      ICommonConfigReader commonConfigReader)
   {
      _platformServicesProvider = platformServicesProvider;
      _serverProvidingService = serverProvidingService;
      _configStorageService = configStorageService;
      _archiveFramesReceiverFabric = archiveFramesReceiverFabric;
      _disabledFeaturesInfo = disabledFeaturesInfo;
      this.requestProcessorLocator = requestProcessorLocator;
      _authorizator = authorizator;
      _commonConfigReader = commonConfigReader;
   }

   /// <summary>
   /// The order matters because each later step uses objects built by CreateCoreMembers, and
   /// _serverPort is assigned first because CreateCoreMembers logs it. The monitoring task is not
   /// awaited, so Create returns while reporting starts, and any failure there never reaches the
   /// caller.
   /// </summary>
   public ILicenseStore Create(int port)
   {
      LogFilesInfo();
      _serverPort = port;
      CreateCoreMembers();
      UpdateElvClusterLicenseIfRequired();
      RestoreAfterDatabaseCorruption();
      _serverStorageInitializer.EnsureCurrentServerStorage(port);
      StartStorageSync();
      StartPortUpdateTask();
      _serverClientsInfoSender.Start();
      _serverAvailabilityReceiver.Refresh();

      Task.Run(() => StartMonitoringReporting());

      return _clusterReplicationService;
   }

   /// <summary>
   /// Returns the same instance that Create returned, and throws GardalorException if Create has
   /// not run yet.
   /// </summary>
   ILicenseStore IServerConfigProviderSource.GetServerConfigProvider()
   {
      if (_clusterReplicationService == null)
      {
         throw new GardalorException("Провайдер серверной конфиги не был создан с помощью функции Create до его получения.");
      }

      return _clusterReplicationService;
   }

   /// <summary>
   /// Paths are relative to the working directory. The first uses fixed folder names, while the
   /// other two use the configured storage folder name, so the log shows which of the three files
   /// exist at startup.
   /// </summary>
   private void LogFilesInfo()
   {
      IMcLogger _logger = ErrorLogger.GetLogger("Application");
      string storageInformationFilePath = Path.Combine("ServerConfigs", "ServerConfigs", ConfigStoragePaths.StorageInfoFileName);
      var storageInformationFile = File.Exists(storageInformationFilePath);

      string storageStatusFilePath = Path.Combine( "ServerConfigs", ConfigStoragePaths.ConfigStorageFolderName, ConfigStoragePaths.StorageStatusFileName);
      var storageStatusFile = File.Exists(storageStatusFilePath);

      string multiServerConfigInfoFilePath = Path.Combine("ServerConfigs", ConfigStoragePaths.ConfigStorageFolderName, ConfigStoragePaths.ConfigFileName);
      var multiServerConfigInfoFile = File.Exists(multiServerConfigInfoFilePath);

      _logger.LogInfo("storage files: " + $"\n\t 1) storage info: ({storageInformationFilePath}) - {storageInformationFile}" + $"\n\t 2) storage status: ({storageStatusFilePath}) - {storageStatusFile}" + $"\n\t 3) multi server config: ({multiServerConfigInfoFilePath}) - {multiServerConfigInfoFile}");
   }

   /// <summary>
   /// One ConfigService is shared by the host, the replication service and the availability
   /// receiver. Both Initialize calls must come before anything reads StorageStatus or
   /// StorageAccess, because in ConfigStorageServiceInitializer those return the reader that
   /// Initialize creates.
   /// </summary>
   private void CreateCoreMembers()
   {
      var configService = new ConfigService(_disabledFeaturesInfo, _serverProvidingService);
      var timeSynchronizer = new TimeSynchronizer(_platformServicesProvider.GetTimeProvider());

      _storageSyncProcessor = new ServerProvidingWorker(timeSynchronizer);
      _serversConnectionsTracker = new TimedServersConnectionsTracker();
      _videowallLicenseProtector = new VideowallLicenseProtector(_serverProvidingService.DisabledFeaturesInfo);

      _serverProvidingService.Initialize(configService, _storageSyncProcessor);
      _configStorageService.Initialize(configService, _serversConnectionsTracker, _videowallLicenseProtector, _serverProvidingService.DisabledFeaturesInfo);

      _serverStorageInitializer = new ServerStorageInitializer(_serverProvidingService, _configStorageService);

      var requestProcessor = new ProxyAwareRequestProcessor(requestProcessorLocator, _authorizator, _configStorageService, _serverProvidingService);

      _clusterReplicationService = new ClusterReplicationService(
         _serverProvidingService.StorageService,
         _archiveFramesReceiverFabric,
         configService,
         _serverProvidingService.SingleServerConfigReader,
         _configStorageService,
         requestProcessor);

      var availabilityNotifier = new ReservingChannelLauncher(_clusterReplicationService);

      _serverAvailabilityReceiver = new ServerAvailabilityReceiver(
         _serverProvidingService.StorageService,
         _serverProvidingService.SingleServerConfigReader,
         availabilityNotifier,
         configService);

      _monitoringReporter = new MonitoringReporter(
         new MonitoringInfoPublisher(_disabledFeaturesInfo),
         _disabledFeaturesInfo,
         _configStorageService.StorageStatus,
         _serverProvidingService.StorageService);

      ISingleServerConfigReader singleServerConfigReader = _serverProvidingService.SingleServerConfigReader;
      // Only the synchronizer and the startup log get this fallback id. The other methods call
      // TryGetServerId themselves and can still see Guid.Empty.
      var serverId = singleServerConfigReader.TryGetServerId();

      if (serverId == Guid.Empty)
      {
         serverId = _serverProvidingService.ServerIdProvider.GetServerId();
      }

      _singleServerConfigProvider = new ServerConfigSynchronizer(
         _serverProvidingService.StorageService,
         serverId,
         _clusterReplicationService,
         singleServerConfigReader,
         _serverProvidingService.ConfigStorageService);
      // The handlers below use _serverAvailabilityReceiver, _clusterReplicationService and
      // _serverStorageInitializer, which are all built above this point.
      _singleServerConfigProvider.NewerSingleServerConfigDetected += OnNewerSingleServerConfigDetected;
      _singleServerConfigProvider.StorageChanged += OnStorageChanged;

      IStorageService storageService = _serverProvidingService.StorageService;
      storageService.AttachmentChanged += OnStorageAttachmentChanged;

      _serverClientsInfoSender = new ServerClientsInfoSender(_serverProvidingService, _configStorageService, _commonConfigReader);

      LoggerHub.ConfigStorageServerLogger.LogInfo($"Плагин ConfigStorage. serverId = {serverId}, serverPort = {_serverPort}");
   }

   /// <summary>
   /// Refreshes availability first, then hands the newer config to the replication service.
   /// </summary>
   private void OnNewerSingleServerConfigDetected(SingleServerConfig singleServerConfig)
   {
      _serverAvailabilityReceiver.Refresh();
      _clusterReplicationService.NotifyAboutSingleServerConfigChanged(singleServerConfig);
   }

   /// <summary>
   /// The server's stop: ends the loops Create started that do not watch the server's state (the clients' info sent to
   /// the store every 2 s, the time sync); the config sync loop ends once the server is Stopped.
   /// </summary>
   public void Stop()
   {
      _serverClientsInfoSender?.Stop();
      _storageSyncProcessor?.StopSync();
   }

   /// <summary>
   /// LongRunning asks the scheduler for a dedicated thread. The task first updates the stored port
   /// and then hands off to the sync loop.
   /// </summary>
   private void StartPortUpdateTask()
   {
      var task = new Task(UpdatePortAndStartSyncLoop, TaskCreationOptions.LongRunning);
      task.Start();
   }

   /// <summary>
   /// Loads a storage client from the current settings and starts the sync processor on it.
   /// OnStorageAttachmentChanged repeats this whenever the attachment changes.
   /// </summary>
   private void StartStorageSync()
   {
      IServerConfigClient receiver = _serverProvidingService.StorageService.LoadStorageSettings();
      _storageSyncProcessor.StartSync(receiver);
   }

   /// <summary>
   /// Chosen when the storage is not available here. It saves this server's port as its state
   /// through the storage client, logs a ConfigStorageException here, and lets other exception
   /// types propagate to UpdatePortAndStartSyncLoop.
   /// </summary>
   private void EditPortInRemoteStorage()
   {
      try
      {
         var serverId = _serverProvidingService.SingleServerConfigReader.TryGetServerId();
         IStorageService storageService = _serverProvidingService.StorageService;
         var storageInfo = storageService.GetStorageInfo();

         if (storageInfo != null)
         {
            LoggerHub.ConfigStorageServerLogger.LogInfo($"StorageLocation from EditPortInRemoteStorage: " + $". Url: {storageInfo.StorageUrl}, StorageId: {storageInfo.StorageId}");
         }

         storageService.LoadStorageSettings().SaveServerState(serverId, new Gardalor.ClientServer.PortSettings(_serverPort, 0));
      }
      catch (ConfigStorageException ex)
      {
         LoggerHub.LogExceptionWithMessage(ex, "Ошибка при попытке отправить порт сервера на ЕХК.");
      }
   }

   /// <summary>
   /// Chosen when the storage is available. It keeps the stored host, auth info and id, and
   /// replaces the port: a stored URL with host h becomes an HTTP URL with host h and _serverPort.
   /// It saves that URL and then records the port as this server's status.
   /// </summary>
   private void EditPortInLocalStorage()
   {
      var serverId = _serverProvidingService.SingleServerConfigReader.TryGetServerId();
      IStorageService storageService = _serverProvidingService.StorageService;
      var storageInfo = storageService.GetStorageInfo();
      var newUrl = UrlBuilder.BuildUrl(UrlHelper.GetHostFromUrl(storageInfo.StorageUrl), _serverPort, NetworkProtocol.Http);
      var newStorageInfo = new StorageInfo(storageInfo.StorageAuthInfo, new ServerLocation(newUrl, null), storageInfo.StorageId);
      
      LoggerHub.ConfigStorageServerLogger.LogInfo($"ModifyStorageLocation from EditPortInLocalStorage: {newStorageInfo.StorageUrl}");
      storageService.SaveStorageInfo(storageInfo.StorageAuthInfo, newStorageInfo);
      _configStorageService.StorageAccess.SetServerStatus(serverId, _serverPort);
   }

   /// <summary>
   /// Re-ensures this server's storage entry with the port from Create, then refreshes availability
   /// so it reflects the changed storage.
   /// </summary>
   private void OnStorageChanged()
   {
      _serverStorageInitializer.EnsureCurrentServerStorage(_serverPort);
      _serverAvailabilityReceiver.Refresh();
   }

   /// <summary>
   /// When an old config exists, it is upgraded, unless there is no global archive access and a
   /// single-server config file already exists; in that case the old files are deleted instead.
   /// Upgrade failures of any type are logged and startup goes on.
   /// </summary>
   private void RestoreAfterDatabaseCorruption()
   {
      CommonConfig oldConfig = ServerConfigUpgradeManager.FindOldConfig();

      if (oldConfig == null)
      {
         return;
      }

      var singleServerConfFileExists = File.Exists(Path.Combine("ServerConfigs", "ServerConfigs", "SingleServerConfig.CmnConf"));

      if (!ArchiveAccessControl.HasGlobalArchiveAccess() && singleServerConfFileExists)
      {
         LoggerHub.ConfigStorageServerLogger.LogInfo("Старый конфиг есть, но апгрейда не будет, так как есть singleServerConfFile. Удаляем старый конфиг.");
         ServerConfigUpgradeManager.DeleteOldConfigFiles();
         return;
      }

      try
      {
         var serverId = _serverProvidingService.SingleServerConfigReader.TryGetServerId();
         var restoreSettingsProcessor = new ServerConfigUpgradeManager(_serverProvidingService, _configStorageService);
         restoreSettingsProcessor.Upgrade(serverId, oldConfig, _serverPort);
      }
      catch (Exception ex)
      {
         ErrorLogger.LogException(ex, "ЕХК: Ошибка при апгрейде старой конфигурации.");
      }
   }

   /// <summary>
   /// Deactivates the storage when it is unavailable, logging any failure of that check. The
   /// videowall license is updated from the stored config only when the status is active. A
   /// corrupted storage marks replication NotAvailable instead of failing Create; exceptions from
   /// GetStorageStatus itself are not caught here.
   /// </summary>
   private void UpdateElvClusterLicenseIfRequired()
   {
      try
      {
         if (!_serverProvidingService.StorageService.IsStorageAvailable())
         {
            _configStorageService.StorageAccess.DeactivateStorage();
         }
      }
      catch (Exception ex)
      {
         ErrorLogger.LogException(ex, "не удалось проверить, является ли текущий сервер ЕХК и деактивировать при необходимости");
      }

      var storageStatusReader = _configStorageService.StorageStatus;
      
      if (storageStatusReader.GetStorageStatus().IsActive == false)
      {
         return;
      }

      try
      {
         var config = storageStatusReader.GetConfig();
         _videowallLicenseProtector.UpdateVideowallLicense(config);
      }
      catch (ConfigStorageCorruptedException ex)
      {
         ErrorLogger.LogException(ex, "ЕХК: Ошибка при запуске хранилища конфигураций. Хранилище повреждено.");
         _clusterReplicationService.NotifyAvailabilityChanged(AvailabilityStatus.NotAvailable);
      }
   }

   /// <summary>
   /// Create starts this through Task.Run without awaiting, so reporting faults are not observed
   /// there.
   /// </summary>
   private Task StartMonitoringReporting()
   {
      return _monitoringReporter.StartReporting();
   }

   private void OnStorageAttachmentChanged()
   {
      IServerConfigClient receiver = _serverProvidingService.StorageService.LoadStorageSettings();
      _storageSyncProcessor.StartSync(receiver);
   }

   /// <summary>
   /// Storage availability picks the local or the remote port update. A corrupted storage marks
   /// replication NotAvailable, and other storage errors are only logged. The finally block starts
   /// the sync loop in every case, including when an uncaught exception type leaves this method.
   /// </summary>
   private void UpdatePortAndStartSyncLoop()
   {
      try
      {
         if (_serverProvidingService.StorageService.IsStorageAvailable())
         {
            EditPortInLocalStorage();
         }
         else
         {
            EditPortInRemoteStorage();
         }
      }
      catch (ConfigStorageCorruptedException ex)
      {
         ErrorLogger.LogException(ex, "ЕХК: Хранилище повреждено. Не смогли актуализировать в нем порт текущего сервера.");
         _clusterReplicationService.NotifyAvailabilityChanged(AvailabilityStatus.NotAvailable);
      }
      catch (ConfigStorageException ex)
      {
         LoggerHub.LogExceptionWithMessage(ex, "Ошибка при проверке актуальности серверного порта в ЕХК.");
      }
      finally
      {
         Task.Run(() => StartSyncLoopAfterDelay());
      }
   }

   /// <summary>
   /// Passes the synchronizer built in CreateCoreMembers and 5000 to the shared loop, which Create
   /// never awaits.
   /// </summary>
   private Task StartSyncLoopAfterDelay()
   {
      return ServerConfigSynchronizer.RunSyncLoopAsync(_singleServerConfigProvider, 5000);
   }
}
