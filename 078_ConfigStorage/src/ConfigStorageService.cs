/*
 * Keeps the shared configuration of a multi-server system. It reads and writes the common config,
 * plans and videowall config through ConfigManager, and it activates, rebuilds or deactivates that
 * storage. Most public calls first go through GetConfig, which throws when the storage status is
 * inactive or the config cannot be read, so each of them doubles as a guarded entry point. Most
 * config changes pass through SaveConfig under _saveConfigLocker, which accepts a config only if
 * it carries the stored revision id and then stamps a new one. _zippedConfig caches the bytes of
 * the last config read or written, and remote client info per server lives only in memory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Schedule;
using Gardalor.Util.TaskUtility;

using ConfigStorage.Common;

using Localization;

/// <summary>
/// Serves config reads to clients and servers (IServerConfigProvider) and applies their edits
/// (IConfigSaver), with one ConfigManager as the persistent backend.
/// </summary>
internal class ConfigStorageService : IServerConfigProvider, IConfigSaver
{
	/// <summary>
	/// Source of the fallback config, plans and videowall config that CreateStorage copies in when
	/// the storage is built or rebuilt.
	/// </summary>
	private readonly IConfigFileStorage _configStorage;
	private readonly TimedServersConnections _serverAttachmentService;
	private readonly VideowallLicenseChecker _licService;
	private readonly ConfigManager _storageWriter;
	private readonly IMonitoringInfoPusher _monitoringInfoConnector;
	private readonly ConnectionSettings _appBuildConfigurationService;
	/// <summary>
	/// Bytes from CommonConfigUnzipper for the current config. They are set by GetSerializedConfig,
	/// SaveConfig, SaveServerLicense and CreateStorage, and reset to null only when
	/// RemoveServerConfig activates inactive storage.
	/// </summary>
	private byte[]? _zippedConfig;
	/// <summary>
	/// Serializes writes of the storage status. CreateStorage takes this lock again on failure,
	/// which C# lock allows on the same thread.
	/// </summary>
	private readonly object _activateDeactivateLocker = new object();
	/// <summary>
	/// Guards the read-check-write sequence in SaveConfig. Callers that already hold it
	/// (SaveUserServerAddress, SaveServerLicense, CreateStorage) can call SaveConfig because lock
	/// is reentrant.
	/// </summary>
	private readonly object _saveConfigLocker = new object();
	private readonly IMcLogger _log = ConfigStorageLoggers.ConfigStorageLogger;
	/// <summary>
	/// Maps a server id to the remote clients it last reported. The dictionary itself is the lock
	/// object for every access.
	/// </summary>
	private readonly Dictionary<Guid, ServerRemoteClientsInfo> _remoteClients = new Dictionary<Guid, ServerRemoteClientsInfo>();

	/// <summary>
	/// The fields are assigned before the three startup calls because those calls already read the
	/// status, save configs and push monitoring info.
	/// </summary>
	public ConfigStorageService(
		TimedServersConnections serverAttachmentService,
		IConfigFileStorage configStorage,
		VideowallLicenseChecker licService,
		ConfigManager storageWriter,
		IMonitoringInfoPusher monitoringInfoConnector,
		ConnectionSettings appBuildConfigurationService)
	{
		_serverAttachmentService = serverAttachmentService;
		_storageWriter = storageWriter;
		_licService = licService;
		_configStorage = configStorage;
		_storageWriter = storageWriter;
		_appBuildConfigurationService = appBuildConfigurationService;
		_monitoringInfoConnector = monitoringInfoConnector;

		// Runs before TryBackupConfig. If it saves, the revision changes, and TryBackupConfig then
		// reads the fresh config rather than an older one.
		ChangeSheduledTempIds();
		TryBackupConfig(appBuildConfigurationService);
		LogStartStorateInfo();
	}

	/// <summary>
	/// Logs the config state at startup. Any failure, such as a corrupted config, is logged as info
	/// only, so construction still finishes.
	/// </summary>
	private void LogStartStorateInfo()
	{
		try
		{
			var currentStatus = GetStorageStatus();
			_log.LogInfo($"current status.IsActive = {currentStatus.IsActive}");

			if (currentStatus.IsActive)
			{
				var config = GetConfig();
				this._log.LogInfo($"Стартовый конфиг ЕХК: {config.Name}, revId = {config.RevId}, channelsCount = {config.ChannelsConfig.SecChannelsCount}," +
					$" serversCount = {config.ServersCount}");
			}
		}
		catch (Exception)
		{
			_log.LogInfo("не удалось считать стартовую информацию о текущем статусе");
			return;
		}
	}

	/// <summary>
	/// GetConfig is called only as a guard, so an inactive or unreadable storage fails before the
	/// license check runs.
	/// </summary>
	public VideowallConfig? GetVideowallConfig()
	{
		GetConfig();
		if (!_licService.CheckVideowallLicense())
		{
			throw new ConfigStorageException("StorageReader: обнаружена некорректная лицензия на видеостену на хранилище.");
		}

		VideowallConfig? config = _storageWriter.ReadVideowallConfig();
		// When nothing is stored yet, an empty layout with DateTime.MinValue and grid type D3 is
		// created and persisted. Later reads then return that stored object.
		if (config == null)
		{
			config = new VideowallConfig(
						   new Dictionary<int, Guid>(), DateTime.MinValue, VideowallGridTypes.D3);
			_storageWriter.WriteVideowallConfig(config);
		}
		return config;
	}

	public TimedServersConnectionsInfo GetTimedServersConnectionsInfo()
	{
		// Return value discarded; the call only enforces that the storage is active and readable.
		GetConfig();
		return _serverAttachmentService.CreateTimedServersConnectionsInfo();
	}

	/// <summary>
	/// Throws ConfigStorageInactiveException when the status is not active. Any read failure is
	/// logged and turned into ConfigStorageCorruptedException, so callers see only these two
	/// storage error types.
	/// </summary>
	public CommonConfig GetConfig()
	{
		if (!IsActive)
		{
			throw new ConfigStorageInactiveException("StorageReader: хранилище в неактивном состоянии на хранилище.");
		}

		CommonConfig? cfg;
		try
		{
			cfg = _storageWriter.ReadConfig();
		}
		catch (Exception ex)
		{
			ErrorReporter.LogError(ex, "ЕХК: CheckStatusAndReturnConfig. Не удалось считать конфиг. Генерируем ConfigStorageCorruptedException");
			throw new ConfigStorageCorruptedException("StorageReader: хранилище в поврежденном состоянии на хранилище.");
		}
		return cfg;
	}

	/// <summary>
	/// Returns the cached bytes without re-reading. The cache is filled here only on the first call
	/// after it was reset, and only SaveConfig, SaveServerLicense and CreateStorage replace it
	/// afterwards.
	/// </summary>
	public byte[] GetSerializedConfig()
	{
		if (!IsActive)
		{
			throw new ConfigStorageInactiveException("StorageReader: хранилище в неактивном состоянии на хранилище.");
		}
		if (_zippedConfig != null)
		{
			return _zippedConfig;
		}
		CommonConfig? cfg;
		try
		{
			cfg = _storageWriter.ReadConfig();
		}
		catch (Exception ex)
		{
			ErrorReporter.LogError(ex, "ЕХК: CheckStatusAndReturnConfig. Не удалось считать конфиг. Генерируем ConfigStorageCorruptedException");
			throw new ConfigStorageCorruptedException("StorageReader: хранилище в поврежденном состоянии на хранилище.");
		}
		_zippedConfig = CommonConfigUnzipper.GetZippedConfig(cfg);
		return _zippedConfig;
	}

	/// <summary>
	/// Decides how much of the config an editor may see. The checks run in this order: a
	/// control-storage build, a super user matching by name and ordinal password comparison, then
	/// an authorized user whose group is admin all get the full config. Any other authorized user
	/// gets a cut copy, and an unknown user gets ServerNotAuthentificatedException.
	/// </summary>
	public CommonConfig GetConfigForConfigure(AuthInfo authInfo)
	{
		if (!IsActive)
		{
			throw new ConfigStorageInactiveException("StorageReader: хранилище в неактивном состоянии на хранилище.");
		}

		CommonConfig? configCopy;
		try
		{
			configCopy = _storageWriter.ReadConfig();
		}
		catch (Exception ex)
		{
			ErrorReporter.LogError(ex, "ЕХК: CheckStatusAndReturnConfig. Не удалось считать конфиг. Генерируем ConfigStorageCorruptedException");
			throw new ConfigStorageCorruptedException("StorageReader: хранилище в поврежденном состоянии на хранилище.");
		}

		// для сборки управляющего хранилища отдаем полную конфигурацию
		if (_appBuildConfigurationService.GetAppBuildConfiguration().IsControlStorageBuild())
		{
			return configCopy;
		}
		// если обращается админ - отдаем полную конфигурацию
		if ((configCopy.SuperUser == authInfo.UserName) && configCopy.SuperPass.Equals(authInfo.Password, StringComparison.Ordinal))
		{
			return configCopy;
		}

		User? authorizedUser = configCopy.GetAuthorizedUser(authInfo);
		if (authorizedUser == null)
		{
			throw new ServerNotAuthentificatedException("Ошибка авторизации.CutConfigForUserGroup.");
		}
		// если юзер админ в системе - отдаем полную конфигурацию
		if (authorizedUser.Group.IsAdmin)
		{
			return configCopy;
		}
		// Fills the cache from a fresh read if it is empty. The cut is then applied to a config
		// rebuilt from those bytes, not to configCopy.
		if (_zippedConfig == null)
		{
			_zippedConfig = CommonConfigUnzipper.GetZippedConfig(GetConfig());
		}
		return CommonConfigExtensions.CutConfigForUserGroup(CommonConfigUnzipper.GetUnzippedConfig(_zippedConfig), authorizedUser);
	}

	public StorageStatus GetStorageStatus()
	{
		return _storageWriter.ReadStorageStatus();
	}

	public byte[] GetServerConfigBytes(Guid imageGuid)
	{
		GetConfig();
		return _storageWriter.ReadPlan(imageGuid);
	}

	public List<Guid> FilterServerIds(List<Guid> ids)
	{
		GetConfig();
		return _storageWriter.FindIdsWithMissingPlans(ids);
	}

	public CommonConfigInfo GetCommonConfigInfo()
	{
		var config = GetConfig();
		return new CommonConfigInfo(config.RevId, config.PrevRevId, config.TimeStamp);
	}

	#region Общие свойства

	/// <summary>
	/// Reads the stored status on every access, so there is no cached flag. A null status counts as
	/// inactive.
	/// </summary>
	public bool IsActive
	{
		get
		{
			var cs = this.GetStorageStatus();
			return cs != null && cs.IsActive;
		}
	}
	#endregion Общие свойства

	public ServerAttachmentStatus GetServerAttachmentStatus(Guid trustedServerId)
	{
		// A positive check also refreshes the server's last connection time in
		// TimedServersConnections, so polling this method keeps the server's timed entry current.
		if (ServerIsAttached(trustedServerId))
		{
			_serverAttachmentService.SetConnectionTime(trustedServerId, DateTime.UtcNow);
			return ServerAttachmentStatus.Attached;
		}
		else
		{
			return ServerAttachmentStatus.Detached;
		}
	}

	public DateTimeLabel GetDateTimeLabel()
	{
		return new DateTimeLabel(DateTime.UtcNow);
	}

	public SystemRemoteClientsInfo GetRemoteClientsInfo()
	{
		lock (_remoteClients)
		{
			// Builds the list while holding the lock, so callers get a snapshot that later
			// SaveServerRemoteClientsInfo calls do not change.
			return new SystemRemoteClientsInfo(_remoteClients.Select(serverRemoteClientsInfo => serverRemoteClientsInfo.Value).ToList());
		}
	}

	/// <summary>
	/// GetConfig sits outside the try, so an inactive or corrupted storage throws to the caller.
	/// Failures inside the try, including a rejected SaveConfig, are logged and passed to
	/// HandleConfigError, which rethrows only storage-level errors.
	/// </summary>
	public void DeleteServer(Guid serverIdForDelete)
	{
		CommonConfig config = GetConfig();
		try
		{
			// ServerIsAttached reads the config again, so an unknown id returns without writing
			// anything.
			if (!ServerIsAttached(serverIdForDelete))
			{
				return;
			}

			this._log.LogInfo($"Удаляем сервер: {serverIdForDelete}");
			// First cannot miss here because attachment was just checked against the same stored
			// config.
			config.RemoveServer(config.Servers.First(secServer => secServer.Id == serverIdForDelete));
			MonitoringInfo? monitoringInfo = config.MonitoringInfo;
			if (monitoringInfo != null)
			{
				if (monitoringInfo.ServerForMonitoring.Contains(serverIdForDelete))
				{
					monitoringInfo.ServerForMonitoring.Remove(serverIdForDelete);
				}
			}
			// Удаляем каналы сервера из конфига
			CommonConfigExtensions.RemoveServersChannelsFromConfig(config, serverIdForDelete);
			SaveConfig(config);
			// Reached only after SaveConfig succeeded, so the timed connection entry is removed
			// only when the config change was persisted.
			_serverAttachmentService.RemoveConnection(serverIdForDelete);
			this._log.LogInfo($"Удален сервер: {serverIdForDelete}");
		}
		catch (Exception ex)
		{
			ErrorReporter.LogError(ex, "Ошибка при работе с конфигурацией");
			HandleConfigError();
		}
	}

	public void SaveServerAddress(Guid changedServerId, string ip)
	{
		CommonConfig config = GetConfig();
		try
		{
			// Only the first server with a matching id is changed and saved; the loop breaks right
			// after the save.
			foreach (SecServer secServer in config.Servers)
			{
				if (secServer.Id == changedServerId)
				{
					this._log.LogInfo($"Смена Ip сервера: {changedServerId}, Ip: {ip}");
					secServer.ServerNetworkInfo.Ip = ip;
					SaveConfig(config);
					break;
				}
			}
		}
		catch (Exception ex)
		{
			ErrorReporter.LogError(ex, "Ошибка при работе с конфигурацией");
			HandleConfigError();
		}
	}

	public void SaveServerState(Guid changedServerId, Gardalor.ClientServer.PortSettings serverPorts)
	{
		CommonConfig config = GetConfig();
		try
		{
			var changedServer = config.Servers.FirstOrDefault(server => server.Id == changedServerId);
			if (changedServer == null)
			{
				return;
			}

			// Equal ports return early, so repeated reports of the same settings create no new
			// revision. For example, a stored Port of 80 and SslPort of 443, with the same values
			// reported, write nothing.
			if (changedServer.ServerNetworkInfo.Port == serverPorts.GetHttpPort() &&
				changedServer.ServerNetworkInfo.SslPort == serverPorts.GetHttpsPort())
			{
				return;
			}

			this._log.LogInfo($"Смена сетевых настроек сервера: {changedServerId}, " +
				$"http-порт: {serverPorts.GetHttpPort()}, " +
				$"https-порт: {serverPorts.GetHttpsPort()}");
			changedServer.ServerNetworkInfo.Port = serverPorts.GetHttpPort();
			changedServer.ServerNetworkInfo.SslPort = serverPorts.GetHttpsPort();
			SaveConfig(config);
		}
		catch (Exception ex)
		{
			ErrorReporter.LogError(ex, "Ошибка при работе с конфигурацией");
			HandleConfigError();
		}
	}

	public void SaveServerNetworkInfo(Guid changedServerId, ServerNetworkInfo serverNetworkInfo)
	{
		CommonConfig config = GetConfig();
		try
		{
			var changedServer = config.Servers.FirstOrDefault(server => server.Id == changedServerId);
			if (changedServer == null)
			{
				return;
			}

			// Compares with ServerNetworkInfo.Equals; only a difference replaces the whole object
			// and bumps the revision.
			if (changedServer.ServerNetworkInfo.Equals(serverNetworkInfo))
			{
				return;
			}

			this._log.LogInfo($"Смена сетевых настроек сервера: {changedServerId}, " +
				$"ip адрес: {serverNetworkInfo.Ip}, " +
				$"http-порт: {serverNetworkInfo.Port}, " +
				$"https-порт: {serverNetworkInfo.SslPort}" +
				$"внешний ip адрес: {serverNetworkInfo.ExternalIp}, " +
				$"внешний http-порт: {serverNetworkInfo.ExternalPort}, " +
				$"внешний https-порт: {serverNetworkInfo.ExternalSslPort}");
			changedServer.ServerNetworkInfo = serverNetworkInfo;
			SaveConfig(config);
		}
		catch (Exception ex)
		{
			ErrorReporter.LogError(ex, "Ошибка при работе с конфигурацией. Не удалось сохранить адрес(а) сервера");
			HandleConfigError();
		}
	}

	public void SaveServerPlatformInformation(Guid changedServerId, PlatformInformation platformInformation)
	{
		CommonConfig config = GetConfig();
		try
		{
			SecServer? changedServer = config.GetServer(changedServerId);
			if (changedServer == null)
			{
				return;
			}
			if (changedServer.PlatformInformation.Equals(platformInformation))
			{
				return;
			}
			changedServer.PlatformInformation = platformInformation;
			SaveConfig(config);
		}
		catch (Exception ex)
		{
			ErrorReporter.LogError(ex, "Error on save platform information");
			HandleConfigError();
		}
	}

	/// <summary>
	/// Callers must pass a config whose RevId equals the stored one. On success the config gets
	/// PrevRevId set to the old id, a new RevId and a UTC timestamp, is cached as bytes, is
	/// written, and monitoring info is pushed in the background.
	/// </summary>
	public void SaveConfig(CommonConfig newConfig)
	{
		// Runs before the lock, so this repair step does not block other savers.
		newConfig.CheckConfigIntegrityAndFixIfCan();

		lock (_saveConfigLocker)
		{
			CommonConfig oldConfig = GetConfig();

			_log.LogInfo(
				$"Пришел новый конфиг на сохранение: {newConfig.Name}, revId = {newConfig.RevId}, channelsCount = {newConfig.ChannelsConfig.SecChannelsCount}," +
				$" serversCount = {newConfig.ServersCount}. Старый конфиг: {oldConfig.Name}, revId = {oldConfig.RevId}, channelsCount = {oldConfig.ChannelsConfig.SecChannelsCount}," +
				$" serversCount = {oldConfig.ServersCount}");

			// если пришедшая конфигурация не является по id родительской для текущей конфигурации сохраненной в ЕХК - кидаем исключение
			if (newConfig.RevId != oldConfig.RevId)
			{
				throw new ConfigStorageConfigurationSaveException(
					Localization.Strings.ConfigStorage.Errors.ConfigurationSyncronizationError);
			}

			// в демо запрещаем создавать еще группы и пользователей
			if (ArchiveAccessControl.HasGlobalArchiveAccess() && CommonConfigExtensions.AreUsersAndGroupsDifferent(newConfig, oldConfig))
			{
				throw new ConfigStorageDemoSaveException(Localization.Strings.ConfigStorage.Errors.ErrorDemoChangedUsers);
			}
			CommonConfigExtensions.RepairConfig(newConfig, false);

			CommonConfigExtension.CheckChannelBindingsInConfig(newConfig);

			// ставим конфиг на сохранение
			newConfig.PrevRevId = newConfig.RevId;
			newConfig.RevId = Guid.NewGuid();
			newConfig.TimeStamp = DateTime.UtcNow;
			// Cached before the write, so a failing WriteConfig leaves _zippedConfig holding the
			// new config's bytes.
			_zippedConfig = CommonConfigUnzipper.GetZippedConfig(newConfig);
			_storageWriter.WriteConfig(newConfig);
		}

		// Launched outside the lock, so a slow monitoring push does not hold up other saves.
		TaskLauncher.LaunchTask(() => _monitoringInfoConnector.TryPushMonitoringInfoAsync(newConfig), "Exception during task execution");
	}

	public void SaveServerBytes(byte[] planBytes, Guid fileId)
	{
		_log.LogInfo($"Инициируется сохранение плана: {fileId}");
		// GetConfig acts only as the active and readable guard; the plan is stored under the id's
		// string form.
		GetConfig();
		_storageWriter.WritePlan(fileId.ToString(), planBytes);
	}

	public void SaveVideowallConfig(VideowallConfig videowallConfig)
	{
		// A null config is ignored without an error.
		if (videowallConfig == null)
		{
			return;
		}

		_log.LogInfo($"Инициируется сохранение конфигурации видеостены: {videowallConfig.VideowallGridType}");
		GetConfig();
		if (!_licService.CheckVideowallLicense())
		{
			throw new ConfigStorageException("StorageWriter: обнаружена некорректная лицензия на видеостену на хранилище.");
		}
		_storageWriter.WriteVideowallConfig(videowallConfig);
	}

	/// <summary>
	/// Deserializes the remote clients info a server reports. When deserialization returns null,
	/// the report is dropped and earlier info is kept.
	/// </summary>
	public void SaveServerName(string serializedClientsInfo, Guid trustedServerId)
	{
		ServerRemoteClientsInfo? remoteClientsInfo = ResponseSerializer.Deserialize<ServerRemoteClientsInfo>(serializedClientsInfo);
		if (remoteClientsInfo == null)
		{
			return;
		}
		SaveServerRemoteClientsInfo(trustedServerId, remoteClientsInfo);
	}

	private void SaveServerRemoteClientsInfo(Guid serverId, ServerRemoteClientsInfo serverRemoteClientsInfo)
	{
		// сохраняем информацию о подключениях только в оперативной памяти
		// при рестарте хранилища - сервера при обновлении пингов обновят и инфо о подключениях
		lock (_remoteClients)
		{
			// Adds a new entry or replaces the old one, so each server keeps only its latest
			// report.
			if (!_remoteClients.ContainsKey(serverId))
			{
				_remoteClients.Add(serverId, serverRemoteClientsInfo);
				return;
			}

			_remoteClients[serverId] = serverRemoteClientsInfo;
		}
	}

	/// <summary>
	/// Changes a user's password after checking the old one. The old password is hashed with
	/// MD5Helper.MD5HashWithCheckEmpty and compared with the stored hash. The whole step holds
	/// _saveConfigLocker, and the nested SaveConfig takes it again on the same thread.
	/// </summary>
	public void SaveUserServerAddress(AuthInfo authInfo, string newPassHash)
	{
		lock (_saveConfigLocker)
		{
			CommonConfig config = GetConfig();
			User? user = config.GetUserByName(authInfo.UserName);

			// если попытка сменить пароль не с корректными данными - кидаем исключение о неверном пароле
			if (user.PassHash != MD5Helper.MD5HashWithCheckEmpty(authInfo.Password))
			{
				throw new ConfigStorageException("Неверный старый пароль");
			}

			user.ApplyPassword(newPassHash);
			// новый пароль не накладываем на текущего пользователя в системе - т.к. смена пароля идет с другого конфигуратора
			SaveConfig(config);
		}
	}

	/// <summary>
	/// Writes license changes straight to ConfigManager without SaveConfig. There is no
	/// revision-match check, PrevRevId and TimeStamp stay unchanged, and no monitoring push is
	/// made; only RevId and the cache are renewed.
	/// </summary>
	public void SaveServerLicense(LicParams newLicParams, Guid serverId)
	{
		Stopwatch sw = Stopwatch.StartNew();

		lock (_saveConfigLocker)
		{
			sw.Stop();
			var elapsed = sw.ElapsedMilliseconds;
			_log.LogDebug($"SaveServerLicense, _saveConfigLocker, time for lock: {elapsed} ms");

			sw = Stopwatch.StartNew();
			CommonConfig config = GetConfig();
			sw.Stop();
			elapsed = sw.ElapsedMilliseconds;
			_log.LogDebug($"SaveServerLicense, GetDeepCopy for CommonConfig, time: {elapsed} ms");

			// Stays false when serverId matches no server, so nothing is written then.
			bool isLicenseParamsChanged = false;
			foreach (SecServer secServer in config.Servers)
			{
				if (secServer.Id == serverId)
				{
					isLicenseParamsChanged = IsLicenseParamsChanged(newLicParams, secServer.LicParams);
					if (isLicenseParamsChanged)
					{
						secServer.LicParams = newLicParams;
					}
				}
			}

			// Runs even when nothing changed, so the videowall license state is refreshed from the
			// config on every call.
			_licService.UpdateVideowallLicense(config);

			if (!isLicenseParamsChanged)
			{
				_log.LogInfo($"server {serverId}, license params not changed. return;");
				return;
			}

			try
			{
				config.RevId = Guid.NewGuid();
				_zippedConfig = CommonConfigUnzipper.GetZippedConfig(config);
				_storageWriter.WriteConfig(config);
				return;
			}
			catch (Exception ex)
			{
				ErrorReporter.LogError(ex, "Ошибка при работе с конфигурацией");
				HandleConfigError();
			}
		}
	}

	/// <summary>
	/// Called after a failed config change. It throws the same inactive or corrupted exceptions as
	/// GetConfig; otherwise it refreshes ConfigManager's config cache and returns normally, and the
	/// original exception is not rethrown.
	/// </summary>
	private void HandleConfigError()
	{
		if (!IsActive)
		{
			throw new ConfigStorageInactiveException("StorageReader: хранилище в неактивном состоянии на хранилище.");
		}
		try
		{
			_storageWriter.UpdateCommonConfigCache();
		}
		catch (Exception ex)
		{
			ErrorReporter.LogError(ex, "ЕХК: CheckStatusAndReturnConfig. Не удалось считать конфиг. Генерируем ConfigStorageCorruptedException");
			throw new ConfigStorageCorruptedException("StorageReader: хранилище в поврежденном состоянии на хранилище.");
		}
	}

	/// <summary>
	/// Gives a unique id to every scheduled task whose Id is Guid.Empty, logging each change to a
	/// per-channel logger. The config is saved once only if at least one task changed, and any
	/// failure is logged so construction goes on.
	/// </summary>
	private void ChangeSheduledTempIds()
	{
		try
		{
			if (IsActive)
			{
				var config = GetConfig();
				IEnumerable<SecChannel> securityChannels = config.ChannelsConfig.SecChannels;

				bool configIsChanged = false;
				foreach (SecChannel currentChannel in securityChannels)
				{
					foreach (ScheduledTask? currentTask in currentChannel.SheduledTasksList)
					{
						if (currentTask.Id == Guid.Empty)
						{
							configIsChanged = true;
							var logName = string.Format("Schedule_{0}", currentChannel.Name);
							currentTask.SetUniqId();
							ErrorReporter.GetLogger(logName).LogInfo($"Выставляем уникальный id у задачи {currentTask.TaskName} (id = {currentTask.Id})");
						}
					}
				}

				if (configIsChanged)
				{
					SaveConfig(config);
				}
			}
		}
		catch (Exception ex)
		{
			ConfigStorageLoggers.LogExceptionInfo(ex, "Не удалось обновить id у задач по расписанию");
		}
	}

	/// <summary>
	/// At startup, if the storage is active, the build configuration's IfCleanupThenBackup() is
	/// false and monitoring is enabled, it removes servers reported by
	/// MonitoringExtensions.GetDeletedServersFromMonitoring from the monitored list.
	/// </summary>
	private void TryBackupConfig(ConnectionSettings appBuildConfigurationService)
	{
		try
		{
			if (!IsActive)
			{
				return;
			}
			if (appBuildConfigurationService.GetAppBuildConfiguration().IfCleanupThenBackup())
			{
				return;
			}

			CommonConfig config = GetConfig();
			if (!config.MonitoringInfo.MonitoringIsEnabled)
			{
				return;
			}
			// Runs in the background with the config captured here; SaveConfig rejects it if
			// another save changed the revision first.
			Task.Run(() =>
			{
				List<Guid> deletedServers = MonitoringExtensions.GetDeletedServersFromMonitoring(config);
				if (deletedServers == null || deletedServers.Count == 0)
				{
					return;
				}
				foreach (Guid deletedServerId in deletedServers)
				{
					config.MonitoringInfo.ServerForMonitoring.Remove(deletedServerId);
				}
				SaveConfig(config);
			});
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Проверяет, одинаковы ли лицензии в новом конфиге и в текущем сохраненном конфиге в ЕХК
	/// </summary>
	/// <param name="newLicParams">LicParams из нового конфига</param>
	/// <param name="currentLicParams">LicParams из текущей конфигурации, сохраненной в ЕХК</param>
	/// <returns>Если лицензии различны - true</returns>
	private bool IsLicenseParamsChanged(LicParams newLicParams, LicParams currentLicParams)
	{
		if (currentLicParams == null && newLicParams == null)
		{
			return false;
		}

		// When only newLicParams is null, the answer comes from
		// currentLicParams.IsLicenseParamsChanged.
		if (currentLicParams == null)
		{
			return true;
		}
		else
		{
			return currentLicParams.IsLicenseParamsChanged(newLicParams);
		}
	}

	/// <summary>
	/// Merges servers, channels, plans, archive mark categories, plugin settings, maps and map
	/// switchers from another system's config into the stored one, then saves through SaveConfig. A
	/// junior admin may not attach a system that shares any server id with the stored config; other
	/// users may, and the merge handles it.
	/// </summary>
	public void AttachSystemAndSaveConfig(CommonConfig attachableConfig, User executingUser)
	{
		if (attachableConfig == null)
		{
			throw new ConfigStorageException("Нулевой конфиг подан в AttachSystemAndSaveConfig на хранилище.");
		}

		CommonConfig config = GetConfig();
		bool serverAlreadyExists = attachableConfig.Servers.Any(attachableServer => config.HasServer(attachableServer.Id));
		bool isJuniorAdmin = executingUser.Group.IsJuniorAdmin;
		if (serverAlreadyExists && isJuniorAdmin)
		{
			throw new ConfigStorageServerAlreadyExistsException($"{this}: this server already exists in system.");
		}

		_log.LogInfo($"Прикрепляем конфиг в систему, количество серверов: {attachableConfig.ServersCount}.");
		try
		{
			CommonConfigMerger.MergeServersAndChannels(config, attachableConfig);
			CommonConfigMerger.MergePlans(config, attachableConfig);
			CommonConfigMerger.MergeArchiveMarkCategories(config, attachableConfig);
			CommonConfigMerger.MergePluginSettings(config, attachableConfig);
			CommonConfigMerger.MergeSecMaps(config, attachableConfig);
			CommonConfigMerger.MergeSecMapSwitchers(config, attachableConfig);
		}
		catch (Exception ex)
		{
			ErrorReporter.LogError(ex, "Ошибка при работе с конфигурацией");
			HandleConfigError();
		}

		CommonConfigExtension.CheckChannelBindingsInConfig(config);
		SaveConfig(config);
	}

	/// <summary>
	/// The NonActive status is written under the lock; ClearStorage then runs outside it.
	/// </summary>
	public void DeactivateStorage()
	{
		lock (_activateDeactivateLocker)
		{
			_log.LogInfo("Деактивируем ЕХК.");
			_storageWriter.WriteStorageStatus(StorageStatus.NonActive);
		}

		_storageWriter.ClearStorage();
	}

	/// <summary>
	/// Ensures the storage is active and holds this server. If active and the server is present,
	/// nothing happens. If active and the server is missing, or the config is corrupted, the
	/// storage is rebuilt. If inactive, it is marked active and then built.
	/// </summary>
	public void RemoveServerConfig(Guid trustedServerId)
	{
		lock (_activateDeactivateLocker)
		{
			StorageStatus currentStatus = _storageWriter.ReadStorageStatus();
			this._log.LogInfo($"ActivateStorage. currentStatus.IsActive = {currentStatus.IsActive}");

			if (currentStatus.IsActive)
			{
				try
				{
					CommonConfig config = GetConfig();
					if (config.Servers.All(server => server.Id != trustedServerId))
					{
						_log.LogInfo($"Пришел запрос на активацию ЕХК, но в хранилище нет сервера с таким id: {trustedServerId}. Создаем новый конфиг на основе односерверного бекапа.");
						CreateStorage();
					}
					return;
				}
				catch (ConfigStorageCorruptedException ex)
				{
					ErrorReporter.LogError(ex, "ЕХК: Ошибка при получении конфигурации на уже активном хранилище.");
					CreateStorage();
					return;
				}

			}
			else
			{
				_log.LogInfo("Активируем ЕХК.");
				_storageWriter.WriteStorageStatus(StorageStatus.Active);
				CreateStorage();
			}
		}
		// Reached only from the inactive branch, because the active branches return earlier. This
		// clears the bytes CreateStorage just cached, so the next GetSerializedConfig reads them
		// again.
		_zippedConfig = null;
	}

	/// <summary>
	/// Replaces the stored config with the one from IConfigFileStorage after RepairConfig and a new
	/// RevId, bypassing the revision check in SaveConfig. It then copies plans and, except on
	/// softclient builds, the videowall config, and clears all timed connections. Any failure marks
	/// the storage NonActive and throws ConfigStorageCreationException wrapping the cause.
	/// </summary>
	private void CreateStorage()
	{
		try
		{
			lock (_saveConfigLocker)
			{
				CommonConfig configFromConfigure = _configStorage.GetConfig();
				this._log.LogInfo($"Создаем новый ЕХК конфиг: {configFromConfigure.Name}, channelsCount = {configFromConfigure.ChannelsConfig.SecChannelsCount}, serversCount = {configFromConfigure.ServersCount}");
				CommonConfigExtensions.RepairConfig(configFromConfigure, true);
				configFromConfigure.RevId = Guid.NewGuid();
				_zippedConfig = CommonConfigUnzipper.GetZippedConfig(configFromConfigure);
				_storageWriter.WriteConfig(configFromConfigure);

				// Must follow WriteConfig: SaveServerBytes calls GetConfig, which needs the active
				// status and a readable stored config.
				SavePlansFromBackup(configFromConfigure);
				if (!_appBuildConfigurationService.GetAppBuildConfiguration().IsSoftclient())
				{
					SaveVideowallConfigFromBackup();
				}
				_serverAttachmentService.ClearConnections();
			}
		}
		catch (Exception ex)
		{
			ErrorReporter.LogError(ex, "ЕХК: Ошибка при создании хранилища");
			lock (_activateDeactivateLocker)
			{
				_storageWriter.WriteStorageStatus(StorageStatus.NonActive);
			}
			throw new ConfigStorageCreationException("Не удалось создать хралище конфигурации на хранилище.", ex);
		}
	}

	private void SaveVideowallConfigFromBackup()
	{
		// Failures here are only logged, so a missing or broken videowall config never stops
		// storage creation.
		try
		{
			VideowallConfig? config = _configStorage.GetVideowallConfig();
			if (config != null)
			{
				_storageWriter.WriteVideowallConfig(config);
			}
		}
		catch (Exception ex)
		{
			if (!_appBuildConfigurationService.GetAppBuildConfiguration().IsSoftclient())
			{
				ConfigStorageLoggers.LogExceptionInfo(ex, $"SaveVideowallConfigFromBackup. Ошибка при сохранении видеостены");
			}
			else
			{
				ConfigStorageLoggers.ConfigStorageServerLogger.LogDebug(ex + $"SaveVideowallConfigFromBackup. Ошибка при сохранении видеостены");
			}
		}
	}

	private void SavePlansFromBackup(CommonConfig config)
	{
		List<Plan>? plans = config.Plans;

		if (plans == null)
		{
			return;
		}

		// Each plan has its own try, so one missing or failing plan is logged and the rest are
		// still copied. Null bytes count as a failure.
		foreach (Plan plan in plans)
		{
			try
			{
				var planBytes = _configStorage.GetServerConfigBytes(plan.ImageId);
				if (planBytes == null)
				{
					throw new Exception("SavePlansFromBackup план = null");
				}
				SaveServerBytes(planBytes, plan.ImageId);
			}
			catch (Exception ex)
			{
				ConfigStorageLoggers.LogExceptionInfo(ex, $"SavePlansFromBackup. Ошибка при сохранении плана: {plan.ImageId}");
			}
		}
	}

	/// <summary>
	/// Reads the stored config on each call, so the answer reflects the latest saved revision and
	/// fails like GetConfig when the storage is inactive.
	/// </summary>
	private bool ServerIsAttached(Guid serverId)
	{
		CommonConfig commonConfig = GetConfig();
		IEnumerable<SecServer> secServers = commonConfig.Servers;
		return secServers.Any(secServer => secServer.Id == serverId);
	}
}
