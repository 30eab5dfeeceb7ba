/*
 * Brings the host's channels into and out of service, and loads the server's startup
 * configuration. LoadServerConfig reads the port and server id, creates channelRegistry2 and
 * subscribes registry events. Those events route to ApplyChannelStreams, which starts a channel's
 * analyser, event processing and streams, and to RefreshChannel, which stops them and re-sets the
 * analyser. LoadChannels and ApplyChangedChannels pass own, reserved and replication channel
 * definitions through InitOneChannel and then ApplyChannelStreams. Every analyser dictionary
 * lookup here is done while holding the lock on activeChannelStreams. The file also writes license
 * state back to disk and exposes a lock-free Changed event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;

#nullable enable

public partial class ServerHost : IChannelControl, IApplicationHost, IArchiveOwner, IChannelEvents, IChannelComponent
{
	/// <summary>
	/// On a replication server, only the analyser found in disabledChannelsById is started, and the
	/// method returns at once. Otherwise the channel must exist both in the current config and in
	/// rtChannels, or the method logs and returns. The analyser comes from replicationChannelsById
	/// when isReserved is true, else from activeChannelStreams, whose indexer throws
	/// KeyNotFoundException if the id is missing.
	/// </summary>
	private void ApplyChannelStreams(Guid channelId, bool isReserved)
	{
		if (IsReplicationServer)
		{
			// The lock is taken on activeChannelStreams even though disabledChannelsById is the
			// dictionary read; the analyser maps are guarded by this one lock object.
			Dictionary<Guid, ChannelAnalyser> lockObject = activeChannelStreams;
			// EnterLock sets lockTaken by ref, so the finally block only releases a lock that was
			// actually acquired.
			Boolean lockTaken = false;
			try
			{
				EnterLock(lockObject, ref lockTaken);
				if (disabledChannelsById.TryGetValue(channelId, out var replicationAnalyser))
				{
					StartAnalyser(replicationAnalyser);
				}
				else
				{
					WriteLogMessage("Can't find ARM: ArchiveReplicationManager.Instance.MyReplicationChannels does not contains channelId");
				}
			}
			finally
			{
				if (lockTaken)
				{
					ExitLock(lockObject);
				}
			}

			return;
		}

		var channel = GetChannelById(GetChannelsConfig(Config), channelId);
		if (channel == null || !rtChannels.ContainsKey(channelId))
		{
			WriteLogMessage("Can't find ARM: commonConfig.GetChannel(channelId)==null || !rtChannels.ContainsKey(channelId)");
			return;
		}

		var realTimeCameraChannel = rtChannels[channelId];
		ChannelAnalyser analyser;
		if (isReserved)
		{
			// A reserved channel starts only when the registry grants the reservation; if
			// TryReserve returns false, nothing is started.
			if (!channelRegistry2.TryReserve(channelId)) { return; }
			Dictionary<Guid, ChannelAnalyser> lockObject2 = activeChannelStreams;
			Boolean lockTaken2 = false;
			try
			{
				EnterLock(lockObject2, ref lockTaken2);
				analyser = replicationChannelsById[channelId];
			}
			finally
			{
				if (lockTaken2)
				{
					ExitLock(lockObject2);
				}
			}
		}
		else
		{
			Dictionary<Guid, ChannelAnalyser> lockObject1 = activeChannelStreams;
			Boolean lockTaken1 = false;
			try
			{
				EnterLock(lockObject1, ref lockTaken1);
				analyser = activeChannelStreams[channelId];
			}
			finally
			{
				if (lockTaken1)
				{
					ExitLock(lockObject1);
				}
			}
		}

		// The analyser is started first, then event processing, then both video substreams are set
		// to auto-start; the two sound streams are added only when HasAdditionalStreams holds.
		StartAnalyser(analyser);
		StartChannelEventProcessing(realTimeCameraChannel);
		EnableChannelAutoStart(realTimeCameraChannel, ChannelStreamTypes.SubStreamA);
		EnableChannelAutoStart(realTimeCameraChannel, ChannelStreamTypes.SubStreamB);
		if (HasAdditionalStreams(channel))
		{
			EnableChannelAutoStart(realTimeCameraChannel, ChannelStreamTypes.SoundMainStream);
			EnableChannelAutoStart(realTimeCameraChannel, ChannelStreamTypes.SoundAltStream);
		}

		// The metadata and IO streams are explicitly started or stopped on every call, so
		// re-applying a channel whose flag was turned off stops that stream.
		if (IsMetadata1Enabled(channel))
		{
			StartChannelFrameReceiving(realTimeCameraChannel, ChannelStreamTypes.MdStream);
		}
		else
		{
			StopChannelFrameReceiving(realTimeCameraChannel, ChannelStreamTypes.MdStream);
		}

		if (IsMetadata2Enabled(channel))
		{
			StartChannelFrameReceiving(realTimeCameraChannel, ChannelStreamTypes.IO);
		}
		else
		{
			StopChannelFrameReceiving(realTimeCameraChannel, ChannelStreamTypes.IO);
		}

		// With a server thread present, a push-to-cloud channel has its session unregistered and
		// the method returns; any other channel has its session closed.
		if (serverThread != null)
		{
			if (IsPushToCloudEnabled(channel))
			{
				UnregisterSession(serverThread, GetChannelId(channel));
				return;
			}

			CloseSession(serverThread, GetChannelId(channel));
		}
	}

	/// <summary>
	/// Muting maps to RefreshChannel, so the channel's events and frames are stopped and its
	/// analyser set is re-initialized or released.
	/// </summary>
	void IChannelControl.SetChannelMuted(Guid guid, bool isReserved)
	{
		RefreshChannel(guid, isReserved);
	}


	/// <summary>
	/// Counterpart of ApplyChannelStreams: it stops event processing and all frame receiving for
	/// the channel. It then initializes the analyser set for a reserved channel, or releases it for
	/// an own channel. For a reserved channel, the server reservation is also removed from the
	/// registry while the lock is held.
	/// </summary>
	private void RefreshChannel(Guid guid, bool isReserved)
	{
		SecChannel secChannel = GetChannelById(GetChannelsConfig(Config), guid);
		if (secChannel == null || !rtChannels.ContainsKey(guid))
		{
			WriteLogMessage("Can't find ARM: commonConfig.GetChannel(channelId)==null || !rtChannels.ContainsKey(channelId)");
			return;
		}

		RealTimeCameraChannel rtChannel = rtChannels[guid];

		ChannelAnalyser archive;

		if (isReserved)
		{
			Dictionary<Guid, ChannelAnalyser> lockObject = activeChannelStreams;
			Boolean lockTaken = false;
			try
			{
				EnterLock(lockObject, ref lockTaken);
				archive = replicationChannelsById[guid];
				channelRegistry2.RemoveReservedServer(guid);
			}
			finally
			{
				if (lockTaken)
				{
					ExitLock(lockObject);
				}
			}
		}
		else
		{
			Dictionary<Guid, ChannelAnalyser> lockObject1 = activeChannelStreams;
			Boolean lockTaken1 = false;
			try
			{
				EnterLock(lockObject1, ref lockTaken1);
				archive = activeChannelStreams[guid];
			}
			finally
			{
				if (lockTaken1)
				{
					ExitLock(lockObject1);
				}
			}
		}

		// Event processing and frames are stopped before the analyser set is initialized or
		// released.
		StopChannelEventProcessing(rtChannel);
		FullyStopChannelFrames(rtChannel);
		if (isReserved)
		{
			InitializeChannelSet(archive);
		}
		else
		{
			ReleaseChannelSet(archive);
		}

		// When a multicast sender exists and multicast is enabled for this channel, each substream
		// type of the channel definition is registered with the sender again.
		if (multicastSender != null &&
			IsMulticastEnabled(secChannel))
		{
			foreach (SubStreamParameters parameters in GetSubStreamParameters(GetChannelDefinition(rtChannel)))
			{
				RegisterStreamType(multicastSender, GetChannelId(rtChannel), GetSubStreamType(parameters));
			}
		}

		// Here the session is closed only for push-to-cloud channels, the reverse of
		// ApplyChannelStreams, which unregisters those and closes the others.
		if (serverThread != null && IsPushToCloudEnabled(secChannel))
		{
			CloseSession(serverThread, GetChannelId(secChannel));
		}
	}

	/// <summary>
	/// Initial load in three passes: own channels, then reserved channels from the registry, then
	/// replication channels. Own and replication channels are initialized as non-reserved and
	/// started at once. Reserved channels are only initialized here and started later through
	/// ApplyChannelStreams with isReserved set to true.
	/// </summary>
	private void LoadChannels()
	{
		foreach (var channelsDef in myChannelsDefs)
		{
			try
			{
				if (!IsChannelDisabled(channelsDef))
				{
					InitOneChannel(channelsDef, false);
					ApplyChannelStreams(GetChannelId(channelsDef), false);
				}
				else
				{
					myDisabledChannelsDefs.Add(channelsDef);
				}
			}
			catch (Exception ex)
			{
				// A failing own channel is treated as disabled, and its entries are removed from
				// activeChannelStreams and rtChannels so later lookups do not find a half-built
				// channel. The loop then continues with the next definition.
				LogException(ex, "[GetAllmyChannels] Error init channel from AArchiveManager: ");
				myDisabledChannelsDefs.Add(channelsDef);
				Dictionary<Guid, ChannelAnalyser> lockObject = activeChannelStreams;
				Boolean lockTaken = false;
				try
				{
					EnterLock(lockObject, ref lockTaken);
					if (activeChannelStreams.ContainsKey(GetChannelId(channelsDef)))
					{
						activeChannelStreams.Remove(GetChannelId(channelsDef));
					}
				}
				finally
				{
					if (lockTaken)
					{
						ExitLock(lockObject);
					}
				}

				if (rtChannels.ContainsKey(GetChannelId(channelsDef)))
				{
					rtChannels.Remove(GetChannelId(channelsDef));
				}
			}
		}

		{
			// The reserved list is walked with an explicit enumerator that is disposed in finally.
			// A disabled or failing reserved channel is recorded as a disabled reserve channel
			// instead of stopping the load.
			IEnumerator<SecChannel> enumerator = channelRegistry2.MyAllReservedChannelsDefs.GetEnumerator();
			try
			{
				while (MoveNextEnumerator(enumerator))
				{
					var channelsDef2 = enumerator.Current;
					try
					{
						if (!IsChannelDisabled(channelsDef2))
						{
							InitOneChannel(channelsDef2, true);
						}
						else
						{
							channelRegistry2.AddDisabledReserveChannel(channelsDef2);
						}
					}
					catch (Exception ex2)
					{
						LogException(ex2, "[GetAllReservedChannels] Error init channel from AArchiveManager: ");
						channelRegistry2.AddDisabledReserveChannel(channelsDef2);
					}
				}
			}
			finally
			{
				if (enumerator != null)
				{
					DisposeResource(enumerator);
				}
			}
			// Failures of replication channels are only logged, and disabled replication channels
			// are skipped without being recorded.
			foreach (var channelsDef3 in _myReplicationChannelsDefs)
			{
				try
				{
					if (!IsChannelDisabled(channelsDef3))
					{
						InitOneChannel(channelsDef3, false);
						ApplyChannelStreams(GetChannelId(channelsDef3), false);
					}
				}
				catch (Exception ex3)
				{
					LogException(ex3, "[GetAllmyChannels] Error init channelsDef: ");
				}
			}
		}
	}

	/// <summary>
	/// Applies the pending change lists. The disabled own-channel list is first rebuilt from
	/// scratch, then changed own, reserved and replication channels are initialized and started.
	/// Unlike LoadChannels, any exception is logged and rethrown, so the remaining entries are
	/// skipped and the change lists are not cleared on that call.
	/// </summary>
	private void ApplyChangedChannels()
	{
		myDisabledChannelsDefs.Clear();
		foreach (var channelsDef in myChannelsDefs)
		{
			if (IsChannelDisabled(channelsDef))
			{
				myDisabledChannelsDefs.Add(channelsDef);
			}
		}

		foreach (var channelsDef2 in changeChannels)
		{
			try
			{
				if (!IsChannelDisabled(channelsDef2))
				{
					InitOneChannel(channelsDef2, false);
					ApplyChannelStreams(GetChannelId(channelsDef2), false);
				}
			}
			catch (Exception ex)
			{
				LogException(ex, "[changeChannels] Error on init channelsDef: ");
				throw;
			}
		}

		channelRegistry2.RefreshDisabledChannels();
		foreach (var channelsDef3 in channelRegistry2.ChangeReservedChannels)
		{
			try
			{
				if (!IsChannelDisabled(channelsDef3))
				{
					InitOneChannel(channelsDef3, true);
					// A changed reserved channel is started only when IsMyChannel reports it for
					// this server; otherwise it is only initialized.
					if (IsMyChannel(GetChannelId(channelsDef3)))
					{
						ApplyChannelStreams(GetChannelId(channelsDef3), true);
					}
				}
			}
			catch (Exception ex2)
			{
				LogException(ex2, "[changeReservedChannels] Error on init channelsDef: ");
				throw;
			}
		}

		foreach (var channelsDef4 in _changeReplicationChannels)
		{
			try
			{
				if (!IsChannelDisabled(channelsDef4))
				{
					InitOneChannel(channelsDef4, false);
					ApplyChannelStreams(GetChannelId(channelsDef4), false);
				}
			}
			catch (Exception ex3)
			{
				LogException(ex3, "[changeReservedChannels] changeReplicationChannels: Error on init channelsDef: ");
				throw;
			}
		}

		// The three change lists are cleared only after every entry was applied without an
		// exception.
		changeChannels.Clear();
		channelRegistry2.ClearChangeReservedChannels();
		_changeReplicationChannels.Clear();
	}

	/// <summary>
	/// Looks up the analyser among own channels first, then among replication channels, and returns
	/// null when the id is in neither. The request itself runs after the lock is released, so other
	/// lookups are not blocked while it runs.
	/// </summary>
	public Object ProcessPluginCommand(Guid channelId, Int32 clientId, Guid pluginId, Object cmdObj)
	{
		ChannelAnalyser archive;
		Dictionary<Guid, ChannelAnalyser> lockObject = activeChannelStreams;
		Boolean lockTaken = false;
		try
		{
			EnterLock(lockObject, ref lockTaken);
			if (!activeChannelStreams.TryGetValue(channelId, out archive) &&
				!replicationChannelsById.TryGetValue(channelId, out archive))
			{
				return null;
			}
		}
		finally
		{
			if (lockTaken)
			{
				ExitLock(lockObject);
			}
		}

		return ProcessChannelRequest(archive, clientId, pluginId, cmdObj);
	}

	/// <summary>
	/// When the license check passes and serialized state exists, the state is merged into the
	/// license bytes and written to the license file under the ServerSettings lock. SerializedState
	/// is then cleared and hasStarted is reset. Exceptions are logged, not thrown, and the license
	/// parameters are saved in a separate try, so they are written even if the first part failed.
	/// </summary>
	private void SaveLicenseState()
	{
		try
		{
			if (CheckLicenseValidity())
			{
				ServerSettings serverSettings = ServerSettings;
				Boolean lockTaken = false;
				try
				{
					EnterLock(serverSettings, ref lockTaken);
					if (SerializedState != null)
					{
						Byte[] array = ReadLicenseBytes();
						// One 252-byte block is copied per count returned by GetLicenseVersion.
						// Block i is read at i*252 and written at 24 + i*312 +
						// ArchiveIntervalMinutes; for i = 1 that is source 252 and destination 336
						// + ArchiveIntervalMinutes.
						for (Int32 i = 0; i < GetLicenseVersion(); i++)
						{
							CopyBytes(SerializedState, i * 252, array, 24 + i * 312 + ArchiveIntervalMinutes, 252);
						}

						FileOps.WriteAllBytes(AppPaths.GetLicenseFilePath(), array);
					}

					// SerializedState is cleared even when the license check passed without any
					// state, so a later call writes nothing until new state is set.
					SerializedState = null;
				}
				finally
				{
					if (lockTaken)
					{
						ExitLock(serverSettings);
					}
				}
			}

			hasStarted = false;
			if (DebugFlags.TraceEnabled)
			{
				ClientNotifier.Trace(this, Wmsg.Application_ShuttingDown);
			}
		}
		catch (Exception exception)
		{
			LogException(exception, Wmsg.Server_Run_Exception1);
		}

		try
		{
			SaveLicenseParameters(channelOptions, LicenseParameters);
		}
		catch (Exception exception2)
		{
			LogException(exception2, Wmsg.Server_Run_Exception5);
		}
	}

	/// <summary>
	/// Backing delegate of the Changed event; the accessors below replace it as a whole instead of
	/// changing it in place.
	/// </summary>
	private EventHandler ConfigChanged;

	// The push session the channels are handed to when they go to the cloud; null while push is off.

	public event EventHandler Changed
	{
		// Lock-free subscribe: a combined delegate is built from the current value and swapped in
		// with CompareExchange. The loop retries when another thread changed the field in between,
		// so no subscription is lost.
		add
		{
			EventHandler current = ConfigChanged;
			EventHandler original;
			do
			{
				original = current;
				EventHandler updated = (EventHandler)CombineDelegates(original, value);
				current = Interlocked.CompareExchange(ref ConfigChanged, updated, original);
			}
			while ((object)current != original);
		}
		// Same compare-and-swap loop as add, removing the handler instead of combining it.
		remove
		{
			EventHandler current = ConfigChanged;
			EventHandler original;
			do
			{
				original = current;
				EventHandler updated = (EventHandler)RemoveDelegate(original, value);
				current = Interlocked.CompareExchange(ref ConfigChanged, updated, original);
			}
			while ((object)current != original);
		}
	}

	private void RaiseChanged()
	{
		// The field is copied to a local first, so a concurrent unsubscribe cannot set it to null
		// between the check and the invoke.
		EventHandler eventHandler = ConfigChanged;
		eventHandler?.Invoke(this, CreateEmptyEventArgs());
	}

	/// <summary>
	/// Does nothing; the passed builder is ignored.
	/// </summary>
	public void HandleCoreEvent(ComponentBuilder mClient)
	{
	}

	/// <summary>
	/// Each step has its own try, so a failure while reporting the stopped service does not keep
	/// Release from running.
	/// </summary>
	private void ShutdownWorker()
	{
		try
		{
			ReportServerProblem(ServerProblems.ServiceStopped);
		}
		catch (Exception e)
		{
			LogException(e, "");
		}

		try
		{
			Release();
		}
		catch (Exception e2)
		{
			LogException(e2, "");
		}
	}

	/// <summary>
	/// Logs whether each of a fixed set of marker files exists; the results are only logged, not
	/// returned or stored.
	/// </summary>
	private void LogEnvironmentInfo()
	{
		IMcLogger mcLogger = CreateLogger(Wmsg.Server_Run);
		string passportPath = CombinePath(AppPaths2.ConfigDirectory, "CheckContaintPassportInConfigFile");
		bool passportExists = FileExists(passportPath);
		string signaturePath = CombinePath(AppPaths2.ConfigDirectory, "CheckPassportSignaturelInConfigFile");
		bool signatureExists = FileExists(signaturePath);
		LogInfoMessage(mcLogger, ConcatThreeStrings(Wmsg.Optional_options, FormatTextTwo("CheckContaintPassportInConfigFile: {0} {1}", passportPath, (object)passportExists), FormatTextTwo("CheckPassportSignaturelInConfigFile: {0} {1}", signaturePath, (object)signatureExists)));
		string driverPath = CombinePath(GetAppVersion(), Wmsg.CheckCameraDriverExists);
		bool driverExists = FileExists(driverPath);
		string storeRulesPath = CombinePath(GetAppVersion(), "CheckStoreRulesEnabled");
		bool storeRulesExists = FileExists(storeRulesPath);
		string demoModePath = CombinePathThree("S", "DemoMode", "Startup");
		bool demoModeExists = FileExists(demoModePath);
		LogInfoMessage(mcLogger, ConcatFourStrings("debug_options", FormatTextTwo("CheckCameraDriverExists: {0} {1}", driverPath, (object)driverExists), FormatTextTwo("CheckStoreRulesEnabled: {0} {1}", storeRulesPath, (object)storeRulesExists), FormatTextTwo("DemoMode: {0} {1}", demoModePath, (object)demoModeExists)));
	}

	/// <summary>
	/// Creates channelRegistry2, which the channel methods above use, and subscribes the registry
	/// events to the handlers at the end of this file.
	/// </summary>
	private void LoadServerConfig(LicenseStore licenseStore)
	{
		LogEnvironmentInfo();
		// A command-line port takes precedence, with -1 meaning none was given; if the resulting
		// port is 0, it falls back to 8080.
		port = GetCommandLineServerPort(commandLineArgs) != -1 ? GetCommandLineServerPort(commandLineArgs) : ReadServerPort(_singleServerConfigReader);
		if (port == 0)
		{
			port = 8080;
		}

		serverId = ReadServerId(_singleServerConfigReader);
		// An empty server id is treated as a first start: a new id is generated through the config
		// writer and logged.
		if (serverId == Guid.Empty)
		{
			serverId = GenerateServerId(_singleServerConfigWriter);
			LogInfoMessage(logger, FormatText("Server GUID generated at first start: {0}", (object)serverId));
		}

		channelOptions = GetChannelLicense(licenseStore, port);
		channelRegistry2 = new ReservedChannelsManager(this);
		SubscribeSingleServerConfigChanged(channelOptions, OnSingleServerConfigChanged);
		SubscribeAvailabilityChanged(channelOptions, UpdateAvailability);
		SubscribeRevisionChanged(channelOptions, OnChannelAdded);
		SubscribeServerChanged(channelOptions, OnChannelReleased);
		SingleServerConfig singleServerConfig = ReadSingleServerConfig(_singleServerConfigReader);
		CommonConfig commonConfig = singleServerConfig?.Config;
		// The common config is cloned into _cmnConf, and ApplyCommonConfig runs only when a config
		// was read; otherwise only a log line is written.
		_cmnConf = commonConfig == null ? null : CloneCommonConfig(commonConfig);
		if (_cmnConf != null)
		{
			LogInfoMessage(logger, ConcatStrings("    ", FormatTextTwo("{0}, {1}", (object)GetRevisionId(_cmnConf), (object)GetSecChannelsCount(GetChannelsConfig(_cmnConf)))));
			ApplyCommonConfig();
			return;
		}

		LogInfoMessage(logger, "commonConfigNotNull==null");
	}

	private void UpdateAvailability(AvailabilityStatus status)
	{
		// The server is marked available only for Healthy; every other status marks it
		// unavailable.
		serverStatusService.IsAvailable = status == AvailabilityStatus.Healthy;
	}

	private void OnChannelReleased(Guid guid)
	{
		// Registry handler: the released channel is refreshed as reserved, which also removes its
		// reservation from the registry.
		RefreshChannel(guid, true);
	}

	private void OnChannelAdded(Guid guid)
	{
		// Registry handler: starts the channel as reserved, subject to TryReserve succeeding.
		ApplyChannelStreams(guid, true);
	}
}
