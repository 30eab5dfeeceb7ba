/*
 * Keeps the shared configuration store on top of file storage: reads the common config, the
 * videowall config, plan files and the storage status, and writes them back. Nearly every public
 * call first runs GetConfig, so an inactive storage throws ConfigStorageInactiveException and an
 * unreadable one throws ConfigStorageCorruptedException before any other work is done. Config
 * edits go through SaveConfig, which rejects a copy whose RevId no longer matches the stored one
 * and then stamps a new revision. RemoveServer activates the storage and rebuilds it from the
 * single-server backup provider, copying plans and the videowall config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using ConfigStorage.Common;

internal class ConfigStorageService : IStorageConfigReader, IConfigWriter
{
	private readonly IConfigProvider _configProvider;

	private readonly ConnectionTimeTracker _connectionTimeTracker;

	private readonly VideowallLicenseChecker _videowallLicenseChecker;

	private readonly ConfigFileStorage _fileStorage;

	private readonly IBackupSettings _backupSettings;

	/// <summary>
	/// Taken around writes of the storage status so that activation and deactivation do not
	/// interleave.
	/// </summary>
	private readonly object _statusLock = new object();

	/// <summary>
	/// Serializes config writes so the RevId check and the write in SaveConfig act as one step.
	/// </summary>
	private readonly object _configLock = new object();

	private readonly Gardalor.IMcLogger _logger = LoggerProvider.Logger;

	/// <summary>
	/// Remote client info for each server, filled by SaveServerAddress(string, Guid) and kept only
	/// in memory by this class; every access locks on the dictionary itself.
	/// </summary>
	private readonly Dictionary<Guid, ServerRemoteClientsInfo> _remoteClientsInfo = new Dictionary<Guid, ServerRemoteClientsInfo>();

	public ConfigStorageService(ConnectionTimeTracker connectionTimeTracker, IConfigProvider configProvider, VideowallLicenseChecker videowallLicenseChecker, ConfigFileStorage fileStorage, IBackupSettings backupSettings)
	{
		_connectionTimeTracker = connectionTimeTracker;
		_fileStorage = fileStorage;
		_backupSettings = backupSettings;
		_videowallLicenseChecker = videowallLicenseChecker;
		_configProvider = configProvider;
		_fileStorage = fileStorage;
	}

	public VideowallConfig GetVideowallConfig()
	{
		// The result is discarded; the call only fails fast when the storage is inactive or
		// corrupted.
		GetConfig();
		if (!_videowallLicenseChecker.CheckVideowallLicense())
		{
			throw new ConfigStorageException("StorageReader: обнаружена некорректная лицензия на видеостену на хранилище.");
		}
		VideowallConfig videowallConfig = _fileStorage.ReadVideowallConfig();
		// When nothing is stored yet, an empty Tetra layout with a DateTime.MinValue timestamp is
		// written back, so later reads return that same default.
		if (videowallConfig == null)
		{
			videowallConfig = new VideowallConfig(new Dictionary<int, Guid>(), DateTime.MinValue, VideowallGridTypes.Tetra);
			_fileStorage.WriteVideowallConfig(videowallConfig);
		}
		return videowallConfig;
	}

	public TimedServersConnectionsInfo GetTimedServersConnectionsInfo()
	{
		GetConfig();
		return _connectionTimeTracker.CreateTimedServersConnectionsInfo();
	}

	/// <summary>
	/// Reads the status and then the config file; any read failure is logged and rethrown as
	/// ConfigStorageCorruptedException, which drops the original exception type.
	/// </summary>
	public CommonConfig GetConfig()
	{
		if (!IsActive)
		{
			throw new ConfigStorageInactiveException("StorageReader: хранилище в неактивном состоянии на хранилище.");
		}
		try
		{
			return _fileStorage.ReadConfig();
		}
		catch (Exception ex)
		{
			ApplicationLog.LogException(ex, "ЕХК: CheckStatusAndReturnConfig. Не удалось считать конфиг. Генерируем ConfigStorageCorruptedException");
			throw new ConfigStorageCorruptedException("StorageReader: хранилище в поврежденном состоянии на хранилище.");
		}
	}

	public StorageStatus GetStorageStatus()
	{
		return _fileStorage.ReadStorageStatus();
	}

	public byte[] GetFileData(Guid fileId)
	{
		GetConfig();
		return _fileStorage.ReadFileData(fileId);
	}

	public List<Guid> FilterServerIds(List<Guid> serverIds)
	{
		GetConfig();
		return _fileStorage.FilterServerIds(serverIds);
	}

	public CommonConfigInfo GetCommonConfigInfo()
	{
		CommonConfig config = GetConfig();
		return new CommonConfigInfo(config.RevId, config.CriticalRevId);
	}

	public bool IsActive
	{
		// The status is read from file storage on every access, and a missing status counts as
		// inactive.
		get
		{
			StorageStatus status = GetStorageStatus();
			return status != null && status.IsActive;
		}
	}

	public SingleServerConfig GetSingleServerConfig(Guid serverId)
	{
		CommonConfig config = GetConfig();
		if (IsServerAttached(serverId))
		{
			return ConfigExtensions.CutToSingleServersConfig(config, serverId);
		}
		throw new ConfigStorageException("Данный сервер не привязан к ЕХК");
	}

	public ServerAttachmentStatus GetServerAttachmentStatus(Guid serverId)
	{
		// Only attached servers get their connection time refreshed; IsServerAttached reads the
		// config, so this throws on an inactive storage.
		if (IsServerAttached(serverId))
		{
			_connectionTimeTracker.UpdateConnectionTime(serverId, DateTime.UtcNow);
			return ServerAttachmentStatus.Attached;
		}
		return ServerAttachmentStatus.Detached;
	}

	public DateTimeLabel GetCurrentTime()
	{
		return new DateTimeLabel(DateTime.UtcNow);
	}

	public SystemRemoteClientsInfo GetSystemRemoteClientsInfo()
	{
		// Returns a list snapshot taken under the lock, so callers can enumerate it while other
		// servers keep reporting.
		lock (_remoteClientsInfo)
		{
			return new SystemRemoteClientsInfo(_remoteClientsInfo.Select(delegate(KeyValuePair<Guid, ServerRemoteClientsInfo> serverRemoteClientsInfo)
			{
				return serverRemoteClientsInfo.Value;
			}).ToList());
		}
	}

	public void DeleteServerConfig(Guid serverId)
	{
		// Works on a deep copy, so the stored config stays unchanged if a later step throws; the
		// copy keeps the RevId that SaveConfig compares.
		CommonConfig config = GetConfig().GetDeepCopy();
		if (!IsServerAttached(serverId))
		{
			return;
		}
		_logger.LogInfo($"Удален сервер: {serverId}");
		config.RemoveServer(config.Servers.First((SecServer secServer) => secServer.Id == serverId));
		ConfigExtensions.RemoveServersChannelsFromConfig(config, serverId);
		SaveConfig(config);
		// Connection tracking is dropped only after the config write succeeded.
		_connectionTimeTracker.RemoveServerConnection(serverId);
	}

	public void SaveServerAddress(Guid serverId, string ip)
	{
		CommonConfig config = GetConfig().GetDeepCopy();
		foreach (SecServer server in config.Servers)
		{
			if (server.Id == serverId)
			{
				_logger.LogInfo($"Смена Ip сервера: {serverId}, Ip: {ip}");
				server.Ip = ip;
				// Saves at the first matching server; an unknown id writes nothing.
				SaveConfig(config);
				break;
			}
		}
	}

	public void UpdateServerStatus(Guid serverId, int port)
	{
		CommonConfig config = GetConfig().GetDeepCopy();
		foreach (SecServer server in config.Servers)
		{
			// An unchanged port skips the write, so repeated status reports do not create new
			// revisions.
			if (server.Id == serverId && server.Port != port)
			{
				_logger.LogInfo($"Смена порта сервера: {serverId}, порт: {port}");
				server.Port = port;
				SaveConfig(config);
				break;
			}
		}
	}

	public void SaveConfig(CommonConfig newConfig)
	{
		lock (_configLock)
		{
			// Optimistic check: a caller that read RevId A succeeds only while the store still
			// holds A. The write then sets PrevRevId to A and RevId to a fresh B, so a second
			// caller still holding A gets the synchronization error.
			CommonConfig currentConfig = GetConfig();
			if (newConfig.RevId != currentConfig.RevId)
			{
				throw new ConfigStorageConfigurationSaveException(Localization.Strings.ConfigStorage.Errors.ConfigurationSyncronizationError);
			}
			// In demo mode, any change to users or groups is refused.
			if (ClientConfigProvider.IsDemoMode() && ConfigExtensions.AreUsersAndGroupsDifferent(newConfig, currentConfig))
			{
				throw new ConfigStorageDemoSaveException(Localization.Strings.ConfigStorage.Errors.ErrorDemoChangedUsers);
			}
			// CriticalRevId is renewed only when the comparison of the old and new config asks for
			// it; otherwise it is carried over from the caller's copy.
			if (ConfigExtensions.NeedChangeBackupRevId(currentConfig, newConfig))
			{
				newConfig.CriticalRevId = Guid.NewGuid();
			}
			ConfigExtensions.RepairConfig(newConfig);
			newConfig.PrevRevId = newConfig.RevId;
			newConfig.RevId = Guid.NewGuid();
			newConfig.TimeStamp = DateTime.UtcNow;
			_fileStorage.WriteConfig(newConfig);
		}
	}

	public void SaveServerData(byte[] data, Guid fileId)
	{
		_logger.LogInfo($"Инициируется сохранение плана: {fileId}");
		GetConfig();
		// The plan file is stored under the string form of its id.
		_fileStorage.WriteFileData(fileId.ToString(), data);
	}

	public void SaveVideowallConfig(VideowallConfig videowallConfig)
	{
		if (videowallConfig != null)
		{
			_logger.LogInfo($"Инициируется сохранение конфигурации видеостены: {videowallConfig.VideowallGridType}");
			GetConfig();
			if (!_videowallLicenseChecker.CheckVideowallLicense())
			{
				throw new ConfigStorageException("StorageWriter: обнаружена некорректная лицензия на видеостену на хранилище.");
			}
			_fileStorage.WriteVideowallConfig(videowallConfig);
		}
	}

	/// <summary>
	/// This overload stores deserialized remote client info instead of an address. A payload that
	/// deserializes to null is ignored, and a later payload for the same server replaces the
	/// earlier one.
	/// </summary>
	public void SaveServerAddress(string payload, Guid serverId)
	{
		ServerRemoteClientsInfo info = PayloadSerializer.Deserialize<ServerRemoteClientsInfo>(payload);
		if (info != null)
		{
			lock (_remoteClientsInfo)
			{
				if (!_remoteClientsInfo.ContainsKey(serverId))
				{
					_remoteClientsInfo.Add(serverId, info);
				}
				else
				{
					_remoteClientsInfo[serverId] = info;
				}
			}
		}
	}

	public void SaveServerLicense(LicParams param, Guid serverId)
	{
		lock (_configLock)
		{
			// Written straight to file storage rather than through SaveConfig, so RevId, PrevRevId
			// and TimeStamp stay as they were and no revision check is made.
			CommonConfig config = GetConfig().GetDeepCopy();
			foreach (SecServer server in config.Servers)
			{
				if (server.Id == serverId)
				{
					server.LicParams = param;
				}
			}
			_fileStorage.WriteConfig(config);
			// The videowall license state is refreshed from the config that was just written.
			_videowallLicenseChecker.UpdateVideowallLicense(config);
		}
	}

	public void AttachSystemAndSaveConfig(CommonConfig attachableConfig)
	{
		CommonConfig config = GetConfig().GetDeepCopy();
		// GetConfig runs before the null check, so an inactive storage reports that error even for
		// a null argument.
		if (attachableConfig == null)
		{
			throw new ConfigStorageException("Нулевой конфиг подан в SendAttachSystemToStorage на хранилище.");
		}
		_logger.LogInfo($"Прикрепляем конфиг в систему, количество серверов: {attachableConfig.ServersCount}.");
		ConfigMerger.MergeServersAndChannels(config, attachableConfig);
		ConfigMerger.MergePlans(config, attachableConfig);
		ConfigMerger.MergeArchiveMarkCategories(config, attachableConfig);
		ConfigMerger.MergePluginSettings(config, attachableConfig);
		ConfigMerger.MergeSecMaps(config, attachableConfig);
		ConfigMerger.MergeSecMapSwitchers(config, attachableConfig);
		// The merged copy still carries the RevId read above, so a write made in between makes
		// SaveConfig throw.
		SaveConfig(config);
	}

	public void ResetStorage()
	{
		lock (_statusLock)
		{
			_logger.LogInfo("Деактивируем ЕХК.");
			_fileStorage.WriteStorageStatus(StorageStatus.NonActive);
		}
		// Clearing runs after the status is already NonActive and outside the lock, so readers get
		// the inactive error rather than a half-cleared store.
		_fileStorage.ClearStorage();
	}

	/// <summary>
	/// On an active storage, a config that contains the server leaves everything as it is; a config
	/// without it or one that cannot be read is rebuilt from backup. On an inactive storage the
	/// status is set to Active first, which the rebuild needs because SaveServerData calls
	/// GetConfig.
	/// </summary>
	public void RemoveServer(Guid serverId)
	{
		lock (_statusLock)
		{
			if (_fileStorage.ReadStorageStatus().IsActive)
			{
				try
				{
					if (GetConfig().Servers.All((SecServer server) => server.Id != serverId))
					{
						_logger.LogInfo($"Пришел запрос на активацию ЕХК, но в хранилище нет сервера с таким id: {serverId}. Создаем новый конфиг на основе односерверного бекапа.");
						CreateStorageFromBackup();
					}
					return;
				}
				catch (ConfigStorageCorruptedException ex)
				{
					ApplicationLog.LogException(ex, "ЕХК: Ошибка при получении конфигурации на уже активном хранилище.");
					CreateStorageFromBackup();
					return;
				}
			}
			// Monitor locks are reentrant, so taking _statusLock again on the same thread does not
			// block.
			lock (_statusLock)
			{
				_logger.LogInfo("Активируем ЕХК.");
				_fileStorage.WriteStorageStatus(StorageStatus.Active);
			}
			CreateStorageFromBackup();
		}
	}

	private void CreateStorageFromBackup()
	{
		try
		{
			// The config is written before the plans because SaveServerData reads it back through
			// GetConfig. Fresh RevId and CriticalRevId values make clients holding an older
			// revision fail the SaveConfig check.
			lock (_configLock)
			{
				CommonConfig config = _configProvider.GetConfig();
				_logger.LogInfo($"Создаем новый ЕХК конфиг: {config.Name}.");
				ConfigExtensions.RepairConfig(config);
				config.RevId = Guid.NewGuid();
				config.CriticalRevId = Guid.NewGuid();
				_fileStorage.WriteConfig(config);
				SavePlansFromBackup(config);
				if (!_backupSettings.IsVideowallSkipped())
				{
					SaveVideowallConfigFromBackup();
				}
				_connectionTimeTracker.ClearConnections();
			}
		}
		catch (Exception ex)
		{
			ApplicationLog.LogException(ex, "ЕХК: Ошибка при создании хранилища");
			// Any failure leaves the storage NonActive and is rethrown wrapped with the original
			// exception as the inner one.
			lock (_statusLock)
			{
				_fileStorage.WriteStorageStatus(StorageStatus.NonActive);
			}
			throw new ConfigStorageCreationException("Не удалось создать хралище конфигурации на хранилище.", ex);
		}
	}

	private void SaveVideowallConfigFromBackup()
	{
		// Videowall failures are swallowed and do not stop the rebuild; the setting only chooses
		// between an error log and a debug log.
		try
		{
			VideowallConfig videowallConfig = _configProvider.GetVideowallConfig();
			if (videowallConfig != null)
			{
				_fileStorage.WriteVideowallConfig(videowallConfig);
			}
		}
		catch (Exception ex)
		{
			if (!_backupSettings.IsVideowallSkipped())
			{
				LoggerProvider.LogException(ex, "SaveVideowallConfigFromBackup. Ошибка при сохранении видеостены");
			}
			else
			{
				LoggerProvider.ServerLogger.LogDebug(ex.ToString() + "SaveVideowallConfigFromBackup. Ошибка при сохранении видеостены");
			}
		}
	}

	private void SavePlansFromBackup(CommonConfig config)
	{
		List<Plan> plans = config.Plans;
		if (plans == null)
		{
			return;
		}
		foreach (Plan item in plans)
		{
			try
			{
				byte[] array = _configProvider.GetFileData(item.ImageId);
				if (array != null)
				{
					SaveServerData(array, item.ImageId);
					continue;
				}
				// A missing image is thrown so that it reaches the same per-plan log as other
				// failures; one bad plan does not stop the remaining ones.
				throw new Exception("SavePlansFromBackup план = null");
			}
			catch (Exception ex)
			{
				LoggerProvider.LogException(ex, $"SavePlansFromBackup. Ошибка при сохранении плана: {item.ImageId}");
			}
		}
	}

	private bool IsServerAttached(Guid serverId)
	{
		// Reads the config on each call, so it carries the same inactive and corrupted exceptions
		// as GetConfig.
		return GetConfig().Servers.Any((SecServer secServer) => secServer.Id == serverId);
	}
}
