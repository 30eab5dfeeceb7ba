/*
 * Exposes the server host's channel lookups, state and health reporting, and applies a new common
 * configuration under a cooperative update flag plus the channel locks. SetNewCommonConfig checks
 * licence and integrity, snapshots the old channel definitions, stores, saves and logs the new
 * config, then either reinitialises channels in place or releases the server for a full reload.
 * When it stays in place it restarts the server and broadcasts a change event. AreSerializedEqual
 * decides what changed by comparing binary-serialized bytes. Six timed loops wait about an hour,
 * stop channels on a background thread, wait ten more minutes and exit the process.
 */
using Gardalor;
using CommonTools.DataQueue;
using Gardalor.ClientServer;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.RealTimeFrameProviding;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

public partial class ServerHost : IChannelControl, IApplicationHost, IArchiveOwner, IChannelEvents, IChannelComponent
{
	/// <summary>
	/// Scans a snapshot of rtChannels under channelListLock and returns the last entry whose id
	/// matches, or null. Only the first num minus both disabled counts are scanned: num 10, 2
	/// disabled defs and 1 disabled reserved channel give 7 positions.
	/// </summary>
	public RealTimeCameraChannel GetServerRealTimeCameraChannel(Guid channelId, Int32 num) 
	{
		lock (channelListLock)
		{
			RealTimeCameraChannel result = null;
			// The snapshot is indexed by position, so which channels fall inside the bound depends
			// on the dictionary's enumeration order.
			RealTimeCameraChannel[] channels = (from x in rtChannels.Values select x).ToArray<RealTimeCameraChannel>();
			for (Int32 i = 0; i < (num - myDisabledChannelsDefs.Count - channelRegistry2.DisabledReservedChannelsCount); i++)
			{
				if (GetChannelId(channels[i]) == channelId)
				{
					// There is no break, so when two scanned channels share the id, the later one
					// wins.
					result = channels[i];
				}
			}


			return result;
		}
	}
    public Dictionary<Guid, RealTimeCameraChannel> GetServerRealtimeCameraChannels()
    {
        // The returned dictionary is a new one, so adding or removing entries does not touch
        // rtChannels, but the channel objects are shared.
        return new Dictionary<Guid, RealTimeCameraChannel>(rtChannels);
    }
    public Int32[] ActiveChannelIndexes
	{
		get
		{
			// The array itself is returned, not a copy, so a caller that writes into it changes
			// the host's field.
			return randomOffsetsA;
		}
	}
	public Int32[] DisabledChannelIndexes
	{
		get
		{
			return randomOffsetsB;
		}
	}
	public void GetApplicationNames(out String applicationName, out String instanceName)
	{
		applicationName = "GalsaVel";
		// Callers get an empty instance name, never null.
		instanceName = ""; 

	}
	/// <summary>
	/// Reads and writes go through channelsLock, so the stored state and the state pushed to
	/// channelOptions change together.
	/// </summary>
	/// <summary>This server's address on the host given: its client-server port there over HTTP.</summary>
	public string BuildBaseUrl(string host)
	{
		// The host is inserted as given, and the port is read from ServerContext on each call.
		return "http://" + host + ":" + ServerContext.ServerPort();
	}

	/// <summary>The state the running start keeps in the server's state holder (GalsaVel's start: Failed without a licence).</summary>
	internal ServerStates HeldServerState
	{
		// This reads serverStateHolder, not the serverState field behind ServerState, so the two
		// properties can report different states.
		get { return GetServerState(serverStateHolder); }
	}

	public ServerStates ServerState
	{
		get
		{
			lock (channelsLock)
			{
				return serverState;
			}
		}
		set
		{
			lock (channelsLock)
			{
				serverState = value;
				SetServerState(channelOptions, serverState);
			}
		}
	}
	public String BackupFileName
	{
		get
		{
			return serverName;
		}
	}

