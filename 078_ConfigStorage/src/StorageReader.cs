/*
 * Serves and changes a shared configuration held in a file store, checking that the store is
 * active before most operations. Most public members first call GetConfig. It throws
 * ConfigStorageInactiveException when the stored status is not active and turns any read failure
 * into ConfigStorageCorruptedException, so this check runs before plans, videowall data or server
 * info are touched. Config changes go through SaveConfig, which holds _saveConfigLocker while it
 * compares revision ids, issues a new RevId and writes, then publishes monitoring info. Activation
 * and deactivation are serialized by _activateLocker, and activation rebuilds the stored config,
 * plans and videowall data from the backup service. The constructor runs three startup steps in
 * order: it assigns missing task ids, prunes monitored servers, then logs the starting state.
 */
using Gardalor.ClientServer.RemoteClientControl;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Gardalor.Config;
using Gardalor.ClientServer.Common;
using Gardalor.ConfigProviding;
using Gardalor.ClientServer.Videowall;
using Gardalor;

/// <summary>
/// Реализация интерфейса хранилища конфигурации.
/// </summary>
class StorageReader : IConfigStorageReader, IConfigStorageWriter
{
    /// <summary>
    /// Serializes status changes in DeactivateStorage, ActivateStorage, SetActivateForStorage and
    /// the failure path of CreateConfigBySingleConfigBackup.
    /// </summary>
    private readonly object _activateLocker = new object();
    /// <summary>
    /// Held around each read-compare-write of the config in SaveConfig, SaveServerLicense and
    /// CreateConfigBySingleConfigBackup, so two writers cannot both pass the RevId check against
    /// the same stored revision.
    /// </summary>
    private readonly object _saveConfigLocker = new object();
    private readonly IMcLogger _logger =
        LoggerHub.ConfigStorageLogger;
    /// <summary>
    /// Remote client info per server id, kept only in memory and never written to the file store;
    /// it is empty after construction until SaveServerPath fills it.
    /// </summary>
    private readonly Dictionary<Guid, ServerRemoteClientsInfo> _remoteClients = new Dictionary<Guid, ServerRemoteClientsInfo>();

    private readonly ConfigStorage2 _configFileStorage;
    private readonly TimedServersConnectionsTracker _serverConnector;
    private readonly VideowallLicenseProtector _licenseProvider;
    private readonly IConfigStorageService _backupMaker;
    private readonly MonitoringInfoPublisher _monitoringInfoPusher;
    private readonly DisabledFeaturesInfo _disabledFeaturesInfo;

    public StorageReader(
        TimedServersConnectionsTracker serverConnector,
        IConfigStorageService backupMaker,
        VideowallLicenseProtector licenseProvider,
        ConfigStorage2 configFileStorage,
        MonitoringInfoPublisher monitoringInfoPusher,
        DisabledFeaturesInfo disabledFeaturesInfo)
    {
        _serverConnector = serverConnector;
        _configFileStorage = configFileStorage;
        _disabledFeaturesInfo = disabledFeaturesInfo;
        _monitoringInfoPusher = monitoringInfoPusher;
        _licenseProvider = licenseProvider;
        _backupMaker = backupMaker;

        // Runs before the monitoring step, so that step reads a config whose RevId already
        // reflects any id save. Each of the three steps catches its own exceptions, so none of
        // them makes construction fail.
        InitializeNotExistedScheduleTasksIds();
        TryToStartCheckingServersOnMonitoring(disabledFeaturesInfo);

        TryToWriteStartupInfo();
    }

    /// <summary>
    /// Gives each scheduled task whose Id is Guid.Empty an id through SetUniqId and logs it to a
    /// per-channel logger. Inactive storage returns silently, and any exception, including a
    /// revision error from SaveConfig, is logged and swallowed.
    /// </summary>
    private void InitializeNotExistedScheduleTasksIds()
    {
        try
        {
            // Checking IsActive first avoids the ConfigStorageInactiveException that GetConfig
            // would throw.
            if (!IsActive)
                return;

            var config = GetConfig();
            var channels = config.ChannelsConfig.SecChannels;

            // One flag collects all changes, so the config is saved once after the loops; for
            // example, three tasks fixed across two channels give one SaveConfig call and one new
            // RevId.
            var shoudSave = false;
            foreach (var channel in channels)
            {
                var tasks = channel.SheduledTasksList;

                foreach (var task in tasks)
                {
                    if (task.Id == Guid.Empty)
                    {
                        shoudSave = true;

                        var logger = ErrorLogger.GetLogger(
                            $"Schedule_{channel.Name}");

                        task.SetUniqId();

                        logger.LogInfo(
                            $"Выставляем уникальный id у задачи {task.TaskName} (id = {task.Id})");
                    }
                }
            }

            if (shoudSave)
                SaveConfig(config);
        }
        catch (Exception e)
        {
            LoggerHub.LogExceptionWithMessage(e, "Не удалось обновить id у задач по расписанию");
        }
    }

