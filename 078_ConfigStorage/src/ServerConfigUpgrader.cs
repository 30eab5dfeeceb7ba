using System;
using System.Linq;

using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.ClientServer.Videowall;
using ConfigStorage.StorageProviding;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

class ServerConfigUpgrader {
    private static readonly string _oldConfigPath = ConfigPaths.OldConfigPath;
    private static readonly string _plansDirPath = ConfigPaths.GetPlansDirPath();
    private readonly IMcLogger _logger;
    private readonly IStorageSessionManager _storageInfoProvider;
    private readonly IConfigProvider _configProvider;
    private readonly ISingleServerConfigWriter _singleServerConfigWriter;
    private readonly IConfigWriter _macroscopConfigProvider;

    public ServerConfigUpgrader(ISingleServerConfigService serverProvidingService,
                                IConfigStorageService configStorageService) {
        _logger = LoggerProvider.ServerLogger;
        if (serverProvidingService == null) {
            throw new ArgumentNullException(nameof(serverProvidingService));
        }
        if (configStorageService == null) {
            throw new ArgumentNullException(nameof(configStorageService));
        }
        _storageInfoProvider = serverProvidingService.StorageInfoProvider;
        _configProvider = serverProvidingService.ConfigRepository;
        _singleServerConfigWriter = serverProvidingService.SingleServerConfigWriter;
        _macroscopConfigProvider = configStorageService.MacroscopConfigurationProvider;
    }

    ///<summary>
    /// Обновляет хранилище, если оно существует, уделяет серверам старый конфиг, создаёт новое хранилище
    ///</summary>
    ///<param name="currentServerId">Id текущего сервера, который настраивается</param>
    ///<param name="oldConfig">Конфиг, загруженный из старого хранилища</param>
    ///<param name="currentServerPort">Порт текущего сервера, который настраивается</param>
    ///<exception cref="Gardalor.ConfigProviding.ConfigStorageException">Не удалось сменить конфиг</exception>
    public void Upgrade(Guid currentServerId, CommonConfig oldConfig, int currentServerPort) {
        // Проверяем, существует ли VideoWall
        if (ClientConfigProvider.IsVideoWallExist() && Directory.Exists(CommonPaths.GetCommonVideowallFolderPath())) {
            Directory.Delete(CommonPaths.GetCommonVideowallFolderPath(), recursive: true);
        }
        CheckServerExistInOldConfig(currentServerId, oldConfig, currentServerPort);
        var newStorage = DetermineMainServer(oldConfig); // Определяем сервер хранилища (первый сервер с нелокальным адресом)
        _logger.LogInfo($"Возвращаем актуальный сервер с ЕХК: id:{newStorage.Id}, ip: {newStorage.Ip}, port: {newStorage.Port}");
        ForceBackup(oldConfig); // Выкачиваем бекап
        SetStorageUrl(oldConfig, newStorage);   // Передаем адрес хранилища в StorageInfoProvider
        CreateStorageIfNeed(currentServerId, newStorage);                       // Создаем хранилище, если текущий сервер - тот, на котором хранится EXС
        ClearOldConfig(oldConfig);              // Удаляем файлы старого конфига
        SaveCurrentServerConfig(currentServerId, oldConfig); // Сохраняем конфиг только для текущего сервера
    }

    ///<summary>
    /// Возвращает сервер хранилища из переданного конфига: первый сервер с нелокальным адресом, иначе первый сервер.
    ///</summary>
    ///<param name="oldConfig">Конфиг, из которого загрузили конфиг ЕХК.</param>
    public static SecServer DetermineMainServer(CommonConfig oldConfig) {
        var storageServerIndex = 0;
        var servers = oldConfig.Servers.ToList();

        if (oldConfig.Servers.Count() <= 1) {
            return servers.ElementAt(storageServerIndex);
        }

        for (var i = 0; i < oldConfig.Servers.Count(); i++) {
            if (!AddressHelper.IsLocalStorageServer(servers[i].GetServerUrl())) {
                storageServerIndex = i;
                break;
            }
        }
        return servers.ElementAt(storageServerIndex);
    }

    ///<summary>
    /// Удаляет старый конфиг.
    ///</summary>
    public static void RemoveOldConfig() {
        var oldConfig = FindOldConfig();
        FileHelper.DeleteIfExists(_oldConfigPath);
        ClientConfigProvider.DeleteDirectory(_plansDirPath);
        FileHelper.DeleteIfExists(Path.Combine(CommonPaths.GetCommonDataFolderPath(), "VideoWall", "Server", $"{oldConfig.Id:D}.{"vwc"}"));
        LoggerProvider.ServerLogger.LogInfo($"Удаляем старый конфиг. revId: {oldConfig.RevId}.");
    }

    ///<summary>
    /// Если хранилище уже есть, загружает конфиг и адрес сервера хранилища
    ///</summary>
    public static CommonConfig FindOldConfig() {
        CommonConfig oldConfig = null;
        if (FileHelper.Exists(_oldConfigPath)) {
            using (var m = new MemoryStream(FileHelper.ReadAllBytes(_oldConfigPath))) {
                var bf = new BinaryFormatter();
                oldConfig = (CommonConfig)bf.Deserialize(m);

                LoggerProvider.ServerLogger.LogInfo($"Нашли старый конфиг. имя: {oldConfig.Name}, " +
                                                    $"количество серверов: {oldConfig.ServersCount}.");
            }
        }
        return oldConfig;
    }