	public String ServerDescription
	{
		get
		{
			return executableUserName;
		}
	}
	public IncorrectConfigProblem ConfigProblem
	{
		get 
		{
			return incorrectConfigProblem;
		}
	}
	public ServerProblems Problems
	{
		get 
		{
			return serverProblems;
		}
	}
	/// <summary>
	/// Each read is a sampling step: it turns counters gathered since the previous read into flags,
	/// then resets them, so two quick reads can disagree.
	/// </summary>
	public SubSystemStates SubSystemStatus
	{
		get
		{
			SubSystemStates states = CreateSubSystemStates();
			String description = "";
			// The overload threshold is 30% of enabled channels: 20 defined and 4 disabled give
			// 16, a limit of 4.8, so a counter of 5 sets the flag.
			if (DataQueueBase<FrameRef>.AnalyserOverloadCounter > 0.3 * (myChannelsDefs.Count - myDisabledChannelsDefs.Count))
				SetAnalyseSystemOverload(states, true);
			lock (channelsLock2)
			{
				description =  description + "Overloaded by " + DataQueueBase<FrameRef>.AnalyserOverloadCounter + " of " + (myChannelsDefs.Count - myDisabledChannelsDefs.Count) ;
			}
			// Cleared after use so the next read counts only new overloads.
			DataQueueBase<FrameRef>.ClearAnalyserOverloadCounter();

			// The counter increments once per read that finds ChannelAnalyser hung and resets on any read
			// that does not. The archive overload is set from the fifth consecutive hung read
			// onward.
			if (ChannelAnalyser.HasDbWriteProblem)
			{
				// The flag is consumed here, so only a problem raised again before the next read
				// counts as consecutive.
				ChannelAnalyser.HasDbWriteProblem = false;
				retryCount++;
				if (retryCount >= 5)
					SetArchiveOverload(states, true);
			}
			else
			{
				retryCount = 0;
			}

			description =  description + " Hung Count - " + retryCount;
			// Both the object and FrameRef queue counters are summed against both processor kinds.
			Int32 overloadedCount = DataQueueBase<object>.ClientServerOverloadCounter + DataQueueBase<FrameRef>.ClientServerOverloadCounter;
			Int32 activeProcessors = StreamedRequestProcessor<ServerRequest, object>.ActiveSRProcessors +StreamedRequestProcessor<ServerRequest, FrameRef>.ActiveSRProcessors;
			
			// With 10 active processors more than 3 overloads set the flag; with none active, any
			// overload sets it.
			if (overloadedCount > 0.3 * activeProcessors)
				SetClientServerOverload(states, true);

			description =  description + " Overloaded by " + overloadedCount + " of " + activeProcessors ;
			DataQueueBase<object>.ClientServerOverloadCounter = 0;
			DataQueueBase<FrameRef>.ClientServerOverloadCounter = 0;
			// Only SRProcessorsCounter is reset; ActiveSRProcessors is left as it is.
			StreamedRequestProcessor<ServerRequest, object>.SRProcessorsCounter = 0;
			StreamedRequestProcessor<ServerRequest, FrameRef>.SRProcessorsCounter = 0;

			// The built description is logged only with admin rights or a secondary licence file,
			// but the counters are reset either way.
			if (HasAdminRights() || hasSecondaryLicenseFile)
			{
				staticErrorLogger.LogInfo(description);
			}

			return states;
		}
	}
	public DateTime LastUpdateTime
	{
		get
		{
			return startTime;
		}
	}


