/*
 * Rebuilds the license file into its full, uncropped layout, verifies it against a key value, and
 * stores time-stamped protection blocks on the hardware key and in ChannelTimeBuffer. It also
 * tears down and re-creates the server's channel services and exposes config and real-time channel
 * lookups. ReinitChannels stops services first, then compares the current channel definitions with
 * the previous ones through ReInitOneChannelType for three channel kinds. The change lists that
 * the comparison fills are cleared at the start of each pass. Channel maps are guarded by
 * activeChannelStreams, which is shared with GetServerRealTimeCameraChannel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Gardalor;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.LocalizationTs;
using Gardalor.Protection;
using Gardalor.RealTimeFrameProviding;

public partial class ServerHost
    : IChannelControl
    , IApplicationHost
    , IArchiveOwner
    , IChannelEvents
    , IChannelComponent
{
    /// <summary>
    /// Запись защищённых блоков лицензии
    /// </summary>
    private void WriteProtectedBlocks(ulong licKey)
    {
        byte[] licBuffer = ReadLicenseBytes();
        LicFileTypes licfileType = GetLicFileType(licBuffer);

        byte[] licKeyBuffer = ConvertUlongToBytes(licKey);

        const int checkLicLengthNonCropped = 256;
        const int sectorSize = 312;
        const int timeStampSize = 252;
        // Output size is a 24-byte head, 312 bytes per sector for each license version, the
        // 256-byte check block and a trailing 16-byte GUID; for version 2 that is 24 + 624 + 256 +
        // 16 = 920 bytes.
        var licLength = 24 + GetLicenseVersion() * sectorSize + checkLicLengthNonCropped + 16;

        var newLicenseData = new byte[licLength];
        //MED-2101
        this.ChannelTimeBuffer = new byte[GetLicenseVersion() * timeStampSize];
        for (int i = 0; i < GetLicenseVersion(); i++)
        {
            if (licfileType == LicFileTypes.Cropped2)
            {
                // A Cropped2 file stores only the first ArchiveIntervalMinutes bytes of each
                // sector back to back. These are spread back out to a 312-byte stride, so the
                // output always has the uncropped layout.
                Array.Copy(licBuffer, 24 + i * ArchiveIntervalMinutes, newLicenseData, 24 + i * sectorSize, ArchiveIntervalMinutes);
            }
            else
            {
                Array.Copy(licBuffer, 24 + i * sectorSize, newLicenseData, 24 + i * sectorSize, ArchiveIntervalMinutes);
            }
        }

        // Bytes 8 to 23 of the head keep their place. Bytes 0 to 7 stay zero until the key is
        // written into them below.
        Array.Copy(licBuffer, 8, newLicenseData, 8, 16);
        if (licfileType == LicFileTypes.Cropped2)
            Array.Copy(licBuffer, 24 + ArchiveIntervalMinutes * GetLicenseVersion(), newLicenseData, 24 + sectorSize * GetLicenseVersion(), checkLicLengthNonCropped);
        else
            Array.Copy(licBuffer, 24 + sectorSize * GetLicenseVersion(), newLicenseData, 24 + sectorSize * GetLicenseVersion(), checkLicLengthNonCropped);

        // The last 16 bytes mark the rewritten file as the Cropped3 type, whatever type it was
        // read as.
        Buffer.BlockCopy(GetLicFileGuid(LicFileTypes.Cropped3).ToByteArray(), 0, newLicenseData, newLicenseData.Length - 16, 16);

        var badgeNum = CryptoHelper.GetBlockCount();

        // This is the compact form that the key bytes must match: 16 head bytes, then
        // ArchiveIntervalMinutes bytes per block, then the 256-byte check block.
        var tmp = new byte[16 + ArchiveIntervalMinutes * badgeNum + checkLicLengthNonCropped];

        // Нужно перекопировать значащую часть головы лицензии после обрезки
        Array.Copy(licBuffer, 8, tmp, 0, 16);
        if (licfileType == LicFileTypes.Cropped2)
            Array.Copy(licBuffer, 24 + ArchiveIntervalMinutes * badgeNum, tmp, 16 + ArchiveIntervalMinutes * badgeNum, checkLicLengthNonCropped);
        else
            Array.Copy(licBuffer, 24 + sectorSize * badgeNum, tmp, 16 + ArchiveIntervalMinutes * badgeNum, checkLicLengthNonCropped);

        for (int i = 0; i < badgeNum; i++)
        {
            if (licfileType == LicFileTypes.Cropped2)
                Array.Copy(licBuffer, 24 + i * ArchiveIntervalMinutes, tmp, 16 + i * ArchiveIntervalMinutes, ArchiveIntervalMinutes);
            else
                Array.Copy(licBuffer, 24 + i * sectorSize, tmp, 16 + i * ArchiveIntervalMinutes, ArchiveIntervalMinutes);
        }

        // The file is only rewritten if the key bytes equal this compact form in both length and
        // every byte. Otherwise an exception stops the method before anything is written.
        if (tmp.Length != licKeyBuffer.Length)
            throw new Exception("Модуль Server: Неизвестная ошибка");

        for (int i = 0; i < tmp.Length; i++)
        {
            if (tmp[i] != licKeyBuffer[i])
                throw new Exception("Модуль Server: Поврежден ключ доступа");
        }

        // The stream wraps the fixed-size output array, so writes can fill it but never grow it.
        using (var memoryStream = new MemoryStream(newLicenseData))
        using (var writer = new BinaryWriter(memoryStream))
        {
            // The key takes the first 8 bytes that were left unset above.
            writer.Write(licKey);
            //MED-2101
            for (int i = 0; i < CryptoHelper.GetBlockCount(); i++)
            {
                writer.Seek(24 + i * sectorSize + ArchiveIntervalMinutes, SeekOrigin.Begin);
                int k = 0;
                // k becomes 16 times the number of set bits in the 60 key bytes of this block. For
                // example, 100 set bits gives k = 1600 and 200 iterations of the loop below.
                for (int j = 0; j < 3; j++)
                {
                    byte[] data = new byte[20];
                    Buffer.BlockCopy(licKeyBuffer, 16 + i * ArchiveIntervalMinutes + j * 20, data, 0, 20);
                    for (int x = 0; x < 20; x++)
                    {
                        for (int n = 0; n < 8; n++)
                        {
                            k += ((data[x] >> n) & 0x01) * 0x10;
                        }
                    }
                }
                var time = DateTime.Now.ToUniversalTime();
                var rnd = new Random(LogSettings.GetTimeSeed(DateTime.Now));
                var pers = time.Hour;
                var perm = time.Minute;
                // The hour, minute and second are used as three distinct indices into vals. The
                // hour is at most 23 and the minute is at most 24 after its bump, so the second
                // can be pushed to at most 60. That still fits the 61 slots.
                if (perm == pers)
                    perm++;
                var persp = time.Second;
                while (persp == pers || persp == perm)
                    persp++;
                var vals = new int[12 * 5 + 1];
                for (int z = 0; z < vals.Length; z++)
                    vals[z] = rnd.Next(Int32.MaxValue);
                var permT = rnd.Next(40000);
                var persT = rnd.Next(40000);
                // Both factors are below 40000, so the product stays under 1.6e9 and fits in an
                // int.
                var t = permT * persT;
                for (int z = 0; z < k / 8; z++)
                {
                    // pers equals time.Hour, so each iteration adds exactly 1 and odd iterations
                    // take 1 back. After n iterations t has grown by n rounded up to half, for
                    // example 200 gives +100.
                    t = t + (pers + 1) / (time.Hour + 1);
                    var coffee = new List<Guid>();
                    for (int s = 0; s < perm; s++)
                    {
                        coffee.Add(Guid.NewGuid());
                        if (coffee.Count > s)
                        {
                            coffee[s] = coffee[coffee.Count - s - 1];
                        }
                    }
                    if (z % 2 != 0)
                        t--;
                }
                // Three time-chosen slots carry the computed value and its two factors; the other
                // 58 slots keep random values.
                vals[pers] = t;
                vals[perm] = permT;
                vals[persp] = persT;
                // Every slot, including the three meaningful ones, is XORed with a seed taken from
                // the same UTC time that is stored next to the data.
                var xor = LogSettings.GetTimeSeed(time);
                for (int v = 0; v < vals.Length; v++)
                {
                    vals[v] = vals[v] ^ xor;
                }
                byte[] data2 = null;
                // BinaryWriter writes the 61 ints as 4 little-endian bytes each, giving 244 bytes.
                using (var wr = new BinaryWriter(new MemoryStream()))
                {
                    for (int v = 0; v < vals.Length; v++)
                        wr.Write(vals[v]);
                    data2 = ((MemoryStream)wr.BaseStream).ToArray();
                }
                HaspValidator.WriteFile(haspDevice, 0, data2, time.ToFileTimeUtc());
                using (var memoryStream2 = new MemoryStream(this.ChannelTimeBuffer))
                using (var writer2 = new BinaryWriter(memoryStream2))
                {
                    // Slot i is i * 252 bytes in. The block count must not exceed
                    // GetLicenseVersion(), or this write runs past the fixed-size buffer.
                    writer2.Seek(i * timeStampSize, SeekOrigin.Begin);
                    writer2.Write(time.ToFileTimeUtc());
                    writer2.Write(data2);
                }
            }
        }
        // The file is written only after every block has been stored on the hardware key.
        FileOps.WriteAllBytes(AppPaths.GetLicenseFilePath(), newLicenseData);
    }


    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    public bool Authenticate()
    {
        return true;
    }

    /// <summary>
    /// Release and init all remote host objects.
    /// </summary>
    public void ReinitChannels()
    {
        // закрываем службы, там вся логика с ожиданием окончания работы

        if (eventDispatcher != null)
        {
            // The dispatcher is nulled after disposal so a repeated call skips it.
            DisposeResource(eventDispatcher);
            eventDispatcher = null;
        }

        // Raising IsReleased before stopping timers and loops lets the worker thread begin exiting
        // early.
        if (workerThread != null && IsThreadAlive(workerThread))
            IsReleased = true;

        if (maintenanceTimer != null)
            StopDispatcherTimer(maintenanceTimer);
        if (workerLoop != null)
            FinishWorkerLoop(workerLoop);
        if (maintenanceTimer != null)
            StopDispatcherTimer(maintenanceTimer);

        StopSecondaryTimer();
        StopPrimaryTimer();

        if (healthCheckTask != null)
            FinishWorkerLoop(healthCheckTask);
        if (statsTask != null)
            FinishWorkerLoop(statsTask);
        if (cleanupLoop != null)
            FinishWorkerLoop(cleanupLoop);

        // The flag is raised again and the thread is joined, so no worker code runs while channel
        // maps are rebuilt below.
        if (workerThread != null && IsThreadAlive(workerThread))
        {
            IsReleased = true;
            JoinThread(workerThread);
        }

        // Change lists are emptied so they hold only what this pass finds.
        channelRegistry2.ClearChangesAndAll();
        this.changeChannels.Clear();
        this._changeReplicationChannels.Clear();


        List<Guid> changedAndRemovedChannels = new List<Guid>();

        if (isInitialized)
        {
            // All three calls pass activeChannelStreams as the lock. The replication kind passes
            // null, so its real-time channels are left alone.
            ReInitOneChannelType(changedAndRemovedChannels, GetServerChannels(Config, ChannelId), this.myChannelsDefsOld, this.changeChannels, activeChannelStreams, activeChannelStreams, this.rtChannels);
            ReInitOneChannelType(changedAndRemovedChannels, GetServerReservedChannels(Config, ChannelId), channelRegistry2.MyAllReservedChannelsDefsOld, channelRegistry2.ChangeReservedChannels, replicationChannelsById, activeChannelStreams, this.rtChannels);
            ReInitOneChannelType(changedAndRemovedChannels, GetReplicationChannels(Config, ChannelId), this._myReplicationChannelsDefsOld, this._changeReplicationChannels, disabledChannelsById, activeChannelStreams, /*dont joint analysers*/ null);
        }
        
        lock (channelsLock2)
            this.myChannelsDefs.Clear();
        
        this._myReplicationChannelsDefs.Clear();

        // Every replication group with a member handle receives the ids collected from all three
        // comparisons.
        foreach (var groupItem in GetReplicationGroups())
        {
            if (groupItem.Value == null)
                continue;

            var groupHandle = GetReplicationGroupMembers(groupItem.Value);
            if (groupHandle == null)
                continue;

            SetReplicationGroupMembers(groupHandle, changedAndRemovedChannels);
        }

        LogMessageText(LocalizationTexts.Server_Release_PreventRunningCameras);

        // Failures while releasing the hardware key are logged and not rethrown, so ReinitChannels
        // itself completes.
        try
        {
            if (CheckHardwareKey())
            {
                if (isRecordingEnabled)
                    SetHardwareKeyFlag(guardantHandle, false);
            }
            else
            {
                ReleaseObject(haspDevice);
            }
        }
        catch (Exception e)
        {
            LogException(e, LocalizationTexts.Error_Release_Release);
        }
    }



    /// <summary>
    /// Matches new to old definitions by channel id. A new id with no old match goes into
    /// oneChangeChannels as added. A match whose serialized form differs goes in as changed, and
    /// its analyser and real-time channel are released. Old definitions with no new match are
    /// released in a second pass. Each affected id is added to changedAndRemovedChannels at most
    /// once. Disabled old channels never have their analyser or real-time channel touched.
    /// </summary>
    private static void ReInitOneChannelType(List<Guid> changedAndRemovedChannels, List<SecChannel> oneChannelsDefs, List<SecChannel> oneChannelsDefsOld, List<SecChannel> oneChangeChannels, Dictionary<Guid, ChannelAnalyser> oneAnalysers, object analysersLocker, Dictionary<Guid, RealTimeCameraChannel> rtChannelsOrNull)
    {
        var isChangedOrAdded = false;
        var removedChannels = new List<Guid>();
        var bChangedOrAdded = new bool[oneChannelsDefsOld.Count];

        foreach (var newChannelDef in oneChannelsDefs)
        {
            var i = 0;
            foreach (var oldChannelDef in oneChannelsDefsOld)
            {
                if (GetChannelId(newChannelDef) == GetChannelId(oldChannelDef))
                {
                    isChangedOrAdded = true;
                    // This marks old entry i as still present, so the second pass skips it.
                    bChangedOrAdded[i] = true;
                    
                    if (!AreSerializedEqual(newChannelDef, oldChannelDef))
                    {
                        lock (analysersLocker)
                        {
                            var channelGuid = GetChannelId(newChannelDef);
                            oneChangeChannels.Add(newChannelDef);
                            if (!changedAndRemovedChannels.Contains(GetChannelId(newChannelDef)))
                                changedAndRemovedChannels.Add(GetChannelId(newChannelDef));

                            if (!IsChannelDisabled(oldChannelDef) && oneAnalysers.TryGetValue(channelGuid, out var psa))
                            {
                                ReleaseChannelSet(psa);
                                removedChannels.Add(channelGuid);
                            }
                        }
                        if (rtChannelsOrNull != null && !IsChannelDisabled(oldChannelDef) && rtChannelsOrNull.TryGetValue(GetChannelId(oldChannelDef), out var channel))
                        {
                            StopChannelEventProcessing(channel);
                            FullyStopChannelFrames(channel);
                            DisposeCameraChannel(channel);
                            rtChannelsOrNull.Remove(GetChannelId(newChannelDef));
                        }
                    }

                }
                i++;
            }

            if (!isChangedOrAdded)
            {
                oneChangeChannels.Add(newChannelDef);
            }
            // The flag is reset so each new definition is judged only by its own matches.
            isChangedOrAdded = false;
        }

        // Analysers are removed from the map only after they have been released in the loop above.
        foreach (var removedChannelDef in removedChannels)
        {
            if (false == HasChannelSetItem(oneAnalysers[removedChannelDef], GetLicenseCapacity()))
            {
                IsChannelSetEmpty(oneAnalysers[removedChannelDef]);
            }
            oneAnalysers.Remove(removedChannelDef);
        }

        // The list is reused so the second pass removes only channels that have disappeared.
        removedChannels.Clear();

        for (var index = 0; index < oneChannelsDefsOld.Count; index++)
        {
            if (!bChangedOrAdded[index])
            {
                var oldChannelDef = oneChannelsDefsOld[index];
                lock (analysersLocker)
                {
                    var channelGuid = GetChannelId(oldChannelDef);
                    if (!changedAndRemovedChannels.Contains(channelGuid))
                        changedAndRemovedChannels.Add(channelGuid);

                    if (!IsChannelDisabled(oldChannelDef) && oneAnalysers.TryGetValue(channelGuid, out var psa))
                    {
                        ReleaseChannelSet(psa);
                        removedChannels.Add(channelGuid);
                    }
                }
                if (rtChannelsOrNull != null && !IsChannelDisabled(oldChannelDef) && rtChannelsOrNull.TryGetValue(GetChannelId(oldChannelDef), out var channel))
                {
                    StopChannelEventProcessing(channel);
                    FullyStopChannelFrames(channel);
                    DisposeCameraChannel(channel);
                    rtChannelsOrNull.Remove(GetChannelId(oldChannelDef));
                }
            }
        }
        
        foreach (var removedChannelDef in removedChannels)
        {
            if (false == HasChannelSetItem(oneAnalysers[removedChannelDef], GetLicenseCapacity()))
            {
                IsChannelSetEmpty(oneAnalysers[removedChannelDef]);
            }
            oneAnalysers.Remove(removedChannelDef);
        }
    }

    public CommonConfig Config
    {
        get
        {
            // The lock covers only reading the field; callers get the shared object, not a copy.
            lock (channelsLock)
            {
                return this._cmnConf;
            }
        }
    }

    public ArchiveReader GetArchiveReader()
    {
        return archiveManager;
    }

    public RealTimeCameraChannel GetClientRealTimeCameraChannel(Guid channelId)
    {
        throw CreateNotImplementedException();
    }

    public RealTimeCameraChannel GetServerRealTimeCameraChannel(Guid channelId)
    {
        // This locks the same object that ReInitOneChannelType uses while it disposes and removes
        // channels. An absent id yields null.
        lock (activeChannelStreams)
        {
            if (this.rtChannels.ContainsKey(channelId))
                return this.rtChannels[channelId];
            return null;
        }
    }
}
