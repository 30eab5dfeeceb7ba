using System;
using System.Collections.Generic;
using System.IO;
using Gardalor;
using Gardalor.Config;
using Gardalor.Protection;
using Gardalor.RealTimeFrameProviding;
using GardalorServer;
using GuardantDotNetApi;

public partial class ServerHost : IIntArrayPair, IChannelHost, IServerLifecycle, IConfigHost
	{
		/// <summary>
		/// Builds a license image from the crypto key bytes and checks a repacked view of it
		/// against the bytes of licenseId. It then stamps licenseId and time-derived slot data into
		/// the image, hands the slot bytes to haspDevice and licenseKeyBytes, and writes the image
		/// to the license file path. A mismatch throws before any slot data or file is written.
		/// </summary>
		private void SaveLicenseData(ulong licenseId)
		{
            var licenseData = GetCryptoKey();

            // The file type selects the source layout: LAP1 keys pack each block into 60 bytes,
            // other types use a 312-byte stride. The output always uses the 312-byte stride.
            var licFileType = GetLicFileType(licenseData);
			var idBytes = ConvertUlongToBytes(licenseId);
            // Output layout is a 24-byte header, one 312-byte record per block, a 256-byte tail
            // and a 16-byte GUID trailer. Example: with GetCryptoSeed() returning 2, the buffer is
            // 24 + 624 + 256 + 16 = 920 bytes.
            var outputData = new byte[24 + GetCryptoSeed() * 312 + 256 + 16];
            
            // licenseKeyBytes is reallocated on every call with one 252-byte record per block.
            // Each record is filled below with an 8-byte file time followed by 61 UInt32 slot
            // values (8 + 244 = 252).
            licenseKeyBytes = new byte[GetCryptoSeed() * 252];

            // Copies the first 60 bytes of each source block to the start of the matching 312-byte
            // output record. The rest of each record stays zero here.
            for (int i = 0; i < GetCryptoSeed(); i++)
            {
                if (licFileType == LicFileTypes.LAP1)
                    BlockCopyArray(licenseData, 24 + i * 60, outputData, 24 + i * 312, 60);
                else
                    BlockCopyArray(licenseData, 24 + i * 312, outputData, 24 + i * 312, 60);
            }
            

            // Header bytes 8..23 are copied unchanged; bytes 0..7 are left for licenseId, which
            // the BinaryWriter below writes first.
            BlockCopyArray(licenseData, 0 + 8, outputData, 8, 16);
            // In both layouts the 256-byte tail follows the last block, so its source offset
            // depends on the stride.
            if (licFileType == LicFileTypes.LAP1)
                BlockCopyArray(licenseData, 24 + 60 * GetCryptoSeed(), outputData, 24 + 312 * GetCryptoSeed(), 256);
            else
                BlockCopyArray(licenseData, 24 + 312 * GetCryptoSeed(), outputData, 24 + 312 * GetCryptoSeed(), 256);

            // The last 16 bytes mark the output as LAPB whatever the input type was.
            System.Buffer.BlockCopy(GetLicFileGuid(LicFileTypes.LAPB).ToByteArray(), 0, outputData, outputData.Length - 16, 16);


            // tmpData is a compact view: 16 header bytes, then 60 bytes per block, then the
            // 256-byte tail. Example: with 2 blocks it is 16 + 120 + 256 = 392 bytes, and the tail
            // starts at offset 136.
            var tmpData = new byte[16 + 60 * CryptoHelper.GetBlockCount() + 256];

            System.Buffer.BlockCopy(licenseData, 0 + 8, tmpData, 0, 16);

            if(licFileType == LicFileTypes.LAP1)
                System.Buffer.BlockCopy(licenseData, 24 + 60 * CryptoHelper.GetBlockCount(), tmpData, 16 + 60 * CryptoHelper.GetBlockCount(), 256);
            else
                System.Buffer.BlockCopy(licenseData, 24 + 312 * CryptoHelper.GetBlockCount(), tmpData, 16 + 60 * CryptoHelper.GetBlockCount(), 256);
      
            // Fills the 60-byte block slots between the header and the tail. These ranges do not
            // overlap the tail, so the copy order does not matter.
            for(var n = 0; n < CryptoHelper.GetBlockCount(); n++)
			{
                if (licFileType == LicFileTypes.LAP1)
                    System.Buffer.BlockCopy(licenseData, 24 + n * 60, tmpData, 16 + n * 60, 60);
				else
                    System.Buffer.BlockCopy(licenseData, 24 + n * 312, tmpData, 16 + n * 60, 60);
            }

            // Length and content mismatches throw the same message, so the caller cannot tell them
            // apart. Either one aborts the save.
            if (tmpData.Length != idBytes.Length)
            {
                throw new Exception("SafeKeySaveLicenseData error");
            }

            for(var n = 0; n < tmpData.Length; n++)
			{
                if(tmpData[n] != idBytes[n])
                {
                    throw new Exception("SafeKeySaveLicenseData error");
                }
			}

            // The writer works over the fixed-size outputData array, so writes land in place and
            // cannot grow it. licenseId goes to bytes 0..7.
            using (var ms = new MemoryStream(outputData))
            {
                using (var bw = new BinaryWriter(ms))
                {
                    bw.Write(licenseId);

                    // Offsets i*312 in outputData and i*252 in licenseKeyBytes stay inside their
                    // buffers only while GetBlockCount() does not exceed GetCryptoSeed().
                    for (int i = 0; i < CryptoHelper.GetBlockCount(); i++)
                    {
                        bw.Seek(24 + i * 312 + 60, System.IO.SeekOrigin.Begin);
                        // sum counts the set bits in block i's 60 bytes of idBytes (starting at 16
                        // + i*60), weighting each bit by 16. Example: 100 set bits give sum =
                        // 1600, so the loop below runs sum/8 = 200 times.
                        var sum = 0;
                        for (var n = 0; n < 3; n++)
                        {
                            var chunk = new byte[20];
                            System.Buffer.BlockCopy(idBytes, 16 + i * 60 + n * 20, chunk, 0, 20);
                            for (var k = 0; k < 20; k++)
                            {
                                for (var j = 0; j < 8; j++)
                                    sum += ((chunk[k] >> j) & 1) * 16;
                            }
                        }

						var universal_time = DateTime.Now.ToUniversalTime();

                        // The random seed comes from local time, while the XOR key below comes
                        // from UTC time.
                        var random = new System.Random(LogSettings.GetTimeSeed(DateTime.Now));

                        // The hour (0..23) indexes c3, the minute (0..59) indexes c1 and the
                        // second indexes c2, each bumped until all three differ. Example: at
                        // 05:05:06 the minute becomes 6, then the second moves from 6 to 7. No
                        // index can exceed 60.
                        var hourSlot = universal_time.Hour;
                        var minuteSlot = universal_time.Minute;
                        if (minuteSlot == hourSlot) minuteSlot++;
                        var secondSlot = universal_time.Second;
                        while (secondSlot == hourSlot || secondSlot == minuteSlot) secondSlot++;

                        // All 61 slots get random values, and three of them are overwritten below.
                        // Since no index exceeds 60, 61 entries are enough.
                        var slots = new int[61];
                        for (int s = 0; s < slots.Length; s++) slots[s] = random.Next(int.MaxValue);

                        // Both factors are below 40000, so c1*c2 stays below 1.6e9 and fits an
                        // int.
                        var c1 = random.Next(40000);
                        var c2 = random.Next(40000);
                        var c3 = c1 * c2;


                        // Each pass adds (hourSlot + 1)/(Hour + 1), which is 1 because hourSlot
                        // equals Hour, and odd passes subtract 1. The net gain is the count of
                        // even k. Example: 200 passes add 100. The GUID list built in each pass
                        // does not feed into c3.
                        for (var k = 0; k < sum/8; k++)
                        {
                            c3 += ((hourSlot + 1) / (universal_time.Hour + 1));

                            var uuids = new List<Guid>();

                            for (var g = 0; g < minuteSlot; g++)
                            {
                                uuids.Add(Guid.NewGuid());
                                if (uuids.Count > g) { uuids[g] = uuids[uuids.Count - g - 1]; }
                            }
                            if (k % 2 != 0)
                                c3 -= 1;
                        }

                        // These are written after the random fill so they replace it. Because the
                        // indices are distinct, none of the three overwrites another.
                        slots[hourSlot] = c3;
                        slots[minuteSlot] = c1;
                        slots[secondSlot] = c2;

                        // Every slot, including the three values, is XORed with a seed taken from
                        // the UTC time. The same moment's file time is stored beside the slots.
                        var xorKey = LogSettings.GetTimeSeed(universal_time);

                        for (var i3 = 0; i3 < slots.Length; i3++)
                        {
                            slots[i3] ^= xorKey;
                        }

                        byte[] slotBytes = null;
                        // Serialises the 61 slots as little-endian UInt32 values, giving 244
                        // bytes.
                        using (var bw2 = new BinaryWriter(new MemoryStream()))
                        {
                            for (int i3 = 0; i3 < slots.Length; i3++)
                                bw2.Write((UInt32)slots[i3]);
                            slotBytes = ((MemoryStream)bw2.BaseStream).ToArray();
                        }

                        // The slot bytes and file time are written to haspDevice at offset 0, then
                        // stored again in record i of licenseKeyBytes.
                        HaspValidator.WriteFile(haspDevice, 0, slotBytes, universal_time.ToFileTimeUtc());
                        using (var ms2 = new MemoryStream(licenseKeyBytes))
                        {
                            using (var bw2 = new BinaryWriter(ms2))
                            {
                                // Record i occupies bytes i*252 to i*252+251: the 8-byte file time
                                // first, then the 244 slot bytes.
                                bw2.Seek(i * 252, System.IO.SeekOrigin.Begin);
                                bw2.Write(universal_time.ToFileTimeUtc());
                                bw2.Write(slotBytes);
                            }
                        }
                    }
                }
            }

            // The whole image is written in one call, after every block has been processed.
            FileOps.WriteAllBytes(AppPaths.GetLicenseFilePath(), outputData);
		}

        /// <summary>
        /// Reports availability unconditionally.
        /// </summary>
        public bool IsServiceAvailable()
        {
            return true;
		}

		/// <summary>
		/// Shuts the server down. It announces the stop, stops archive and license monitoring and
		/// halts traffic, then releases tasks, channels and listeners. It waits on the archive
		/// manager, clears channel definitions, updates the license key state, and finally stops
		/// the host and disposes the remaining services.
		/// </summary>
		public void Release()
		{
            LogMessageText(Module.ab<string>(1466922100u)); //Server_Service_Release.
			// The stopping event is distributed before the host stops sending, while it can still
			// deliver it.
			var serverStopEvent = CreateSystemEvent(CreateServerStoppingEvent(), GetInitiator(SystemInitiatorTypes.Server), EventCategories.System);
            DistributeCoreEvent(serverStopEvent);

            LogMessageText(Module.z<string>(1742184637u)); //EventlogReader_Stop.
            var archiveInfoToStorageSender = _archiveInfoToStorageSender;
            // The field is read into a local once, so the null check and the stop call act on the
            // same reference.
            if (archiveInfoToStorageSender != null)
            {
                StopArchiveSubsystem(archiveInfoToStorageSender);
			}
            ReleaseOwnedResources(archiveServerInfoSource);
			if (licenseMonitor != null)
			{
                DisposeStreamServer(licenseMonitor);
				licenseMonitor = null;
            }
            // stopRequested and IsStopping are set before traffic stops; IsReleased is set only
            // after.
            stopRequested = true;
            IsStopping = true;
            serviceHost.StopReceiving();
            serviceHost.StopSending();
            IsReleased = true;
            ReleaseHousekeepingTask();
            ReleaseCheckTimer();
            // Each task field is released only when it is non-null.
            if (refreshTask != null) ReleaseAuxiliaryResources(refreshTask);
			if (frameStatsTask != null)
                ReleaseAuxiliaryResources(frameStatsTask);
			if (statisticsTask != null) ReleaseAuxiliaryResources(statisticsTask);

			if (authSession != null)
                ReleaseSessionResources(authSession);
            if (serverCache != null) DisposeResource(serverCache);

            if (archiveManager != null)
                ReleasePollerResources(archiveManager);

            LogMessageText(Module.ab<string>(198281009u)); //Server_Service_Release;stop_Security.
            if (ownerContext != null)
            {
                ReleaseWorkerResources(ownerContext);
            }

            // The start-counter file is removed unless a new configuration has been applied.
            if(!isConfigApplied)
			DeleteConfigFile();

            LogMessageText(Module.y<string>(2553353259u)); //Server_Service_Release;end stop_Security
            StopEventProcessorThreads();

            // All real-time channels are removed before the registry handlers are detached.
            RealTimeChannelRegistry.RemoveAllRtChannels();

            // The handlers are removed with -= from the registry, which is used through its type
            // name, so it keeps no references to this instance afterwards.
            RealTimeChannelRegistry.ChannelStopped -= OnChannelRemoved;
            RealTimeChannelRegistry.ChannelStarted -= OnChannelUpdated;
            RemoveConfigCriticalListener(_commonConfigController, ReloadCommonConfig);            
            RemoveConfigChangedListener(_commonConfigController, ApplyCommonConfig);
            RemoveCommonConfigChangingListener(_commonConfigController, CommonConfigControllerOnCommonConfigChanging);

            LogMessageText(Module.ab<string>(262026994u)); //Server_Service_Release;task_wait_finalize.

            if (archiveManager != null)
            {
                // archiveManager is set to null afterwards, so later steps do not reach it again.
                IsIndexInRange(archiveManager, 120000);
                archiveManager = null;
			}

            // Waits up to 15 s in all for the analysers to stop.
            serviceHost.SetChannelLimit(15000);
            // _myChannelsDefs is cleared under configLock; the replication list is cleared outside
            // that lock.
            lock (configLock)
            {
                _myChannelsDefs.Clear();
			}
            _myReplicationChannelsDefs.Clear();

            ReleaseBuffers(serverStateHolder);

            LogMessageText(Module.ab<string>(1792905048u)); //Server_Service_Release; Графы нач%
            // With a valid license and registration the flag is set true; without a valid license
            // haspDevice is released. An exception here is only logged, so the shutdown continues.
            try
            {
                if (HasValidLicense())
                {
                    if (isRegistered)
                        SetGuardantFlag(guardantHandle, true);
                }
                else
                {
                    ReleaseSharedObject(haspDevice);
				}
            }
            catch (Exception e)
            {
                LogException(e, Module.aa<string>(2012988317u));
            }

            serviceHost.StopAll();
			serviceHost.Shutdown();

			ExecuteCleanup(cleanupTask);

            StopNotifications(archiveTracker);

            // eventDispatcher is disposed through a local copy and is not nulled here, unlike in
            // ReInitChannels.
            var dispatcher = eventDispatcher;
            if (dispatcher != null)
                DisposeResource(dispatcher);

            // onvifServer is nulled whether or not it was set. rtChannelsWatcher is disposed
            // without a null check.
            if (onvifServer != null)
                DisposeResource(onvifServer);
            onvifServer = null;
            DisposeResource(rtChannelsWatcher);
        }

        /// <summary>
        /// Stops periodic work and compares the current channel configuration with the previous one
        /// for each channel type. It tears down the analysers and real-time channels of changed or
        /// removed channels and gathers their ids. That list goes to every session, then the
        /// license flag is set false.
        /// </summary>
        public void ReInitChannels()
        {
            if (eventDispatcher != null)
            {
                DisposeResource(eventDispatcher);
                eventDispatcher = null;
            }

            ReleaseHousekeepingTask();
            ReleaseCheckTimer();
            if (refreshTask != null) ReleaseAuxiliaryResources(refreshTask);
            if (frameStatsTask != null)
                ReleaseAuxiliaryResources(frameStatsTask);
            if (statisticsTask != null) ReleaseAuxiliaryResources(statisticsTask);

            // The worker thread is joined before any channel state is cleared.
            if (workerThread != null && IsThreadAlive(workerThread))
                JoinThread(workerThread);

            reservedChannelsManager.ClearChangedAndAllChannels();

            _changeChannels.Clear();
            _changeReplicationChannels.Clear();
            var changedAnalystList = new List<Guid>();

            // The comparison runs only once initialised; otherwise the lists are just cleared and
            // sessions get an empty id list.
            if (isInitialized)
            {
                var retReInitVmda = new List<Guid>();

                // Settings for four fixed plugin ids are compared between the current and previous
                // common config. Ids whose bytes differ go into retReInitVmda, which marks
                // channels with those analysts attached as changed.
                var videoAnalyticsUuid = Guid.Parse("EFE1944F-39C5-405d-B472-5C9392B85B0A");
                var objectsInWearUuid = Guid.Parse("0EAC277B-51FF-49CE-ADA8-6ABFF17C57DE");
                var HeatMapUuid = Guid.Parse("6BD17595-A690-4AE0-B653-60230926619F");
                var imageQualityLossUuid = Guid.Parse("635B8E3F-C423-45bd-B6E1-3110D3E5C741");
                
                CheckPluginSettingsChanged(videoAnalyticsUuid, retReInitVmda);
                CheckPluginSettingsChanged(objectsInWearUuid, retReInitVmda);
                CheckPluginSettingsChanged(HeatMapUuid, retReInitVmda);
                CheckPluginSettingsChanged(imageQualityLossUuid, retReInitVmda);


                // All three calls share changedAnalystList, so it collects ids across default,
                // reserved and replication channels. The replication call passes null for
                // real-time channels, so no real-time channel is removed for that type.
                ReInitOneChannelType(changedAnalystList, GetServerChannels2(GetCommonConfig2(_commonConfigController), ChannelId), _myChannelsDefsOld, _changeChannels, serviceHost.GetActiveAnalysers(), RealTimeChannelRegistry.GetAllRealTimeCameraChannels(), ChannelInServerType.Default, retReInitVmda);
                ReInitOneChannelType(changedAnalystList, GetServerReservedChannels2(GetCommonConfig2(_commonConfigController), ChannelId), reservedChannelsManager.MyAllReservedChannelsDefsOld, reservedChannelsManager.ChangeReservedChannels, serviceHost.GetActiveAnalysers(), RealTimeChannelRegistry.GetAllRealTimeCameraChannels(), ChannelInServerType.Reserved, retReInitVmda);
                ReInitOneChannelType(changedAnalystList, GetReplicationChannels2(GetCommonConfig2(_commonConfigController), ChannelId), _myReplicationChannelsDefsOld, _changeReplicationChannels, serviceHost.GetActiveAnalysers(), null, ChannelInServerType.Replication, retReInitVmda);
            }
            lock (configLock)
            {
                _myChannelsDefs.Clear();
            }
            _myReplicationChannelsDefs.Clear();

            // Each session with a non-null handle receives the full list of changed and removed
            // channel ids.
            foreach (var item in GetSessionsByGuid())
            {
                if (item.Value != null)
                {
                    var handle = GetSessionHandle(item.Value);
                    if (handle != null)
                        SetSessionGuids(handle, changedAnalystList);
                }
            }

            LogMessageText(Module.y<string>(3210264336u)); //Server_Service_Release_DirtyExit;Графы нач%
            // Handled the same way as in Release, except that the flag is set to false.
            try
            {
                if (HasValidLicense())
                {
                    if (isRegistered)
                        SetGuardantFlag(guardantHandle, false);
                }
                else
                {
                    ReleaseSharedObject(haspDevice);
				}
            }
            catch (Exception e)
            {
                LogException(e, Module.y<string>(3429234695u));
            }
        }
        /// <summary>
        /// Adds uid when its settings bytes differ between the current and old common config. A
        /// missing entry leaves TryGetValue's out value null, and that null is compared as it is.
        /// </summary>
        private void CheckPluginSettingsChanged(Guid uid, List<Guid> retReInitVmda)
        {
            byte[] newParams;
            GetPluginSettings(GetCommonConfig2(_commonConfigController)).TryGetValue(uid, out newParams);
            byte[] oldParams;
            GetPluginSettings(_oldCommonConfig).TryGetValue(uid, out oldParams);

            if (!AreBytesEqual(newParams, oldParams)) retReInitVmda.Add(uid);
        }
        /// <summary>
        /// Picks the analyser lookup by channel type, each guarded by its own host check. Returns
        /// null when the check for that type fails.
        /// </summary>
        private ChannelAnalyser GetAnalyserEx(Guid channelUuid, ChannelInServerType type)
        {
            if (type == ChannelInServerType.Default && serviceHost.HasAnalyser(channelUuid))
                return serviceHost.FindActiveAnalyser(channelUuid);

            if (type == ChannelInServerType.Reserved && serviceHost.IsChannelStopped(channelUuid))
                return serviceHost.FindChannelAnalyser(channelUuid);

            if (type == ChannelInServerType.Replication && serviceHost.IsChannelRunning(channelUuid))
                return serviceHost.FindIdleAnalyser(channelUuid);

            return null;
        }

        /// <summary>
        /// Uses the same type-and-check pattern as GetAnalyserEx but acts on the channel: default
        /// channels are stopped, reserved ones started and replication ones restarted.
        /// </summary>
        private void _SendNoVideoEventsOnServerStop(Guid channelUuid, ChannelInServerType type)
        {
            if (type == ChannelInServerType.Default && serviceHost.HasAnalyser(channelUuid))
                serviceHost.StopChannel(channelUuid);

            if (type == ChannelInServerType.Reserved && serviceHost.IsChannelStopped(channelUuid))
                serviceHost.StartChannel(channelUuid);

            if (type == ChannelInServerType.Replication && serviceHost.IsChannelRunning(channelUuid))
                serviceHost.RestartChannel(channelUuid);
        }

        /// <summary>
        /// Matches new definitions to old ones by channel id. A channel counts as changed when its
        /// definition differs or an attached analyst is in changedAnalystList; it is added to
        /// oneChangeChannels and changedAndRemovedChannels, and its analyser and real-time channel
        /// are torn down. Unmatched new ids go only to oneChangeChannels, and unmatched old ids are
        /// handled as removed.
        /// </summary>
        private void ReInitOneChannelType(List<Guid> changedAndRemovedChannels, List<SecChannel> oneChannelsDefs, List<SecChannel> oneChannelsDefsOld, List<SecChannel> oneChangeChannels, object analysersLocker, IEnumerable<RealTimeCameraChannel> rtChannelsOrNull, ChannelInServerType type, List<Guid> changedAnalystList)
        {
            var exist = false;
            var reinitAnalyser = new List<Guid>();
            // Marks old definitions matched by any new one. Example: with old [A,B,C] and new
            // [A,C,D], B stays unmarked and is removed, while D is added as new.
            var rtChannelExist = new bool[oneChannelsDefsOld.Count];
            var n = 0;
            foreach (var channel in oneChannelsDefs)
            {
                n = 0;
                foreach (var oldChannel in oneChannelsDefsOld)
                {
                    if (GetChannelId(channel) == GetChannelId(oldChannel))
                    {
                        exist = true;
                        rtChannelExist[n] = true;
                        var reInitVmda = !AreObjectsTheSame(channel, oldChannel);
                        var reInitVmdaAnalyst = false;
                        foreach (var anal in changedAnalystList)
                        {
                            if (GetAttachedAnalysts(channel).Contains(anal))
                            {
                                reInitVmdaAnalyst = true;
                                break;
                            }
                        }

                        if (reInitVmda || reInitVmdaAnalyst)
                        {
                            // The object from GetActiveAnalysers is the lock, so looking up and
                            // releasing the analyser happen together under it.
                            lock (analysersLocker)
                            {
                                var uid = GetChannelId(channel);
                                oneChangeChannels.Add(channel);
                                if (!changedAndRemovedChannels.Contains(GetChannelId(channel)))
                                    changedAndRemovedChannels.Add(GetChannelId(channel));

                                var useNew = GetAnalyserEx(uid, type);
                                // An analyser is released only when the old definition is enabled
                                // and the type-specific lookup finds one.
                                if (!IsChannelDisabled(oldChannel) && useNew != null)
                                {
                                    ReleaseSubscriber(useNew);
                                    reinitAnalyser.Add(uid);
                                }
                            }
                            if (rtChannelsOrNull != null && !IsChannelDisabled(oldChannel))
                                if (RealTimeChannelRegistry.IsRealTimeCameraChannelExist(GetChannelId(oldChannel)))
                                {
                                    var rt = RealTimeChannelRegistry.GetRealTimeCameraChannel(GetChannelId(oldChannel));
                                    StopEventsProcessing(rt);
                                    FullStopReceivingFrames(rt);
                                    DisposeChannel(rt);
                                    // The id from the new definition equals the old one here,
                                    // because the match was made on it.
                                    RealTimeChannelRegistry.RemoveRtChannel(GetChannelId(channel));
                                }
                        }
                    }
                    n++;
                }

                if (!exist) // добавился  новый канал
                    oneChangeChannels.Add(channel);

                // Reset after each new definition so the next one is checked afresh.
                exist = false;
            }

            // Runs outside the lock. If IsSlotAvailable returns false for a released analyser with
            // 60000, IsDeviceAvailable is called; the channel then gets its type-specific stop,
            // start or restart.
            foreach (var uid in reinitAnalyser)
            {
                var useNew = GetAnalyserEx(uid, type);
                if (useNew != null && !IsSlotAvailable(useNew, 60 * 1000))
                    IsDeviceAvailable(useNew);
                _SendNoVideoEventsOnServerStop(uid, type);
            }
            // Cleared so that the loop at the end handles only removed channels.
            reinitAnalyser.Clear();


            // Removed channels get the same teardown but are not added to oneChangeChannels.
            for (int i = 0; i < oneChannelsDefsOld.Count; i++)
            {
                if (!rtChannelExist[i])
                {
                    var channel = oneChannelsDefsOld[i];
                    lock (analysersLocker)
                    {
                        var uid = GetChannelId(channel);
                        if (!changedAndRemovedChannels.Contains(uid))
                            changedAndRemovedChannels.Add(uid);
                        var forDispose = GetAnalyserEx(uid, type);
                        if (!IsChannelDisabled(channel) && forDispose != null)
                        {
                            ReleaseSubscriber(forDispose);
                            reinitAnalyser.Add(uid);
                        }
                    }
                    if (rtChannelsOrNull != null && !IsChannelDisabled(channel))
                        if (RealTimeChannelRegistry.IsRealTimeCameraChannelExist(GetChannelId(channel)))
                        {
                            var rt = RealTimeChannelRegistry.GetRealTimeCameraChannel(GetChannelId(channel));
                            StopEventsProcessing(rt);
                            FullStopReceivingFrames(rt);
                            DisposeChannel(rt);
                            RealTimeChannelRegistry.RemoveRtChannel(GetChannelId(channel));
                        }
                }
            }

            foreach (var uid in reinitAnalyser)
            {
                var useNew = GetAnalyserEx(uid, type);
                if (useNew != null && !IsSlotAvailable(useNew, 60 * 1000))
                    IsDeviceAvailable(useNew);
                _SendNoVideoEventsOnServerStop(uid, type);
            }

        }

		public ServerSettings ServerSettings
		{
			get
			{
                // The settings reference is read under channelsLock.
                lock (channelsLock)
				{
					return _serverSettings;
				}
			}
		}

	}
