/*
 * Reads and writes the server's configuration through three cycled file keepers: the shared common
 * config, the server id stored as a string, and the server settings. The read methods return null
 * or Guid.Empty when a keeper cannot deliver data, and they log an info message instead of
 * throwing. Before settings are saved, their edition and run-not-as-system flag are overwritten
 * with values taken from the running process. The last settings returned by TryGetServerSettings
 * are held in memory and served by GetCachedServerSettings.
 */
using System;
using System.Security.Principal;
using Gardalor;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.ConfigProviding;
using Gardalor.Misc;
using Gardalor.Util;
using ConfigStorage.SingleServer;

namespace Gardalor.ConfigProviding
{
class SingleServerConfigModifier : IService, IServerSettingsCache, ISingleServerConfigReader, ISingleServerConfigWriter
{
    /// <summary>
    /// useCache: whether the three keepers keep the last data read or written in memory.
    /// </summary>
    public SingleServerConfigModifier(bool useCache)
    {
        // The server-id keeper alone passes true as the last argument, unlike the two config
        // keepers.
        _commonConfigKeeper = new CycledFileKeeper<CommonConfig>(AppPaths.GetCommonConfigFilePath(), _logger,
                                                                 useCache, false);
        _serverIdKeeper = new CycledFileKeeper<string>(AppPaths.GetServerIdFilePath(), _logger,
                                                       useCache, true);
        _serverSettingsKeeper = new CycledFileKeeper<ServerSettings>(AppPaths.GetServerSettingsFilePath(), _logger,
                                                                     useCache, false);
    }
    /// <summary>
    /// Wraps the common config in a new SingleServerConfig on every successful call and returns
    /// null when the file can't be read.
    /// </summary>
    public Gardalor.ConfigProviding.SingleServerConfig TryGetSingleServerConfig()
    {
        CommonConfig data;
        if (_commonConfigKeeper.TryGetData(out data))
        {
            return new Gardalor.ConfigProviding.SingleServerConfig(data);
        }
        _logger.LogInfo(string.Format("{0} не удалось прочитать файл конфигурации сервера", "SingleServerConfigModifier"));
        return null;
    }

    public Guid TryGetServerId()
    {
        string path;
        // The stored string is parsed by the Guid constructor, so a readable file holding
        // malformed text throws FormatException instead of returning Guid.Empty.
        var result = _serverIdKeeper.TryGetData(out path);
        if (result)
            return new Guid(path);

        _logger.LogInfo(string.Format("{0} не удалось прочитать идентификатор сервера", "SingleServerConfigModifier"));
        return Guid.Empty;
    }

    public ServerSettings TryGetServerSettings()
    {
        ServerSettings settings;
        var result = _serverSettingsKeeper.TryGetData(out settings);
        if (result)
        {
            // Only a successful read updates the cache, and a failed read leaves the previous
            // value in place.
            _lastReadServerSettings = settings;
            return settings;
        }
        _logger.LogInfo(string.Format("{0} не удалось прочитать файл конфигурации сервера", "SingleServerConfigModifier"));
        return null;
    }

    /// <summary>
    /// Picks the port by source. With a common config it uses the port of the server entry for this
    /// server's id, otherwise the port from the local settings, and 8080 when neither gives a
    /// value. For example, no common config and settings with port 9000 give 9000, but a common
    /// config with no entry for the id gives 8080 even if the settings hold 9000.
    /// </summary>
    public int GetServerPort()
    {
        var singleConfig = TryGetSingleServerConfig();
        if (singleConfig == null)
        {
            // This fallback read also refreshes the cached settings.
            var settings = TryGetServerSettings();

            return settings?.ServerPort ?? 8080;
        }
        // If the id can't be read, Guid.Empty is passed to GetServer.
        var serverId = TryGetServerId();

        var server = singleConfig.Config.GetServer(serverId);
        return server?.Port ?? 8080;
    }

