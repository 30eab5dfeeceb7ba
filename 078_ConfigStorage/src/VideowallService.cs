/*
 * Each SynchronizeServerConfig call creates one ConfigStorageService, which acts as both the
 * config saver and the server config provider. It also creates an authorization service over that
 * instance and an empty archive server registry. Until that call every getter and property returns
 * null, so ConfigUpgrader, which reads GetStorageService in its constructor, has to be created
 * afterwards.
 */
using Gardalor;
using Gardalor.ConfigProviding;

internal partial class VideowallService : IService, IConfigSynchronizer
{
    private ArchiveServerRegistry _archiveServerRegistry;

    private AuthorizationService _authorizationService;

    private ConfigStorageService _configStorageService;

    /// <summary>
    /// These four properties are aliases for the getters below and read the same fields.
    /// </summary>
    public AuthorizationService AuthInfoChecker => GetVideowallConfigHolder();

    public IServerConfigProvider ConfigStorageReader => GetVideowallStorage();

    public IConfigSaver ConfigWriter => GetStorageService();

    public ArchiveServerRegistry MultiServerArchiveInfoKeeper => GetArchiveServerRegistry();

    public IConfigSaver GetStorageService()
    {
        return this._configStorageService;
    }

    public IServerConfigProvider GetVideowallStorage()
    {
        return this._configStorageService;
    }

    public ArchiveServerRegistry GetArchiveServerRegistry()
    {
        return this._archiveServerRegistry;
    }

    private void SetArchiveServerRegistry(ArchiveServerRegistry value)
    {
        this._archiveServerRegistry = value;
    }

    public AuthorizationService GetVideowallConfigHolder()
    {
        return this._authorizationService;
    }

    private void SetAuthorizationService(AuthorizationService value)
    {
        this._authorizationService = value;
    }

    public void SynchronizeServerConfig(IConfigFileStorage configFileStorage, TimedServersConnections serversConnections, VideowallLicenseChecker licenseChecker, ConnectionSettings connectionSettings, IMonitoringInfoPusher monitoringInfoPusher)
    {
        // A repeated call replaces all three objects, and references taken earlier still point to
        // the previous instances.
        var configManager = new ConfigManager(StorageFileSet.Fallback, ConfigStorageLoggers.ConfigStorageConfigLogger);
        _configStorageService = new ConfigStorageService(serversConnections, configFileStorage, licenseChecker, configManager, monitoringInfoPusher, connectionSettings);
        SetAuthorizationService(new AuthorizationService(_configStorageService, connectionSettings));
        SetArchiveServerRegistry(new ArchiveServerRegistry());
    }
}
