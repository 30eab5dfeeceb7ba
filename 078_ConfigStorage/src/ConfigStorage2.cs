using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Gardalor;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Util;

/// <summary>
/// Keeps the storage's persisted state on disk: the common config, the videowall config and the
/// storage status each go through their own CycledFileKeeper, while plan blobs are plain files
/// under BackupRoot named by their Id. The read methods differ on failure: ReadConfig throws,
/// ReadStorageStatus falls back to NonActive, ReadVideowallConfig returns null and ReadPlanData
/// returns null for a missing file. ClearStorage empties all three keepers and then deletes the
/// ConfigRoot directory.
/// </summary>
class ConfigStorage2
{
    private readonly CycledFileKeeper<CommonConfig> commonConfigKeeper;
    private readonly CycledFileKeeper<VideowallConfig> videowallConfigKeeper;
    private readonly CycledFileKeeper<StorageStatus> storageStatusKeeper;
    private readonly StoragePaths _storageSettings;
    private readonly IMcLogger _logger;

    public ConfigStorage2(StoragePaths storageSettings, IMcLogger logger)
    {
        this._storageSettings = storageSettings;
        this._logger = logger;
        // The common config file sits at ConfigRoot combined with ConfigFileNameInRoot; the other
        // two keepers use LogFileName and BackupFileName as their paths.
        this.commonConfigKeeper = new CycledFileKeeper<CommonConfig>(
            Path.Combine(storageSettings.ConfigRoot, storageSettings.ConfigFileNameInRoot),
            logger,
            true,
            false);
        this.videowallConfigKeeper = new CycledFileKeeper<VideowallConfig>(
            storageSettings.LogFileName,
            this._logger,
            true,
            false);
        this.storageStatusKeeper = new CycledFileKeeper<StorageStatus>(
            storageSettings.BackupFileName,
            this._logger,
            true,
            false);
    }

    public CommonConfig ReadConfig()
    {
        CommonConfig commonConfig;
        // The config is required, so failing to read it logs and throws instead of returning a
        // default.
        if (this.commonConfigKeeper.TryGetData(out commonConfig)) return commonConfig;
        this._logger.LogInfo("Не удалось прочитать конфигурацию системы с диска на хранилище.");
        throw new ConfigStorageException(
            "Не удалось прочитать конфигурацию системы с диска на хранилище.");
    }

    public byte[] ReadPlanData(Guid planID)
    {
        // A Guid's string form has no path separators, so this path always stays directly under
        // BackupRoot.
        string fileName = Path.Combine(this._storageSettings.BackupRoot, planID.ToString());
        if (!FileHelper.Exists(fileName))
            return null;

        return FileHelper.ReadAllBytes(fileName);
    }

	/// <summary>
	/// Прочитать статус хранилища.
	/// </summary>
	/// <returns>Статус хранилища.</returns>
	public StorageStatus ReadStorageStatus()
	{
        StorageStatus storageStatus;
        if (this.storageStatusKeeper.TryGetData(out storageStatus)) return storageStatus;
        return StorageStatus.NonActive;
	}

    public VideowallConfig ReadVideowallConfig()
    {
        VideowallConfig videowallConfig;
        if (this.videowallConfigKeeper.TryGetData(out videowallConfig)) return videowallConfig;

        this._logger.LogInfo("Ошибка при получении конфигурации видеостены");
        return null;
    }

    public List<Guid> GetMissingPlanIds(List<Guid> planIds)
    {
        // Keeps the input order and returns only Ids whose plan file is not on disk, so an empty
        // list means every plan is present.
        List<Guid> result = planIds
            .Select(id => new { planID = id, planPath = Path.Combine(this._storageSettings.BackupRoot, id.ToString()) })
            .Where(planFile => !FileHelper.Exists(planFile.planPath))
            .Select(plan => plan.planID).ToList();

        return result;
    }

    public void WriteVideowallConfig(VideowallConfig videowallConfig)
    {
		this._logger.LogInfo($"Сохраняем конфигурацию видеостены. videowallConfig.VideowallGridType: {videowallConfig.VideowallGridType}.");
		this.videowallConfigKeeper.TrySaveData(videowallConfig);
    }

    public void WritePlan(string id, byte[] data)
    {
		this._logger.LogInfo($"Сохраняем план. имя: {id}.");
		FileHelper.WriteAllBytes(this.GetPlanPath(id), data);
    }

