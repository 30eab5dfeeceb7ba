/*
 * Brings the server to a running state: InitializeServer checks key and license parameters, loads
 * or generates server settings, loads channel definitions and removes channels beyond the license,
 * prepares the archive, starts multicast sending and channel event processing, and finally
 * schedules repeating tasks, timers and a background worker thread. The isFirstRun flag chooses
 * between full setup (archive init, channel load, a new multicast sender) and a lighter pass that
 * re-registers archive channels, applies changed channels and restarts the existing sender. The
 * timer callbacks here react to a violated-license flag and to a passed license time limit.
 * GetSupportedCameraIndexes reads index values from a hardware key when one is present, and
 * otherwise takes them from EnumerateBinaryValues.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;

public partial class ServerHost : IChannelControl, IApplicationHost, IArchiveOwner, IChannelEvents, IChannelComponent
{
    private void InitializeServer()
    {
        // The status buffer is reset only on the first run; later passes keep it.
        if (isFirstRun)
        {
            WriteLogMessage(Module.aa<string>(2782578569u));
            WriteToLog(this, Module.aa<string>(2782578569u));
            ResetStatusBuffer(GetDriveHardwareReader(archiveSession));
        }

        // Both flags depend only on whether a file exists under the application path, and they are
        // re-read on every call, so adding or removing the file takes effect at the next
        // initialization.
        DebugFlags.VerboseLogging = FileExists(CombinePath(GetAppPath(), Module.w<string>(316394765u)));
        DebugFlags.TestMode = FileExists(CombinePath(GetAppPath(), Module.w<string>(2538497106u)));

        // Short-circuit order matters: an already Failed state skips both checks, and a false
        // key-parameter read skips the license check. Any failure returns before settings or
        // channels are touched, leaving isFirstRun set.
        if (ServerState == ServerStates.Failed || !ReadSystemKeyParameters() || !CheckLicenseValid())
        {
            ServerState = ServerStates.Failed;
            return;
        }
        // A null result counts as missing settings, which are then generated through the writer.
        serverSettings = ReadServerSettings(_singleServerConfigReader);

        if (serverSettings == null)
        {
            serverSettings = GenerateServerSettings(_singleServerConfigWriter);
        }

        WriteLogMessage(Module.w<string>(2836971878u));
        WriteToLog(this, Module.y<string>(4034725083u));

        ShareNetworkFolders();
        IncrementInitCounter();

        // The counter is raised before this test and compared with >, so the stop happens only
        // after MaxRetryCount is exceeded, and it returns before any timer below is created.
        if (initCounter > MaxRetryCount)
        {
            ServerState = ServerStates.Stopped;
            WriteLogMessage(Module.z<string>(1973478065u));
            WriteToLog(this, Module.aa<string>(229807120u));
            return;
        }
        // The same diagnostics state also registers the statistics and refresh tasks below. The
        // health task runs OnConfigChanged every five minutes.
        DiagnosticsState timerService = GetDiagnosticsState(archiveSession);
        healthCheckTask = timerService.RegisterRepeatedTask(
            TimeSpan.FromMinutes(5),
            SDKCommon.DefaultPluginDispatcherPriority,
            OnConfigChanged,
            ownerContext);
        healthCheckTask.Start();
        hasLicenseFile = File.Exists(Path.Combine(AppPathProvider.GetDataPath(), Module.w<string>(3865175131u)));
        hasSecondaryLicenseFile = File.Exists(Path.Combine(AppPathProvider.GetDataPath(), Module.w<string>(747648474u)));

        // Only hasLicenseFile feeds this condition; hasSecondaryLicenseFile is just stored.
        if (ErrorLogger.IsShrinkingStatisticsEnabled() || hasLicenseFile)
        {
            ErrorLogger.WriteInfo(Module.v<string>(3727890733u), Module.z<string>(789437856u));

            // The previous counters start at zero, so the first tick measures from zero. The two
            // flow statistics use 5000 and 30000 windows, matching their 5- and 30-second names.
            FrameStatisticsState avgShrinkedFramesSpeedTimerCallback = new FrameStatisticsState
            {
                Host = this,
                Logger = LoggerFactory.GetLogger(Module.y<string>(3059384381u)),
                PreviousQueueLength = 0,
                PreviousReceivedFrameCount = 0,
                PreviousShrinkedFrameCount = 0,
                PreviousQueuedFrameCount = 0,
                PreviousActiveChannelCount = 0,
                ArchiveSizeStatistics = new FrameCounterSet(),
                avgShrinkedFramesSpeedIn5Sec = new FlowPerSecondStatistics(5000),
                avgShrinkedFramesSpeedIn30Sec = new FlowPerSecondStatistics(30000),
            };

            statsTask = timerService.RegisterRepeatedTask(
                TimeSpan.FromSeconds(1),
                SDKCommon.DefaultPluginDispatcherPriority,
                avgShrinkedFramesSpeedTimerCallback.OnTimerTick,
                ownerContext);
        }
        // This throws after the health task has already started, so a missing common configuration
        // stops initialization partway.
        if (_cmnConf == null)
        {
            throw new GardalorException(Module.w<string>(200074277u));
        }
        Console.WriteLine(Module.aa<string>(1060755556u));
        ClientNotifier.Write(this, Module.aa<string>(1060755556u));
        LoadServerState();
        Console.WriteLine(Module.y<string>(1661773529u));
        ClientNotifier.Write(this, string.Format(Module.y<string>(540697953u), ServerState));

        // The replication role is fixed here, before the channels load, because it decides below
        // whether the replication config file is read.
        IsReplicationServer = Config.IsReplicationServer(ChannelId);

        LoggerFactory.GetLogger(Module.aa<string>(329286568u)).LogInfo(string.Format(Module.z<string>(1080457521u), IsReplicationServer));

        lock (channelsLock2)
        {
            myChannelsDefs = Config.GetServerChannels(ChannelId);
        }

        // The multicast subset is taken from the list just read, keeping only definitions with
        // multicast enabled.
        myMulticastChannelsDefs = myChannelsDefs
            .Where(x => DelegateCache.IsMulticastEnabled(x))
            .ToList();
        _myReplicationChannelsDefs = Config.GetReplicationChannels(ChannelId);

        // These reserved channels feed the camera count computed a few lines down.
        List<SecChannel> serverReservedChannels = Config.GetServerReservedChannels(ChannelId);
        channelRegistry2.FillMyReservedChannels(serverReservedChannels);

        DisableUnlicensedChannels();
        UsedLicenses = LicenseCheckHelper.GetUsedLicParams(Config, ChannelId);
        ClientNotifier.Write(this, Module.v<string>(78911298u) + LicenseCheckHelper.GetLicLogStr(UsedLicenses));

        Console.WriteLine(Module.aa<string>(503863861u));
        ClientNotifier.Write(this, Module.z<string>(3767913508u));
        lock (channelsLock2)
        {
            // The MaxCameras entry is own channels plus all reserved channels plus the matching
            // randomOffsetsA entry; for example, 8 channels, 2 reserved and an offset of 5 give
            // 15.
            randomOffsetsB[LicenseParameters.MaxCameras] = myChannelsDefs.Count + channelRegistry2.MyAllReservedChannelsDefs.Count() + randomOffsetsA[LicenseParameters.MaxCameras];
        }

        if (isFirstRun)
        {
            Console.WriteLine(Module.w<string>(3683020847u));
            ClientNotifier.Write(this, Module.y<string>(598630918u));
            InitializeArchive();
        }
        else
        {
            RegisterArchiveChannels();
        }

        // Same pattern for servers: the configured server count plus the randomOffsetsA entry for
        // MaxServers.
        randomOffsetsB[LicenseParameters.MaxServers] = Config.ServersCount + randomOffsetsA[LicenseParameters.MaxServers];

        Console.WriteLine(Module.z<string>(323432900u));
        ClientNotifier.Write(this, Module.v<string>(2510407736u));

        if (isFirstRun)
        {
            // Whenever the archive system is not Uninitialized, a stop is requested before Init is
            // called again.
            if (archiveManager.GetSystemState() != ArchiveSystemState.Uninitialized)
            {
                Console.WriteLine(Module.y<string>(3612454933u));
                ClientNotifier.Write(this, Module.v<string>(4124641250u));
                archiveManager.RequestStop();
                Console.WriteLine(Module.w<string>(516118843u));
                ClientNotifier.Write(this, Module.z<string>(3452082427u));
            }
            archiveManager.Init();
            Console.WriteLine(Module.w<string>(1872379731u));
            ClientNotifier.Write(this, Module.z<string>(1686002888u));
        }
        Console.WriteLine(Module.aa<string>(2932774259u));
        ClientNotifier.Write(this, Module.v<string>(723426882u));

        if (isFirstRun)
        {
            if (IsReplicationServer)
            {
                // The file is accepted only if it deserializes to a non-null config whose
                // ArchiveId matches the current archive. Any exception is logged and swallowed,
                // which leaves archiveReplicationConfig unchanged and lets startup continue.
                lock (replicationLock)
                {
                    try
                    {
                        ArchiveReplicationConfig repConfig = ArchiveReplicationConfig.Deserialize(AppPaths.GetArchiveReplicationConfigFilePath());
                        if (repConfig != null && repConfig.ArchiveId == archiveManager.CurrentConfig.ArchiveId)
                        {
                            archiveReplicationConfig = repConfig;
                        }
                    }
                    catch (Exception ex)
                    {
                        LoggerFactory.LogException(ex, Module.y<string>(1099510199u));
                    }
                }
            }
            lock (channelsLock2)
            {
                LoadChannels();
            }
        }
        else if (isInitialized)
        {
            lock (channelsLock2)
            {
                ApplyChangedChannels();
            }
        }

        Console.WriteLine(Module.v<string>(1257544405u));
        ClientNotifier.Write(this, Module.y<string>(1240706661u));
        if (HasMyChannels)
        {
            // A new sender is built on the first run, or when an earlier attempt left none;
            // otherwise the existing one is restarted.
            if (isFirstRun || multicastSender == null)
            {
                ClientNotifier.Write(this, Module.v<string>(1518662694u));

                try
                {
                    LicenseSession serverCommandsConfigProvider = archiveSession.GetLicenseSession();
                    // Ports of zero or below are not registered with the license session.
                    if (Config.MulticastPort > 0)
                        serverCommandsConfigProvider.RegisterPort(Config.MulticastPort, Module.y<string>(1546509240u));
                    if (Config.MulticastAltPort > 0)
                        serverCommandsConfigProvider.RegisterPort(Config.MulticastAltPort, Module.z<string>(3505249747u));

                    multicastSender = new MulticastServer(
                        Module.w<string>(1142651250u),
                        ServerSettings.MulticastInterfaceMacAddress,
                        Config.MulticastPort);
                    ((IMulticastStartable)multicastSender).Start();
                }
                catch (OutOfMemoryException)
                {
                    // Out-of-memory is rethrown. Any other failure is only logged, which can leave
                    // multicastSender null so that the next call tries to build it again.
                    throw;
                }
                catch (Exception ex)
                {
                    ClientNotifier.LogException(this, ex, Module.v<string>(2427503622u));
                }
            }
            else
            {
                multicastSender.Restart();
            }
        }

        Console.WriteLine(Module.z<string>(1897738438u));
        ClientNotifier.Write(this, Module.y<string>(2856919824u));
        foreach (RealTimeCameraChannel channel in RealTimeChannelRegistry.GetAllRealTimeCameraChannels())
            channel.StartEventsProcessing();
        Console.WriteLine(Module.y<string>(526966763u));
        ClientNotifier.Write(this, Module.z<string>(2234836447u));
        StartLicenseMonitor();
        Random rand = new Random();
        // The period is (MaxRetryCount + random value in [0, MaxRetryCount)) ×
        // ArchiveIntervalMinutes × 1000 ms. With 3 and 10 that is 30000–50000 ms, and 300–500 ms
        // in test mode. The timer's first delay equals its period.
        int miliseconds = (MaxRetryCount + rand.Next(MaxRetryCount)) * 
            ArchiveIntervalMinutes * 1000;
        if (DebugFlags.TestMode)
            miliseconds /= 100;
        LicenseGuard.LicenseCheckTimer = new Timer(LicenseGuard.OnLicenseCheck, null, miliseconds, miliseconds);
        DebugFlags.GatewayEnabled = !ServerSettings.GatewaySettings.ForbidGateway;
        DebugFlags.ProxyEnabled = !ServerSettings.GatewaySettings.ForbidProxy;
        // The earlier refresh task is stopped before a new one is registered, so repeated passes
        // do not stack refresh tasks. The new task runs OnRestartTimer every 13 minutes 6 seconds.
        if (refreshTask != null) refreshTask.Stop();
        if (DebugFlags.VerboseLogging)
        {
            ClientNotifier.Write(this, Module.y<string>(832769342u));
        }
        refreshTask = timerService.RegisterRepeatedTask(
            TimeSpan.FromMinutes(13).Add(TimeSpan.FromSeconds(6)),
            SDKCommon.DefaultPluginDispatcherPriority,
            OnRestartTimer,
            Instance.ownerContext);

        // A background thread does not keep the process alive on shutdown. A new thread running
        // RunServiceLoop is started on every pass that gets this far.
        workerThread = new Thread(RunServiceLoop)
        {
            IsBackground = true,
            Name = Module.z<string>(196765062u),
        };
        workerThread.Start();

        Console.WriteLine(Module.v<string>(848912943u));
        ClientNotifier.Write(this, Module.y<string>(439766495u));
        // With ArchiveIntervalMinutes 10 and a random value of 2, this is 12 × 10 × 1000 = 120000
        // ms, and miliseconds2 is 24 times that (2880000 ms). Test mode gives 1200 ms and 288 ms.
        int miliseconds1 = ((ArchiveIntervalMinutes) + rand.Next(MaxRetryCount)) * ArchiveIntervalMinutes * 1000;
        if (DebugFlags.TestMode)
            miliseconds1 /= 100;
        int miliseconds2 = ((ArchiveIntervalMinutes) + rand.Next(MaxRetryCount)) * ArchiveIntervalMinutes * 1000 * 24;
        if (DebugFlags.TestMode)
            miliseconds2 = miliseconds2 / 10000;

        LicenseGuard.LicenseWatchTimer = new Timer(OnHealthCheckTimer, null, miliseconds1, miliseconds1);
        LicenseGuard.LicenseExpiryTimer = new Timer(OnLicenseExpiryTimer, null, miliseconds2, miliseconds2);

        if (LicenseCheckHelper.ServerHasInterserverReservingLicenseError(Config, ChannelId, LicenseParameters.MaxReservedChannels))
        {
            ReportServerProblem(ServerProblems.IsBadSettingListMaxReservedChanngels);
        }

        if (channelRegistry2.IsReservationActive(LicenseParameters.MaxReservedChannels))
        {
            ClientNotifier.Write(this, Module.y<string>(2143179926u));
        }

        // This uses a base of 40 instead of a configured value; with a random value of 1 and an
        // interval of 10, it is 41 × 10 × 1000 = 410000 ms.
        int miliseconds3 = (40 + rand.Next(MaxRetryCount)) * ArchiveIntervalMinutes * 1000;
        if (DebugFlags.TestMode)
            miliseconds3 /= 100;
        LicenseGuard.LicenseRetryTimer = new Timer(LicenseGuard.OnLicenseRecheck, null, miliseconds3, miliseconds3);

        // The flag is cleared only at the very end, so an early return or an exception makes the
        // next call repeat the first-run steps.
        if (isFirstRun)
        {
            isFirstRun = false;
        }
    }

    private bool CheckLicenseValid()
    {
        // On an incorrect license, this logs it, reports the camera-count problem and returns
        // false, which makes InitializeServer mark the server Failed.
        if (HasIncorrectLicense(channelOptions, LicenseParameters))
        {
            WriteLogMessage(Module.w<string>(3448157181u));

            WriteToLog(this, Module.z<string>(1880015998u));
            ReportServerProblem(ServerProblems.IsUsingMoreLicensedCamerasThenAvaliable);
            return false;
        }
        return true;
    }

    private void DisableUnlicensedChannels()
    {
        try
        {
            // Removal runs under channelsLock, not the channelsLock2 used in InitializeServer.
            // Each disabled channel's definition and its binding are both removed by the same id.
            lock (channelsLock)
            {
                List<SecChannel> channelsDefsToRemove = GetChannelsToDisable(licenseParameters, _cmnConf);

                if (channelsDefsToRemove.Count > 0)
                {
                    foreach (SecChannel channelDef in channelsDefsToRemove)
                    {
                        RemoveSecChannel(GetChannelsConfig(Config), GetChannelId(channelDef));
                        Config.ChannelsBindings.Remove(GetChannelId(channelDef));
                    }
                }
            }
        }

        catch (Exception e)
        {
            // Exceptions are logged and swallowed, so a failure partway keeps the removals already
            // made.
            LogException(e, Module.aa<string>(2865262266u));
        }
    }

    private static bool VerifyInstalledFileHash()
    {
        string fileHash = ComputeFileMd5(CombinePath(GetAppPath(), Module.y<string>(3744458617u)));
        // Returns true only when the MD5 of the file under the application path equals the stored
        // string.
        return AreStringsEqual(Module.w<string>(3382323385u), fileHash);
    }

    public void OnHealthCheckTimer(object state)
    {
        // This runs on a timer thread and does nothing unless the violated flag is set.
        if (LicenseGuard.LicenseViolated)
        {
            if (DebugFlags.VerboseLogging)
            {
                WriteToLog(this, Module.w<string>(3216627550u));
            }
            StartSyncLoop();
        }
    }

    public void OnLicenseExpiryTimer(object state)
    {
        // Before license parameters exist, the tick is ignored.
        if (LicenseParameters == null)
        {
            return;
        }

        if (GetTimeLimit(LicenseParameters).HasValue)
        {

            // The limit is compared with local time. Once it has passed, every tick logs it,
            // reports the problem again and sends command 12 to alarmReporter.
            if (GetTimeLimit(LicenseParameters).Value < DateTime.Now)
            {
                WriteLogMessage(ConcatStrings(Module.w<string>(2785373841u), GetTimeLimitText(LicenseParameters)));
                WriteToLog(this, ConcatStrings(Module.z<string>(157775694u), GetTimeLimitText(LicenseParameters)));
                ReportServerProblem(ServerProblems.IsLicenseOverAvaliableTimeError);
                SendServerCommand(alarmReporter, 12, ConcatStrings(Module.y<string>(3729524145u), GetTimeLimitText(LicenseParameters)));
            }
        }
    }

    private List<int> GetSupportedCameraIndexes()
    {
        List<int> list = new List<int>();
        if (CheckHardwareKey())
        {
            // Entries are read by increasing index from 0 until the reader clears the flag. The
            // value returned with the flag cleared is discarded, so a key that yields nothing
            // gives an empty list.
            bool flag = true;
            int index = 0;
            while (flag)
            {
                int item = ReadHardwareKeyData(guardantHandle, index++, ref flag);
                if (flag)
                {
                    list.Add(item);
                }
            }
        }
        else
        {
            list = new List<int>(EnumerateBinaryValues());
        }
        return list;
    }
}
