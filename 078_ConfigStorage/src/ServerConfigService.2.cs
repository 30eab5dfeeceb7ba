/*
 * Holds the single-server config reader and writer, the storage location service, the
 * disabled-features info and the server id provider, and exposes them to IConfigServiceHost
 * consumers. All of these are fixed at construction except the config storage service. That
 * service stays null until IConfigServiceHost.Initialize or UpdateMultiServerBackuper assigns it,
 * and either call can replace it later.
 */
using System;
using Gardalor;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Frozen.ConfigStorage;
using BaseTypes.Helpers;
using BaseTypes.Helpers.Logging;

/// <summary>
/// Сервис конфига одного сервера
/// </summary>
class ServerConfigService : IService, IConfigServiceHost
{
    private readonly ISingleServerConfigWriter _singleServerConfigWriter;
    private readonly IStorageService _storageLocationService;
    /// <summary>
    /// Not readonly because it is assigned after construction; getters return whatever was assigned
    /// last.
    /// </summary>
    private IConfigStorageService _multiServerBackuper;
    private readonly DisabledFeaturesInfo _disabledFeaturesInfo;

    public ISingleServerConfigReader SingleServerConfigReader { get; }

    public FallbackSettingsReader ServerIdProvider { get; }

    public ISingleServerConfigWriter GetConfigWriter()
    {
        return _singleServerConfigWriter;
    }
    public IStorageService GetStorageLocationService()
    {
        return _storageLocationService;
    }
    public IConfigStorageService GetMultiServerBackuper()
    {
        return _multiServerBackuper;
    }

    private void SetMultiServerBackuper(IConfigStorageService multiServerBackuper)
    {
        _multiServerBackuper = multiServerBackuper;
    }

    public DisabledFeaturesInfo GetDisabledFeaturesInfo()
    {
        return _disabledFeaturesInfo;
    }

    public ServerConfigService(ISingleServerConfigReader singleServerConfigReader, ISingleServerConfigWriter singleServerConfigWriter,
IStorageService storageLocationService, DisabledFeaturesInfo disabledFeaturesInfo, FallbackSettingsReader serverIdProvider)
    {
        // Four dependencies are checked for null, while serverIdProvider is stored without a
        // check.
        if (singleServerConfigReader == null)
            throw new ArgumentNullException("singleServerConfigReader");
        if (singleServerConfigWriter == null)
            throw new ArgumentNullException("singleServerConfigWriter");
        if (storageLocationService == null)
            throw new ArgumentNullException("storageLocationService");
        if (disabledFeaturesInfo == null)
            throw new ArgumentNullException("disabledFeaturesInfo");
        _storageLocationService = storageLocationService;
        SingleServerConfigReader = singleServerConfigReader;
        _singleServerConfigWriter = singleServerConfigWriter;
        _disabledFeaturesInfo = disabledFeaturesInfo;
        ServerIdProvider = serverIdProvider;
    }
    /// <summary>
    /// Replaces the config storage service, so later GetMultiServerBackuper calls and the
    /// ConfigStorageService property return the new instance.
    /// </summary>
    public void UpdateMultiServerBackuper(IConfigStorageService multiServerBackuper, ConfigChangeReason reason)
    {
        SetMultiServerBackuper(multiServerBackuper);
    }

    /// <summary>
    /// The explicit interface members delegate to the public getters, so both paths return the same
    /// objects.
    /// </summary>
    ISingleServerConfigWriter IConfigServiceHost.SingleServerConfigStore => GetConfigWriter();
    IStorageService IConfigServiceHost.StorageService => GetStorageLocationService();
    IConfigStorageService IConfigServiceHost.ConfigStorageService => GetMultiServerBackuper();
    DisabledFeaturesInfo IConfigServiceHost.DisabledFeaturesInfo => GetDisabledFeaturesInfo();

    /// <summary>
    /// Initialization only assigns the config storage service; until it runs, ConfigStorageService
    /// returns null.
    /// </summary>
    void IConfigServiceHost.Initialize(IConfigStorageService configStorageService, ServerProvidingWorker storageSyncProcessor)
    {
        SetMultiServerBackuper(configStorageService);
    }
}