    private string GetPlanPath(string id)
    {
        // An empty or null BackupRoot resolves to the current directory.
        var root = Path.GetFullPath(string.IsNullOrEmpty(this._storageSettings.BackupRoot) ? "." : this._storageSettings.BackupRoot);
        var fullPath = Path.GetFullPath(Path.Combine(root, id));
        // The trailing separator stops a sibling such as "/data/plans2/x" from matching the root
        // "/data/plans". Example: id "../x" resolves to "/data/x", which fails the check and
        // throws ArgumentException. An empty id resolves to the root itself, which also lacks the
        // trailing separator and throws.
        var prefix = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
        if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("Недопустимое имя плана.", nameof(id));

        return fullPath;
    }

    /// <summary>
    /// Записать конфигурацию на диск.
    /// </summary>
    /// <param name="commonConfig">Конфигурация системы.</param>
    public void WriteConfig(CommonConfig commonConfig)
    {
        // Logging runs first and catches its own exceptions, so a broken entry in the config
        // cannot stop the save.
        LogMultiServerConfig(commonConfig);

		commonConfigKeeper.TrySaveData(commonConfig);
    }

    private void LogMultiServerConfig(CommonConfig config)
    {
        try
        {
            if (config == null)
                return;

            var logMessage = "сохраняем на диск (и в кэш) полный конфиг: "
                + $"\n\trevId: {config.RevId}, id: {config.Id}, criticalRevId: {config.CriticalRevId}, name: {config.Name}";

            logMessage += "\nСЕРВЕРА:";
            foreach (var srv in config.Servers)
            {
                // Each server is looked up again by Id to read its port, URL, name and replication
                // flags.
                var s = config.GetServer(srv.Id);
                logMessage += $"\n\tid: {srv.Id}, port: {s.Port}, serverUrl: {s.GetServerUrl()}, name: {s.Name} "
                    + $"isReplicationServer: {s.IsReplicationServer}, useFastReserving: {s.UseFastReservation}";
            }

            logMessage += "\nПРИВЯЗКИ:";
            foreach (var cb in config.ChannelsBindings)
            {
                var channel = config.ChannelsConfig.GetChannel(cb.Key);
                // The connection server is printed with a null-safe name, while the reserve and
                // replication servers are appended only when a server with that Id exists.
                var connectionServer = config.GetServer(cb.Value.ServerId);
                var reservedServer = config.GetServer(cb.Value.ReservedServerId);
                var replServer = config.GetServer(cb.Value.ReplicationServerId);
                logMessage += $"\n\tchannelId: {cb.Key}({channel.Name}), "
                    + $"serverId: {cb.Value.ServerId}({connectionServer?.Name})";

                if (reservedServer != null)
                    logMessage += $", reservedServerId: {cb.Value.ReservedServerId}({reservedServer.Name})";
                if (replServer != null)
                    logMessage += $", replicationServerId: {cb.Value.ReplicationServerId}({replServer.Name})";
            }

            logMessage += "\nПОЛЬЗОВАТЕЛИ:";
            foreach (var user in config.Users)
            {
                bool canConfigure = user.Group.CanConfigure;
                logMessage += $"\n\tname: {user.Name}, canConfigure: {canConfigure}";
            }

            this._logger.LogInfo(logMessage);
        }
        catch (Exception ex)
        {
            ErrorLogger.LogExceptionWithMessage(ex, "Ошибка при попытке залогировать многосерверную конфигурацию.");
        }
    }

	/// <summary>
	/// Записать статус хранилища.
	/// </summary>
	/// <param name="storageStatus">Статус хранилища.</param>
	public void WriteStorageStatus(StorageStatus storageStatus)
	{
        this._logger.LogInfo($"Сохраняем статус хранилища. IsActive: {storageStatus.IsActive}");

        this.storageStatusKeeper.TrySaveData(storageStatus);
    }

    public void ClearStorage()
    {
        this._logger.LogInfo($"Удаляем все хранилище по пути: {this._storageSettings.ConfigRoot}.");
        this.videowallConfigKeeper.Clear();
        this.commonConfigKeeper.Clear();
        this.storageStatusKeeper.Clear();
        // The keepers are cleared before their files' directory is removed.
        DirectoryHelper.TryDeleteDirectoryWithFiles(this._storageSettings.ConfigRoot);
    }
}
