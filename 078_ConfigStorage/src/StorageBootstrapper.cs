/*
 * Makes sure this server has a storage location and a one-server config it can use.
 * EnsureStorageAvailable reads the saved storage info and the one-server config, then chooses one
 * of three outcomes: build storage on this server, only write a fresh one-server config, or change
 * nothing. Building storage goes through GetCorrectServerConfigOrCreate, which reuses,
 * re-identifies or rebuilds the config. It then backs up a trimmed copy, rewrites the one-server
 * config and saves storage info that points at this host and uses the server id as the storage id.
 * All collaborators are taken from the two service objects passed to the constructor.
 */
using System.Linq;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using ConfigStorage.StorageProviding;

internal class StorageBootstrapper
{
    private readonly PlatformInfoSource _platformInfoSource;
    private readonly IAppConfigProvider _modalSettingsManager;
    private readonly ISingleServerConfigReader _singleServerConfigReader;
    private readonly IStorageService _storageSettingsManager;
    private readonly IConfigFileStorage _userPasswordBackupManager;
    private readonly ISingleServerConfigWriter _singleServerConfigWriter;
    private readonly IConfigSaver _configSaver;
    private readonly IMcLogger _logger = ConfigStorageLoggers.ConfigStorageServerLogger;

    /// <summary>
    /// The constructor only copies references out of the container and the synchronizer; nothing is
    /// read or checked until EnsureStorageAvailable runs.
    /// </summary>
    public StorageBootstrapper(
        IConfigService classContainer,
        IConfigSynchronizer configSynchronizer,
        PlatformInfoSource platformInfoSource
    )
    {
        _platformInfoSource = platformInfoSource;
        _singleServerConfigReader = classContainer.SingleServerConfigReader;
        _storageSettingsManager = classContainer.StorageSettingsManager;
        _userPasswordBackupManager = classContainer.UserPasswordBackupManager;
        _configSaver = configSynchronizer.ConfigSaver;
        _singleServerConfigWriter = classContainer.SingleServerConfigWriter;
        _modalSettingsManager = classContainer.ModalSettingsManager;
    }

    /// <summary>
    /// Storage is built when the storage info has no URL or no id, or when the one-server config's
    /// first server does not carry this server's id. If a URL and id exist but there is no
    /// one-server config, only a new config is written and the storage info stays as it is. When
    /// the config matches this server, the method does nothing. portSettings supplies both ports
    /// for anything that gets created.
    /// </summary>
    public void EnsureStorageAvailable(
        PortSettings portSettings
    )
    {
        var storageInfo = _storageSettingsManager.GetStorageInfo();
        var storageUrl = storageInfo.StorageUrl;
        var storageId = storageInfo.StorageId;
        if (string.IsNullOrEmpty(storageUrl) || storageId.Equals(System.Guid.Empty))
        {
            _logger.LogInfo("Создаем ЕХК на текущем сервере, потому что отсутствует адрес ЕХК или его Id. " +
                            $"StorageUrl: {storageUrl}, storageId: {storageId}");

            // Storage is always placed on the loopback address, that is, on this machine.
            CreateStorageOnCurrentServer(
                serverHost: "127.0.0.1",
                portSettings,
                _platformInfoSource.PlatformInformation);
            return;
        }

        var serverConfig = _singleServerConfigReader.TryGetSingleServerConfig();
        var serverId = _singleServerConfigReader.TryGetServerId();
        if (serverConfig == null && !string.IsNullOrEmpty(storageUrl))
        {
            var serverHost = "127.0.0.1";

            // Only the config is written here; unlike CreateStorageOnCurrentServer, no backup is
            // made and the storage info is not touched.
            var singleServerConfig = CreateCurrentServerConfig(serverHost, portSettings, _platformInfoSource.PlatformInformation);
            _singleServerConfigWriter.SaveSingleServerConfig(singleServerConfig);
            return;
        }

        // First throws if the config lists no servers, and only the first server is compared with
        // the current id. Example: a config listing server A while this server's id is B leads to
        // storage creation.
        if ((serverConfig == null) || (serverConfig.Config.Servers.First().Id != serverId))
        {
            _logger.LogInfo("Создаем ЕХК на текущем сервере, потому что отсутствует односерверный конфиг или он битый (не содержит текущего сервера). " +
                            $"serverConfig == null: {serverConfig == null}, serverId: {serverId}");

            CreateStorageOnCurrentServer(
                serverHost: "127.0.0.1",
                portSettings,
                _platformInfoSource.PlatformInformation);
            return;
        }
    }

    /// <summary>
    /// Builds a config that holds one server: this server's id, the default name formatted with 1,
    /// empty license parameters, the given platform info, and the host with both ports. The common
    /// config is seeded with the root password hash from the modal settings.
    /// </summary>
    private SingleServerConfig CreateCurrentServerConfig(
        string serverHost,
        PortSettings portSettings,
        PlatformInformation platformInformation
    )
    {
        var server = new SecServer
        {
            Id = _singleServerConfigReader.TryGetServerId(),
            Name = string.Format(Localization.Strings.Configurator.ServersConfigEditor.NewServerDefaultName, 1),
            LicParams = new LicParams(),
            PlatformInformation = platformInformation,
            ServerNetworkInfo = new ServerNetworkInfo
            {
                Ip = serverHost,
                Port = portSettings.GetPort(),
                SslPort = portSettings.GetSslPort()
            }
        };
        var commonConfig = new CommonConfig(_modalSettingsManager.GetModalSettings().RootPassHash);
        commonConfig.AddServer(server);
        return new SingleServerConfig(commonConfig);
    }

