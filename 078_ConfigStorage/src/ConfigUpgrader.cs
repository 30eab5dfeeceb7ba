using System;
using System.IO;
using System.Linq;

using Gardalor;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Network;
using Gardalor.Util;

using ConfigStorage.StorageProviding;

/// <summary>
/// Класс содержит методы, которые помогают при работе с конфигурациями и хранилищами.
/// </summary>
internal class ConfigUpgrader
{
    /// <summary>
    /// Path of the legacy multi-server configuration file; it is read by FindOldConfig and removed
    /// by DeleteOldConfig and ClearOldConfig.
    /// </summary>
    private static readonly string CONFIG_PATH = LegacyConfigPaths.OldConfigPath;

    /// <summary>
    /// Parent folder of the per-server plan folders. ForceBackup reads from the
    /// "&lt;parent&gt;/&lt;config Id&gt;" subfolder, and the whole parent is deleted afterwards.
    /// </summary>
    private static readonly string STALE_SERVER_DIRS_PARENT = LegacyConfigPaths.GetStaleServerDirsParent();

    private readonly IMcLogger _logger;

    private readonly IStorageService _configStorageLocationService;

    private readonly IConfigFileStorage _configStorageService;

    private readonly ISingleServerConfigWriter _singleServerConfigWriter;

    private readonly IConfigSaver _configSaver;

    /// <summary>
    /// Both providers must be non-null, and all four dependencies are fetched once here. Services
    /// swapped inside the providers later are not picked up by this instance.
    /// </summary>
    public ConfigUpgrader(IConfigService serverProvidingService, IConfigSynchronizer configStorageService)
    {
        _logger = ConfigStorageLoggers.ConfigStorageServerLogger;
        if (serverProvidingService == null)
        {
            throw new ArgumentNullException("serverProvidingService");
        }

        if (configStorageService == null)
        {
            throw new ArgumentNullException("configStorageService");
        }

        _configStorageLocationService = serverProvidingService.GetStorageLocationService();
        _configStorageService = serverProvidingService.GetBackupService();
        _singleServerConfigWriter = serverProvidingService.GetSingleServerConfigWriter();
        _configSaver = configStorageService.GetStorageService();
    }

    /// <summary>
    /// Данный метод необходим для того, чтобы при смене порта на текущем сервере, учесть изменения
    /// в старом конфига. Это позволит скачать и подменить текущую версию конфига актуальной
    /// для серверов.
    /// </summary>
    /// <param name="oldConfig">
    /// старый конфиг.
    /// </param>
    /// <param name="currentServerPort">
    /// Текущий выбранный порт для сервера.
    /// </param>
    /// <exception cref="ConfigStorageException">
    /// Возникает в том случае, если не смогли найти текущий сервер в конфиге, а конфиг состоит
    /// из нескольких серверов, при смене порта.
    /// </exception>
    private void CheckServerExistInOldConfig(Guid serverId, CommonConfig oldConfig, int currentServerPort)
    {
        var serverFound = false;
        // Every server whose Id matches gets the current port, not just the first. SslPort is
        // always reset to the default HTTPS port.
        foreach (var server in oldConfig.Servers)
        {
            if (server.Id == serverId)
            {
                server.Port = currentServerPort;
                server.SslPort = UrlBuilder.DefaultHttpsPort;
                serverFound = true;
            }
        }

        if (!serverFound)
        {
            // Если у нас нет, в старом конфиге текущего сервера и конфиг состоит из одного
            // сервера, то это переход на новый конфиг.
            if (oldConfig.ServersCount <= 1)
            {
                // A config with no servers at all makes First() throw InvalidOperationException
                // here. A single-server config adopts the current server's Id, so the later cut to
                // a single-server config can find it.
                var singleServer = oldConfig.Servers.First();
                singleServer.Id = serverId;
                singleServer.Port = currentServerPort;
                singleServer.SslPort = UrlBuilder.DefaultHttpsPort;
            }
            else
            {
                // With two or more servers, the current server cannot be guessed, so the upgrade
                // stops before any backup or deletion happens.
                throw new ConfigStorageException("Не удалось сменить порт т.к. не смогли найти текущий сервер в конфигурации");
            }
        }

        _logger.LogInfo($"Проверили наличие сервера: id = {serverId} в конфиге, выставили ему текущий порт: {currentServerPort}");
    }

    /// <summary>
    /// Данный метод необходим для того, чтобы найти главный сервер в старом конфиге.
    /// </summary>
    /// <param name="oldConfig">
    /// Старый конфиг, полученный с предыдущей версии.
    /// </param>
    /// <returns>
    /// Найденный, неизвестный еще нам сервер, главный.
    /// </returns>
    public static SecServer DetermineMainServer(CommonConfig oldConfig)
    {
        // Index 0 is the fallback. A single-server config, or one where every server has HTTP
        // URLs, returns the first server.
        var mainServerIndex = 0;
        var sortServers = oldConfig.Servers.ToList();
        if (oldConfig.Servers.Count() > 1)
        {
            // The first server without HTTP URLs is taken as the main one. For example, in servers
            // [A with URLs, B without, C without], B at index 1 is returned.
            for (var i = 0; i < oldConfig.Servers.Count(); i++)
            {
                if (UrlBuilder.HasUrls(sortServers[i].GetServerUrls(NetworkProtocol.Http)))
                {
                    continue;
                }

                mainServerIndex = i;
                break;
            }
        }

        return sortServers[mainServerIndex];
    }