    /// <summary>
    /// Prunes monitored servers in the background. It is skipped when storage is inactive, when the
    /// feature info disables monitoring, or when monitoring is off in the config.
    /// </summary>
    private void TryToStartCheckingServersOnMonitoring(DisabledFeaturesInfo disabledFeaturesInfo)
    {
        try
        {
            if (!IsActive)
            {
                return;
            }
            if (disabledFeaturesInfo.IsMonitoringDisabled())
            {
                return;
            }

            var config = GetConfig();
            if (!config.MonitoringInfo.MonitoringIsEnabled)
            {
                return;
            }
            // The removal runs on the thread pool, so the constructor does not wait for it.
            // Exceptions there bypass the surrounding catch and are only logged by the
            // OnlyOnFaulted continuation. The config was read before the task starts, so if
            // another save lands first, SaveConfig's RevId check throws and the failure is logged.
            Task.Run(() =>
            {
                var savedMonServerIds = MonitoringExtensions.GetDeletedServersFromMonitoring(config);
                // Null or empty means nothing to remove, so no save happens and no new revision is
                // created.
                if (savedMonServerIds == null || savedMonServerIds.Count == 0)
                {
                    return;
                }

                foreach (var serverMonId in savedMonServerIds)
                {
                    config.MonitoringInfo.ServerForMonitoring.Remove(serverMonId);
                }

                SaveConfig(config);
            }).ContinueWith(t => LoggerHub.LogExceptionWithMessage(t.Exception, "Не удалось удалить серверы из мониторинга"), TaskContinuationOptions.OnlyOnFaulted);
        }
        catch (Exception e)
        {
            LoggerHub.LogExceptionWithMessage(e, "Не удалось запустить проверку серверов мониторинга");
        }
    }

    /// <summary>
    /// When storage is active, logs the name, revision and counts of the starting config; any
    /// failure shrinks to one info line.
    /// </summary>
    private void TryToWriteStartupInfo()
    {
        try
        {
            var status = GetStorageStatus();
            _logger.LogInfo($"current status.IsActive = {status.IsActive}");
            if (status.IsActive)
            {
                var config = GetConfig();
                _logger.LogInfo($"Стартовый конфиг ЕХК: {config.Name}, revId = {config.RevId}, channelsCount = {config.ChannelsConfig.SecChannelsCount}," +
                                $" serversCount = {config.ServersCount}");
            }
        }
        catch (Exception)
        {
            _logger.LogInfo("не удалось считать стартовую информацию о текущем статусе");
        }
    }

    #region general
    /// <summary>
    /// Вернуть конфигурацию.
    /// </summary>
    /// <returns>Конфигурация.</returns>
    public VideowallConfig GetVideowallConfig()
    {
        // The result is discarded: the call only enforces the active and readable checks before
        // the license check.
        GetConfig();
        if (!_licenseProvider.IsVideowallAllowed())
        {
            throw new ConfigStorageException("StorageReader: обнаружена некорректная лицензия на видеостену на хранилище.");
        }
        var wallConfig = _configFileStorage.ReadVideowallConfig();
        // When nothing is stored yet, this creates an empty videowall config (no entries,
        // DateTime.MinValue, default grid type) and persists it, so later reads return it from
        // storage.
        if (wallConfig == null)
        {
            wallConfig = new VideowallConfig(new Dictionary<int, Guid>(), DateTime.MinValue, default(VideowallGridTypes));
            _configFileStorage.WriteVideowallConfig(wallConfig);
        }
        return wallConfig;
    }