    public void SaveSingleServerConfig(Gardalor.ConfigProviding.SingleServerConfig singleServerConfig)
    {
        // Only the inner Config is written, and the keeper's save result is not passed back to the
        // caller.
        _commonConfigKeeper.TrySaveData(singleServerConfig.Config);
    }

    public Guid GenerateNewServerId()
    {
        var newServerId = Guid.NewGuid();

        // The id is stored in string form, which TryGetServerId parses back, and it is returned
        // whatever the save outcome.
        _serverIdKeeper.TrySaveData(newServerId.ToString());
        return newServerId;
    }

    public void SaveServerSettings(ServerSettings serverSettings)
    {
        // ServerSettings is a reference type (the readers return null for it), so these
        // corrections change the caller's own object before it is written.
        ModifyServerSettings(ref serverSettings);
        _serverSettingsKeeper.TrySaveData(serverSettings);
    }

    public ServerSettings GenerateNewServerSettings()
    {
        // The nested initializer sets IsMobilePushEnabled on the GatewaySettings object that the
        // constructor already built; it does not assign a new GatewaySettings.
        var serverSettings = new ServerSettings(ServerSettingsDefaults.GetInstance().GetSecurityDefaults().BuildNewSecretKeyParam())
        {
            GatewaySettings =
                                                     {
                                                         IsMobilePushEnabled = true
                                                     }
        };
        // Saving stamps the edition and the system flag, so the returned object already carries
        // them.
        SaveServerSettings(serverSettings);
        return serverSettings;
    }

    private void ModifyServerSettings(ref ServerSettings serverSettings)
    {
        SetCorrectEditionValue(ref serverSettings);

        SetCorrectServerRunForSystemValue(ref serverSettings);
    }

    private void SetCorrectEditionValue(ref ServerSettings serverSettings)
    {
        // The current server's edition always replaces the stored one; the comparison only skips a
        // redundant assignment.
        var macroscopEdition = BrirarelEditionCapabilities.GetCurrentServerEdition();
        if (serverSettings.MacroscopEdition != macroscopEdition)
            serverSettings.MacroscopEdition = macroscopEdition;
    }

    private void SetCorrectServerRunForSystemValue(ref ServerSettings serverSettings)
    {
        // WindowsIdentity is disposable, hence the using block. The flag becomes true exactly when
        // the process is not running as LocalSystem, so a process under LocalSystem stores false.
        using (var systemType = WindowsIdentity.GetCurrent())
        {
            if (serverSettings.IsServerRunNotAsSystem != !systemType.IsSystem)
                serverSettings.IsServerRunNotAsSystem = !systemType.IsSystem;
        }
    }

    /// <summary>
    /// Returns null until a TryGetServerSettings call succeeds; SaveServerSettings and
    /// GenerateNewServerSettings do not update this value.
    /// </summary>
    public ServerSettings GetCachedServerSettings()
    {
        return _lastReadServerSettings;
    }

    private readonly CycledFileKeeper<CommonConfig> _commonConfigKeeper;
    private readonly CycledFileKeeper<string> _serverIdKeeper;
    private readonly CycledFileKeeper<ServerSettings> _serverSettingsKeeper;
    private ServerSettings _lastReadServerSettings;

    /// <summary>
    /// Both static members forward directly to SingleServerConfigHelper and use no instance state.
    /// </summary>
    public static bool IsRevIdChange(Guid newRevId, SingleServerConfig oldSingleServerConfig) => SingleServerConfigHelper.IsRevIdChange(newRevId, oldSingleServerConfig);

    public static ExceptionTypes ClassifyException(Exception exception) => SingleServerConfigHelper.ClassifyException(exception);

    /// <summary>
    /// A field initializer runs before the constructor body, which is why the constructor can
    /// already hand this logger to the keepers.
    /// </summary>
    private readonly IMcLogger _logger = LoggerFactory.GetLogger("ConfigStorage_Server");
}
}