	/// <summary>
	/// Builds a multi-line text of the local server, each enabled channel's primary, secondary and
	/// stream servers, and each user's configure right, then logs it. Errors are logged, not
	/// thrown, so the locked update that calls it goes on.
	/// </summary>
	private void LogConfigSummary()
	{
		try
		{
			// Read once into a local so the whole summary describes one config even if the field
			// is replaced meanwhile.
			CommonConfig newCommonConfig = _cmnConf;
			if (newCommonConfig == null)
				return;

			SecServer localServer = GetSecServer(newCommonConfig, serverId);

			String summary = ConcatFourStrings("Local Server" + Environment.NewLine,
				String.Format("\tConfig\t{0}:{1}:{2}:{3}" + Environment.NewLine, GetRevisionId(newCommonConfig), GetConfigId(newCommonConfig), GetCriticalRevId(newCommonConfig), GetConfigName(newCommonConfig)),
				String.Format("\tServer ({0})\t{1}:{2}:{3}" + Environment.NewLine, serverId, GetSecServerPort(localServer), GetSecServerUrl(localServer), GetSecServerName(localServer)),
				String.Format("\tReplication:FastReservation\t{0}:{1}", IsReplicationSecServer(localServer), UsesFastReservation(localServer)));
			summary += Environment.NewLine;
			foreach (KeyValuePair<Guid, ChannelBindings> channelsBinding in newCommonConfig.ChannelsBindings)
			{
				SecChannel channel = GetChannelById(GetChannelsConfig(newCommonConfig), channelsBinding.Key);
				if (IsChannelDisabled(channel))
					continue;

				// An id that matches no server yields null and that location line is skipped. The
				// channel header repeats for each location found.
				SecServer primaryServer = GetSecServer(newCommonConfig, GetBindingServerId(channelsBinding.Value));
				if (primaryServer != null)
				{
					summary = summary + Environment.NewLine + String.Format("Channel ({0}) : {1}", channelsBinding.Key, GetChannelName(channel));
					summary = summary + Environment.NewLine + String.Format("\tPrimary Location: {0} {1}", GetBindingServerId(channelsBinding.Value),
																						GetSecServerName(primaryServer));
				}
				SecServer secondaryServer = GetSecServer(newCommonConfig, GetBindingReservedServerId(channelsBinding.Value));
				if (secondaryServer != null)
				{
					summary = summary + Environment.NewLine + String.Format("Channel ({0}) : {1}", channelsBinding.Key, GetChannelName(channel));
					summary = summary + Environment.NewLine + String.Format("\tSecondary Location: {0} {1}", GetBindingReservedServerId(channelsBinding.Value),
																						GetSecServerName(secondaryServer));
				}
				SecServer streamServer = GetSecServer(newCommonConfig, GetBindingReplicationServerId(channelsBinding.Value));
				if (streamServer != null)
				{
					summary = summary + Environment.NewLine + String.Format("Channel ({0}) : {1}", channelsBinding.Key, GetChannelName(channel));
					summary = summary + Environment.NewLine + String.Format("\tStream Location: {0} {1}", GetBindingReplicationServerId(channelsBinding.Value),
																						GetSecServerName(streamServer));
				}

			}

			summary = summary + Environment.NewLine;

			foreach (User user in GetUsers(newCommonConfig))
			{
				// The Active value written out is the group's configure right.
				Boolean canConfigure = CanUserConfigure(GetUserGroup(user));
				summary = summary + Environment.NewLine + String.Format("User\t{0}\tActive = {1}", GetUserName(user), canConfigure);
			}

			configLogger.LogInfo(summary);
		}
		catch (Exception e)
		{
			LogException(e, "LogOnSetConfig");
		}
	}