    /// <summary>
    /// Вернуть конфигурацию.
    /// </summary>
    /// <returns>Конфигурацию.</returns>
    public TimedServersConnectionsInfo GetTimedServersConnectionsInfo()
    {
        // Only the active and readable check; the connection info comes from the tracker, not from
        // the config.
        GetConfig();
        return _serverConnector.CreateTimedServersConnectionsInfo();
    }

    /// <summary>
    /// The inactive check sits outside the try, so it is never turned into the corrupted exception.
    /// Any exception from ReadConfig is logged and replaced by ConfigStorageCorruptedException, and
    /// ActivateStorage catches that type to rebuild the store.
    /// </summary>
    public CommonConfig GetConfig()
    {
        if (!IsActive)
        {
            throw new ConfigStorageInactiveException("StorageReader: хранилище в неактивном состоянии на хранилище.");
        }
        try
        {
            var config = _configFileStorage.ReadConfig();
            return config;
        }
        catch (Exception e)
        {
            ErrorLogger.LogException(e, "ЕХК: CheckStatusAndReturnConfig. Не удалось считать конфиг. Генерируем ConfigStorageCorruptedException");
            throw new ConfigStorageCorruptedException("StorageReader: хранилище в поврежденном состоянии на хранилище.");
        }
    }

    /// <summary>
    /// Вернуть текущее состояние хранилища, не отражая данный факт в лог.
    /// </summary>
    /// <returns>Состояние хранилища.</returns>
    public StorageStatus GetStorageStatus()
    {
        // Reads the file store on every call; IsActive uses it too, so each GetConfig makes one
        // status read and one config read.
        return _configFileStorage.ReadStorageStatus();
    }

    public byte[] GetServerFile(Guid imgId)
    {
        GetConfig();
        return _configFileStorage.ReadPlanData(imgId);
    }

    /// <summary>
    /// Returns the ids from planIds that GetMissingPlanIds reports as absent from the file store.
    /// </summary>
    public List<Guid> FilterServerIds(List<Guid> planIds)

    {
        GetConfig();
        return _configFileStorage.GetMissingPlanIds(planIds);
    }

    public CommonConfigInfo GetCommonConfigInfo()
    {
        var commonconfig = GetConfig();
        return new CommonConfigInfo(commonconfig.RevId, commonconfig.CriticalRevId);
    }

    /// <summary>
    /// A null status counts as inactive.
    /// </summary>
    public bool IsActive
    {
        get
        {
            var status = GetStorageStatus();
            return status != null && status.IsActive;
        }
    }

    #endregion

    #region specific

    /// <summary>
    /// Возвращает конфигурацию одного сервера.
    /// </summary>
    /// <param name="serverId">
    /// Id сервера.
    /// </param>
    /// <returns>
    /// Конфигурация сервера.
    /// </returns>
    public SingleServerConfig GetSingleServerConfig(Guid serverId)
    {
        // CheckIsServerAttachedBeforeof reads the config again, so the membership check and the
        // cut work on two separate reads.
        var commonConfig = GetConfig();

        if (CheckIsServerAttachedBeforeof(serverId))
        {
            return CommonConfigExtensions.CutToSingleServersConfig(commonConfig, serverId);
        }
        else
        {
            throw new ConfigStorageException("Данный сервер не привязан к ЕХК");
        }
    }

    /// <summary>
    /// Only an attached server gets its connection time set to the current UTC time. Because the
    /// check calls GetConfig, inactive storage throws here instead of returning Detached.
    /// </summary>
    public ConfigStorage.Common.ServerAttachmentStatus GetServerAttachmentStatus(Guid serverId)
    {
        if (CheckIsServerAttachedBeforeof(serverId))
        {
            _serverConnector.SetConnectionTime(serverId, DateTime.UtcNow);
            return ConfigStorage.Common.ServerAttachmentStatus.Attached;
        }
        else
        {
            return ConfigStorage.Common.ServerAttachmentStatus.Detached;
        }
    }

    public ConfigStorage.Common.DateTimeLabel GetDateTimeLabel()
    {
        return new ConfigStorage.Common.DateTimeLabel(DateTime.UtcNow);
    }

    public SystemRemoteClientsInfo GetRemoteClientsInfo()
    {
        lock (_remoteClients)
        {
            // Copies the values into a new list under the lock, so later SaveServerPath calls do
            // not change what the caller iterates; the info objects themselves are shared.
            return new SystemRemoteClientsInfo(_remoteClients.Select(serverRemoteClientsInfo => serverRemoteClientsInfo.Value).ToList());
        }
    }

