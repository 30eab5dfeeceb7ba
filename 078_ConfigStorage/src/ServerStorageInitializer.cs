/*
 * Makes sure the server has a storage location and a usable local single-server config.
 * EnsureCurrentServerStorage reads the saved storage info. With no URL or an empty storage id, it
 * creates a storage on this server at the localhost port. With a URL but no local config, it only
 * writes a fresh one-server config for localhost. When the local config's first server id differs
 * from the current id, it also creates the local storage. Creation picks a config, backs it up,
 * activates the storage under this server's id, saves the config, then saves the localhost
 * location with that config's super-user credentials.
 */
using System;
using System.Linq;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Util;
using ConfigStorage.StorageProviding;
using static Localization.Strings.Configurator;

internal class ServerStorageInitializer
{
    #region Interface

    /// <summary>
    /// Every dependency except StorageAccess comes from serviceHost.
    /// </summary>
    public ServerStorageInitializer(
        IConfigServiceHost serviceHost,
        IServiceInitializer serviceInitializer)
    {
        _logger = LoggerHub.ConfigStorageServerLogger;
        _singleServerConfigReader = serviceHost.SingleServerConfigReader;
        _storageLocationService = serviceHost.StorageService;
        _backuper = serviceHost.ConfigStorageService;
        _configStorageWriter = serviceInitializer.StorageAccess;
        _singleServerConfigStore = serviceHost.SingleServerConfigStore;
    }

    /// <summary>
    /// storageUrlPort is only used to build the localhost URL for a created storage or config.
    /// </summary>
    public void EnsureCurrentServerStorage(int storageUrlPort)
    {
        StorageInfo storageInfo = _storageLocationService.GetStorageInfo();
        string storageUrl = storageInfo.StorageUrl;
        Guid storageId = storageInfo.StorageId;

        // Either missing value counts as having no storage. For example, a saved URL paired with
        // Guid.Empty as id still leads to creation.
        if (string.IsNullOrEmpty(storageUrl) || storageId.Equals(Guid.Empty))
        {
            _logger.LogInfo($"Создаем ЕХК на текущем сервере, потому что отсутствует адрес ЕХК или его Id. " +
                            $"StorageUrl: {storageUrl}, storageId: {storageId}");
            CreateStorageIfNeed(storageUrlPort);
            return;
        }

        SingleServerConfig singleServerConfigForStorageUrl = _singleServerConfigReader.TryGetSingleServerConfig();
        Guid currentServerId = _singleServerConfigReader.TryGetServerId();
        // Past the check above storageUrl is non-empty, so a missing local config always lands
        // here. This branch writes a one-server localhost config but neither activates a storage
        // nor changes the saved storage info.
        if (singleServerConfigForStorageUrl == null && !string.IsNullOrEmpty(storageUrl))
        {
            string localhostUrl = UrlBuilder.Localhost(storageUrlPort);
            SingleServerConfig singleServerConfig = CreateCurrentServerConfig(localhostUrl);
            _singleServerConfigStore.SaveSingleServerConfig(singleServerConfig);
            return;
        }

        // Reaching here the local config is non-null, so the branch is taken when its first
        // server's id differs from the current id. A matching id leaves everything as it is.
        if (singleServerConfigForStorageUrl == null || singleServerConfigForStorageUrl.Config.Servers.First().Id != currentServerId)
        {
            _logger.LogInfo($"Создаем ЕХК на текущем сервере, потому что отсутствует односерверный конфиг или он битый (не содержит текущего сервера). " +
                            $"serverConfig == null: {singleServerConfigForStorageUrl == null}, serverId: {currentServerId}");
            CreateStorageIfNeed(storageUrlPort);
        }
    }

    #endregion

    #region private

    private readonly ISingleServerConfigWriter _singleServerConfigStore;
    private readonly ISingleServerConfigReader _singleServerConfigReader;
    private readonly IStorageService _storageLocationService;
    private readonly IConfigStorageService _backuper;
    private readonly IConfigStorageWriter _configStorageWriter;
    private readonly IMcLogger _logger;

    
    private void CreateStorageIfNeed(int storageUrlPort)
    {
        string storageUrl = UrlBuilder.Localhost(storageUrlPort);
        CreateNewStorageIfNeed(storageUrl);
    }

    /// <summary>
    /// Builds a config holding only this server, with host and port parsed from the URL and 8080
    /// passed as the fallback port. The name formats NewServerDefaultName with 1. Other settings
    /// are whatever a new CommonConfig holds.
    /// </summary>
    private SingleServerConfig CreateCurrentServerConfig(string localHostUrl)
    {
        int port = UrlHelper.GetPortFromUrl(localHostUrl, /*default*/8080);
        string ip = UrlHelper.GetHostFromUrl(localHostUrl);
        SecServer server = new SecServer
        {
            Id = _singleServerConfigReader.TryGetServerId(),
            ServerNetworkInfo = new ServerNetworkInfo { Ip = ip, Port = port },
            Name = string.Format(ServersConfigEditor.NewServerDefaultName, 1),
            LicParams = new LicParams()
        };

        CommonConfig config = new CommonConfig();
        config.AddServer(server);
        return new SingleServerConfig(config);
    }

