/*
 * Stores and reads the configuration storage's data on disk. The common config, the videowall
 * config and the storage status each go through their own CycledFileKeeper, while plans are kept
 * as raw byte files in the folder named by TempFileName. The read methods react differently to
 * failure: the common config reads log and throw ConfigStorageException, the status falls back to
 * NonActive, and the videowall read returns null. ClearStorage clears all three keepers and then
 * removes the ConfigFileName folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Util;

class ConfigManager
{
    /// <summary>
    /// Holds the common config; the constructor places its file at BackupFileName inside the
    /// ConfigFileName folder.
    /// </summary>
    private readonly CycledFileKeeper<CommonConfig> _commonConfigKeeper;
    private readonly CycledFileKeeper<VideowallConfig> _videowallConfigKeeper;
    private readonly CycledFileKeeper<StorageStatus> _storageStatusKeeper;

    private readonly IMcLogger _logger;
    private readonly StorageFileSet _properties;

    public ConfigManager(StorageFileSet properties, IMcLogger logger)
    {
        _properties = properties;
        _logger = logger;

        _commonConfigKeeper = new CycledFileKeeper<CommonConfig>(
            Path.Combine(properties.ConfigFileName, properties.BackupFileName),
            logger: logger);

        _videowallConfigKeeper = new CycledFileKeeper<VideowallConfig>(
            properties.LockFileName,
            logger: _logger);

        _storageStatusKeeper = new CycledFileKeeper<StorageStatus>(
            properties.LegacyFileName,
            logger: _logger);
    }

    /// <summary>
    /// Reads through TryGetDataFromFile, while ReadConfig uses TryGetData; a failed read is logged
    /// at info level and turned into ConfigStorageException.
    /// </summary>
    public CommonConfig ReadConfigFromFile()
    {
        if (_commonConfigKeeper.TryGetDataFromFile(out var commonConfig))
        {
            return commonConfig;
        }

        const string errorMessage = "fail read config from file";
        _logger.LogInfo(errorMessage);
        throw new ConfigStorageException(errorMessage);
    }

    /// <summary>
    /// Any exception from refreshing the keeper's cache is logged and rethrown as
    /// ConfigStorageException, with the original kept as the inner exception.
    /// </summary>
    public void UpdateCommonConfigCache()
    {
        try
        {
            _commonConfigKeeper.UpdateCacheFromFile();
        }
        catch (Exception exception)
        {
            const string errorMessage = "fail update cache from file";
            _logger.LogException(exception, errorMessage);
            throw new ConfigStorageException(errorMessage, exception);
        }
    }

    public CommonConfig ReadConfig()
    {
        if (_commonConfigKeeper.TryGetData(out var commonConfig))
        {
            return commonConfig;
        }

        const string errorMessage = "fail get config";
        _logger.LogInfo(errorMessage);
        throw new ConfigStorageException(errorMessage);
    }

    /// <summary>
    /// A plan is a file named by the plan's Guid in the TempFileName folder; a missing file gives
    /// null instead of an exception.
    /// </summary>
    public byte[] ReadPlan(Guid planId)
    {
        var cupPlanPath = Path.Combine(_properties.TempFileName, planId.ToString());
        return !FileHelper.Exists(cupPlanPath) ? null : FileHelper.ReadAllBytes(cupPlanPath);
    }

    public StorageStatus ReadStorageStatus()
    {
        if (_storageStatusKeeper.TryGetData(out var status))
        {
            return status;
        }

        // A status that cannot be obtained is treated as an inactive storage.
        return StorageStatus.NonActive;
    }

    public VideowallConfig ReadVideowallConfig()
    {
        if (_videowallConfigKeeper.TryGetData(out var videowallConfig))
        {
            return videowallConfig;
        }

        // Callers receive null here and must handle it.
        _logger.LogInfo("Ошибка при получении конфигурации видеостены");
        return null;
    }

    /// <summary>
    /// Returns the ids whose plan file does not exist, in input order and with duplicates kept,
    /// using the same path rule as ReadPlan.
    /// </summary>
    public List<Guid> FindIdsWithMissingPlans(List<Guid> plansId)
    {
        return plansId.Select(p => new { path = Path.Combine(_properties.TempFileName, p.ToString()), plan = p })
            .Where(p => !FileHelper.Exists(p.path))
            .Select(p => p.plan)
            .ToList();
    }

    public void WriteVideowallConfig(VideowallConfig videowallConfig)
    {
        _logger.LogInfo($"Сохраняем конфигурацию видеостены. {nameof(videowallConfig)}.{nameof(videowallConfig.VideowallGridType)}: " +
                        $"{videowallConfig.VideowallGridType}.");
        _videowallConfigKeeper.TrySaveData(videowallConfig);
    }

    public void WritePlan(string name, byte[] dataContent)
    {
        _logger.LogInfo($"Сохраняем план. имя: {name}.");
        // GetPlanPath throws ArgumentException before anything is written if the name resolves
        // outside the plans folder.
        FileHelper.WriteAllBytes(GetPlanPath(name), dataContent);
    }

    /// <summary>
    /// Resolves the plan path to an absolute path and requires it to lie under the plans folder,
    /// which is the current directory when TempFileName is null or empty.
    /// </summary>
    private string GetPlanPath(string name)
    {
        var plansFolder = Path.GetFullPath(string.IsNullOrEmpty(_properties.TempFileName) ? "." : _properties.TempFileName);
        var planPath = Path.GetFullPath(Path.Combine(plansFolder, name));
        // The trailing separator stops a sibling folder from matching: with folder C:\data\plans,
        // name "a" gives C:\data\plans\a and passes, while "..\plans2\a" gives C:\data\plans2\a,
        // which starts with C:\data\plans but not C:\data\plans\, so it is rejected.
        var folderPrefix = plansFolder.EndsWith(Path.DirectorySeparatorChar.ToString())
            ? plansFolder
            : plansFolder + Path.DirectorySeparatorChar;
        if (!planPath.StartsWith(folderPrefix, StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException($"Недопустимое имя плана: {name}.", nameof(name));
        }

        return planPath;
    }

    public void WriteConfig(CommonConfig commonConfig)
    {
        // The summary log is built on an unawaited thread-pool task, so the save below does not
        // wait for it; LogMultiServerConfig catches its own exceptions.
        Task.Run(() => LogMultiServerConfig(commonConfig));
        _commonConfigKeeper.TrySaveData(commonConfig);
    }

    /// <summary>
    /// Builds one multi-line message listing servers, channel bindings and users, and writes it as
    /// a single info entry.
    /// </summary>
    private void LogMultiServerConfig(CommonConfig config)
    {
        try
        {
            if (config == null)
                return;

            string consoleMessage = "save full config at drive and cache: " +
                $"\n\trevId: {config.RevId}, id: {config.Id}, name: {config.Name}";

            consoleMessage += "\nSERVERS:";
            foreach (var serverId in config.Servers.Select(s => s.Id))
            {
                var server = config.GetServer(serverId);
                consoleMessage +=
                    $"\n\tid: {serverId}, port: {server.Port}, serverUrl: {server.GetServerUrl()}, name: {server.Name} " +
                    $"isReplicationServer: {server.IsReplicationServer}, useFastReserving: {server.UseFastReservation}";
            }
            
            consoleMessage += "\nCHANNEL_BINDINGS:";
            foreach (var channelKeyValue in config.ChannelsBindings)
            {
                // Any exception while building the message, such as a channel that the channels
                // config does not return, ends in the catch below, and then nothing is logged.
                var channel = config.ChannelsConfig.GetChannel(channelKeyValue.Key);
                var bindings = channelKeyValue.Value;
                // A main server that GetServer does not find prints an empty name, while the
                // reserved, replication and analytics servers are left out of the line when not
                // found.
                var mainServer = config.GetServer(bindings.ServerId);
                var reservedServer = config.GetServer(bindings.ReservedServerId);
                var replicationServer = config.GetServer(bindings.ReplicationServerId);
                var videoAnalyticsServer = config.GetServer(bindings.VideoAnalyticsServerId);
                consoleMessage +=
                    $"\n\tchannelId: {channelKeyValue.Key}({channel.Name}), " +
                    $"serverId: {bindings.ServerId}({mainServer?.Name})";
                if (reservedServer != null)
                {
                    consoleMessage += $", reservedServerId: {bindings.ReservedServerId}({reservedServer.Name})";
                }
                if (replicationServer != null)
                {
                    consoleMessage += $", replicationServerId: {bindings.ReplicationServerId}({replicationServer.Name})";
                }
                if (videoAnalyticsServer != null)
                {
                    consoleMessage += $", videoAnalyticsServerId: {bindings.VideoAnalyticsServerId}({videoAnalyticsServer.Name})";
                }
            }

            consoleMessage += $"\nUSERS:";
            foreach (var user in config.Users)
            {
                bool canConfigure = user.Group.CanConfigure;
                consoleMessage += $"\n\tname: {user.Name}, canConfigure: {canConfigure}";
            }

            _logger.LogInfo(consoleMessage);
        }
        catch (Exception exception)
        {
            ErrorReporter.LogError(exception, "Ошибка при попытке залогировать многосерверную конфигурацию.");
        }
    }

    public void WriteStorageStatus(StorageStatus storageStatus)
    {
        _logger.LogInfo($"Сохраняем статус хранилища. {nameof(storageStatus.IsActive)}: {storageStatus.IsActive}");
        _storageStatusKeeper.TrySaveData(storageStatus);
    }

    public void ClearStorage()
    {
        // The three keepers are cleared first, and only then is the ConfigFileName folder deleted
        // together with its files.
        _logger.LogInfo($"Удаляем все хранилище по пути: {_properties.ConfigFileName}.");
        _videowallConfigKeeper.Clear();
        _commonConfigKeeper.Clear();
        _storageStatusKeeper.Clear();
        DirectoryHelper.TryDeleteDirectoryWithFiles(_properties.ConfigFileName);
    }
}