	/// <summary>
	/// The update runs under two guards: the isServerStopping flag, which turns a concurrent
	/// caller away after the retry window, and channelListLock. Licence and validation failures
	/// throw inside the try, so they are logged by HandleException and the flag is still released
	/// in finally.
	/// </summary>
	public void SetNewCommonConfig(CommonConfig newCommonConfig)
	{
		// Runs before the update flag is tried, so it happens even when the update is refused.
		ResetInitCounter();
		// Can block about 10 seconds; on failure nothing is applied and the caller gets no
		// exception.
		if (!TryLockUpdateConfig())
		{
			staticLogger.LogInfo("Предыдущая операция обновления конфигурации еще не завершена, пожалуйста, повторите попытку позже.");
			return;
		}

		// channelListLock is held for the whole update, so channel lookups wait until it ends.
		lock (channelListLock)
		{
			try
			{
				CommonConfig oldConfig;
				lock (channelsLock)
				{
					// A null config skips licence and integrity checks, is stored, and later
					// deletes the config file.
					if (newCommonConfig != null)
					{
						// Any licence error aborts here, before any state changes; the outer catch
						// logs it.
						List<String> licErrors = GetLicenseErrorsForServer(licenseParameters, newCommonConfig, serverId);
						if (licErrors.Any())
						{
							String resultLicErrors = String.Join(",\t", licErrors.ToArray());
							var ex = new ApplicationException("Метод SetNewCommonConfig прерван. Найдены следующие ошибки лицензирования :\t" + resultLicErrors);
							throw ex;
						}

						if (Config != null)
						{
							Boolean isOldConfigValid = false;
							Boolean isNewConfigValid = false;
							String value = null;
							try
							{
								// The old config is checked first; if it fails, the new one is
								// never checked and the update goes on. Only a valid old config
								// with an invalid new one is rejected. Both calls may alter the
								// configs they check.
								Config.CheckConfigIntegrityAndFixIfCan();
								isOldConfigValid = true;
								newCommonConfig.CheckConfigIntegrityAndFixIfCan();
								isNewConfigValid = true;
							}
							catch (Exception e)
							{
								value = e.ToString();
								LogException(e, "SetNewCommonConfig");
							}
							if (isOldConfigValid && !isNewConfigValid)
							{
								String message = "Метод SetNewCommonConfig прерван. Публичные параметры конфигурации не идентичны. " + value;
								throw CreateGardalorException(message);
							}
						}
					}
				}

				Thread.Sleep(100);

				// oldConfig and the old definition lists are captured before _cmnConf is assigned,
				// giving the baseline for the change tests below.
				oldConfig = Config;
				// Cleared first so that, with no current config, the baselines stay empty rather
				// than keeping a previous update's lists.
				myChannelsDefsOld.Clear();
				channelRegistry2.MyAllReservedChannelsDefsOld.Clear();
				_myReplicationChannelsDefsOld.Clear();
				if (Config != null)
				{
					myChannelsDefsOld = GetServerChannels(Config, ChannelId);
					channelRegistry2.MyAllReservedChannelsDefsOld = GetServerReservedChannels(Config, ChannelId);
					_myReplicationChannelsDefsOld = GetReplicationChannels(Config, ChannelId);
				}

				Boolean needsServerReload = false;
				lock (channelsLock)
				{
					// Stored before saving and logging, so LogConfigSummary reports the new
					// config.
					_cmnConf = newCommonConfig;

					SingleServerConfig singleServerConfig = new SingleServerConfig(newCommonConfig);
					_singleServerConfigWriter.SaveSingleServerConfig(singleServerConfig);

					LogConfigSummary();

					// A full reload is needed when the server stays a replication server but its
					// schedule changed, or when its port changed, for example from 8000 to 8001.
					if (oldConfig != null)
					{
						if (oldConfig.IsReplicationServer(serverId) && newCommonConfig.IsReplicationServer(serverId) &&
							!AreSerializedEqual(GetReplicationSheduler(oldConfig, serverId), 
															GetReplicationSheduler(newCommonConfig, serverId)))
						{
							needsServerReload = true;
						}
						if (port != GetSecServerPort(GetSecServer(newCommonConfig, serverId)))
						{
							logger.LogInfo("New IP " + port + " != " + GetSecServerPort(GetSecServer(newCommonConfig, serverId)));
							needsServerReload = true;
						}
					}
				}
				// isInitialized ends true only when a channel, own-channel, reserved or
				// replication set differs. ReinitChannels runs whether or not anything differed.
				isInitialized = false;
				if (Config != null && !needsServerReload)
				{
					// With no old config the change tests are skipped; the in-place path still
					// runs, but the later check returns before StartServer.
					if (oldConfig == null)
						isInitialized = false;
					else
					{
						if ((!AreSerializedEqual(GetChannelsConfig(oldConfig), GetChannelsConfig(Config))) ||
							//	 изменились ли настройки своих каналов						
							!AreSerializedEqual(myChannelsDefsOld, GetServerChannels(Config, ChannelId)) ||
							//	 Изменилась ли привязка резервируемых каналов
							!AreSerializedEqual(channelRegistry2.MyAllReservedChannelsDefsOld, GetServerReservedChannels(Config, ChannelId)) ||
							//	 Изменилась ли привязка реплицируемых каналов 
							!AreSerializedEqual(_myReplicationChannelsDefsOld, GetReplicationChannels(Config, ChannelId)))
						{
							isInitialized = true;
						}

					}
					staticLogger.LogInfo("Попытка произвести перезапуск без перезагрузки сервера.");
					ReinitChannels();
				}
				else
				{
					staticLogger.LogInfo("Инициализация с перезагрузкой сервера.");
					// Full-reload path: the server is released and marked not started and first
					// run. StartServer is not called here, since the check below returns first.
					Release();
					staticLogger.LogInfo("Запуск сервера отложен, ожидание результатов перезапуска без перезагрузки фреймворка Trassir.");
					isStarted = false;
					isFirstRun = true;
				}

				lock (channelsLock)
				{
					// A null config ends here after deleting the stored file and raising command
					// 12; finally still clears the update flag.
					if (_cmnConf == null)
					{
						FileOps.TryDeleteFile(AppPaths.GetCommonConfigFilePath());
						SendServerCommand(alarmReporter, 12, "Конфигурация сервера не задана.");
						return;
					}
					// An empty server id is thrown and only logged by the outer catch.
					if (serverId == Guid.Empty)
					{
						throw CreateGardalorException("Не обнаружено записей в лицензии соответствующих данному серверу, будет использована версия конфигурации по умолчанию.");
					}
				}

				// A first config or a reload raises command 12 and stops, so StartServer runs only
				// on the in-place path.
				if ((oldConfig == null) || needsServerReload)
				{
					SendServerCommand(alarmReporter, 12, "Конфигурация сервера не была задана или была несовместима с предыдущими настройками.");
					return;
				}

				staticLogger.LogInfo("Исключений не найдено. Начинаем процесс обновления.");
				lock (startLocker)
				{
					// startLocker keeps this start from overlapping other starts that take the
					// same lock.
					StartServer();

				}
				staticLogger.LogInfo("Генерация события CoreInitializedEvent.");
				// The change event is built from Config after the restart and sent before the
				// gateway, if any, is told.
				CoreEvent coreEvent = CreateCoreEvent(CreateCmnConfigChangedEvent(Config), GetEventInitiator(default(SystemInitiatorTypes)), default(EventCategories));
				DistributeCoreEvent(coreEvent);
				if (gatewayController != null)
					NotifyConfigChanged(gatewayController, Config);
				// Set only when the in-place path finishes; every early return and exception
				// leaves it as it was.
				isConfigApplied = true;
				return;
			}
			catch (Exception e)
			{
				staticLogger.LogException(e, "SetNewCommonConfig");
			}
			finally
			{
				// Runs on every exit, returns and exceptions included; the same thread took the
				// flag, so the owner check in UnlockUpdateConfig passes.
				UnlockUpdateConfig();
			}
		}
	}

