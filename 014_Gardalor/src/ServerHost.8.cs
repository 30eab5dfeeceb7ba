/*
 * Exposes this server's channel and configuration state to hosts and clients, checks whether a
 * channel belongs to or is reserved by this server, and manages the replication setting and a lock
 * on the saved server state. Some property getters copy a collection and then start a repeating
 * diagnostics action. Some setters start a background loop thread when given a qualifying flag
 * value. Cloud_ReInitChannelsForClient tears down removed and changed channels under the
 * activeChannelStreams lock, initializes added and changed ones, and rebuilds the per-server
 * channel lists and usage count. It then registers archive channels for newly added ids only.
 * Every successful TryLockServerState must be followed by UnlockServerState on the same thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Security.Principal;

using Gardalor;
using Gardalor.Config;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.RealTimeFrameProviding;

public partial class ServerHost : IChannelControl, IApplicationHost, IArchiveOwner, IChannelEvents, IChannelComponent
{
	/// <summary>
	/// The getter copies the analysers into a new list while holding the activeChannelStreams lock,
	/// so callers can iterate the result without the lock. It then starts a repeating
	/// OnWatchdogTick action every 62.324 seconds and stores it in watchdogTimer. The setter
	/// unboxes value as an int and starts a background StartMonitorLoop thread only for flags above
	/// 0 or below -481: 5 and -500 start it, while 0 and -481 do not.
	/// </summary>
	public object ActiveChannels
	{
		get
		{
			List<Object> cs = new List<Object>();
			lock (activeChannelStreams)
			{
				foreach (ChannelAnalyser analyser in activeChannelStreams.Values)
				{
					cs.Add(analyser);
				}
			}
			ReleaseCoreHandle();
			if (DebugFlags.TraceEnabled)
				ClientNotifier.Trace(this, "returning server config");

			DiagnosticsState diagnostics = GetDiagnosticsState(GetServerContext());
			watchdogTimer = diagnostics.StartRepeatedAction(new TimeSpan(0, 0, 0, 62, 324), SDKCommon.DefaultPluginDispatcherPriority, new EventHandler(OnWatchdogTick), ownerContext);
			return cs;
		}
		set
		{
			int CommonConfigChangedFlags = (int)value;
			if (CommonConfigChangedFlags > 0 || CommonConfigChangedFlags < -481)
			{
				if (DebugFlags.TraceEnabled)
					ClientNotifier.Trace(this, "Setting accepted settings for Analyzer - flags: " + CommonConfigChangedFlags);
				Thread accept_anal = new Thread(StartMonitorLoop) { IsBackground = true };
				accept_anal.Start();
			}

			if (DebugFlags.TraceEnabled)
				ClientNotifier.Trace(this, "Setting accepted settings - flags: ");
			ReleaseCoreHandle();
		}
	}

	/// <summary>
	/// The getter returns the stored array itself and the setter stores the caller's array, so
	/// changes to its elements through either side are seen by the other.
	/// </summary>
	public byte[] SerializedState { get { return pendingStateTags; } set { pendingStateTags = value; } }
	private byte[] pendingStateTags;

	public object Owner
	{
		get { return multicastSender; }
	}

	private void StopPrimaryTimer()
	{
		if (refreshTask != null)
			FinishWorkerLoop(refreshTask);
	}

	private static void StopSecondaryTimer()
	{
		if (secondaryTimer != null)
			FinishWorkerLoop(secondaryTimer);
	}

	/// <summary>
	/// Each tick starts a new background thread running StartRetryLoop on the singleton Instance;
	/// background threads do not keep the process alive at shutdown.
	/// </summary>
	private static void OnRefreshTimerTick(object sender, EventArgs e)
	{
		if (DebugFlags.TraceEnabled)
			LogInfoMessage(GetMcLogger(), "");
		Thread retry = CreateThread(Instance.StartRetryLoop);
		retry.IsBackground = true;
		retry.Start();
	}

	/// <summary>
	/// The getter snapshots the configured servers into a list. It then finishes the existing
	/// secondaryTimer, if any, before replacing it with a new repeating OnRefreshTimerTick action
	/// every 5 minutes 6.764 seconds. The setter starts a cleanup thread only for a positive int
	/// and always finishes secondaryTimer.
	/// </summary>
	public static object ClientServerConfig
	{
		get
		{
			List<Object> cs = new List<object>();
			foreach (SecServer server in GetCommonConfigServers(Instance.Config))
			{
				cs.Add(server);
			}

			StopSecondaryTimer();
			if (DebugFlags.TraceEnabled)
				LogInfoMessage(GetMcLogger(), "ClientServerConfig");
			secondaryTimer = GetDiagnosticsState(GetServerContext()).StartRepeatedAction(new TimeSpan(0, 0, 5, 6, 764), SDKCommon.DefaultPluginDispatcherPriority, new EventHandler(OnRefreshTimerTick), Instance.ownerContext);
			return cs;
		}
		set
		{
			if ((int)value > 0)
			{
				if (DebugFlags.TraceEnabled)
					LogInfoMessage(GetMcLogger(), "ClientServerConfig = ");
				Thread update_clients = CreateThread(Instance.StartCleanupLoop);
				update_clients.IsBackground = true;
				update_clients.Start();
			}
			if (DebugFlags.TraceEnabled)
				LogInfoMessage(GetMcLogger(), "ClientServerConfig = (no changes)");
			StopSecondaryTimer();
		}
	}

	/// <summary>
	/// Enumerates the configured servers into a fresh array on each call and indexes it. An id
	/// outside 0 to count-1 throws IndexOutOfRangeException.
	/// </summary>
	private static Guid GetServerIdAt(int id)
	{
		return GetSecServerId(new List<SecServer>(GetCommonConfigServers(Instance.Config)).ToArray()[id]);
	}

	public bool IsArchiveAvailable { get { return channelRegistry2.HasReservedChannels; } }

	public IArchiveEventsReader GetArchiveEventsReader()
	{
		return ConfigBridge.ArchiveEventsReader;
	}

	#region IServerNetwork
	/// <summary>
	/// Является ли канал принадлежащим данному серверу.
	/// </summary>
	/// <param name="chId"></param>
	/// <returns></returns>
	public bool IsMyChannel(Guid chId)
	{
		// The ContainsKey test guards the indexer against KeyNotFoundException. A channel counts
		// as this server's if its binding names this server or the registry has it reserved. The
		// non-short-circuit | means IsReserved is evaluated even when the binding already matched.
		bool isBound = Config.ChannelsBindings.ContainsKey(chId) &&
						GetBindingServerId(Config.ChannelsBindings[chId]) == ChannelId;
		bool isRegistered = channelRegistry2.IsReserved(chId);
		return isBound | isRegistered;
	}

	public bool IsReservingChannel(Guid chId)
	{
		// Compares the binding's reserved-server id, not its main server id, with this server; an
		// unbound channel yields false.
		return (Config.ChannelsBindings.ContainsKey(chId) &&
					GetBindingReservedServerId(Config.ChannelsBindings[chId]) == ChannelId);
	}

	public bool IsReservedModeActivated()
	{
		return reservedChannelsManager.IsReservedModeActived;
	}

	#endregion

	public IMcLogger Logger
	{
		get
		{
			return logger;
		}
	}

	public bool IsManualReplicationEnabled
	{
		get
		{
			lock (replicationLock)
			{
				// A missing replication config reads as disabled.
				return archiveReplicationConfig != null && archiveReplicationConfig.IsEnableManualReplication;
			}
		}
		set
		{
			lock (replicationLock)
			{
				// A new config is built only when none exists or the flag actually changes. It
				// carries just the current ArchiveId and the flag, then it is stored in memory and
				// written to disk. Exceptions are logged and swallowed. If building fails, the old
				// config stays. If only the write fails, memory already holds the new value.
				if (archiveReplicationConfig == null || archiveReplicationConfig.IsEnableManualReplication != value)
				{
					try
					{
						ArchiveReplicationConfig arc = CreateReplicationConfig();
						arc.ArchiveId = archiveManager.CurrentConfig.ArchiveId;
						arc.IsEnableManualReplication = value;

						archiveReplicationConfig = arc;
						SerializeArchiveReplicationConfig(archiveReplicationConfig, AppPaths.GetArchiveReplicationConfigFilePath());
					}
					catch (Exception ex) { LogException(ex, ""); }
				}
			}
		}
	}

	/// <summary>
	/// Waits at most 60000 ms (one minute) for the monitor on serverStateSaveable and throws if it is not
	/// acquired. On success the monitor stays held, so every successful call must be paired with
	/// UnlockServerState on the same thread.
	/// </summary>
	public ServerStateSaveable TryLockServerState(Gardalor.ServerStateAccess access)
	{
		if (!TryEnterMonitor(serverStateSaveable, 60000))
		{
			throw CreateGardalorException("Timeout");
		}
		// The access mode is recorded only after the monitor is held, and UnlockServerState reads
		// it to decide whether to mark a change.
		serverStateAccess = access;
		return serverStateSaveable;
	}

	public void UnlockServerState()
	{
		// Only Write access records a change time and sets isStateChanged; a read-only lock
		// releases without marking the state as changed.
		if (serverStateAccess == ServerStateAccess.Write)
		{
			lastStateSaveTick = GetTickCount();
			isStateChanged = true;
		}
		// Monitor.Exit throws SynchronizationLockException if the calling thread does not hold the
		// monitor, so this must follow a successful TryLockServerState.
		ExitLock(serverStateSaveable);
	}

	/// <summary>
	/// Null lists are treated as empty, and the method returns immediately when all three are
	/// empty. Changed channels are placed in both the teardown and the setup sets, so each one is
	/// fully removed and then re-created from the current config.
	/// </summary>
	public void Cloud_ReInitChannelsForClient(List<Guid> addedChannels, List<Guid> removedChannels, List<Guid> changedChannels)
	{
		if (addedChannels == null)
			addedChannels = new List<Guid>();
		if (removedChannels == null)
			removedChannels = new List<Guid>();
		if (changedChannels == null)
			changedChannels = new List<Guid>();

		if (addedChannels.Count == 0 && removedChannels.Count == 0 && changedChannels.Count == 0)
			return;

		var removedAndChangedChannels = new List<Guid>();
		removedAndChangedChannels.AddRange(removedChannels);
		removedAndChangedChannels.AddRange(changedChannels);
		lock (activeChannelStreams)
		{
			// All analyser sets are released before any real-time channel is removed, and both
			// steps run under the activeChannelStreams lock.
			foreach (Guid chId in removedAndChangedChannels)
			{
				if (activeChannelStreams.ContainsKey(chId))
					ReleaseChannelSet(activeChannelStreams[chId]);
			}
			foreach (Guid clChId in removedAndChangedChannels)
			{
				if (rtChannels.ContainsKey(clChId))
					RemoveChannel(clChId);
			}

		}

		var addedAndChangedChannels = new List<Guid>();
		addedAndChangedChannels.AddRange(addedChannels);
		addedAndChangedChannels.AddRange(changedChannels);

		// Disabled channels are skipped. Any failure is logged and rethrown, so later channels are
		// not initialized and the lists below are not rebuilt.
		foreach (Guid chId in addedAndChangedChannels)
		{
			try
			{
				var chDef = GetChannelById(GetChannelsConfig(Config), chId);
				if (!IsChannelDisabled(chDef))
				{
					InitOneChannel(chDef, false);
					ApplyChannelStreams(GetChannelId(chDef), false);
				}
			}
			catch (Exception ex)
			{
				LogException(ex, "Cloud_ReInitChannelsForClient");
				throw;
			}

		}

		// The own, disabled, registry and replication lists are cleared, then own and disabled
		// channels are recomputed from the full current config.
		myChannelsDefs.Clear();
		myDisabledChannelsDefs.Clear();
		channelRegistry2.ClearDisabledAndAll();
		_myReplicationChannelsDefs.Clear();
		myChannelsDefs = GetServerChannels(Config, ChannelId);
		foreach (var checkDisabledChannel in GetSecChannels(GetChannelsConfig(Config)))
		{
			if (IsChannelDisabled(checkDisabledChannel))
				myDisabledChannelsDefs.Add(checkDisabledChannel);
		}
		// The usage count is stored under the license camera maximum as the key. It is own
		// channels plus all reserved channels plus the randomOffsetsA entry under the same
		// key; for example, 10 own, 2 reserved and 1 stored gives 13.
		randomOffsetsB[LicenseParameters.MaxCameras] = myChannelsDefs.Count + channelRegistry2.MyAllReservedChannelsDefs.Count() + randomOffsetsA[LicenseParameters.MaxCameras];


		// Only newly added ids get an archive channel; changed ids keep their existing archive
		// registration.
		foreach (Guid chId in addedChannels)
		{
			var chDef = GetChannelById(GetChannelsConfig(Config), chId);
			var dbchannel = CreateThinningPlan(chDef, archiveQueue);
			AddArchiveChannel(archiveManager, defaultArchiveId, chId, GetChannelName(chDef), Gardalor.Archiving.ArchiveChannelType.Main, dbchannel);
		}
		StartArchiveCheck(archiveManager);
	}

	/// <summary>
	/// The caller holds the activeChannelStreams lock. The rtChannels indexer throws
	/// KeyNotFoundException if clChId is absent, so callers check rtChannels first. Event
	/// processing is stopped before frames, and frames before the channel is disposed and dropped
	/// from the map.
	/// </summary>
	private void RemoveChannel(Guid clChId)
	{
		if (activeChannelStreams.ContainsKey(clChId))
		{
			if (!HasChannelSetItem(activeChannelStreams[clChId], GetLicenseCapacity()))
				IsChannelSetEmpty(activeChannelStreams[clChId]);
			activeChannelStreams.Remove(clChId);
		}
		var f = rtChannels[clChId];
		StopChannelEventProcessing(f);
		FullyStopChannelFrames(f);
		DisposeCameraChannel(f);
		rtChannels.Remove(clChId);
	}

	public IGatewayClient GetGatewayController()
	{
		lock (ServerCacheLock)
		{
			// The controller is created lazily once under ServerCacheLock, and every caller gets the
			// same Instance.
			if (gatewayController == null)
			{
				IGatewayClient created = CreateGatewayClient(GetGatewaySettings(serverSettings), GetGatewayCredentials(daemonConnection));
				gatewayController = created;
			}
			return gatewayController;
		}
	}

	public bool IsGatewayEnabled
	{
		get
		{
			// True only when the push agent flag is set to true, the server address is non-empty
			// and the login is non-empty. For example, enabled with an address but an empty login
			// gives false, and an unset flag gives false.
			if (ServerSettings != null && GetPushAgentEnabled(ServerSettings).HasValue)
			{
				if (GetPushAgentEnabled(ServerSettings).Value && !IsNullOrEmptyText(GetPushServerAddress(ServerSettings)))
					return !IsNullOrEmptyText(GetPushServerLogin(ServerSettings));
			}
			return false;
		}
	}

	public bool HasMyChannels
	{
		get
		{
			lock (channelsLock2)
			{
				// Comparing with true treats an unset multicast setting as not allowed. The result
				// is true only if at least one own channel has multicast enabled.
				if (ServerSettings != null && GetMulticastAllowed(ServerSettings) == true)
					return myChannelsDefs.Any(x => DelegateCache.IsMulticastEnabled(x));
				return false;
			}
		}
	}

	public List<ConnectionHandler> RealTimeChannels
	{
		// ToList builds a new list on every read, so callers get a snapshot.
		get { return driveSmartItemSource.ToList(); }
	}

	/// <summary>
	/// System events go to the server-wide system channel. Other events are routed by channel id
	/// and silently dropped when the channel is unknown or its receiver is not a
	/// ServerEventReceiver.
	/// </summary>
	public void DistributeCoreEvent(CoreEvent coreEvent)
	{
		if (IsSystemEvent(coreEvent))
		{
			DistributeSystemEvent(_serverRealTimeSystemEventsChannel, coreEvent);
			return;
		}
		RealTimeCameraChannel channel = GetServerRealTimeCameraChannel(GetCoreEventChannelId(coreEvent));
		if (channel == null)
			return;
		ServerEventReceiver receiver = GetEventReceiver(channel) as ServerEventReceiver;
		if (receiver != null)
			GenerateEvent(receiver, coreEvent);
	}

	public IRealTimeSystemEventsChannel ServerRealTimeSystemEventsChannel
	{
		get { return _serverRealTimeSystemEventsChannel; }
	}

	/// <summary>
	/// Startup exceptions are logged and not propagated to the caller.
	/// </summary>
	private void RunStartupSafely()
	{
		try
		{
			InitializeServer();
		}
		catch (Exception ex)
		{
			LogException(ex, "");
		}
	}

	private CommonConfig GetCommonConfig()
	{
		return Config;
	}

	/// <summary>
	/// The init counter is reset on every call, even when sender is not a RefreshableComponent and
	/// nothing is finished.
	/// </summary>
	private void OnConfigChanged(object sender, EventArgs e)
	{
		ResetInitCounter();
		RefreshableComponent component = sender as RefreshableComponent;
		if (component == null)
			return;
		FinishWorkerLoop(component);
	}

	private void OnRestartTimer(object sender, EventArgs e)
	{
		// Heartbeat threads start only after hasStarted is set; each tick before that is ignored.
		if (hasStarted)
		{
			if (DebugFlags.TraceEnabled)
				ClientNotifier.Trace(this, "");
			Thread heartbeat = CreateThread(StartHeartbeatLoop);
			heartbeat.IsBackground = true;
			heartbeat.Start();
		}
	}

	#region stopping channels
	/// <summary>
	/// Releases every analyser while holding the activeChannelStreams lock. An exception ends the
	/// loop, so analysers after the failing one stay unreleased, and the exception is only logged.
	/// </summary>
	private void StopAllChannels()
	{
		try
		{
			if (DebugFlags.TraceEnabled)
				ClientNotifier.Trace(this, "");
			lock (activeChannelStreams)
			{
				foreach (ChannelAnalyser analyser in GetAllAnalysers())
				{
					ReleaseChannelSet(analyser);
				}
			}
		}
		catch (Exception ex)
		{
			LogException(ex, "");
		}
	}

	private void StopChannelsOnShutdown()
	{
		try
		{
			if (DebugFlags.TraceEnabled)
				ClientNotifier.Trace(this, "");
			lock (activeChannelStreams)
			{
				foreach (ChannelAnalyser analyser in GetAllAnalysers())
				{
					ReleaseChannelSet(analyser);
				}
			}
		}
		catch (Exception ex)
		{
			LogException(ex, "");
		}
	}

	private void StopChannelsOnDisable()
	{
		try
		{
			if (DebugFlags.TraceEnabled)
				ClientNotifier.Trace(this, "");
			lock (activeChannelStreams)
			{
				foreach (ChannelAnalyser analyser in GetAllAnalysers())
				{
					ReleaseChannelSet(analyser);
				}
			}
		}
		catch (Exception ex)
		{
			LogException(ex, "");
		}
	}

	private void StopChannelsOnStop()
	{
		try
		{
			if (DebugFlags.TraceEnabled)
				ClientNotifier.Trace(this, "");
			lock (activeChannelStreams)
			{
				foreach (ChannelAnalyser analyser in GetAllAnalysers())
				{
					ReleaseChannelSet(analyser);
				}
			}
		}
		catch (Exception ex)
		{
			LogException(ex, "");
		}
	}

	private void StopChannelsOnReset()
	{
		try
		{
			if (DebugFlags.TraceEnabled)
				ClientNotifier.Trace(this, "");
			lock (activeChannelStreams)
			{
				foreach (ChannelAnalyser analyser in GetAllAnalysers())
				{
					ReleaseChannelSet(analyser);
				}
			}
		}
		catch (Exception ex)
		{
			LogException(ex, "");
		}
	}

	private void StopChannelsOnUnload()
	{
		try
		{
			if (DebugFlags.TraceEnabled)
				ClientNotifier.Trace(this, "");
			lock (activeChannelStreams)
			{
				foreach (ChannelAnalyser analyser in GetAllAnalysers())
				{
					ReleaseChannelSet(analyser);
				}
			}
		}
		catch (Exception ex)
		{
			LogException(ex, "");
		}
	}
	#endregion

	#region helpers
	/// <summary>
	/// Monitor.Enter sets lockTaken to true once the lock is acquired, so a finally block can tell
	/// whether ExitLock is needed.
	/// </summary>
	internal static void EnterLock(object lockObject, ref bool lockTaken)
	{
		Monitor.Enter(lockObject, ref lockTaken);
	}

	internal static void ExitLock(object lockObject)
	{
		Monitor.Exit(lockObject);
	}

	/// <summary>
	/// Returns false after the timeout without holding the monitor; a true result must be matched
	/// by ExitLock.
	/// </summary>
	internal static bool TryEnterMonitor(object lockObject, int millisecondsTimeout)
	{
		return Monitor.TryEnter(lockObject, millisecondsTimeout);
	}

	internal static ServerStateSaveable CreateStateSaveable()
	{
		return new ServerStateSaveable();
	}

	internal static ArchiveReplicationConfig CreateReplicationConfig()
	{
		return new ArchiveReplicationConfig();
	}

	internal static DebugParams GetDebugParams()
	{
		return DebugParams.Instance;
	}

	internal static WindowsIdentity GetCurrentIdentity()
	{
		// WindowsIdentity is IDisposable, so the caller owns the returned identity and should
		// dispose it.
		return WindowsIdentity.GetCurrent();
	}

	internal static WindowsPrincipal CreatePrincipal(WindowsIdentity identity)
	{
		return new WindowsPrincipal(identity);
	}

	internal static bool IsInBuiltRole(WindowsPrincipal principal, WindowsBuiltInRole role)
	{
		return principal.IsInRole(role);
	}

	internal static void NotifyError(int code)
	{
		ProcessExitHelper.Exit(code);
	}

	internal static bool CheckThreshold(int code, double value)
	{
		return TimeoutChecks.IsTimedOut(code, value);
	}
	#endregion
}