    /// <summary>
    /// Works on a deep copy that carries the stored RevId, so SaveConfig accepts it unless another
    /// save happened in between. An unknown id returns with no change. The tracker connection is
    /// dropped only after the save succeeds.
    /// </summary>
    public void DetachServer(Guid serverDeletingId)
    {
        var config = GetConfig().GetDeepCopy();
        if (!CheckIsServerAttachedBeforeof(serverDeletingId))
            return;
        _logger.LogInfo($"Удаляем сервер: {serverDeletingId}");
        var server = config.Servers.First(secServer => secServer.Id == serverDeletingId);
        config.RemoveServer(server);

        var monitoringInfo = config.MonitoringInfo;
        if (monitoringInfo != null && monitoringInfo.ServerForMonitoring.Contains(serverDeletingId))
        {
            monitoringInfo.ServerForMonitoring.Remove(serverDeletingId);
        }

        // Channels belonging to the server are removed together with the server and its monitoring
        // entry, all in one saved revision.
        config.RemoveServersChannelsFromConfig(serverDeletingId);

        SaveConfig(config);
        _serverConnector.RemoveConnection(serverDeletingId);
        _logger.LogInfo($"Удален сервер: {serverDeletingId}");
    }

    /// <summary>
    /// Sets ServerNetworkInfo.Ip of the matching server and saves, even when the address is
    /// unchanged; an unknown id causes no write.
    /// </summary>
    public void SetServerName(Guid serverId, string serverIp)
    {
        var config = GetConfig().GetDeepCopy();
        foreach (var server in config.Servers)
        {
            if (server.Id == serverId)
            {
                _logger.LogInfo($"Смена Ip сервера: {serverId}, Ip: {serverIp}");
                server.ServerNetworkInfo.Ip = serverIp;
                SaveConfig(config);
                return;
            }
        }
    }

    /// <summary>
    /// Saves only when the port differs; for example, stored 8080 and passed 8080 means no write
    /// and no new revision.
    /// </summary>
    public void SetServerStatus(Guid serverId, int serverPort)
    {
        var config = GetConfig().GetDeepCopy();
        foreach (var server in config.Servers)
        {
            if (server.Id == serverId && server.Port != serverPort)
            {
                _logger.LogInfo($"Смена порта сервера: {serverId}, порт: {serverPort}");
                server.ServerNetworkInfo.Port = serverPort;
                SaveConfig(config);
                return;
            }
        }
    }

    /// <summary>
    /// Optimistic concurrency: the caller's config must carry the RevId currently stored. Two
    /// clients that both read revision A: the first save stores B, and the second still holds A, so
    /// it gets the synchronization error. The caller's object is changed in place, getting a new
    /// RevId, PrevRevId and TimeStamp.
    /// </summary>
    public void SaveConfig(CommonConfig newConfig)
    {
        lock (_saveConfigLocker)
        {
            var currentConfig = GetConfig();
            _logger.LogInfo($"Пришел новый конфиг на сохранение: {newConfig.Name}, revId = {newConfig.RevId}, channelsCount = {newConfig.ChannelsConfig.SecChannelsCount}," +
                            $" serversCount = {newConfig.ServersCount}. Старый конфиг: {currentConfig.Name}, revId = {currentConfig.RevId}, channelsCount = {currentConfig.ChannelsConfig.SecChannelsCount}," +
                            $" serversCount = {currentConfig.ServersCount}");
            if (newConfig.RevId != currentConfig.RevId)
            {
                throw new ConfigStorageConfigurationSaveException(Localization.Strings.ConfigStorage.Errors.ConfigurationSyncronizationError);
            }
            // With global archive access, any change to users or groups is rejected before
            // anything is written.
            if (ArchiveAccessControl.HasGlobalArchiveAccess() &&
                newConfig.AreUsersAndGroupsDifferent(currentConfig))
            {
                throw new ConfigStorageDemoSaveException(Localization.Strings.ConfigStorage.Errors.ErrorDemoChangedUsers);
            }
            // CriticalRevId changes only when NeedChangeBackupRevId says so; GetCommonConfigInfo
            // exposes both ids.
            if (currentConfig.NeedChangeBackupRevId(newConfig))
            {
                newConfig.CriticalRevId = Guid.NewGuid();
            }
            newConfig.RepairConfig(false);

            // Must be taken before RevId is replaced, so it records the revision this save was
            // based on.
            newConfig.PrevRevId = newConfig.RevId;

            newConfig.RevId = Guid.NewGuid();
            newConfig.TimeStamp = DateTime.UtcNow;

            _configFileStorage.WriteConfig(newConfig);
        }
        // Runs outside the lock, after the write, so publishing does not block other writers; a
        // failed write throws before this line.
        _monitoringInfoPusher.PushMonitoringInfo(newConfig);
    }

