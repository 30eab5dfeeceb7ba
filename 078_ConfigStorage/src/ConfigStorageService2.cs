/*
 * Builds and holds the config storage objects that other services read through getters. Register
 * creates a ConfigFileStorage over the application's config folder, wraps it in a
 * ConfigStorageService together with the given tracker, license checker, provider and backup
 * settings, then builds an AuthorizationChecker over that service and a new ArchiveServerTracker.
 * Every getter returns null until Register has run.
 */
using Gardalor;
using Gardalor.Common;

internal class ConfigStorageService2:
    IService,
    IConfigStorageService
{
    private ArchiveServerTracker _archiveServerTracker;
    private AuthorizationChecker _authorizationChecker;
    private ConfigStorageService _configStorageService;

    /// <summary>
    /// GetStorageHandler and GetStorage return the same ConfigStorageService instance, seen through
    /// two different interfaces.
    /// </summary>
    public IConfigWriter GetStorageHandler()
    {
        return _configStorageService;
    }

    public IStorageConfigReader GetStorage()
    {
        return _configStorageService;
    }

    public ArchiveServerTracker GetStorageDescriptor()
    {
        return _archiveServerTracker;
    }

    private void SetStorageDescriptor(ArchiveServerTracker archiveServerTracker)
    {
        _archiveServerTracker = archiveServerTracker;
    }

    public AuthorizationChecker GetStorageModel()
    {
        return _authorizationChecker;
    }

    private void SetStorageModel(AuthorizationChecker authorizationChecker)
    {
        _authorizationChecker = authorizationChecker;
    }

    public void Register(
        IConfigProvider configProvider,
        ConnectionTimeTracker connectionTimeTracker,
        VideowallLicenseChecker videowallLicenseChecker,
        IBackupSettings backupSettings)
    {
        ConfigFileStorage configFileStorage = new ConfigFileStorage(ApplicationLogSource.ConfigFolder, LoggerProvider.Logger);

        _configStorageService = new ConfigStorageService(
            connectionTimeTracker,
            configProvider,
            videowallLicenseChecker,
            configFileStorage,
            backupSettings);
        // This must follow the assignment above: GetStorage reads _configStorageService, so
        // swapping the order would hand the checker null.
        SetStorageModel(new AuthorizationChecker(GetStorage()));
        SetStorageDescriptor(new ArchiveServerTracker());
    }
}
