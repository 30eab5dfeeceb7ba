/*
 * Holds the single server config reader and writer plus backup settings, all checked for null at
 * construction. Register builds a StorageLocationService from the reader and the given handler,
 * starts a background backup loop and stores the config provider. GetStorageProvider and
 * GetConfigStorageAccess return null until Register has run.
 */
using System;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ConfigProviding;

internal class ServerProvidingService:
    IService,
    ISingleServerConfigService
{
    private IStorageSessionManager _storageProvider;
    private IConfigProvider _configStorageAccess;
    private readonly IBackupSettings _disabledFeaturesInfo;

    public ISingleServerConfigReader SingleServerConfigReader { get; }
    public ISingleServerConfigWriter SingleServerConfigWriter { get; }

    public IStorageSessionManager GetStorageProvider()
    {
        return _storageProvider;
    }

    private void SetStorageProvider(IStorageSessionManager storageProvider)
    {
        _storageProvider = storageProvider;
    }

    public IConfigProvider GetConfigStorageAccess()
    {
        return _configStorageAccess;
    }

    private void SetConfigStorageAccess(IConfigProvider configStorageAccess)
    {
        _configStorageAccess = configStorageAccess;
    }

    public IBackupSettings GetDisabledFeaturesInfo()
    {
        return _disabledFeaturesInfo;
    }

    public ServerProvidingService(
        ISingleServerConfigReader singleServerConfigReader,
        ISingleServerConfigWriter singleServerConfigWriter,
        IBackupSettings disabledFeaturesInfo)
    {
        // A null argument throws here, so the three members assigned below are never null.
        if (singleServerConfigReader == null)
        {
            throw new ArgumentNullException(nameof(singleServerConfigReader));
        }

        if (singleServerConfigWriter == null)
        {
            throw new ArgumentNullException(nameof(singleServerConfigWriter));
        }

        if (disabledFeaturesInfo == null)
        {
            throw new ArgumentNullException(nameof(disabledFeaturesInfo));
        }

        SingleServerConfigReader = singleServerConfigReader;
        SingleServerConfigWriter = singleServerConfigWriter;
        _disabledFeaturesInfo = disabledFeaturesInfo;
    }

    public void Register(
        IConfigProvider configProvider,
        IServerConfigHandler serverConfigHandler)
    {
        SetStorageProvider(
            new StorageLocationService(
                SingleServerConfigReader, 
                serverConfigHandler));

        // The backup loop runs on the thread pool and is not awaited, so Register returns at once.
        // Any exception from the loop stays inside the unobserved task.
        Task.Run(async () =>
        {
            await BackupScheduler.StartBackupLoop(
                configProvider,
                GetStorageProvider(),
                GetDisabledFeaturesInfo(),
                12 * 60 * 60 * 1000);
        });

        // The loop gets configProvider directly, so it does not depend on this field being set
        // after it starts.
        SetConfigStorageAccess(configProvider);
    }
}