	/// <summary>
	/// Two objects are equal when their BinaryFormatter outputs match byte for byte; both must be
	/// serializable. A failure is logged and rethrown, so in SetNewCommonConfig it reaches the
	/// outer catch after the new config is already stored.
	/// </summary>
	private static Boolean AreSerializedEqual(Object a, Object b)
	{
		try
		{
			byte[] bytesA;
			using (MemoryStream stream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(stream, a);
				bytesA = stream.ToArray();
			}

			byte[] bytesB;
			using (MemoryStream stream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(stream, b);
				bytesB = stream.ToArray();
			}

			// Differing lengths settle it without scanning bytes.
			if (bytesA.Length != bytesB.Length)
				return false;
			for (int i = 0; i < bytesA.Length; i++)
				if (bytesA[i] != bytesB[i])
					return false;

			return true;
		}
		catch (Exception e)
		{
			LogException(e, "DeepEquals");
			throw;
		}        
	}

	/// <summary>Whether a configuration update holds the update lock now (TryLockUpdateConfig).</summary>
	internal bool IsUpdatingConfig
	{
		// True only while the flag is held and an owner thread is recorded.
		get { lock (settingsChangeLock) return isServerStopping && lockOwnerThreadId != -1; }
	}

	/// <summary>
	/// Polls up to 100 times with 100 ms sleeps, so a caller waits at most about 10 seconds before
	/// giving up. The monitor on settingsChangeLock is held only briefly per attempt, so the owning
	/// thread can release the flag between polls.
	/// </summary>
	public Boolean TryLockUpdateConfig()
	{
		for (Int32 i = 0; i < 100; i++)
		{
			Boolean acquired = false;
			lock (settingsChangeLock)
			{
				// isServerStopping doubles as the update lock: whoever finds it false and sets it
				// owns the update.
				if (!isServerStopping)
				{
					// Recording the owner lets UnlockUpdateConfig refuse release from any other
					// thread.
					lockOwnerThreadId = Thread.CurrentThread.ManagedThreadId;
					isServerStopping = true;
					acquired = true;
				}
			}
			if (acquired)
				return true;
			Thread.Sleep(100);
		}
		// After 100 failed polls a status message is sent and false is returned.
		SendStatusMessage(this, "TryLockUpdateConfig failed");

		return false;
	}

