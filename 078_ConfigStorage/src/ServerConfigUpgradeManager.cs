/*
 * Moves a server from its old binary-serialized common config into the config storage. Upgrade,
 * when global archive access is granted, first empties the server data directory except for the
 * config file. It then fixes this server's entry in the old config, picks the main server and
 * copies the old config, plans and videowall into storage. After that it records the storage
 * location, activates storage here if this server is the main one, deletes the old files and saves
 * a single-server config cut from the old config. The static FindOldConfig and
 * DeleteOldConfigFiles read and remove the same old files outside that flow.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Gardalor;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Util;
using ConfigStorage.StorageProviding;

internal class ServerConfigUpgradeManager
{
    /// <summary>
    /// Справочник с файлом конфига
    /// </summary>
    private static readonly string CommonServerConfigFilePath = StoragePaths2.CommonServerConfigFilePath;

    /// <summary>
    /// Папка с хранилищем конфигов и шаблонов
    /// </summary>
    private static readonly string ServerConfigsAndTemplatesDirPath = StoragePaths2.GetServerConfigsAndTemplatesDirPath();

    /// <summary>
    /// Services are captured once in the constructor and used by the private steps of Upgrade.
    /// </summary>
    private readonly IMcLogger _logger;
    /// <summary>
    /// Receives the storage location and credentials in SetStorageUrl.
    /// </summary>
    private readonly IStorageService _storageProvidingService;
    /// <summary>
    /// Receives the old config, each plan file's bytes and the videowall config during ForceBackup.
    /// </summary>
    private readonly IConfigStorageService _configDataProvider;
    private readonly ISingleServerConfigWriter _singleServerConfigStore;
    /// <summary>
    /// Used only to activate storage when this server is the chosen main server.
    /// </summary>
    private readonly IConfigStorageWriter _configStorageWriter;

    /// <summary>
    /// Throws ArgumentNullException for either null argument; the logger is assigned before the
    /// checks, and the four service references are read from the arguments only here.
    /// </summary>
    public ServerConfigUpgradeManager(IConfigServiceHost serverProvidingService, IServiceInitializer configStorageService)
    {
        _logger = LoggerHub.ConfigStorageServerLogger;

        if (serverProvidingService == null)
        {
            throw new ArgumentNullException(nameof(serverProvidingService));
        }

        if (configStorageService == null)
        {
            throw new ArgumentNullException(nameof(configStorageService));
        }

        _storageProvidingService = serverProvidingService.StorageService;
        _configDataProvider = serverProvidingService.ConfigStorageService;
        _singleServerConfigStore = serverProvidingService.SingleServerConfigStore;
        _configStorageWriter = configStorageService.StorageAccess;
    }

    /// <summary>
    /// oldConfig must be non-null and list at least one server, because both the server check and
    /// the main-server choice index into the list.
    /// </summary>
    public void Upgrade(Guid currentServerId, CommonConfig oldConfig, int currentServerPort)
    {
        // Cleanup runs only with global archive access and an existing data directory; otherwise
        // the rest of the upgrade still runs.
        if (ArchiveAccessControl.HasGlobalArchiveAccess() && Directory.Exists(StoragePaths2.GetServerDataDirectory()))
        {
            var serverDataDirInfo = new DirectoryInfo(StoragePaths2.GetServerDataDirectory());
            foreach (var fileInfo in serverDataDirInfo.GetFiles())
            {
                // Full paths are compared as exact strings, so only a file whose full name equals
                // the config file path is kept.
                if (fileInfo.FullName != StoragePaths2.GetConfigFilePath())
                {
                    File.Delete(fileInfo.FullName);
                }
            }

            foreach (var directoryInfo in serverDataDirInfo.GetDirectories())
            {
                // Every subdirectory is deleted recursively with all its contents.
                Directory.Delete(directoryInfo.FullName, true);
            }
        }
        
        // Runs first because it mutates oldConfig, setting this server's id and port in the entry
        // that is later backed up and cut into the single-server config.
        CheckServerExistInOldConfig(currentServerId, oldConfig, currentServerPort);
        
        SecServer mainServerInfo = DetermineMainServer(oldConfig);

        _logger.LogInfo($"Возвращаем актуальный сервер с ЕХК: id:{mainServerInfo.Id}, ip: {mainServerInfo.ServerNetworkInfo.Ip}, port: {mainServerInfo.Port}");

        // Must run before ClearOldConfig, which deletes the plan directory and videowall file that
        // the backup reads.
        ForceBackup(oldConfig);

        SetStorageUrl(oldConfig, mainServerInfo);

        CreateStorageIfNeed(currentServerId, mainServerInfo);

        ClearOldConfig(oldConfig);

        // Runs last so the saved single-server config is cut from the already adjusted oldConfig.
        SaveCurrentServerConfig(currentServerId, oldConfig);
    }

    /// <summary>
    /// With one server it is always picked. With several, the first server that IsOnline reports as
    /// online is picked; if none is online, index 0 is kept. Throws on an empty server list.
    /// </summary>
    public static SecServer DetermineMainServer(CommonConfig oldConfig)
    {
        var mainServerIndex = 0;

        var serverList = oldConfig.Servers.ToList();

        // With exactly one server no online check is made and index 0 is returned directly.
        if (oldConfig.Servers.Count() > 1)
        {
            // Example: servers A, B, C where only B answers as online gives index 1; if none
            // answers, A at index 0 is returned.
            for (var i = 0; i < oldConfig.Servers.Count(); i++)
            {
                if (ServerEndpoints.IsOnline(serverList[i].GetServerUrl()))
                {
                    mainServerIndex = i;
                    break;
                }
            }
        }

        return serverList[mainServerIndex];
    }

    /// <summary>
    /// Deletes the same three locations as ClearOldConfig, but uses static paths and the hub
    /// logger, so it needs no instance.
    /// </summary>
    public static void DeleteOldConfigFiles()
    {
        // Read before deleting, because the videowall file name and the logged revId come from the
        // old config.
        var oldConfig = FindOldConfig();
        FileHelper.TryDeleteIfExist(CommonServerConfigFilePath);
        DirectoryHelper.TryDeleteDirectoryWithFiles(ServerConfigsAndTemplatesDirPath);
        // Same path as GetVideowallPath builds, repeated here because that helper is an instance
        // method.
        FileHelper.TryDeleteIfExist(Path.Combine(AppDataLocator.GetAppDataPath(), "VideoWall", "Server", $"{oldConfig.Id:D}.vwc"));
        LoggerHub.ConfigStorageServerLogger.LogInfo($"Удаляем старый конфиг. revId: {oldConfig.RevId}.");
    }

    /// <summary>
    /// Returns null when the config file is absent; otherwise reads the whole file into memory and
    /// deserializes it with BinaryFormatter, and the cast throws if the stored object is not a
    /// CommonConfig.
    /// </summary>
    public static CommonConfig FindOldConfig()
    {
        CommonConfig oldConfig = null;
        if (FileHelper.Exists(CommonServerConfigFilePath))
        {
            using (var fileStream = new MemoryStream(FileHelper.ReadAllBytes(CommonServerConfigFilePath)))
            {
                var serializer = new BinaryFormatter();
                oldConfig = (CommonConfig)serializer.Deserialize(fileStream);
                LoggerHub.ConfigStorageServerLogger.LogInfo($"Нашли старый конфиг. имя: {oldConfig.Name}, " +
                                                            $"количество серверов: {oldConfig.ServersCount}.");
            }
        }
        return oldConfig;
    }

    private void CreateStorageIfNeed(Guid serverId, SecServer newStorage)
    {
        // Storage is activated only when the chosen main server is this server; for example,
        // current id X with main server Y leaves storage inactive here.
        if (serverId == newStorage.Id)
        {
            _configStorageWriter.ActivateStorage(serverId);
            _logger.LogInfo($"Создаем ЕХК на текущем сервере: {serverId == newStorage.Id}.");
        }
    }

    /// <summary>
    /// Builds credentials from the old config's super user name and password and saves them with
    /// the main server's location and id.
    /// </summary>
    private void SetStorageUrl(CommonConfig oldConfig, SecServer newStorage)
    {
        var authInfo = AuthInfo.CreateFromStrings(oldConfig.SuperUser, oldConfig.SuperPass);
        var url = newStorage.GetServerUrl();

        var storageInfo = new ConfigStorage.StorageProviding.StorageInfo(authInfo, newStorage.GetServerLocation(), newStorage.Id);
        _storageProvidingService.SaveStorageInfo(authInfo, storageInfo);
        _logger.LogInfo($"В старом конфиге нашли новый адрес ЕХК: {url}.");
    }

    /// <summary>
    /// Removes the old config file, the configs and templates directory and the videowall file; the
    /// Try helpers are used for each deletion.
    /// </summary>
    private void ClearOldConfig(CommonConfig oldConfig)
    {
        FileHelper.TryDeleteIfExist(CommonServerConfigFilePath);
        DirectoryHelper.TryDeleteDirectoryWithFiles(ServerConfigsAndTemplatesDirPath);
        FileHelper.TryDeleteIfExist(GetVideowallPath(oldConfig));
        _logger.LogInfo($"Удаляем старый конфиг. revId: {oldConfig.RevId}.");
    }

    private void ForceBackup(CommonConfig oldConfig)
    {
        // Plans live in a subfolder of the configs and templates directory named by the old
        // config's Id in its default ToString form.
        var plansDirPath = Path.Combine(ServerConfigsAndTemplatesDirPath, oldConfig.Id.ToString());
        var videowallConfigPath = GetVideowallPath(oldConfig);

        _logger.LogInfo($"Выкачиваем полный бекап. config.Name: {oldConfig.Name}, \n" +
            $"revId: {oldConfig.RevId}, \n" +
            $"plansDirPath: {plansDirPath}, \n" +
            $"videowallConfigPath: {videowallConfigPath}.");

        // The config is saved before plans and videowall, in this fixed order.
        _configDataProvider.SaveConfig(oldConfig);
        
        // сохраняем планы, полученный с сервера
        SavePlansToNewConfig(plansDirPath);

        // сохраняем видеостену с сервера
        SaveVideowall(videowallConfigPath);
        
        _logger.LogInfo($"Создаем полный бекап на текущем сервере.");
    }

    /// <summary>
    /// Relies on CheckServerExistInOldConfig having set this server's id, so that the cut finds the
    /// current server.
    /// </summary>
    private void SaveCurrentServerConfig(Guid serverId, CommonConfig oldConfig)
    {
        var singleServerConfig = CommonConfigExtensions.CutToSingleServersConfig(oldConfig, serverId);
        _singleServerConfigStore.SaveSingleServerConfig(singleServerConfig);
        _logger.LogInfo($"Сохраняем новый серверный конфиг. revId: {oldConfig.RevId}.");
    }
    
    private void CheckServerExistInOldConfig(Guid serverId, CommonConfig oldConfig, int currentServerPort)
    {
        bool exist = false;

        // Every entry with a matching id gets the current port, so duplicate entries are all
        // updated.
        foreach (var server in oldConfig.Servers)
        {
            if (server.Id == serverId)
            {
                server.ServerNetworkInfo.Port = currentServerPort;
                exist = true;
            }
        }

        if (exist == false)
        {
            // With several servers there is no way to tell which entry is this one, so a missing
            // id is an error.
            if (oldConfig.ServersCount > 1)
            {
                throw new ConfigStorageException($"Не удалось сменить порт т.к. не смогли найти текущий сервер в конфигурации");
            }
            
            // A config with a single entry is taken to describe this server: for example, entry id
            // A with current id B becomes id B with the current port.
            var onlyServerInList = oldConfig.Servers.First();
            onlyServerInList.Id = serverId;
            onlyServerInList.ServerNetworkInfo.Port = currentServerPort;
        }

        _logger.LogInfo($"Проверили наличие сервера: id = {serverId} в конфиге, выставили ему текущий порт: {currentServerPort}");
    }

    private string GetVideowallPath(CommonConfig oldConfig)
    {
        // Builds AppData\VideoWall\Server\{id}.vwc, where format D writes the Guid as 32 hex
        // digits with hyphens and no braces.
        return Path.Combine(AppDataLocator.GetAppDataPath(), "VideoWall", "Server", $"{oldConfig.Id:D}.vwc");
    }

    private void SaveVideowall(string videowallConfigPath)
    {
        // An empty path or a missing file means there is no videowall to copy, and the method
        // returns without logging.
        if (string.IsNullOrEmpty(videowallConfigPath)) return;
        if (!FileHelper.Exists(videowallConfigPath)) return;

        VideowallConfig videowallOldStorage;

        using (var stream = new MemoryStream(FileHelper.ReadAllBytes(videowallConfigPath)))
        {
            var bf = new BinaryFormatter();
            // The whole file is buffered first, then deserialized with BinaryFormatter; a wrong
            // stored type makes the cast throw.
            videowallOldStorage = (VideowallConfig)bf.Deserialize(stream);
        }

        _configDataProvider.SaveVideowallConfig(videowallOldStorage);
    }
    
    /// <summary>
    /// Импорт плана из полученного с EKX.
    /// </summary>
    private void SavePlansToNewConfig(string configFolder)
    {
        // A missing plans directory is logged as an error and skipped, so the rest of the backup
        // still runs.
        if (string.IsNullOrEmpty(configFolder)) return;

        if (!Directory.Exists(configFolder))
        {
            _logger.LogError($"Не существует директория с планами: {configFolder}.");
            return;
        }

        var plansDirInfo = new DirectoryInfo(configFolder);

        // Only top-level files are read, and each is stored under its bare file name.
        foreach (FileInfo planFile in plansDirInfo.GetFiles())
        {
            try
            {
                byte[] bytes = FileHelper.ReadAllBytes(planFile.FullName);
                _configDataProvider.SaveServerBytes(planFile.Name, bytes);
            }
            catch (Exception exception)
            {
                // A failure on one plan file is logged and the loop continues with the next file.
                _logger.LogException(exception, $"Ошибка при сохранении плана из файла: {planFile.FullName}.");
            }
        }
    }
}
