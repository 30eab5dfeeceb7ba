/*
 * Holds one server's configuration collaborators and hands them out through getters;
 * ConfigUpgrader reads them once, in its own constructor. The writer, the storage-location
 * service, the connection settings and the app-config provider are set at construction. The backup
 * service stays null until HandleConfigUpdate stores one and builds ConfigBackuper over it. A
 * consumer created before that call therefore keeps a null backup service.
 */
using System;

using Gardalor;
using Gardalor.ConfigProviding;

internal partial class SingleServerConfigService : IService, IConfigService
{
    private readonly ISingleServerConfigWriter _singleServerConfigWriter;

    private IStorageService _configStorageLocationService;

    private IConfigFileStorage _configStorageService;

    private readonly ConnectionSettings _productTypeServicesProvider;

    private IUserConfigProvider _videowallConfigProvider;

    private readonly IAppConfigProvider _appConfigProvider;

    /// <summary>
    /// Every argument must be non-null. The reader is checked like the others but is kept only in
    /// the SingleServerConfigReader property.
    /// </summary>
    public SingleServerConfigService(ISingleServerConfigReader singleServerConfigReader, ISingleServerConfigWriter singleServerConfigWriter, IStorageService storageLocationService, ConnectionSettings productTypeServicesProvider, IAppConfigProvider appConfigProvider)
    {
        if (singleServerConfigReader == null)
        {
            throw new ArgumentNullException("singleServerConfigReader");
        }

        if (singleServerConfigWriter == null)
        {
            throw new ArgumentNullException("singleServerConfigWriter");
        }

        if (storageLocationService == null)
        {
            throw new ArgumentNullException("storageLocationService");
        }

        if (productTypeServicesProvider == null)
        {
            throw new ArgumentNullException("productTypeServicesProvider");
        }

        if (appConfigProvider == null)
        {
            throw new ArgumentNullException("appConfigProvider");
        }

        // The storage-location service is not readonly because the private
        // SetStorageLocationService can replace it after construction.
        _configStorageLocationService = storageLocationService;
        SingleServerConfigReader = singleServerConfigReader;
        _singleServerConfigWriter = singleServerConfigWriter;
        _productTypeServicesProvider = productTypeServicesProvider;
        _appConfigProvider = appConfigProvider;
    }

    public ISingleServerConfigReader SingleServerConfigReader { get; }

    public ISingleServerConfigWriter GetSingleServerConfigWriter()
    {
        return _singleServerConfigWriter;
    }

    public IStorageService GetStorageLocationService()
    {
        return _configStorageLocationService;
    }

    private void SetStorageLocationService(IStorageService value)
    {
        _configStorageLocationService = value;
    }

    public IConfigFileStorage GetBackupService()
    {
        return _configStorageService;
    }

    private void SetBackupService(IConfigFileStorage value)
    {
        _configStorageService = value;
    }

    public ConnectionSettings GetProductTypeServicesProvider()
    {
        return _productTypeServicesProvider;
    }

    /// <summary>
    /// Returns null unless SetVideowallConfigProvider has stored a value, because the constructor
    /// leaves this field unset.
    /// </summary>
    public IUserConfigProvider GetVideowallConfigProvider()
    {
        return _videowallConfigProvider;
    }

    private void SetVideowallConfigProvider(IUserConfigProvider value)
    {
        _videowallConfigProvider = value;
    }

    public IAppConfigProvider GetAppConfigProvider()
    {
        return _appConfigProvider;
    }

    /// <summary>
    /// Stores the storage before creating MultiServerConfigBackuper, which receives both this
    /// service and that same storage. Each call replaces the backup service and the backuper.
    /// </summary>
    public void HandleConfigUpdate(IConfigFileStorage configFileStorage, TimeSyncScheduler timeSyncScheduler)
    {
        SetBackupService(configFileStorage);
        ConfigBackuper = new MultiServerConfigBackuper(this, configFileStorage);
    }
}
