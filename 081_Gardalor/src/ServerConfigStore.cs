/*
 * Reads and writes three config files, each through its own CycledFileKeeper: the common config,
 * the server id stored as text, and the server settings. When a keeper cannot supply data, the
 * read methods log an info line and return null or Guid.Empty. GetServerPort falls back from the
 * common config to the settings file and then to 8080. Saving settings first overwrites the
 * edition and the run-as-system flag with values taken from the current process. The last
 * successfully read settings are kept for GetCachedServerSettings.
 */
using System;
using System.Security.Principal;
using Gardalor;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.ConfigProviding;
using Gardalor.Util;

/// <summary>
/// Роль кэширования настроек сервера.
/// </summary>
/// <seealso cref="IServerSettingsCache" />
/// <seealso cref="ISingleServerConfigReader" />
internal class ServerConfigStore : IService, IServerSettingsCache, ISingleServerConfigReader,
    IServerSettingsService
{
    private const string LogPrefix = "SingleServerConfigModifier";
    private readonly IMcLogger _logger = LoggerFactory._Z8qvw5daWnDAsBMMI4FCa1uJrOaA("ConfigStorage_Server");
    private readonly CycledFileKeeper<CommonConfig> _commonConfigKeeper;
    private readonly CycledFileKeeper<string> _serverIdKeeper;
    private readonly CycledFileKeeper<ServerSettings> _serverSettingsKeeper;
    /// <summary>
    /// Only a successful TryGetServerSettings sets this field; saving or generating settings does
    /// not, so GetCachedServerSettings returns null until a read has succeeded.
    /// </summary>
    private ServerSettings _lastReadServerSettings;

    public ServerConfigStore()
    {
        _commonConfigKeeper = new CycledFileKeeper<CommonConfig>(
            ConfigPathProvider._KE9B2DpeK3A5lRrKvbQ9gdyXZVx(),
            _logger,
            true,
            false);
        _serverIdKeeper = new CycledFileKeeper<string>(
            ConfigPathProvider._81u8GRutzIgBWVcHXUNN5JD716P(),
            _logger,
            true,
            true);
        _serverSettingsKeeper = new CycledFileKeeper<ServerSettings>(
            ConfigPathProvider._8OoPAliH5OhZCOn8nQWTp7zoH7M(),
            _logger,
            true,
            false);
    }

    #region IServerSettingsCache members

    public SingleServerConfig TryGetSingleServerConfig()
    {
        if (_commonConfigKeeper.TryGetData(out CommonConfig commonConfig))
        {
            return new SingleServerConfig(commonConfig);
        }
        _logger.LogInfo(
            $"{LogPrefix} не удалось прочитать файл конфигурации сервера");
        return null;
    }

    public Guid TryGetServerId()
    {
        if (_serverIdKeeper.TryGetData(out string serverIdStr))
        {
            // The Guid constructor throws FormatException if the stored text is not in a GUID
            // format.
            return new Guid(serverIdStr);
        }
        _logger.LogInfo(
            $"{LogPrefix} не удалось прочитать идентификатор сервера");
        return Guid.Empty;
    }

    public ServerSettings TryGetServerSettings()
    {
        if (_serverSettingsKeeper.TryGetData(out ServerSettings serverSettings))
        {
            _lastReadServerSettings = serverSettings;
            return serverSettings;
        }
        _logger.LogInfo(
            $"{LogPrefix} не удалось прочитать файл конфигурации сервера");
        return null;
    }

    /// <summary>
    /// The settings file is read only when the common config is unreadable. When the common config
    /// is present, the port comes from the server entry for the stored id, and 8080 is used if
    /// GetServer finds no such entry.
    /// </summary>
    public int GetServerPort()
    {
        var singleServerConfig = TryGetSingleServerConfig();
        if (singleServerConfig == null)
        {
            var serverSettings = TryGetServerSettings();
            if (serverSettings == null)
            {
                return 8080;
            }
            return serverSettings.ServerPort;
        }
        var serverId = TryGetServerId();
        var server = singleServerConfig.Config.GetServer(serverId);
        if (server == null)
        {
            return 8080;
        }
        return server.Port;
    }

    public void SaveSingleServerConfig(SingleServerConfig singleServerConfig)
    {
        _commonConfigKeeper.TrySaveData(singleServerConfig.Config);
    }

    public void SaveServerSettings(ServerSettings serverSettings)
    {
        ModifyServerSettings(ref serverSettings);
        _serverSettingsKeeper.TrySaveData(serverSettings);
    }

    /// <summary>
    /// Each call creates a new GUID and overwrites the stored id; the outcome of TrySaveData is not
    /// checked, so the new id is returned even if writing failed.
    /// </summary>
    public Guid GetServerId()
    {
        var guid = Guid.NewGuid();
        _serverIdKeeper.TrySaveData(guid.ToString());
        return guid;
    }

    public ServerSettings GenerateNewServerSettings()
    {
        // The nested initializer sets IsMobilePushEnabled on the GatewaySettings object that the
        // constructor already created; it does not replace that object.
        var serverSettings = new ServerSettings(
            DefaultSettingsProvider._d8pJmRg7E7P7Ulbp3bI1QG8OBjI()._ywpa8sOKKRFPKhbeMTy5vvHggAn()._KotBMelsZ3qGPO2DvURoq0SAgUE())
        {
            GatewaySettings =
            {
                IsMobilePushEnabled = true
            }
        };
        // Going through SaveServerSettings stamps the current edition and run-as flag on the new
        // settings before they are written.
        SaveServerSettings(serverSettings);
        return serverSettings;
    }

    private void ModifyServerSettings(ref ServerSettings serverSettings)
    {
        if (serverSettings.MacroscopEdition != MacroscopEditionCapabilities.GetCurrentServerEdition())
        {
            serverSettings.MacroscopEdition = MacroscopEditionCapabilities.GetCurrentServerEdition();
        }

        // The using block disposes the identity handle. The flag ends up true whenever the process
        // is not running as the Windows system account.
        using (var windowsIdentity = WindowsIdentity.GetCurrent())
        {
            if (serverSettings.IsServerRunNotAsSystem != !windowsIdentity.IsSystem)
            {
                serverSettings.IsServerRunNotAsSystem = !windowsIdentity.IsSystem;
            }
        }
    }

    public ServerSettings GetCachedServerSettings()
    {
        return _lastReadServerSettings;
    }

    #endregion
}
