using System;
using System.Collections.Concurrent;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.Config.ConfigProviding;
using Gardalor.ConfigProviding;
using Gardalor.NewArchive;
using Gardalor.Security;
using Gardalor.Util;
using CommonTools;
using Newtonsoft.Json;

/// <summary>
/// Класс обеспечивает кэширование файлов, где хранится информация о конфигурации сервера
/// </summary>
class ServerConfigStorage : IService, IServerSettingsCache, ISingleServerConfigReader, IServerSetupService
{
    #region [Поля]

    /// <summary>
    /// Кеш с файлом документа ServerConfig.xml
    /// </summary>
    readonly CycledFileKeeper<CommonConfig> _commonConfigKeeper;

    /// <summary>
    /// Кэш с файлом-идентификатором сервера
    /// </summary>
    readonly CycledFileKeeper<string> _serverIdKeeper;

    /// <summary>
    /// Кэш с файлом документа ServerSettings.xml
    /// </summary>
    readonly CycledFileKeeper<ServerSettings> _serverSettingsKeeper;

    /// <summary>
    /// Кэш с файлом документа ScriptsOptions.json
    /// </summary>
    readonly CycledFileKeeper<ActionConfig> _actionConfigKeeper;

    /// <summary>
    /// Хранит последний считанный из файла ServerSettings
    /// </summary>
    private ServerSettings _lastReadServerSettings;
    /// <summary>
    /// Логгер
    /// </summary>
    private readonly IMcLogger _log = LoggerFactory.GetClassLogger("ConfigStorage_Server");
    #endregion

    /// <summary>
    /// Конструктор
    /// </summary>
    public ServerConfigStorage()
    {
        // The fourth argument is true only for the server-id keeper; the other three keepers share
        // the same flags.
        _commonConfigKeeper = new CycledFileKeeper<CommonConfig>(AppPaths.GetCommonConfigFilePath(), _log, true, false);

        _serverIdKeeper = new CycledFileKeeper<string>(AppPaths.GetServerIdFilePath(), _log, true, true);

        _serverSettingsKeeper = new CycledFileKeeper<ServerSettings>(AppPaths.GetServerSettingsFilePath(), _log, true, false);

        _actionConfigKeeper = new CycledFileKeeper<ActionConfig>(AppPaths.GetActionConfigFilePath(), _log, true, false);
    }

    /// <summary>
    /// Считывает конфигурациюю единого сервера из файла
    /// </summary>
    /// <returns></returns>
    public SingleServerConfig TryGetSingleServerConfig()
    {
        CommonConfig commonConfig;
        // Returns null when the common config cannot be read, and callers such as GetPortSettings
        // use that null to choose a fallback.
        if (_commonConfigKeeper.TryGetData(out commonConfig))
        {
            return new SingleServerConfig(commonConfig);
        }
        
        _log.LogInfo(string.Format("{0} не удалось прочитать файл конфигурации сервера", "SingleServerConfigModifier"));
        return null;
    }

    /// <summary>
    /// Возвращает id=ключ единого сервера
    /// </summary>
    /// <returns></returns>
    public Guid TryGetServerId()
    {
        string key;
        if (_serverIdKeeper.TryGetData(out key))
        {
            // new Guid throws a FormatException when the file text is not a valid Guid; only a
            // failed read leads to Guid.Empty.
            return new Guid(key);
        }
        
        _log.LogInfo(string.Format("{0} не удалось прочитать идентификатор сервера", "SingleServerConfigModifier"));
        return Guid.Empty;
    }

    /// <summary>
    /// Возвращает конфигурацию сервера
    /// </summary>
    /// <returns></returns>
    public ServerSettings TryGetServerSettings()
    {
        ServerSettings serverSettings;
        if (_serverSettingsKeeper.TryGetData(out serverSettings))
        {
            // Only a successful read updates the cache, so GetCachedServerSettings keeps returning
            // the last good settings after a later read fails.
            _lastReadServerSettings = serverSettings;
            return serverSettings;
        }

        _log.LogInfo(string.Format("{0} не удалось прочитать файл конфигурации сервера", "SingleServerConfigModifier"));
        return null;
    }

