public partial class ServerHost : IChannelControl, IApplicationHost, IArchiveOwner, IChannelEvents, IChannelComponent
{
	private void LoadServerState()
	{
		try
		{
			global::System.Object lockObject = channelsLock;
			bool lockTaken = false;
			try
			{
				EnterLock(lockObject, ref lockTaken);
				global::System.String stateFilePath = AppPaths2._C2MatrtxKDU5A7BTa9XkDqESz7g;
				if (hs(stateFilePath))
				{
					global::System.IO.MemoryStream stateStream = hu(ht(stateFilePath));
					try
					{
						// A file that does not deserialize to ServerStateSaveable is ignored and
						// the current state stays in place.
						global::Gardalor.ClientServer.ServerStateSaveable savedState = id(stateStream) as global::Gardalor.ClientServer.ServerStateSaveable;
						if (savedState != null)
						{
							_FAIrvBASTzansJXS7HJU8s2e7cG = savedState;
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
				// Saved states are pruned only while the server is Workable: any channel state
				// whose id is no longer found in the configuration is dropped, and stateChanged is
				// set so the trimmed state gets saved again.
				if (ServerState == global::Gardalor.ServerStates.Workable)
				{
					global::System.Collections.Generic.List<global::System.Tuple<global::System.Guid, global::Gardalor.ClientServer.ChannelAnalyserState>> obsoleteStates = new global::System.Collections.Generic.List<global::System.Tuple<global::System.Guid, global::Gardalor.ClientServer.ChannelAnalyserState>>();
					foreach (global::System.Tuple<global::System.Guid, global::Gardalor.ClientServer.ChannelAnalyserState> channelState in _FAIrvBASTzansJXS7HJU8s2e7cG.ChannelsStates)
					{
						if (ig(ie(_cmnConf), channelState.Item1) == null)
						{
							obsoleteStates.Add(channelState);
						}
					}
					// Removal happens in a second pass because changing ChannelsStates while
					// enumerating it would throw.
					foreach (global::System.Tuple<global::System.Guid, global::Gardalor.ClientServer.ChannelAnalyserState> obsoleteState in obsoleteStates)
					{
						_FAIrvBASTzansJXS7HJU8s2e7cG.ChannelsStates.Remove(obsoleteState);
					}
					if (obsoleteStates.Count != 0)
					{
						stateChanged = true;
					}
				}
			}
			finally
			{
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
	private void ShareNetworkFolders()
	{
		try
		{
			// Nothing is done unless at least one network drive is configured; the return value of
			// each ShareOneNetworkFolder call is not checked.
			if (ServerSettings != null && ServerSettings.networkDrives != null && ServerSettings.networkDrives.Count > 0)
			{
				jp(Module.y<global::System.String>(755690418U));
				jq(this, Module.v<global::System.String>(894439444U));
				if (js(jr(ServerSettings)))
				{
					foreach (global::Gardalor.Config.NetworkDriveSettings networkDrive in ServerSettings.networkDrives)
					{
						ShareOneNetworkFolder(networkDrive);
					}
				}
				else
				{
					jp(Module.z<global::System.String>(1064040460U));
					jq(this, Module.z<global::System.String>(1064040460U));
				}
				jp(Module.w<global::System.String>(1352377433U));
				jq(this, Module.aa<global::System.String>(3511662835U));
			}
		}
		catch (global::System.Exception ex)
		{
			LogException(ex, Module.v<global::System.String>(2963093422U));
		}
	}
	private void CheckNetworkArchiveDrives()
	{
		try
		{
			if (System.Linq.Enumerable.All(ServerSettings.archiveDrivesList, delegate(global::Gardalor.Config.ArchiveDriveSettings drive)
			{
				return ServerHost.DelegateCache.yb(drive) != global::System.IO.DriveType.Network;
			}))
			{
				return;
			}
			ju(CreateLogger(Module.aa<global::System.String>(751154277U)), Module.aa<global::System.String>(1387152586U));
			kp(ka(archiveSession));
		}
		catch (global::System.Exception ex)
		{
			LogException(ex, Module.y<global::System.String>(3115512423U));
		}
	}
	/// <summary>
	/// Ordinary channels are registered under channelsLock2, while reserved and replication
	/// channels are registered outside it. kw runs only after every channel is added.
	/// </summary>
	private void RegisterArchiveChannels()
	{
		global::System.Object lockObject = channelsLock2;
		bool lockTaken = false;
		try
		{
			EnterLock(lockObject, ref lockTaken);
			foreach (global::Gardalor.Config.SecChannel channel in myChannelsDefs)
			{
				global::ArchiveChannelDescriptor descriptor = kq(channel, channelContext);
				kt(archiveManager, serverId2, kr(channel), ks(channel), global::Gardalor.Archiving.ArchiveChannelType.Ordinary, descriptor);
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
			global::ArchiveChannelDescriptor reservedDescriptor = kq(reservedChannel, channelContext);
			kt(archiveManager, serverId2, kr(reservedChannel), ks(reservedChannel), global::Gardalor.Archiving.ArchiveChannelType.Reserved, reservedDescriptor);
		}
		foreach (global::Gardalor.Config.SecChannel replicationChannel in _myReplicationChannelsDefs)
		{
			global::ArchiveChannelDescriptor replicationDescriptor = ku();
			// Replication channels get an empty descriptor carrying one fixed flag instead of one
			// built from the channel definition.
			global::ArchiveChannelFlags flags = ArchiveChannelFlags._dHOV6Zzzl612yk0tLgtRR43SmXH;
			kv(replicationDescriptor, flags);
			kt(archiveManager, serverId2, kr(replicationChannel), ks(replicationChannel), global::Gardalor.Archiving.ArchiveChannelType.Ordinary, replicationDescriptor);
		}
		kw(archiveManager);
	}
	private void ArchiveWatchdog(global::System.Object state)
	{
		try
		{
			int stalledChecks = 0;
			int lastCounter = 0;
			global::ArchiveChannelManager channelManager = state as global::ArchiveChannelManager;
			if (channelManager == null)
			{
				jf(Module.v<global::System.String>(2255966058U));
			}
			else
			{
				int lastCheckTime = GetTickCount();
				while (!stopRequested)
				{
					if (CheckThreshold(lastCheckTime, 30000.0))
					{
						lastCheckTime = GetTickCount();
						if (channelManager._hQr8cOV6GHa0w40ONyP1kmMy7nG == lastCounter)
						{
							stalledChecks++;
							// A reboot is requested only after five samples in a row show no
							// change, which is roughly 150 seconds of a stalled counter at the 30
							// second interval; any change resets the count to zero.
							if (stalledChecks > 4)
							{
								jf(Module.z<global::System.String>(3568116801U));
								ky(30, kx(), true);
								// The loop ends after the reboot request so it is issued only
								// once.
								break;
							}
						}
						else
						{
							stalledChecks = 0;
						}
						lastCounter = channelManager._hQr8cOV6GHa0w40ONyP1kmMy7nG;
					}
					else
					{
						hg(1000);
					}
				}
			}
		}
		catch (global::System.Exception ex)
		{
			LogException(ex, Module.aa<global::System.String>(2833726497U));
		}
	}
	private void InitializePtzServiceFrom(global::IPtzService ptzService, global::Gardalor.Config.SecChannel chDef)
	{
		global::ServerHost.PtzBindingContext bindingContext = new global::ServerHost.PtzBindingContext();
		bindingContext._WrdwP9PS5VNj7jpfTGnz2DKByz = this;
		bindingContext.chDef = chDef;
		global::Gardalor.ClientServer.ServerStateSaveable serverState = TryLockServerState(global::Gardalor.ServerStateAccess.Read);
		try
		{
			global::ServerHost.ActiveTourMatcher tourMatcher = new global::ServerHost.ActiveTourMatcher();
			tourMatcher._eHiNMbLqR2mEF8GU1zOs87YtrKH = kz(serverState, kr(bindingContext.chDef));
			// A saved tour is resumed only if the channel had an active tour id and that tour is
			// still among the channel's tours; the server state is read-locked only for this
			// lookup.
			if (tourMatcher._eHiNMbLqR2mEF8GU1zOs87YtrKH.ActiveTourId != global::System.Guid.Empty)
			{
				global::Gardalor.Tour.PtzTour activeTour = System.Linq.Enumerable.FirstOrDefault(la(bindingContext.chDef), tourMatcher.yf);
				if (activeTour != null)
				{
					lb(ptzService, activeTour, tourMatcher._eHiNMbLqR2mEF8GU1zOs87YtrKH.LastTourPosition);
				}
			}
		}
		finally
		{
			UnlockServerState();
		}
		lc(ptzService, bindingContext.yg);
		ld(ptzService, bindingContext._hSjrNv3qGxmEYCY9cZivOnhBBas);
		le(ptzService, bindingContext._3PXkTzZANAwOyko1uAJSAL333PF);
	}
	private void InitOneChannel(global::Gardalor.Config.SecChannel chDef, bool isReservedChannel)
	{
		global::Gardalor.RealTimeFrameProviding.RealTimeCameraChannel rtChannel = lf(true);
		global::Gardalor.RealTimeFrameProviding.ServerEventReceiver eventReceiver = lg(kr(chDef));
		lh(eventReceiver);
		global::Gardalor.RealTimeFrameProviding.ServerCommandProcessor commandProcessor = li(rtChannel);
		lk(lj(commandProcessor), eventReceiver);
		global::Gardalor.RealTimeFrameProviding.ServerCommandProcessor channelCommandProcessor = commandProcessor;
		// A replication server builds no camera connection, streams or recording; its analyser is
		// stored only in disabledChannelsById.
		if (!IsReplicationServer)
		{
			lm(rtChannel, ll(chDef));
			global::Gardalor.IpDevices.ICameraServiceProvider cameraServiceProvider;
			if (ln(chDef) == global::Gardalor.Config.PushTypes.RealtimeFramesPubSub)
			{
				cameraServiceProvider = lq(lo(chDef), lp(chDef));
			}
			else
			{
				cameraServiceProvider = ls(lr(), chDef);
			}
			lt(rtChannel, cameraServiceProvider);
			lu(rtChannel, chDef);
			lv(rtChannel, eventReceiver);
			lw(rtChannel, channelCommandProcessor);
			lx(rtChannel, kr(chDef));
			ly(rtChannel, ks(chDef));
			if (lz(chDef))
			{
				me(lj(channelCommandProcessor), mb(ma(rtChannel)), la(chDef), mc(chDef), md(chDef));
			}
			if (mf(chDef))
			{
				mh(lj(channelCommandProcessor), mg(ma(rtChannel)));
			}
			global::Gardalor.IpDevices.Registration.DevType_RegInfo devTypeInfo;
			if (lr()._nMkkKwf3AXWlgjJOLhNMdaKeuQM.TryGetValue(mi(chDef), out devTypeInfo))
			{
				// Bit 0x100 of the device type capabilities is passed to mj as a boolean.
				mj(rtChannel, ((long)devTypeInfo.Capabilities & 256L) != 0L);
			}
		}
		global::Gardalor.ClientServer.ChannelAnalyserState analyserState = null;
		foreach (global::System.Tuple<global::System.Guid, global::Gardalor.ClientServer.ChannelAnalyserState> channelState in _FAIrvBASTzansJXS7HJU8s2e7cG.ChannelsStates)
		{
			if (channelState.Item1 == kr(chDef))
			{
				analyserState = channelState.Item2;
				break;
			}
		}
		global::ChannelAnalyser analyser = mk(chDef, analyserState, archiveManager, archiveManager, eventReceiver, isReservedChannel, channelOptions);
		analyser._VeylZflKCzCHkAyx0toL11crHXm._26d7mknaC91WiLud6V5dFIfw8DA = useAlternateStreams;
		// When ml is false, both stream selections are forced to Main, so the extra-stream paths
		// below are not used.
		if (!ml(chDef))
		{
			mm(chDef, global::Gardalor.StreamTypes.Main);
			mn(chDef, global::Gardalor.StreamTypes.Main);
		}
		if (!IsReplicationServer)
		{
			mp(rtChannel, mo(analyser));
			mq(rtChannel, global::Gardalor.IpDevices.ChannelStreamTypes.RawPublish);
			mq(rtChannel, global::Gardalor.IpDevices.ChannelStreamTypes.JpegPublish);
			mq(rtChannel, global::Gardalor.IpDevices.ChannelStreamTypes.MotionAlarmsPublish);
			mq(rtChannel, global::Gardalor.IpDevices.ChannelStreamTypes.ChannelStatusPublish);
			mq(rtChannel, global::Gardalor.IpDevices.ChannelStreamTypes.ChannelInfoPublish);
			mq(rtChannel, global::Gardalor.IpDevices.ChannelStreamTypes.HandmadeBuildedVideoWithSynchPublish);
			// Recording happens only when mr is true and ms is false.
			bool recordArchive = mr(chDef) && !ms(chDef);
			global::ChannelStreamState streamState = mt(analyser);
			if (mu(chDef))
			{
				if (mv(chDef) == global::Gardalor.StreamTypes.Main || mw(chDef))
				{
					mz(rtChannel, global::Gardalor.IpDevices.ChannelStreamTypes.RawPublish, mx(streamState), my(streamState));
				}
				if (ml(chDef))
				{
					if (mv(chDef) == global::Gardalor.StreamTypes.Extra || mw(chDef))
					{
						mz(rtChannel, global::Gardalor.IpDevices.ChannelStreamTypes.JpegPublish, na(streamState), nb(streamState));
					}
				}
			}
			if (recordArchive)
			{
				global::VideoDecoderSettings decoderSettings = nc(analyser._239cZE58cFSDmT5EuoWx1SC3BaC, global::Gardalor.VideoRequiredTypes.Archive, analyser._VeylZflKCzCHkAyx0toL11crHXm._Efyoin9KnLRmHKtKM2pUYcrX5Fe);
				decoderSettings._A24TLylUOAHzrYLtnAGGqeFzqnG.AdditionalDecodingInfo = nd(chDef);
				ne(decoderSettings, analyser._VeylZflKCzCHkAyx0toL11crHXm);
				global::Gardalor.RealTimeFrameProviding.IRawFramesProvider framesProvider = rtChannel;
				// Reserved channels record through a proxy instead of reading the real-time
				// channel directly.
				if (isReservedChannel)
				{
					framesProvider = new global::RawFramesProviderProxy(rtChannel);
				}
				analyser._AwZCuY9lxofsBwLNtrMoNMJMDPt = ng(frameProviderFactory, framesProvider, nf(chDef) == global::Gardalor.StreamTypes.Main ? global::Gardalor.IpDevices.ChannelStreamTypes.RawPublish : global::Gardalor.IpDevices.ChannelStreamTypes.JpegPublish, decoderSettings);
			}
			if (nh(chDef) && lr().RtfrReferences[mi(chDef)].ContainsKey(nj(ni(chDef))))
			{
				global::Gardalor.IpDevices.Registration.MediaStream_Capabilities capabilities = lr().RtfrReferences[mi(chDef)][nj(ni(chDef))].Capabilities;
				global::VideoDecoderSettings alarmDecoderSettings = nc(analyser._tsLA09kFceKqCAD3fiAl0ujtnaCB._PiIXymkBxtYy1omxt6FEwYpaNsD, global::Gardalor.VideoRequiredTypes.SmallMainAlarmArchive, 1);
				alarmDecoderSettings._A24TLylUOAHzrYLtnAGGqeFzqnG.AdditionalDecodingInfo = nd(chDef);
				// Bit 4 of the stream capabilities selects the motion-alarm stream. Without it,
				// that stream is removed and bit 8 on the other reference selects the JSON stream,
				// which is removed in turn when bit 8 is not set.
				if (((int)capabilities.SupportedStreamTypes & 4) != 0)
				{
					if (mu(chDef) | recordArchive)
					{
						mz(rtChannel, global::Gardalor.IpDevices.ChannelStreamTypes.MotionAlarmsPublish, analyser._PiIXymkBxtYy1omxt6FEwYpaNsD, nk(analyser));
					}
					global::ChannelRecorder alarmRecorder = nl(frameProviderFactory, rtChannel, global::Gardalor.IpDevices.ChannelStreamTypes.MotionAlarmsPublish, alarmDecoderSettings);
					nm(analyser._tsLA09kFceKqCAD3fiAl0ujtnaCB, alarmRecorder);
				}
				else
				{
					nn(rtChannel, global::Gardalor.IpDevices.ChannelStreamTypes.MotionAlarmsPublish);
					if (lr().RtfrReferences[mi(chDef)].ContainsKey(nj(no(chDef))))
					{
						if (((int)lr().RtfrReferences[mi(chDef)][nj(no(chDef))].Capabilities.SupportedStreamTypes & 8) != 0)
						{
							if (mu(chDef) | recordArchive)
							{
								mz(rtChannel, global::Gardalor.IpDevices.ChannelStreamTypes.JsonBuildedVideoWithTimePublish, analyser._PiIXymkBxtYy1omxt6FEwYpaNsD, nk(analyser));
							}
							global::ChannelRecorder jsonRecorder = nl(frameProviderFactory, rtChannel, global::Gardalor.IpDevices.ChannelStreamTypes.JsonBuildedVideoWithTimePublish, alarmDecoderSettings);
							nm(analyser._tsLA09kFceKqCAD3fiAl0ujtnaCB, jsonRecorder);
						}
						else
						{
							nn(rtChannel, global::Gardalor.IpDevices.ChannelStreamTypes.JsonBuildedVideoWithTimePublish);
						}
					}
				}
			}
			nq(rtChannel, analyser._PiIXymkBxtYy1omxt6FEwYpaNsD, np(analyser));
			if (isReservedChannel)
			{
				global::System.Collections.Generic.Dictionary<global::System.Guid, global::ChannelAnalyser> analysersLock = activeChannelStreams;
				bool lockTaken = false;
				try
				{
					EnterLock(analysersLock, ref lockTaken);
					// If a different analyser is already stored under this id, nr is called on it
					// before it is replaced, so one id never holds two live analysers.
					if (replicationChannelsById.ContainsKey(kr(chDef)) && replicationChannelsById[kr(chDef)] != analyser)
					{
						jf(Module.aa<global::System.String>(4213980776U));
						nr(replicationChannelsById[kr(chDef)]);
					}
					replicationChannelsById[kr(chDef)] = analyser;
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
					if (activeChannelStreams.ContainsKey(kr(chDef)) && activeChannelStreams[kr(chDef)] != analyser)
					{
						jf(Module.z<global::System.String>(773020795U));
						nr(activeChannelStreams[kr(chDef)]);
					}
					activeChannelStreams[kr(chDef)] = analyser;
				}
				finally
				{
					if (lockTaken)
					{
						ExitLock(analysersLock);
					}
				}
			}
			nt(rtChannel, ns(chDef));
			// Plugin settings that fail to deserialize are logged and left null, and the plugin is
			// still added, possibly with no settings at all.
			foreach (global::System.Guid pluginId in ns(chDef))
			{
				global::Gardalor.PluginSettings pluginSettings;
				pluginSettings.channelSpecificSettings = null;
				pluginSettings.generalSettings = null;
				try
				{
					byte[] settingsData;
					if (nu(chDef).TryGetValue(pluginId, out settingsData))
					{
						pluginSettings.channelSpecificSettings = nv(settingsData);
					}
					if (nx(nw()).TryGetValue(pluginId, out settingsData))
					{
						pluginSettings.generalSettings = nv(settingsData);
					}
				}
				catch (global::System.Exception ex)
				{
					LogException(ex, Module.w<global::System.String>(2394816445U));
				}
				ny(rtChannel, pluginId, pluginSettings);
			}
			// If a different real-time channel is already registered for this id, RemoveChannel is
			// called and the new one is not stored.
			if (rtChannels.ContainsKey(kr(chDef)) && rtChannels[kr(chDef)] != rtChannel)
			{
				jf(Module.y<global::System.String>(1251429646U));
				RemoveChannel(kr(chDef));
			}
			else
			{
				rtChannels[kr(chDef)] = rtChannel;
			}
			// The PTZ service is bound last, once the channel and its command processor are fully
			// set up.
			if (lz(chDef))
			{
				InitializePtzServiceFrom(nz(lj(channelCommandProcessor)), chDef);
			}
		}
		else
		{
			global::System.Collections.Generic.Dictionary<global::System.Guid, global::ChannelAnalyser> analysersLock = activeChannelStreams;
			bool lockTaken = false;
			try
			{
				EnterLock(analysersLock, ref lockTaken);
				if (disabledChannelsById.ContainsKey(kr(chDef)) && disabledChannelsById[kr(chDef)] != analyser)
				{
					jf(Module.v<global::System.String>(4002624745U));
					nr(disabledChannelsById[kr(chDef)]);
				}
				disabledChannelsById[kr(chDef)] = analyser;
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
	void IChannelControl.SetChannelEnabled(global::System.Guid channelId, bool enabled)
	{
		this.ApplyChannelStreams(channelId, enabled);
	}
}
