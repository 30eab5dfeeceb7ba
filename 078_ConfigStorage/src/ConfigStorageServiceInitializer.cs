/*
 * Holds the storage objects created by Initialize. A single StorageReader serves as both the
 * writer and the reader view, and the registry, authorization service and publisher are exposed as
 * properties. All five properties are null until Initialize runs.
 */
using Gardalor;

// ReSharper disable once CheckNamespace
internal class ConfigStorageServiceInitializer : IServiceInitializer, IService
{
   private StorageReader _storageReader;

   public IConfigStorageWriter StorageAccess
   {
      get { return _storageReader; }
   }

   public IConfigStorageReader StorageStatus
   {
      get { return _storageReader; }
   }

   public ArchiveServerRegistry StorageSession { get; private set; }

   public AuthorizationService ServerProvider { get; private set; }

   public MonitoringInfoPublisher Authorizator { get; private set; }

   /// <summary>
   /// The reader is created before the authorization service because that service takes
   /// StorageStatus, which returns the reader.
   /// </summary>
   public void Initialize(
      IConfigStorageService configStorageService,
      TimedServersConnectionsTracker serversConnectionsTracker,
      VideowallLicenseProtector videowallLicenseProtector,
      DisabledFeaturesInfo disabledFeaturesInfo)
   {
      var configStorage = new ConfigStorage2(StoragePaths.AlternatePaths, LoggerHub.ConfigStorageConfigLogger);
      Authorizator = new MonitoringInfoPublisher(disabledFeaturesInfo);
      _storageReader = new StorageReader(serversConnectionsTracker, configStorageService, videowallLicenseProtector, configStorage, Authorizator, disabledFeaturesInfo);
      ServerProvider = new AuthorizationService(StorageStatus, new Gardalor.ConfigProviding.ConnectionSettings());
      StorageSession = new ArchiveServerRegistry();
   }
}