    /// <summary>
    /// Возвращает настройки портов сервера
    /// </summary>
    /// <returns></returns>
    public PortSettings GetPortSettings()
    {
        // Fallback order: the entry for this server in the common config, then
        // ServerSettings.ServerPort with the default SSL port, and last of all 8080 with the
        // default SSL port.
        var config = TryGetSingleServerConfig();
        var defaultSettings = new PortSettings(8080, AddressFormatter.DefaultSslPort);
        if (config == null)
        {
            var settings = TryGetServerSettings();
            if (settings == null)
            {
                return defaultSettings;
            }

            return new PortSettings(settings.ServerPort, AddressFormatter.DefaultSslPort);
        }

        var serverId = TryGetServerId();
        // When the id cannot be read, Guid.Empty is looked up here, and a missing entry sends the
        // method to the defaults.
        var serverSettings = config.Config.GetServer(serverId);
        if (serverSettings == null)
        {
            return defaultSettings;
        }

        return new PortSettings(serverSettings.Port, serverSettings.SslPort);
    }

    /// <summary>
    /// Сохраняет данные в файл
    /// </summary>
    /// <param name="singleServerConfig"></param>
    public void SaveSingleServerConfig(SingleServerConfig singleServerConfig)
    {
        _commonConfigKeeper.TrySaveData(singleServerConfig.Config);
    }

    /// <summary>
    /// Генерит новый id и сохраняет его
    /// </summary>
    /// <returns></returns>
    public Guid GetInstallationId()
    {
        // Each call makes and saves a new id and returns it whether or not the save worked, so a
        // repeated call replaces the stored identity.
        var serverId = Guid.NewGuid();
        _serverIdKeeper.TrySaveData(serverId.ToString());
        return serverId;
    }

    /// <summary>
    /// Записывает в файл новые настройки серверной части
    /// предварительно приведя в актуальное состояние некоторые параметры настроек
    /// </summary>
    /// <param name="serverSettings"></param>
    public void SaveServerSettings(ServerSettings serverSettings)
    {
        // The edition and run-account flags are brought up to date before every save, so whatever
        // values the caller passed for them are overwritten.
        ModifyServerSettings(ref serverSettings);

        _serverSettingsKeeper.TrySaveData(serverSettings);
    }

    /// <summary>
    /// Создает серверные настройки по умолчанию и записывает их в файл
    /// </summary>
    /// <param name="sslCertificate">Сертификат, используемый в шифрованых соединениях</param>
    /// <returns></returns>
    public ServerSettings GenerateNewServerSettings(SslCertificate sslCertificate)
    {
        // The defaults are built from the path of the default storage, and then the certificate is
        // attached.
        var serverSettings = ServerSettings.GetDefaultServerSettings(AnalystSource.GetDefaultStorage().GetPath());
        serverSettings.SslCertificate = sslCertificate;
        
        // This also runs inside SaveServerSettings; calling it twice has no further effect.
        UpdateServerSettingsServerRunCredentionals(serverSettings);

        SaveServerSettings(serverSettings);
        return serverSettings;
    }

    /// <summary>
    /// Пытается получить параметры сценариев (анализ, исполнение)
    /// из кеша или возвращает false.
    /// </summary>
    /// <returns></returns>
    public bool TryGetActionConfig(out ActionConfig actionConfig)
    {
        return _actionConfigKeeper.TryGetData(out actionConfig);
    }

    /// <summary>
    /// Приводит в актуальное состояние некоторые параметры,
    /// сохраняемай в конфигурации с точки зрения версии сервиса
    /// </summary>
    /// <param name="serverSettings"></param>
    private void ModifyServerSettings(ref ServerSettings serverSettings)
    {
        // The stored edition is set to the edition of the running server.
        if (serverSettings.MacroscopEdition != MacroscopEditionCapabilities.GetCurrentServerEdition())
        {
            serverSettings.MacroscopEdition = MacroscopEditionCapabilities.GetCurrentServerEdition();
        }

        UpdateServerSettingsServerRunCredentionals(serverSettings);
    }

    /// <summary>
    /// Возвращает последний считанный файл с настройками сервера
    /// или null в случае его отсутствия.
    /// </summary>
    /// <returns></returns>
    public ServerSettings GetCachedServerSettings()
    {
        return _lastReadServerSettings;
    }
    
    /// <summary>
    /// The flag is true when the process is not running as SYSTEM. Any exception from the check is
    /// logged and the flag keeps its previous value.
    /// </summary>
    private static void UpdateServerSettingsServerRunCredentionals(ServerSettings serverSettings)
    {
        try
        {
            bool isRuningAsAdmin = !RunAsSystemChecker.IsCurrentProcessRunningAsSystem();
            if (serverSettings.IsServerRunNotAsSystem != isRuningAsAdmin)
            {
                serverSettings.IsServerRunNotAsSystem = isRuningAsAdmin;
            }
        }
        catch (Exception exp)
        {
            LoggerFactory.LogErrorWithMessage(exp, "");
        }
    }
}