	/// <summary>
	/// Only the owning thread clears the flag. A call from another thread just reports it and
	/// leaves the flag set, so later TryLockUpdateConfig calls keep failing until the owner
	/// unlocks.
	/// </summary>
	public void UnlockUpdateConfig()
	{
		lock (settingsChangeLock)
		{
			if (Thread.CurrentThread.ManagedThreadId == lockOwnerThreadId)
			{
				isServerStopping = false;
				lockOwnerThreadId = -1;
				return;
			}
			SendStatusMessage(this, "UnlockUpdateConfig() from other thread");

		}
	}
	public void SetAllChannelsEnabled(Boolean value)
	{
		// The value is stored for later use and copied into each current analyser's settings while
		// activeChannelStreams is locked.
		useAlternateStreams = value;

		lock (activeChannelStreams)
		{
			foreach (ChannelAnalyser analyser in GetAllAnalysers())
			{
				analyser.Settings.UseAlternateStream = value;
			}
		}
	}
    public Object SyncState
    {
        get
        {
            return guardantHandle;
        }
    }

    public Object LazyInstance
    {
        get
        {
            if (haspDevice == null)
                return null;
            // Each read passes the stored value through WrapHasp and stores the result back.
            haspDevice = WrapHasp(haspDevice);
            return haspDevice;
        }
    }

