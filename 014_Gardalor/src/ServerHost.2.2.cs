public partial class ServerHost : IChannelControl, IApplicationHost, IArchiveOwner, IChannelEvents, IChannelComponent
{
	/// <summary>
	/// Runs at load time under channelsLock, so channel code that takes the same lock never sees
	/// serverStateSaveable while it is being replaced or pruned. Any exception, such as an
	/// unreadable file or a failed deserialization, is logged and swallowed, and the state already
	/// in memory stays.
	/// </summary>
	private void LoadServerState()
	{
		try
		{
			global::System.Object lockObject = channelsLock;
			bool lockTaken = false;
			try
			{
				EnterLock(lockObject, ref lockTaken);
				// When no state file exists, nothing is read and the pruning below works on the
				// state already held.
				global::System.String stateFilePath = AppPaths2.ServerStateFile;
				if (FileExists(stateFilePath))
				{
					// The whole file is read into memory first, and the stream is disposed in the
					// finally block whether or not deserialization throws.
					global::System.IO.MemoryStream stateStream = CreateMemoryStream(ReadFileBytes(stateFilePath));
					try
					{
						// The as cast yields null for a result of any other type, and in that case
						// the current serverStateSaveable is kept rather than overwritten.
						global::ServerStateSaveable savedState = DeserializeFromStream(stateStream) as global::ServerStateSaveable;
						if (savedState != null)
						{
							serverStateSaveable = savedState;
						}
					}
					finally
					{
						if (stateStream != null)
						{
							DisposeResource(stateStream);
						}
					}
				}
				// Saved states are pruned only while the server is Started: any channel state
				// whose id is no longer found in the configuration is dropped, and isStateChanged is
				// set so the trimmed state gets saved again.
				if (ServerState == global::Gardalor.ServerStates.Started)
				{
					// Obsolete entries are gathered first and removed in a second loop, because
					// removing them from ChannelsStates while it is being enumerated would break
					// the enumeration.
					global::System.Collections.Generic.List<global::System.Tuple<global::System.Guid, global::Gardalor.ClientServer.ChannelAnalyserState>> obsoleteStates = new global::System.Collections.Generic.List<global::System.Tuple<global::System.Guid, global::Gardalor.ClientServer.ChannelAnalyserState>>();
					foreach (global::System.Tuple<global::System.Guid, global::Gardalor.ClientServer.ChannelAnalyserState> channelState in serverStateSaveable.ChannelsStates)
					{
						// A channel counts as obsolete when GetChannelById finds no channel with
						// that Guid in the current channels configuration.
						if (GetChannelById(GetChannelsConfig(_cmnConf), channelState.Item1) == null)
						{
							obsoleteStates.Add(channelState);
						}
					}
					foreach (global::System.Tuple<global::System.Guid, global::Gardalor.ClientServer.ChannelAnalyserState> obsoleteState in obsoleteStates)
					{
						serverStateSaveable.ChannelsStates.Remove(obsoleteState);
					}
					// isStateChanged is set only when at least one entry was removed. A load that
					// drops nothing leaves the flag as it was.
					if (obsoleteStates.Count != 0)
					{
						isStateChanged = true;
					}
				}
			}
			finally
			{
				// The lock is released only if EnterLock actually took it, so a failure inside
				// EnterLock does not lead to releasing a lock that is not held.
				if (lockTaken)
				{
					ExitLock(lockObject);
				}
			}
		}
		catch (global::System.Exception ex)
		{
			LogException(ex, string.Empty);
		}
	}
	/// <summary>
	/// Exceptions raised while sharing any folder end the whole pass and are logged with a message
	/// of their own. Folders after the failing one are then not attempted.
	/// </summary>
	private void ShareNetworkFolders()
	{
		try
		{
			// Nothing is written to the console or log at all unless at least one network drive is
			// configured.
			if (ServerSettings != null && ServerSettings.networkDrives != null && ServerSettings.networkDrives.Count > 0)
			{
				WriteConsoleLine(Module.y<global::System.String>(755690418U));
				WriteToLog(this, Module.v<global::System.String>(894439444U));
				// Whether sharing is allowed depends on the edition read from ServerSettings. When
				// it is not allowed, the same message is sent to both the console and the log, and
				// no folder is shared.
				if (IsNetworkSharingSupported(GetBrirarelEdition(ServerSettings)))
				{
					foreach (global::Gardalor.Config.NetworkDriveSettings networkDrive in ServerSettings.networkDrives)
					{
						ShareOneNetworkFolder(networkDrive);
					}
				}
				else
				{
					WriteConsoleLine(Module.z<global::System.String>(1064040460U));
					WriteToLog(this, Module.z<global::System.String>(1064040460U));
				}
				// The closing console and log lines are written on both branches, once the loop or
				// the refusal is done.
				WriteConsoleLine(Module.w<global::System.String>(1352377433U));
				WriteToLog(this, Module.aa<global::System.String>(3511662835U));
			}
		}
		catch (global::System.Exception ex)
		{
			LogException(ex, Module.v<global::System.String>(2963093422U));
		}
	}
	/// <summary>
	/// Shuts the archive down as soon as any configured archive drive is a network drive. Otherwise
	/// it returns without side effects.
	/// </summary>
	private void CheckNetworkArchiveDrives()
	{
		try
		{
			// Enumerable.All returns true for an empty list, so a server with no archive drives
			// also returns early. A null list or null ServerSettings throws and ends up in the
			// catch below.
			if (System.Linq.Enumerable.All(ServerSettings.archiveDrivesList, delegate(global::Gardalor.Config.ArchiveDriveSettings drive)
			{
				return ServerHost.DelegateCache.GetArchiveDriveType(drive) != global::System.IO.DriveType.Network;
			}))
			{
				return;
			}
			LogInfoMessage(CreateLogger(Module.aa<global::System.String>(751154277U)), Module.aa<global::System.String>(1387152586U));
			// The archive configuration source is taken from daemonConnection and passed to
			// ShutdownArchive once, after the info message is logged.
			ShutdownArchive(GetArchiveConfigSource(daemonConnection));
		}
		catch (global::System.Exception ex)
		{
			LogException(ex, Module.y<global::System.String>(3115512423U));
		}
	}
	/// <summary>
	/// Ordinary channels are registered under channelsLock2, while reserved and replication
	/// channels are registered outside it. StartArchiveCheck runs only after every channel is added.
	/// </summary>
	private void RegisterArchiveChannels()
	{
		// Only the loop over myChannelsDefs runs under channelsLock2. The reserved and replication
		// loops below use channelRegistry2 and _myReplicationChannelsDefs without holding it.
		global::System.Object lockObject = channelsLock2;
		bool lockTaken = false;
		try
		{
			EnterLock(lockObject, ref lockTaken);
			foreach (global::Gardalor.Config.SecChannel channel in myChannelsDefs)
			{
				// Main and reserved channels get a thinning plan built from the channel definition
				// and archiveQueue, and all of them go into defaultArchiveId.
				global::ThinningPlan descriptor = CreateThinningPlan(channel, archiveQueue);
				AddArchiveChannel(archiveManager, defaultArchiveId, GetChannelId(channel), GetChannelName(channel), global::Gardalor.Archiving.ArchiveChannelType.Main, descriptor);
			}
		}
		finally
		{
			if (lockTaken)
			{
				ExitLock(lockObject);
			}
		}
		foreach (global::Gardalor.Config.SecChannel reservedChannel in channelRegistry2.MyAllReservedChannelsDefs)
		{
			global::ThinningPlan reservedDescriptor = CreateThinningPlan(reservedChannel, archiveQueue);
			AddArchiveChannel(archiveManager, defaultArchiveId, GetChannelId(reservedChannel), GetChannelName(reservedChannel), global::Gardalor.Archiving.ArchiveChannelType.Reserve, reservedDescriptor);
		}
		foreach (global::Gardalor.Config.SecChannel replicationChannel in _myReplicationChannelsDefs)
		{
			// Replication channels get an empty plan with ReplicationOptions.NoThinning applied.
			// They are still registered as Main, not as Reserve.
			global::ThinningPlan replicationDescriptor = CreateEmptyThinningPlan();
			global::ReplicationOptions flags = global::ReplicationOptions.NoThinning;
			ApplyThinningSettings(replicationDescriptor, flags);
			AddArchiveChannel(archiveManager, defaultArchiveId, GetChannelId(replicationChannel), GetChannelName(replicationChannel), global::Gardalor.Archiving.ArchiveChannelType.Main, replicationDescriptor);
		}
		StartArchiveCheck(archiveManager);
	}
	/// <summary>
	/// Thread body that watches an ArchiveManager2 passed as the state object. If the archive's
	/// LastWorkTickCount stops changing over several consecutive checks, it reports a critical
	/// archive problem and stops watching.
	/// </summary>
	private void ArchiveWatchdog(global::System.Object state)
	{
		try
		{
			// stalledChecks counts consecutive checks with no change, and lastCounter holds the
			// LastWorkTickCount seen at the previous check.
			int stalledChecks = 0;
			int lastCounter = 0;
			global::ArchiveManager2 channelManager = state as global::ArchiveManager2;
			// A state object of the wrong type only writes a debug line. The watchdog then never
			// starts.
			if (channelManager == null)
			{
				LogDebugText(Module.v<global::System.String>(2255966058U));
			}
			else
			{
				int lastCheckTime = GetTickCount();
				// The loop polls stopRequested at least once a second, because it sleeps 1000
				// between threshold checks.
				while (!stopRequested)
				{
					// A check happens only when CheckThreshold reports that 30000.0 has passed
					// since lastCheckTime, and lastCheckTime is reset at each check.
					if (CheckThreshold(lastCheckTime, 30000.0))
					{
						lastCheckTime = GetTickCount();
						// lastCounter starts at 0, so if the counter is still 0 at the first
						// check, that already counts as a stall.
						if (channelManager.LastWorkTickCount == lastCounter)
						{
							stalledChecks++;
							// The limit is reached on the fifth unchanged check in a row. For
							// example, with no work after start, checks at about 30, 60, 90, 120
							// and 150 seconds bring stalledChecks to 5, and the problem is
							// reported at the 150 second check.
							if (stalledChecks > 4)
							{
								LogDebugText(Module.z<global::System.String>(3568116801U));
								// After CheckNetworkAccess is called, the loop breaks, so the
								// watchdog reports a stall at most once per run.
								CheckNetworkAccess(30, GetArchiveCriticalProblemText(), true);
								break;
							}
						}
						else
						{
							// Any change in the counter resets the streak, so only consecutive
							// stalls count.
							stalledChecks = 0;
						}
						lastCounter = channelManager.LastWorkTickCount;
					}
					else
					{
						Sleep(1000);
					}
				}
			}
		}
		catch (global::System.Exception ex)
		{
			LogException(ex, Module.aa<global::System.String>(2833726497U));
		}
	}
	/// <summary>
	/// Resumes a PTZ tour that the saved state marks as active, then subscribes the service's tour
	/// events to a binding context that carries this host and chDef.
	/// </summary>
	private void InitializePtzServiceFrom(global::IPtzService ptzService, global::Gardalor.Config.SecChannel chDef)
	{
		global::ServerHost.PtzBindingContext bindingContext = new global::ServerHost.PtzBindingContext();
		bindingContext.Host = this;
		bindingContext.chDef = chDef;
		// The server state is locked for reading, and UnlockServerState in the finally block
		// releases it even if resuming the tour throws.
		global::ServerStateSaveable serverState = TryLockServerState(global::Gardalor.ServerStateAccess.Read);
		try
		{
			global::ServerHost.ActiveTourMatcher tourMatcher = new global::ServerHost.ActiveTourMatcher();
			tourMatcher.State = GetChannelAnalyserState(serverState, GetChannelId(bindingContext.chDef));
			// Guid.Empty as ActiveTourId means no tour was active, so the channel's tours are not
			// searched.
			if (tourMatcher.State.ActiveTourId != global::System.Guid.Empty)
			{
				// FirstOrDefault returns null when no tour in chDef.PTZTours passes
				// tourMatcher.IsActiveTour, and in that case nothing is resumed.
				global::Gardalor.Tour.PtzTour activeTour = System.Linq.Enumerable.FirstOrDefault(bindingContext.chDef.PTZTours, tourMatcher.IsActiveTour);
				if (activeTour != null)
				{
					// The tour restarts from LastTourPosition taken from the saved state.
					StartPtzTour(ptzService, activeTour, tourMatcher.State.LastTourPosition);
				}
			}
		}
		finally
		{
			UnlockServerState();
		}
		// The three handlers are attached only after the state lock is released and after any
		// resumed tour has been started.
		AddTourStartedHandler(ptzService, bindingContext.OnTourStarted);
		AddTourPositionUpdatedHandler(ptzService, bindingContext.OnTourPositionChanged);
		AddTourStoppedHandler(ptzService, bindingContext.OnTourStopped);
	}
	/// <summary>
	/// Builds one channel: a real-time camera channel, its event receiver and command processor,
	/// and a ChannelAnalyser made from the saved analyser state. The analyser is then wired to the
	/// channel's streams and stored in one of three maps keyed by channel id, depending on whether
	/// the channel is reserved or the server is a replication server.
	/// </summary>
	private void InitOneChannel(global::Gardalor.Config.SecChannel chDef, bool isReservedChannel)
	{
		global::Gardalor.RealTimeFrameProviding.RealTimeCameraChannel rtChannel = new global::Gardalor.RealTimeFrameProviding.RealTimeCameraChannel(true);
		global::Gardalor.RealTimeFrameProviding.ServerEventReceiver eventReceiver = new global::Gardalor.RealTimeFrameProviding.ServerEventReceiver(GetChannelId(chDef));
		// The event receiver is started before anything is attached to it. The command processor's
		// device command service then shares that same receiver.
		eventReceiver.Start();
		global::Gardalor.RealTimeFrameProviding.ServerCommandProcessor commandProcessor = new global::Gardalor.RealTimeFrameProviding.ServerCommandProcessor(rtChannel);
		commandProcessor.IpDeviceCommandsService.EventReceiver = eventReceiver;
		global::Gardalor.RealTimeFrameProviding.ServerCommandProcessor channelCommandProcessor = commandProcessor;
		// On a replication server the real-time channel gets no camera service or other settings,
		// and the analyser goes to disabledChannelsById in the final else branch.
		if (!IsReplicationServer)
		{
			rtChannel.EventHandlers = chDef.EventHandlers;
			global::Gardalor.IpDevices.ICameraServiceProvider cameraServiceProvider;
			// Push device channels get a provider built from the channel's connection and
			// sub-stream parameters. Every other type is built by the device registry from chDef.
			if (chDef.PushDeviceTypes == global::Gardalor.Config.PushTypes.PushAvigilon)
			{
				cameraServiceProvider = new global::PushStreamProvider(_channelsConfigReader.ServerForChannelResolver, global::PluginFactory.GetDeviceRegistry().PushSubsystem, chDef.ExtractConnectionParameters(), GetSubStreamParameters(chDef));
			}
			else
			{
				cameraServiceProvider = global::PluginFactory.GetDeviceRegistry().ConstructCameraService(chDef);
			}
			rtChannel.CameraService = cameraServiceProvider;
			rtChannel.ChDef = chDef;
			rtChannel.EventReceiver = eventReceiver;
			rtChannel.CommandProcessor = channelCommandProcessor;
			rtChannel.ChannelId = GetChannelId(chDef);
			rtChannel.Name = GetChannelName(chDef);
			if (chDef.IsPTZ)
			{
				channelCommandProcessor.IpDeviceCommandsService.SetPtzController(rtChannel.CameraService.GetPtzController(), chDef.PTZTours, chDef.MainStreamRotationMode, chDef.AltStreamRotationMode);
			}
			if (chDef.IsIOProcessingOn)
			{
				channelCommandProcessor.IpDeviceCommandsService.SetDigitalOutputController(rtChannel.CameraService.GetDigitalOutputsController());
			}
			global::Gardalor.IpDevices.Registration.DevType_RegInfo devTypeInfo;
			// When the registry has no entry for DevTypeId, IsUpdateCapabilitiesEnabled is left
			// unchanged.
			if (global::PluginFactory.GetDeviceRegistry().Capabilities.TryGetValue(chDef.DevTypeId, out devTypeInfo))
			{
				// Bit 0x100 of the device type capabilities turns on the channel's capability updates.
				rtChannel.IsUpdateCapabilitiesEnabled = ((long)devTypeInfo.Capabilities & 256L) != 0L;
			}
		}
		// The first saved tuple whose Guid matches the channel id supplies the analyser state.
		// When no tuple matches, null is passed on to CreateChannelAnalyser.
		global::Gardalor.ClientServer.ChannelAnalyserState analyserState = null;
		foreach (global::System.Tuple<global::System.Guid, global::Gardalor.ClientServer.ChannelAnalyserState> channelState in serverStateSaveable.ChannelsStates)
		{
			if (channelState.Item1 == GetChannelId(chDef))
			{
				analyserState = channelState.Item2;
				break;
			}
		}
		// The analyser is created before the stream types are forced to Main below, so
		// CreateChannelAnalyser sees chDef's stream settings as configured.
		global::ChannelAnalyser analyser = CreateChannelAnalyser(chDef, analyserState, archiveManager, archiveManager, eventReceiver, isReservedChannel, channelOptions);
		analyser.Settings.UseAlternateStream = useAlternateStreams;
		// Without an alternative stream both stream selections are forced to Main, so the extra-stream paths
		// below are not used.
		if (!chDef.UseAlternativeStream)
		{
			chDef.ArchiveStreamType = global::Gardalor.StreamTypes.Main;
			chDef.AnalyseStreamType = global::Gardalor.StreamTypes.Main;
		}
		if (!IsReplicationServer)
		{
			rtChannel.ArchiveConroller = analyser.GetArchiveController();
			// Auto start is turned off for these six stream types before any frame queue or
			// distributor is attached to them.
			rtChannel.DisableAutoStart(global::Gardalor.IpDevices.ChannelStreamTypes.SubStreamA);
			rtChannel.DisableAutoStart(global::Gardalor.IpDevices.ChannelStreamTypes.SubStreamB);
			rtChannel.DisableAutoStart(global::Gardalor.IpDevices.ChannelStreamTypes.SoundMainStream);
			rtChannel.DisableAutoStart(global::Gardalor.IpDevices.ChannelStreamTypes.IO);
			rtChannel.DisableAutoStart(global::Gardalor.IpDevices.ChannelStreamTypes.MdStream);
			rtChannel.DisableAutoStart(global::Gardalor.IpDevices.ChannelStreamTypes.SubStreamC);
			// Server-side motion detection runs only when the camera's own detector is off.
			bool recordArchive = chDef.IsMotionDetectorEnabled && !chDef.IsCamMDEnabled;
			var streamState = analyser.GetChannelStreams();
			if (chDef.ArchiveEnabled)
			{
				// SubStreamA carries the Main stream and SubStreamB the extra stream. With
				// AllowChangeArchiveStream, both archive queues are attached. For example, with
				// ArchiveStreamType Extra, UseAlternativeStream on and AllowChangeArchiveStream
				// off, only SubStreamB is attached.
				if (chDef.ArchiveStreamType == global::Gardalor.StreamTypes.Main || chDef.AllowChangeArchiveStream)
				{
					rtChannel.AttachFrameQueue(global::Gardalor.IpDevices.ChannelStreamTypes.SubStreamA, streamState.GetMainArchiveQueueId(), streamState.MainArchVideoFrameQueue);
				}
				if (chDef.UseAlternativeStream)
				{
					if (chDef.ArchiveStreamType == global::Gardalor.StreamTypes.Extra || chDef.AllowChangeArchiveStream)
					{
						rtChannel.AttachFrameQueue(global::Gardalor.IpDevices.ChannelStreamTypes.SubStreamB, streamState.GetAltArchiveQueueId(), streamState.AltArchVideoFrameQueue);
					}
				}
			}
			if (recordArchive)
			{
				// The motion subscriber asks for Motion and Scene decoding at the frame rate
				// estimated by the analyser's motion decoding request.
				global::IFrameSubscriber decoderSettings = new global::IFrameSubscriber(analyser.MotionDetectionQueueId, global::Gardalor.VideoRequiredTypes.Motion | global::Gardalor.VideoRequiredTypes.Scene, analyser.MotionDecodingRequest.EstimatedSourceFrameRate);
				decoderSettings.DecodingSettings.AdditionalDecodingInfo = chDef.GetAdditionalDecodingInfo();
				global::ChannelAnalyser.RegisterVideoRequest(decoderSettings, analyser.MotionDecodingRequest);
				global::Gardalor.RealTimeFrameProviding.IRawFramesProvider framesProvider = rtChannel;
				// Reserved channels feed the motion detector through a proxy instead of the
				// real-time channel directly.
				if (isReservedChannel)
				{
					framesProvider = new global::RawFramesProviderProxy(rtChannel);
				}
				// The analysis stream type chooses the source: Main reads SubStreamA, and any
				// other value reads SubStreamB.
				analyser.MotionDetectionCollector = channelBindingSource.CreateCpuSyncDistributor(framesProvider, chDef.AnalyseStreamType == global::Gardalor.StreamTypes.Main ? global::Gardalor.IpDevices.ChannelStreamTypes.SubStreamA : global::Gardalor.IpDevices.ChannelStreamTypes.SubStreamB, decoderSettings);
			}
			// The sound path is built only when the main stream's format is registered for this
			// device type. If it is not, neither sound stream is attached or disabled here.
			if (chDef.IsSoundOn && global::PluginFactory.GetDeviceRegistry().RtfrReferences[chDef.DevTypeId].ContainsKey(chDef.MainStreamSettings.StreamFormat))
			{
				global::Gardalor.IpDevices.Registration.MediaStream_Capabilities capabilities = global::PluginFactory.GetDeviceRegistry().RtfrReferences[chDef.DevTypeId][chDef.MainStreamSettings.StreamFormat].Capabilities;
				global::IFrameSubscriber alarmDecoderSettings = new global::IFrameSubscriber(analyser.SoundProcessor.Id, global::Gardalor.VideoRequiredTypes.None, 1);
				alarmDecoderSettings.DecodingSettings.AdditionalDecodingInfo = chDef.GetAdditionalDecodingInfo();
				// The main stream's sound is used when its stream format supports sound. Without it,
				// that stream is removed and the alternative stream's sound is used if its format
				// supports sound, else that one is removed too.
				if (((long)capabilities.SupportedStreamTypes & (long)global::Gardalor.IpDevices.ChannelStreamTypes.SoundMainStream) != 0)
				{
					// The sound frame queue is attached only when the channel archives or records
					// on motion. The alarm distributor is added to the sound processor in either
					// case.
					if (chDef.ArchiveEnabled | recordArchive)
					{
						rtChannel.AttachFrameQueue(global::Gardalor.IpDevices.ChannelStreamTypes.SoundMainStream, analyser.Id, analyser.SoundFrameQueue);
					}
					var alarmRecorder = channelBindingSource.CreateCpuAsyncDistributor(rtChannel, global::Gardalor.IpDevices.ChannelStreamTypes.SoundMainStream, alarmDecoderSettings);
					analyser.SoundProcessor.AddProcessingFrameHandler(alarmRecorder);
				}
				else
				{
					rtChannel.DisableStreamType(global::Gardalor.IpDevices.ChannelStreamTypes.SoundMainStream);
					if (global::PluginFactory.GetDeviceRegistry().RtfrReferences[chDef.DevTypeId].ContainsKey(chDef.AlternativeStreamSettings.StreamFormat))
					{
						if (((long)global::PluginFactory.GetDeviceRegistry().RtfrReferences[chDef.DevTypeId][chDef.AlternativeStreamSettings.StreamFormat].Capabilities.SupportedStreamTypes & (long)global::Gardalor.IpDevices.ChannelStreamTypes.SoundAltStream) != 0)
						{
							if (chDef.ArchiveEnabled | recordArchive)
							{
								rtChannel.AttachFrameQueue(global::Gardalor.IpDevices.ChannelStreamTypes.SoundAltStream, analyser.Id, analyser.SoundFrameQueue);
							}
							var jsonRecorder = channelBindingSource.CreateCpuAsyncDistributor(rtChannel, global::Gardalor.IpDevices.ChannelStreamTypes.SoundAltStream, alarmDecoderSettings);
							analyser.SoundProcessor.AddProcessingFrameHandler(jsonRecorder);
						}
						else
						{
							rtChannel.DisableStreamType(global::Gardalor.IpDevices.ChannelStreamTypes.SoundAltStream);
						}
					}
				}
			}
			// Every non-replication channel, reserved or not, gets its event queue attached to the
			// analyser.
			rtChannel.AttachEventQueue(analyser.Id, analyser.EventQueue);
			if (isReservedChannel)
			{
				// The activeChannelStreams dictionary is the lock for all three analyser maps,
				// including replicationChannelsById and disabledChannelsById.
				global::System.Collections.Generic.Dictionary<global::System.Guid, global::ChannelAnalyser> analysersLock = activeChannelStreams;
				bool lockTaken = false;
				try
				{
					EnterLock(analysersLock, ref lockTaken);
					// If a different analyser is already stored under this id, it is disposed
					// before it is replaced, so one id never holds two live analysers.
					if (replicationChannelsById.ContainsKey(GetChannelId(chDef)) && replicationChannelsById[GetChannelId(chDef)] != analyser)
					{
						LogDebugText(Module.aa<global::System.String>(4213980776U));
						DisposeResource(replicationChannelsById[GetChannelId(chDef)]);
					}
					// The indexer assignment adds a new entry or replaces the existing one.
					// Storing the same analyser again is a no-op.
					replicationChannelsById[GetChannelId(chDef)] = analyser;
				}
				finally
				{
					if (lockTaken)
					{
						ExitLock(analysersLock);
					}
				}
			}
			else
			{
				global::System.Collections.Generic.Dictionary<global::System.Guid, global::ChannelAnalyser> analysersLock = activeChannelStreams;
				bool lockTaken = false;
				try
				{
					EnterLock(analysersLock, ref lockTaken);
					// Same replace-and-dispose rule as the reserved branch, applied to
					// activeChannelStreams.
					if (activeChannelStreams.ContainsKey(GetChannelId(chDef)) && activeChannelStreams[GetChannelId(chDef)] != analyser)
					{
						LogDebugText(Module.z<global::System.String>(773020795U));
						DisposeResource(activeChannelStreams[GetChannelId(chDef)]);
					}
					activeChannelStreams[GetChannelId(chDef)] = analyser;
				}
				finally
				{
					if (lockTaken)
					{
						ExitLock(analysersLock);
					}
				}
			}
			// Event processors that are no longer in chDef's attached list are detached before the
			// listed ones are attached again.
			rtChannel.DetachNotActiveEventProcessors(chDef.AttachedEventProcessors);
			foreach (global::System.Guid pluginId in chDef.AttachedEventProcessors)
			{
				// Both settings start as null, so a plugin with no stored settings is attached
				// with nulls.
				global::Gardalor.PluginSettings pluginSettings;
				pluginSettings.channelSpecificSettings = null;
				pluginSettings.generalSettings = null;
				try
				{
					byte[] settingsData;
					if (chDef.EventProcessorsSettings.TryGetValue(pluginId, out settingsData))
					{
						pluginSettings.channelSpecificSettings = DeserializeBytes(settingsData);
					}
					if (GetPluginSettings(GetCommonConfig2(_commonConfigController)).TryGetValue(pluginId, out settingsData))
					{
						pluginSettings.generalSettings = DeserializeBytes(settingsData);
					}
				}
				catch (global::System.Exception ex)
				{
					// A deserialization failure is logged and the plugin is still attached,
					// possibly with only channel-specific settings set and general settings null.
					LogException(ex, Module.w<global::System.String>(2394816445U));
				}
				rtChannel.AttachEventProcessor(pluginId, pluginSettings);
			}
			if (rtChannels.ContainsKey(GetChannelId(chDef)) && rtChannels[GetChannelId(chDef)] != rtChannel)
			{
				LogDebugText(Module.y<global::System.String>(1251429646U));
				RemoveChannel(GetChannelId(chDef));
			}
			else
			{
				rtChannels[GetChannelId(chDef)] = rtChannel;
			}
			if (chDef.IsPTZ)
			{
				// PTZ tour state is restored last, after the analyser and the real-time channel
				// have been registered.
				InitializePtzServiceFrom(channelCommandProcessor.IpDeviceCommandsService.GetPtzService(), chDef);
			}
		}
		else
		{
			global::System.Collections.Generic.Dictionary<global::System.Guid, global::ChannelAnalyser> analysersLock = activeChannelStreams;
			bool lockTaken = false;
			try
			{
				EnterLock(analysersLock, ref lockTaken);
				if (disabledChannelsById.ContainsKey(GetChannelId(chDef)) && disabledChannelsById[GetChannelId(chDef)] != analyser)
				{
					LogDebugText(Module.v<global::System.String>(4002624745U));
					DisposeResource(disabledChannelsById[GetChannelId(chDef)]);
				}
				disabledChannelsById[GetChannelId(chDef)] = analyser;
			}
			finally
			{
				if (lockTaken)
				{
					ExitLock(analysersLock);
				}
			}
		}
	}
	/// <summary>
	/// Enabling or disabling a channel through the interface is handed straight to
	/// ApplyChannelStreams with the same id and flag.
	/// </summary>
	void IChannelControl.SetChannelEnabled(global::System.Guid channelId, bool enabled)
	{
		this.ApplyChannelStreams(channelId, enabled);
	}
	/// <summary>
	/// Set by SetAllChannelsEnabled; each analyser InitOneChannel makes starts with it.
	/// </summary>
	private bool useAlternateStreams;
	internal static byte[] ReadFileBytes(string path)
	{
		// File.ReadAllBytes throws for a missing or unreadable file, and LoadServerState catches
		// and logs that exception.
		return global::System.IO.File.ReadAllBytes(path);
	}
	internal static object DeserializeFromStream(global::System.IO.Stream stream)
	{
		// The result is typed object, and callers cast it themselves. LoadServerState uses as, so
		// a result of the wrong type becomes null.
		return global::BinarySerializer.Deserialize5(stream);
	}
	internal static object DeserializeBytes(byte[] data)
	{
		// InitOneChannel calls this for each plugin's stored settings bytes, inside a try block
		// that logs failures.
		return global::BinarySerializer.Deserialize3(data);
	}
	/// <summary>
	/// A channel with no saved state gets a new empty one, kept in the server state from then on.
	/// </summary>
	internal static global::Gardalor.ClientServer.ChannelAnalyserState GetChannelAnalyserState(global::ServerStateSaveable serverState, global::System.Guid channelId)
	{
		return serverState.GetChannelAnalyserState(channelId);
	}
	internal static void StartPtzTour(global::IPtzService ptzService, global::Gardalor.Tour.PtzTour tour, int position)
	{
		// position is the tour position saved in the channel's analyser state, so the tour
		// continues where it was rather than from the start.
		ptzService.StartTour(tour, position);
	}
	internal static void AddTourStartedHandler(global::IPtzService ptzService, global::System.EventHandler<global::Basic.Utils.Events.EventArg<global::Gardalor.Tour.PtzTour>> handler)
	{
		ptzService.TourStarted += handler;
	}
	internal static void AddTourPositionUpdatedHandler(global::IPtzService ptzService, global::System.EventHandler<global::Basic.Utils.Events.EventArg<int>> handler)
	{
		ptzService.TourPositionUpdated += handler;
	}
	internal static void AddTourStoppedHandler(global::IPtzService ptzService, global::System.EventHandler handler)
	{
		ptzService.TourStopped += handler;
	}
	/// <summary>
	/// The analyser of this server version is made with the archive, the channel's event receiver and
	/// the replication archive; the analyst tools and the multi-server and channel readers of the
	/// later registry are not part of it.
	/// </summary>
	internal static global::ChannelAnalyser CreateChannelAnalyser(global::Gardalor.Config.SecChannel chDef, global::Gardalor.ClientServer.ChannelAnalyserState analyserState, global::ArchiveWriter archiveWriter, global::ArchiveSynchronizer archiveSynchronizer, global::Gardalor.RealTimeFrameProviding.ServerEventReceiver eventReceiver, bool isReservedChannel, global::Gardalor.ConfigProviding.IReplicationArchiveProvider replicationArchiveProvider)
	{
		// The last three arguments of CreateAnalyser are passed as null. InitOneChannel supplies
		// archiveManager as both archiveWriter and archiveSynchronizer, and channelOptions as the
		// replication archive provider.
		return global::ChannelAnalyser.CreateAnalyser(chDef, analyserState, archiveWriter, archiveSynchronizer, eventReceiver, isReservedChannel, replicationArchiveProvider, null, null, null);
	}
}