    public static void DeleteOldConfig()
    {
        // This returns null when the old config file is absent, and the path and log lines below
        // then dereference null. Callers check FindOldConfig first.
        var serverWithHowSmallId = FindOldConfig();

        // 1. Удаление старого конфига.
        FileHelper.DeleteFileIfExists(CONFIG_PATH);

        // 2. Удаление старых папок с планами.
        DirectoryHelper.TryDeleteDirectoryWithFiles(STALE_SERVER_DIRS_PARENT);

        // 3. Удаление файла с данными о VideoWall.
        FileHelper.DeleteFileIfExists(
            Path.Combine(
                AppDataLocator.GetWorkFolderPath(),
                "VideoWall",
                "Server",
                $"{serverWithHowSmallId.Id:D}.{"vwc"}"));
        ConfigStorageLoggers.ConfigStorageServerLogger.LogInfo($"Удаляем старый конфиг. revId: {serverWithHowSmallId.RevId}.");
    }

    public static CommonConfig FindOldConfig()
    {
        CommonConfig serverWithHowSmallId = null;

        if (FileHelper.ExistsFile(CONFIG_PATH))
        {
            using (var ms = new MemoryStream(FileHelper.GetFileContent(CONFIG_PATH)))
            {
                // This only deserializes, with no validation. A file that exists but is malformed
                // surfaces as whatever exception the serializer throws.
                serverWithHowSmallId = ConfigSerializer.FromJsonStream<CommonConfig>(ms);
                ConfigStorageLoggers.ConfigStorageServerLogger.LogInfo($"Нашли старый конфиг. имя: {serverWithHowSmallId.Name}, " +
                               $"количество серверов: {serverWithHowSmallId.ServersCount}.");
            }
        }

        return serverWithHowSmallId;
    }

    /// <summary>
    /// Данный метод создает хранилище с входными параметрами, если это необходимо.
    /// </summary>
    /// <param name="serverId">
    /// Id сервера.
    /// </param>
    /// <param name="newStorage">
    /// Новое, обнаруженное нами, хранилище.
    /// </param>
    private void CreateStorageIfNeed(Guid serverId, SecServer newStorage)
    {
        // Only when the current server is the main server is its own server config removed from
        // the saver. Other servers leave it untouched.
        if (serverId == newStorage.Id)
        {
            _configSaver.RemoveServerConfig(serverId);
            _logger.LogInfo($"Создаем ЕХК на текущем сервере: {serverId == newStorage.Id}.");
        }
    }

    /// <summary>
    /// Данный метод, подменяет адрес нового хранилища в старом конфиге.
    /// </summary>
    /// <param name="oldConfig">
    /// Старый конфиг полученный с предыдущей версии.
    /// </param>
    /// <param name="newStorage">
    /// Новое, обнаруженное нами, хранилище.
    /// </param>
    private void SetStorageUrl(CommonConfig oldConfig, SecServer newStorage)
    {
        // The storage credentials come from the old config's super-user pair, so this must run
        // before the old config file is deleted.
        var authInfo = AuthInfo.CreateFromStrings(oldConfig.SuperUser, oldConfig.SuperPass);
        var locationService = newStorage.GetServerLocation();
        var storageInfo = new StorageInfo(authInfo, locationService, newStorage.Id);
        // The storage location is saved under the main server's Id and location.
        _configStorageLocationService.SaveStorageInfo(authInfo, storageInfo);
        _logger.LogInfo($"В старом конфиге нашли новый адрес ЕХК: {locationService.HttpUrl}.");
    }

    /// <summary>
    /// Данный метод очищает старый конфиг и старую версию VideoWall.
    /// </summary>
    /// <param name="oldConfig">
    /// Старый конфиг полученный с предыдущей версии.
    /// </param>
    private void ClearOldConfig(CommonConfig oldConfig)
    {
        // Удаление старого конфига.
        FileHelper.DeleteFileIfExists(CONFIG_PATH);

        // Чистка старых папок с планами.
        DirectoryHelper.TryDeleteDirectoryWithFiles(STALE_SERVER_DIRS_PARENT);

        // Чищение старое videowall-конфигурации.
        FileHelper.DeleteFileIfExists(GetVideowallPath(oldConfig));
        _logger.LogInfo($"Удаляем старый конфиг. revId: {oldConfig.RevId}.");
    }

    private string GetVideowallPath(CommonConfig oldConfig)
    {
        return Path.Combine(
            AppDataLocator.GetWorkFolderPath(),
            "VideoWall",
            "Server",
            $"{oldConfig.Id:D}.{"vwc"}");
    }