    /// <param name="localHostUrl">
    /// Example value: http://127.0.0.1:8082
    /// </param>
    private void CreateNewStorageIfNeed(string localHostUrl)
    {
        // The port here only feeds the log line.
        int port = UrlHelper.GetPortFromUrl(localHostUrl, /*default*/8080);

        _logger.LogInfo($"Инициируем создание ЕХК на текущем сервере, порт: {port}");
        // The steps below run in order: backup, ActivateStorage, config save, location save. A
        // throw stops the rest; for example, a failing ActivateStorage leaves the backup made but
        // neither config nor location saved.
        SingleServerConfig singleServerConfig = GetCorrectServerConfigOrCreate(localHostUrl);

        _logger.LogInfo($"Делаем полный бекап конфига, revId: {singleServerConfig.Config.RevId}");
        _backuper.SaveConfig(singleServerConfig.Config);

        _logger.LogInfo($"Инициируем создание текущего ЕХК");
        // The server's own id also becomes the storage id in the StorageInfo saved below.
        Guid serverId = _singleServerConfigReader.TryGetServerId();
        _configStorageWriter.ActivateStorage(serverId);

        _logger.LogInfo($"Сохраняем singeServer-конфиг, revId: {singleServerConfig.Config.RevId}");
        _singleServerConfigStore.SaveSingleServerConfig(singleServerConfig);

        _logger.LogInfo($"Выставляем параметры авторизации + доступ к ЕХК на сервере. StorageUrl: {localHostUrl}, StorageId: {serverId}");
        // The credentials come from the chosen config's SuperUser and SuperPass. For a freshly
        // created config these are whatever a new CommonConfig holds.
        AuthInfo authInfo = AuthInfo.CreateFromStrings(singleServerConfig.Config.SuperUser, singleServerConfig.Config.SuperPass);
        StorageInfo newStorageInfo = new StorageInfo(authInfo, new ServerLocation(localHostUrl, null), serverId);
        _logger.LogInfo($"ModifyStorageLocation from CreateCurrentStorage: {newStorageInfo.StorageUrl}");
        _storageLocationService.SaveStorageInfo(authInfo, newStorageInfo);
    }


    /// <summary>
    /// Returns a fresh config, the old config with its server id swapped, or the old config
    /// unchanged.
    /// </summary>
    private SingleServerConfig GetCorrectServerConfigOrCreate(string localHostUrl)
    {
        Guid serverId = _singleServerConfigReader.TryGetServerId();
        SingleServerConfig singleServerConfig = _singleServerConfigReader.TryGetSingleServerConfig();
        //если сервера нет в настройках или конфиг больше чем на 1 сервер, то это означает, что это совершенно новый конфиг или другой ЕХК
        if (singleServerConfig == null || singleServerConfig.Config.ServersCount > 1)
        {
            // A missing config, or one listing more than one server (for example two), is replaced
            // by a fresh config for this server alone.
            _logger.LogInfo($"Создаем ЕХК на основе нового конфига. Так как конфига нет или односерверный конфиг содержит больше серверов, чем нужно: " +
                            $"{singleServerConfig?.Config.ServersCount ?? 0} ");
            return CreateCurrentServerConfig(localHostUrl);
        }
        if (singleServerConfig.Config.Servers.First().Id != serverId)
        {
            _logger.LogInfo("Создаем ЕХК на основе старого односерверного конфига. НО МЕНЯЕМ в НЕМ ServerId. " +
                            $"oldServerId: {singleServerConfig.Config.Servers.First().Id}, currentServerId: {serverId}; channelsCount = " +
                            $"{singleServerConfig.Config.ChannelsConfig.SecChannelsCount}.");

            Guid oldServerId = singleServerConfig.Config.Servers.First().Id;
            // Keeps the old single-server config but rewrites the old server id to the current
            // one.
            return CommonConfigExtensions.ReplaceServerId(singleServerConfig, serverId, oldServerId);
        }
        _logger.LogInfo($"Создаем ЕХК на основе старого конфига; channelsCount = {singleServerConfig.Config.ChannelsConfig.SecChannelsCount}, serversCount = {singleServerConfig.Config.ServersCount}.");
        // Reached only with one or fewer servers whose first id already matches the current id.
        return singleServerConfig;

    }

    #endregion
}