    /// <summary>
    /// Writes the bytes under planId as a string, without touching the config or its RevId. During
    /// activation it is also called by SavePlansFromBackup, which needs the status already set to
    /// active.
    /// </summary>
    public void SaveServerFile(byte[] plan, Guid planId)
    {
        _logger.LogInfo($"Инициируется сохранение плана: {planId}");
        GetConfig();

        _configFileStorage.WritePlan(planId.ToString(), plan);
    }

    public void SaveVideowallConfig(VideowallConfig config)
    {
        // A null config is ignored without logging.
        if (config == null)
            return;
        _logger.LogInfo($"Инициируется сохранение конфигурации видеостены: {config.VideowallGridType}");
        GetConfig();

        // Checked after GetConfig, so inactive storage raises the inactive exception before any
        // license error.
        if (!_licenseProvider.IsVideowallAllowed())
        {
            throw new ConfigStorageException("StorageWriter: обнаружена некорректная лицензия на видеостену на хранилище.");
        }

        _configFileStorage.WriteVideowallConfig(config);
    }

    /// <summary>
    /// Does not call GetConfig, so it works on inactive storage too. A null deserialization result
    /// is ignored.
    /// </summary>
    public void SaveServerPath(string remoteClientsInfoJson, Guid serverId)
    {
        var remouteClientInfo = ResponseSerializer.Deserialize<ServerRemoteClientsInfo>(remoteClientsInfoJson);

        if (remouteClientInfo == null)
            return;

        // _remoteClients is a plain Dictionary, so this method and GetRemoteClientsInfo
        // lock on it while using it.
        lock (_remoteClients)
        {
            // Either branch leaves exactly one entry for serverId, holding the latest info.
            if (!_remoteClients.ContainsKey(serverId))
            {
                _remoteClients.Add(serverId, remouteClientInfo);
            }
            else
            {
                _remoteClients[serverId] = remouteClientInfo;
            }
        }
    }

    /// <summary>
    /// Updates LicParams of the matching server and writes directly instead of through SaveConfig.
    /// Only RevId is renewed: there is no revision comparison, repair, PrevRevId, timestamp or
    /// monitoring push. The license protector then recomputes videowall licensing from the written
    /// config. The stopwatches log the lock wait and the config read.
    /// </summary>
    public void SaveServerLicense(LicParams param, Guid serverId)
    {
        Stopwatch stopwatch = Stopwatch.StartNew();
        lock (_saveConfigLocker)
        {
            stopwatch.Stop();
            var time = stopwatch.ElapsedMilliseconds;
            _logger.LogDebug($"SaveServerLicense, _saveConfigLocker, time for lock: {time} ms");
            stopwatch = Stopwatch.StartNew();
            var config = GetConfig();
            stopwatch.Stop();
            time = stopwatch.ElapsedMilliseconds;
            _logger.LogDebug($"SaveServerLicense, GetDeepCopy for CommonConfig, time: {time} ms");
            bool isActualParam = false;
            foreach (var secServer in config.Servers)
            {
                if (secServer.Id == serverId)
                {
                    // Despite its name, isActualParam ends up true when the parameters differ; it
                    // stays false if serverId matches no server, so nothing is written then.
                    isActualParam = IsLicenseParamsChanged(param, secServer);
                    if (isActualParam)
                        secServer.LicParams = param;
                }
            }
            if (!isActualParam)
            {
                _logger.LogInfo($"server {serverId}, license params not changed. return;");
                return;
            }
            // The change was made on the object returned by GetConfig; a deep copy of it is what
            // gets the new RevId and is written.
            config = config.GetDeepCopy();
            config.RevId = Guid.NewGuid();
            _configFileStorage.WriteConfig(config);
            _licenseProvider.UpdateVideowallLicense(config);
        }
    }