	/// <summary>
	/// Sleeps 3600 plus a random 0 to 599 steps of 1000 ms, so 60 to about 70 minutes, or 36 to
	/// about 42 seconds with AccelerateTimers. It then runs StopAllChannels on a background thread
	/// and waits for it.
	/// </summary>
	private void StartHeartbeatLoop()
	{
		try
		{
			Int32 j = 0;
			Int32 delay = new Random().Next(600);

			while (j < 3600 + delay)
			{
				j++;
				Int32 num = 1000;
				if (DebugFlags.AccelerateTimers)
					num /= 100;
				Thread.Sleep(num);
			}
			Thread thread = new Thread(new ThreadStart(StopAllChannels));
			thread.IsBackground = true;
			thread.Start();
			// The wait is capped at 5 minutes; if the stop is still running, the method goes on.
			thread.Join(5 * 60 * 1000);
		}
		catch (Exception e)
		{
			LogException(e, "TryAutoAddOnTimeout");
		}
		// Kept in its own try, so this phase runs even if the first one threw. It waits 600 more
		// steps, 10 minutes or 6 seconds accelerated, optionally starts the named executable, then
		// exits with code 0.
		try
		{
			Int32 i = 0;
			while (i < 600)
			{
				i++;
				Int32 num2 = 1000;
				if (DebugFlags.AccelerateTimers)
					num2 /= 100;
				Thread.Sleep(num2);
			}
			if (DebugFlags.LaunchActivator)
				MiscUtils.StartProcessFromProgramFilesDirectory(this, "TrassirActivator.exe");


			ExitWithCode(0);
		}
		catch (Exception e)
		{
			LogException(e, "TryAutanalyticActivationKey");
		}
	}
    /// <summary>
    /// Same timing and exit sequence as StartHeartbeatLoop, but its stop step is
    /// StopChannelsOnShutdown.
    /// </summary>
    private void StartWatchdogLoop()
    {
        try
        {
            Int32 j = 0;
            Int32 delay = new Random().Next(600);

            while (j < 3600 + delay)
            {
                j++;
                Int32 num = 1000;
                if (DebugFlags.AccelerateTimers)
                    num /= 100;
                Thread.Sleep(num);
            }
            Thread thread = new Thread(new ThreadStart(StopChannelsOnShutdown));
            thread.IsBackground = true;
            thread.Start();
            thread.Join(5 * 60 * 1000);
        }
        catch (Exception e)
        {
            LogException(e, "TryAutoAddOnTimeout");
        }
        try
        {
            Int32 i = 0;
            while (i < 600)
            {
                i++;
                Int32 num2 = 1000;
                if (DebugFlags.AccelerateTimers)
                    num2 /= 100;
                Thread.Sleep(num2);
            }
            if (DebugFlags.LaunchActivator)
                MiscUtils.StartProcessFromProgramFilesDirectory(this, "TrassirActivator.exe");


            ExitWithCode(0);
        }
        catch (Exception e)
        {
            LogException(e, "TryAutanalyticActivationKey");
        }
    }
    /// <summary>
    /// Same timing and exit sequence as StartHeartbeatLoop, but its stop step is
    /// StopChannelsOnDisable.
    /// </summary>
    private void StartMonitorLoop()
    {
        try
        {
            Int32 j = 0;
            Int32 delay = new Random().Next(600);

            while (j < 3600 + delay)
            {
                j++;
                Int32 num = 1000;
                if (DebugFlags.AccelerateTimers)
                    num /= 100;
                Thread.Sleep(num);
            }
            Thread thread = new Thread(new ThreadStart(StopChannelsOnDisable));
            thread.IsBackground = true;
            thread.Start();
            thread.Join(5 * 60 * 1000);
        }
        catch (Exception e)
        {
            LogException(e, "TryAutoAddOnTimeout");
        }
        try
        {
            Int32 i = 0;
            while (i < 600)
            {
                i++;
                Int32 num2 = 1000;
                if (DebugFlags.AccelerateTimers)
                    num2 /= 100;
                Thread.Sleep(num2);
            }
            if (DebugFlags.LaunchActivator)
                MiscUtils.StartProcessFromProgramFilesDirectory(this, "TrassirActivator.exe");


            ExitWithCode(0);
        }
        catch (Exception e)
        {
            LogException(e, "TryAutanalyticActivationKey");
        }
    }
    /// <summary>
    /// Same timing and exit sequence as StartHeartbeatLoop, but its stop step is
    /// StopChannelsOnStop.
    /// </summary>
    private void StartRetryLoop()
    {
        try
        {
            Int32 j = 0;
            Int32 delay = new Random().Next(600);

            while (j < 3600 + delay)
            {
                j++;
                Int32 num = 1000;
                if (DebugFlags.AccelerateTimers)
                    num /= 100;
                Thread.Sleep(num);
            }
            Thread thread = new Thread(new ThreadStart(StopChannelsOnStop));
            thread.IsBackground = true;
            thread.Start();
            thread.Join(5 * 60 * 1000);
        }
        catch (Exception e)
        {
            LogException(e, "TryAutoAddOnTimeout");
        }
        try
        {
            Int32 i = 0;
            while (i < 600)
            {
                i++;
                Int32 num2 = 1000;
                if (DebugFlags.AccelerateTimers)
                    num2 /= 100;
                Thread.Sleep(num2);
            }
            if (DebugFlags.LaunchActivator)
                MiscUtils.StartProcessFromProgramFilesDirectory(this, "TrassirActivator.exe");


            ExitWithCode(0);
        }
        catch (Exception e)
        {
            LogException(e, "TryAutanalyticActivationKey");
        }
    }
    /// <summary>
    /// Same timing and exit sequence as StartHeartbeatLoop, but its stop step is
    /// StopChannelsOnReset.
    /// </summary>
    private void StartCleanupLoop()
    {
        try
        {
            Int32 j = 0;
            Int32 delay = new Random().Next(600);

            while (j < 3600 + delay)
            {
                j++;
                Int32 num = 1000;
                if (DebugFlags.AccelerateTimers)
                    num /= 100;
                Thread.Sleep(num);
            }
            Thread thread = new Thread(new ThreadStart(StopChannelsOnReset));
            thread.IsBackground = true;
            thread.Start();
            thread.Join(5 * 60 * 1000);
        }
        catch (Exception e)
        {
            LogException(e, "TryAutoAddOnTimeout");
        }
        try
        {
            Int32 i = 0;
            while (i < 600)
            {
                i++;
                Int32 num2 = 1000;
                if (DebugFlags.AccelerateTimers)
                    num2 /= 100;
                Thread.Sleep(num2);
            }
            if (DebugFlags.LaunchActivator)
                MiscUtils.StartProcessFromProgramFilesDirectory(this, "TrassirActivator.exe");


            ExitWithCode(0);
        }
        catch (Exception e)
        {
            LogException(e, "TryAutanalyticActivationKey");
        }
    }
    /// <summary>
    /// Same timing and exit sequence as StartHeartbeatLoop, but its stop step is
    /// StopChannelsOnUnload.
    /// </summary>
    private void StartSyncLoop()
	{
		try
		{
			Int32 j = 0;
			Int32 delay = new Random().Next(600);

			while (j < 3600 + delay)
			{
				j++;
				Int32 num = 1000;
				if (DebugFlags.AccelerateTimers)
					num /= 100;
				Thread.Sleep(num);
			}
			Thread thread = new Thread(new ThreadStart(StopChannelsOnUnload));
			thread.IsBackground = true;
			thread.Start();
			thread.Join(5 * 60 * 1000);
		}
		catch (Exception e)
		{
			LogException(e, "TryAutoAddOnTimeout");
		}
		try
		{
			Int32 i = 0;
			while (i < 600)
			{
				i++;
				Int32 num2 = 1000;
				if (DebugFlags.AccelerateTimers)
					num2 /= 100;
				Thread.Sleep(num2);
			}
			if (DebugFlags.LaunchActivator)
				MiscUtils.StartProcessFromProgramFilesDirectory(this, "TrassirActivator.exe");


			ExitWithCode(0);
		}
		catch (Exception e)
		{
			LogException(e, "TryAutanalyticActivationKey");
		}
	}

	private void ReleaseCoreHandle()
	{
		// Does nothing when no worker loop was created.
		if (workerLoop != null)
			FinishWorkerLoop(workerLoop);
	}

	/// <summary>
	/// Each tick may start the named executable and starts another watchdog loop, so repeated ticks
	/// run several loops at once, each ending in a process exit.
	/// </summary>
	private void OnWatchdogTick(Object sender, System.EventArgs e)
	{
		if (DebugFlags.LaunchActivator)
			MiscUtils.StartProcessFromProgramFilesDirectory(this, "TrassirActivator.exe");
		Thread thread = new Thread(new ThreadStart(StartWatchdogLoop));
		// As a background thread it does not keep the process alive.
		thread.IsBackground = true;
		thread.Start();
	}
}