    private void ForceBackup(CommonConfig oldConfig)
    {
        // The plan folder is keyed by the config Id, not by a server Id.
        var plandDirPath = Path.Combine(STALE_SERVER_DIRS_PARENT, oldConfig.Id.ToString());
        var videowallConfigPath = GetVideowallPath(oldConfig);
        _logger.LogInfo($"Выкачиваем полный бекап. config.Name: {oldConfig.Name}, \n" +
                       $"revId: {oldConfig.RevId}, \n" +
                       $"plansDirPath: {plandDirPath}, \n" +
                       $"videowallConfigPath: {videowallConfigPath}," +
                       $"serversCount: {oldConfig.ServersCount}");
        // The backup must finish before ClearOldConfig deletes the plan folder and the videowall
        // file it reads from.
        _configStorageService.MakeBackup(oldConfig);
        SaveAllPlans(plandDirPath);
        SaveAllVideowallConfigFiles(videowallConfigPath);
        _logger.LogInfo($"Создаем полный бекап на текущем сервере.");
    }

    private void SaveCurrentServerConfig(Guid serverId, CommonConfig oldConfig)
    {
        // The config is cut down to the current server. This relies on CheckServerExistInOldConfig
        // having set that server's Id.
        var currentServerOldConfig = CommonConfigExtensions.CutToSingleServersConfig(oldConfig, serverId);
        _singleServerConfigWriter.SaveSingleServerConfig(currentServerOldConfig);
        _logger.LogInfo($"Сохраняем новый серверный конфиг. revId: {oldConfig.RevId}.");
    }

    /// <summary>
    /// Обновляет старый конфиг, и серверные конфиги, под новую структуру.
    /// </summary>
    public void Upgrade(Guid currentServerId, CommonConfig oldConfig, int currentServerPort)
    {
        // With global archive access, the local plans folder is emptied, except for the default
        // plan file, before migration. Subfolders are removed recursively.
        if (ArchiveAccessControl.HasGlobalArchiveAccess() && Directory.Exists(AppDataLocator.GetPlansDirectoryPath()))
        {
            var plansDirectory = new DirectoryInfo(AppDataLocator.GetPlansDirectoryPath());
            foreach (var file in plansDirectory.GetFiles())
            {
                if (file.FullName == AppDataLocator.GetDefaultPlanFile())
                {
                    continue;
                }

                File.Delete(file.FullName);
            }

            foreach (var directory in plansDirectory.GetDirectories())
            {
                Directory.Delete(directory.FullName, true);
            }
        }

        // Order matters here. Port and Id fixes come first, then main-server detection, then the
        // backup, then storage info, then the clear step, and finally the write. Deletion must
        // follow every read of the old files.
        CheckServerExistInOldConfig(currentServerId, oldConfig, currentServerPort);
        var oldMainServer = DetermineMainServer(oldConfig);
        _logger.LogInfo($"Возвращаем актуальный сервер с ЕХК: id:{oldMainServer.Id}, ip: {oldMainServer.Ip}, port: {oldMainServer.Port}");
        ForceBackup(oldConfig);

        SetStorageUrl(oldConfig, oldMainServer);

        CreateStorageIfNeed(currentServerId, oldMainServer);

        ClearOldConfig(oldConfig);

        // A deep copy is passed, so the cut to a single server does not alter oldConfig.
        SaveCurrentServerConfig(currentServerId, oldConfig.GetDeepCopy());
    }

    private void SaveAllVideowallConfigFiles(string videowallPath)
    {
        // A missing videowall file is skipped silently, unlike a missing plan folder, which is
        // logged as an error.
        if (string.IsNullOrEmpty(videowallPath))
        {
            return;
        }

        if (!FileHelper.ExistsFile(videowallPath))
        {
            return;
        }

        VideowallConfig videowallServerConfig;
        using (var ms = new MemoryStream(FileHelper.GetFileContent(videowallPath)))
        {
            videowallServerConfig = ConfigSerializer.FromJsonStream<VideowallConfig>(ms);
        }

        _configStorageService.SaveVideowallConfig(videowallServerConfig);
    }

    private void SaveAllPlans(string plansDirPath)
    {
        if (string.IsNullOrEmpty(plansDirPath))
        {
            return;
        }

        if (!Directory.Exists(plansDirPath))
        {
            _logger.LogError($"Не существует директория с планами: {plansDirPath}.");
            return;
        }

        var plansDir = new DirectoryInfo(plansDirPath);
        var planFiles = plansDir.GetFiles();
        foreach (var file in planFiles)
        {
            // Each plan is saved independently. A failed file is logged and skipped, so one bad
            // plan does not abort the backup, and it is not retried.
            try
            {
                var plan = FileHelper.GetFileContent(file.FullName);
                // Plans are stored under the bare file name, so same-named files from different
                // folders would collide.
                _configStorageService.SaveFileBytes(file.Name, plan);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex, $"Ошибка при сохранении плана из файла: {file.FullName}.");
            }
        }
    }
}