    /// <summary>
    /// Both null means unchanged, and exactly one null means changed. Otherwise the value lists are
    /// compared by length and then element by element: [1,2] vs [1,2,3] differ by length, and
    /// [1,2,3] vs [1,2,4] differ at index 2.
    /// </summary>
    private bool IsLicenseParamsChanged(LicParams param, SecServer secServer)
    {
        if (secServer.LicParams == null && param == null)
            return false;
        if (secServer.LicParams == null && param != null)
            return true;
        if (secServer.LicParams != null && param == null)
            return true;
        if (secServer.LicParams != null && param != null)
        {
            int[] licValues = secServer.LicParams.GetLicValues().ToArray();
            int[] licValues2 = param.GetLicValues().ToArray();
            if (licValues.Length != licValues2.Length)
                return true;


            for (int i = 0; i < licValues2.Length; i++)
            {
                if (licValues[i] != licValues2[i])
                    return true;
            }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Reads the config each time, so it throws when storage is inactive or unreadable.
    /// </summary>
    private bool CheckIsServerAttachedBeforeof(Guid serverId)
    {
        var servers = GetConfig().Servers;
        return servers.Any(secServer => secServer.Id == serverId);
    }

    /// <summary>
    /// Merges the incoming config into a deep copy of the current one in a fixed order: servers and
    /// channels, plans, archive mark categories, plugin settings, maps, then map switchers. It then
    /// saves once. Inactive storage throws before the null-argument check.
    /// </summary>
    public void AttachSystemAndSaveConfig(CommonConfig attachableConfig)
    {
        var releaceableConfig = GetConfig().GetDeepCopy();
        if (attachableConfig == null)
        {
            throw new ConfigStorageException("Нулевой конфиг подан в SendAttachSystemToStorage на хранилище.");
        }

        _logger.LogInfo($"Прикрепляем конфиг в систему, количество серверов: {attachableConfig.ServersCount}.");
        CommonConfigMerger.MergeServersAndChannels(
            releaceableConfig,
            attachableConfig);

        CommonConfigMerger.MergePlans(
            releaceableConfig,
            attachableConfig);

        CommonConfigMerger.MergeArchiveMarkCategories(
            releaceableConfig,
            attachableConfig);

        CommonConfigMerger.MergePluginSettings(
            releaceableConfig,
            attachableConfig);

        CommonConfigMerger.MergeSecMaps(
            releaceableConfig,
            attachableConfig);

        CommonConfigMerger.MergeSecMapSwitchers(
            releaceableConfig,
            attachableConfig);

        SaveConfig(releaceableConfig);
    }

    /// <summary>
    /// Деактивировать хранилище. Блокирует обращение к состоянию хранилища через вызов чтения состояния ЕХК.
    /// </summary>
    public void DeactivateStorage()
    {
        // The status write and ClearStorage both run under the lock, when readers
        // already see the storage as inactive.
        lock (_activateLocker)
        {
            _logger.LogInfo("Деактивируем ЕХК.");
            _configFileStorage.WriteStorageStatus(StorageStatus.NonActive);

            // From here on, GetConfig throws the inactive exception instead of reading the cleared
            // store.
            _configFileStorage.ClearStorage();
        }
    }

    /// <summary>
    /// Already active with configuredServerId present: nothing changes. Active but the id is
    /// missing, or the config is unreadable: rebuild from backup. Inactive: set active, then
    /// rebuild. The status must be active first because the rebuild saves plans through
    /// SaveServerFile, whose GetConfig needs it. Exception types other than the corrupted one
    /// propagate.
    /// </summary>
    public void ActivateStorage(Guid configuredServerId)
    {
        lock (_activateLocker)
        {
            var status = _configFileStorage.ReadStorageStatus();
            _logger.LogInfo($"ActivateStorage. currentStatus.IsActive = {status.IsActive}");
            if (status.IsActive)
            {
                try
                {
                    if (GetConfig().Servers.All(a => a.Id != configuredServerId))
                    {
                        _logger.LogInfo($"Пришел запрос на активацию ЕХК, но в хранилище нет сервера с таким id: {configuredServerId}. Создаем новый конфиг на основе односерверного бекапа.");
                        CreateConfigBySingleConfigBackup();
                    }

                    return;
                }
                catch (ConfigStorageCorruptedException e)
                {
                    ErrorLogger.LogException(e, "ЕХК: Ошибка при получении конфигурации на уже активном хранилище.");
                    CreateConfigBySingleConfigBackup();
                    return;
                }
            }

            SetActivateForStorage();
            CreateConfigBySingleConfigBackup();
        }
    }

    /// <summary>
    /// Called from ActivateStorage while _activateLocker is already held; Monitor locks are
    /// reentrant for the same thread, so this nested lock does not block.
    /// </summary>
    private void SetActivateForStorage()
    {
        lock (_activateLocker)
        {
            _logger.LogInfo("Активируем ЕХК.");
            _configFileStorage.WriteStorageStatus(StorageStatus.Active);
        }
    }

    /// <summary>
    /// Writes the config before copying plans, so GetConfig in SaveServerFile reads the new config.
    /// Plan and videowall failures are logged inside their helpers and do not reach this catch. Any
    /// other failure resets the status to NonActive and is wrapped in
    /// ConfigStorageCreationException.
    /// </summary>
    private void CreateConfigBySingleConfigBackup()
    {
        try
        {
            lock (_saveConfigLocker)
            {
                var localConfig = _backupMaker.GetConfig();

                _logger.LogInfo($"Создаем новый ЕХК конфиг: {localConfig.Name}, channelsCount = {localConfig.ChannelsConfig.SecChannelsCount}, serversCount = {localConfig.ServersCount}");
                localConfig.RepairConfig(true);
                // Fresh RevId and CriticalRevId mean any client holding an earlier revision fails
                // SaveConfig's check.
                localConfig.RevId = Guid.NewGuid();
                localConfig.CriticalRevId = Guid.NewGuid();

                _configFileStorage.WriteConfig(localConfig);

                SavePlansFromBackup(localConfig);

                if (_disabledFeaturesInfo.IsVideowallDisabled() == false)
                    SaveVideowallConfigFromBackup();
                // Tracked connection times start empty for the rebuilt config.
                _serverConnector.ClearConnections();
            }

        }
        catch (Exception e)
        {
            ErrorLogger.LogException(e, "ЕХК: Ошибка при создании хранилища");
            // _saveConfigLocker is already released here, and a caller that holds _activateLocker
            // can reenter it.
            lock (_activateLocker)
            {
                _configFileStorage.WriteStorageStatus(StorageStatus.NonActive);
            }

            throw new ConfigStorageCreationException("Не удалось создать хралище конфигурации на хранилище.", e);
        }
    }

    /// <summary>
    /// A null backup videowall config writes nothing. Errors are logged at error level, or only at
    /// debug level when the videowall feature is disabled.
    /// </summary>
    private void SaveVideowallConfigFromBackup()
    {
        try
        {
            var smallServerVideowallConfig = _backupMaker.GetVideowallConfig();
            if (smallServerVideowallConfig != null)
            {
                _configFileStorage.WriteVideowallConfig(smallServerVideowallConfig);
            }
        }
        catch (Exception e)
        {
            if (_disabledFeaturesInfo.IsVideowallDisabled() == false)
            {
                LoggerHub.LogExceptionWithMessage(e, "SaveVideowallConfigFromBackup. Ошибка при сохранении видеостены");
            }
            else
            {
                LoggerHub.ConfigStorageServerLogger.LogDebug($"{e}SaveVideowallConfigFromBackup. Ошибка при сохранении видеостены");
            }
        }
    }

    /// <summary>
    /// Each plan has its own try, so one failing plan does not stop the others. A null image
    /// becomes an exception so it is logged the same way. A null Plans list writes nothing.
    /// </summary>
    private void SavePlansFromBackup(CommonConfig config)
    {
        var plans = config.Plans;
        if (plans == null)
            return;
        foreach (var plan in plans)
        {
            try
            {
                var image = _backupMaker.GetServerFile(plan.ImageId);
                if (image != null)
                {
                    SaveServerFile(image, plan.ImageId);
                }
                else
                {
                    throw new Exception("SavePlansFromBackup план = null");
                }

            }
            catch (Exception e)
            {
                LoggerHub.LogExceptionWithMessage(e, $"SavePlansFromBackup. Ошибка при сохранении плана: {plan.ImageId}");
            }
        }
    }
    #endregion
}