    /// <summary>
    /// The steps run in a fixed order. First the config is chosen and a trimmed backup of it is
    /// saved. Then the saver's entry for this server id is removed and the chosen config is saved
    /// as the one-server config. Last, storage info is saved from the config's super user
    /// credentials, this host's location and the server id, which also serves as the storage id.
    /// </summary>
    private void CreateStorageOnCurrentServer(
        string serverHost,
        PortSettings portSettings,
        PlatformInformation platformInformation
    )
    {
        var serverLocation = new Gardalor.ClientServer.ServerLocation(serverHost, portSettings.GetPort(), portSettings.GetSslPort());
        _logger.LogInfo($"Инициируем создание ЕХК на текущем сервере, порт: {portSettings.GetPort()}");

        // The id change and clearing below act on a deep copy of this object, which goes to the
        // backup; this object is what gets saved as the one-server config.
        var serverConfig = GetCorrectServerConfigOrCreate(serverHost, portSettings, platformInformation);

        _logger.LogInfo($"Делаем полный бекап конфига, revId: {serverConfig.Config.RevId}");
        var backupConfig = serverConfig.Config.GetDeepCopy();
        // бекап имеет другой id, чтобы не заменять текущий конфиг на его бэкап
        backupConfig.Id = System.Guid.NewGuid();

        // Боту и облаку на ЕХК нечего делать
        backupConfig.BotServiceSettings = new Gardalor.MessengerBotIntegrationDTO.BotServiceSettings();
        backupConfig.CloudSettings = new Gardalor.CloudIntegration.CloudSettings();
        // Proxy settings are reset only when monitoring info exists and already has proxy
        // settings; a missing MonitoringInfo stays missing.
        if (backupConfig.MonitoringInfo?.ProxySettings!=null)
        {
            backupConfig.MonitoringInfo.ProxySettings = new Gardalor.Config.MonitoringProxySettings();
        }
        // ToList takes a snapshot of the union users, so RemoveUsers does not change the sequence
        // being filtered while it is still being read.
        var unionUser = backupConfig.Users.Where(user => user.IsUnionUser).ToList();
        backupConfig.RemoveUsers(unionUser);
        // Only the backup gets the new id, blank bot and cloud settings and no union users; the
        // config that is saved next keeps all of these.
        _userPasswordBackupManager.MakeBackup(backupConfig);

        _logger.LogInfo($"Инициируем создание текущего ЕХК");
        // The id is read again instead of being taken from the config; after
        // GetCorrectServerConfigOrCreate, the saved config carries this same id.
        var serverId = _singleServerConfigReader.TryGetServerId();
        _configSaver.RemoveServerConfig(serverId);

        _logger.LogInfo($"Сохраняем singeServer-конфиг, revId: {serverConfig.Config.RevId}");
        _singleServerConfigWriter.SaveSingleServerConfig(serverConfig);

        _logger.LogInfo($"Выставляем параметры авторизации + доступ к ЕХК на сервере. StorageUrl: {serverLocation.HttpUrl}, StorageId: {serverId}");

        // The same auth info, built from the super user and password of the config just saved, is
        // stored together with the storage info.
        var authInfo = Gardalor.AuthInfo.CreateFromStrings(serverConfig.Config.SuperUser, serverConfig.Config.SuperPass);
        var storageInfo = new StorageInfo(authInfo, serverLocation, serverId);
        _logger.LogInfo($"ModifyStorageLocation from CreateCurrentStorage: {storageInfo.StorageUrl}");
        _storageSettingsManager.SaveStorageInfo(authInfo, storageInfo);
    }

    /// <summary>
    /// Returns a new config when none is stored or the stored one lists more than one server (for
    /// example two). It returns the stored config with its first server's id replaced by the
    /// current id when the two differ. Otherwise it returns the stored config unchanged.
    /// </summary>
    private SingleServerConfig GetCorrectServerConfigOrCreate(
        string host,
        PortSettings portSettings,
        PlatformInformation platformInformation
    )
    {
        var serverId = _singleServerConfigReader.TryGetServerId();
        var serverConfig = _singleServerConfigReader.TryGetSingleServerConfig();
        if ((serverConfig == null) || (serverConfig.Config.ServersCount > 1))
        {
            _logger.LogInfo($"Создаем ЕХК на основе нового конфига. " +
                            $"Так как конфига нет или односерверный конфиг содержит больше серверов, чем нужно: {serverConfig?.Config.ServersCount ?? 0} ");
            return CreateCurrentServerConfig(host, portSettings, platformInformation);
        }
        // ServersCount is at most 1 here, and First throws if it is zero.
        if (serverConfig.Config.Servers.First().Id != serverId)
        {
            _logger.LogInfo($"Создаем ЕХК на основе старого односерверного конфига. НО МЕНЯЕМ в НЕМ ServerId. " +
                            $"oldServerId: {serverConfig.Config.Servers.First().Id}, currentServerId: {serverId}; channelsCount = {serverConfig.Config.ChannelsConfig.SecChannelsCount}.");
            var oldServerId = serverConfig.Config.Servers.First().Id;
            return CommonConfigExtensions.ReplaceServerId(serverConfig, serverId, oldServerId);
        }
        _logger.LogInfo($"Создаем ЕХК на основе старого конфига; channelsCount = {serverConfig.Config.ChannelsConfig.SecChannelsCount}, " +
                        $"serversCount = {serverConfig.Config.ServersCount}.");
        return serverConfig;
    }
}