    ///<summary>
    /// Создает новое хранилище, если оно нужно
    ///</summary>
    private void CreateStorageIfNeed(Guid serverId, SecServer newStorage) {
        if (serverId == newStorage.Id) {
            _macroscopConfigProvider.RemoveServer(serverId);
            _logger.LogInfo($"Создаем ЕХК на текущем сервере: {serverId == newStorage.Id}.");
        }
    }

    ///<summary>
    /// Настраивает StorageInfoProvider, чтобы он знал, где хранилище
    ///</summary>
    private void SetStorageUrl(CommonConfig oldConfig, SecServer newStorage) {
        var authInfo = AuthInfo.CreateFromStrings(oldConfig.SuperUser, oldConfig.SuperPass);
        var url = newStorage.GetServerUrl();
        var storageInfo = new StorageInfo(authInfo, url, newStorage.Id);
        _storageInfoProvider.SaveStorageInfo(authInfo, storageInfo);
        _logger.LogInfo($"В старом конфиге нашли новый адрес ЕХК: {url}.");
    }

    ///<summary>
    /// Уделить старый конфиг
    ///</summary>
    private void ClearOldConfig(CommonConfig oldConfig) {
        FileHelper.DeleteIfExists(_oldConfigPath);
        ClientConfigProvider.DeleteDirectory(_plansDirPath);
        FileHelper.DeleteIfExists(GetVideowallPath(oldConfig));
        _logger.LogInfo($"Удаляем старый конфиг. revId: {oldConfig.RevId}.");
    }

    ///<summary>
    /// Выкачиваем полный бекап
    ///</summary>
    private void ForceBackup(CommonConfig oldConfig) {
        var plansDirPath = Path.Combine(_plansDirPath, oldConfig.Id.ToString());
        var videowallConfigPath = GetVideowallPath(oldConfig);
        _logger.LogInfo($"Выкачиваем полный бекап. config.Name: {oldConfig.Name}, \n" +
                            $"revId: {oldConfig.RevId}, \n" +
                            $"plansDirPath: {plansDirPath}, \n" +
                            $"videowallConfigPath: {videowallConfigPath}.");

        _configProvider.SaveConfig(oldConfig);
        ProcessPlansBackup(plansDirPath);
        ProcessVideowallBackup(videowallConfigPath);

        _logger.LogInfo("Создаем полный бекап на текущем сервере.");
    }

    ///<summary>
    /// Сохраняет конфиг
    ///</summary>
    private void SaveCurrentServerConfig(Guid serverId, CommonConfig oldConfig) {
        var singleConfig = oldConfig.CutToSingleServersConfig(serverId);
        _singleServerConfigWriter.SaveSingleServerConfig(singleConfig);
        _logger.LogInfo($"Сохраняем новый серверный конфиг. revId: {oldConfig.RevId}.");
    }

    ///<summary>
    /// Если переданный id есть в конфигурации, меняем порт на переданный, если нет и сервер один, перезаписывает. Если не нашли и нет сервера, кидает ConfigStorageException
    ///</summary>
    ///<param name="serverId">Id текущего сервера, который настраивается</param>
    ///<param name="oldConfig">Конфиг, загруженный из старого хранилища</param>
    ///<param name="currentServerPort">Порт текущего сервера, который настраивается</param>
    ///<exception cref="Gardalor.ConfigProviding.ConfigStorageException">Не удалось сменить конфиг</exception>
    private void CheckServerExistInOldConfig(Guid serverId, CommonConfig oldConfig, int currentServerPort) {
        var isConfigExists = false;
        foreach (var s in oldConfig.Servers) {
            if (s.Id == serverId) {
                s.Port = currentServerPort;
                isConfigExists = true;
            }
        }
        if (!isConfigExists) {
            if (oldConfig.ServersCount > 1) {
                throw new ConfigStorageException("Не удалось сменить порт т.к. не смогли найти текущий сервер в конфигурации");
            }
            var oldServer = oldConfig.Servers.First();
            oldServer.Id = serverId;
            oldServer.Port = currentServerPort;
        }

        _logger.LogInfo($"Проверили наличие сервера: id = {serverId} в конфиге, выставили ему текущий порт: {currentServerPort}");
    }

    ///<summary>
    /// Возвращает путь до Videowall
    ///</summary>
    private String GetVideowallPath(CommonConfig oldConfig) {
        return Path.Combine(CommonPaths.GetCommonDataFolderPath(), "VideoWall", "Server", $"{oldConfig.Id:D}.{"vwc"}");
    }

    ///<summary>
    /// Выкачиваем бэкап: Videowall
    ///</summary>
    private void ProcessVideowallBackup(String path) {
        if (String.IsNullOrEmpty(path)) { return; }
        if (!FileHelper.Exists(path)) { return; }
        VideowallConfig videowallConfig;
        using (var e = new MemoryStream(FileHelper.ReadAllBytes(path))) {
            var bf = new BinaryFormatter();
            videowallConfig =
                (VideowallConfig)bf.Deserialize(e);
        }
        _configProvider.SaveVideowallConfig(videowallConfig);
    }

    ///<summary>
    /// Выкачиваем бэкап: Planы
    ///</summary>
    private void ProcessPlansBackup(String path) {
        if (String.IsNullOrEmpty(path)) { return; }
        if (!Directory.Exists(path)) {
            _logger.LogError($"Не существует директория с планами: {path}.");
            return;
        }

        var planDir = new DirectoryInfo(path);
        foreach (var plan in planDir.GetFiles()) {
            try {
                var data = FileHelper.ReadAllBytes(plan.FullName);
                _configProvider.SaveFileData(plan.Name, data);
            } catch (Exception e) {
                _logger.LogException(e, $"Ошибка при сохранении плана из файла: {plan.FullName}.");
            }
        }
    }
}
