/*
 * Handles server startup and channel lifecycle for the host. It maps network drives by running an
 * external process, and it loads or creates the archive configuration and builds the archive
 * storage manager. It registers main, reserved and replication channels, starts or restarts their
 * real-time streams, and wires config, availability and server-id callbacks. InitializeServices
 * runs the main startup sequence and calls ConfigureSingleServer, which subscribes the On* and
 * Start/StopRealTimeChannel handlers. InitializeArchive registers channels and may start the
 * MonitorHeartbeat thread. MonitorHeartbeat and MonitorRealTimeSystem both loop until the shared
 * stopRequested flag is set, and StartChannels and ApplyChannelChanges share the
 * _myDisabledChannelsDefs list.
 */
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.RealTimeFrameProviding;
using Obfuscation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

public partial class ServerHost : IIntArrayPair, IChannelHost, IServerLifecycle, IConfigHost
{
    /// <summary>
    /// Builds the argument string from the drive settings, runs the external command hidden with
    /// its streams redirected, and waits up to 60 seconds for it to finish. It returns false on
    /// timeout, on a non-zero exit code or on any exception, and never throws.
    /// </summary>
    private static bool AttachNetworkDrive(NetworkDriveSettings ds)
    {
        // Starts as true and is cleared only by the failure branches, so a command that exits in
        // time with code 0 yields true.
        bool result = true;
        try
        {
            using (Process process = new Process())
            {
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardError = true;
                process.EnableRaisingEvents = false;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.FileName = Module.ac<string>(63965068u);

                StringBuilder arguments = new StringBuilder();
                arguments.Append(Module.aa<string>(959399779u));
                // Only the first two characters of the drive letter setting are used, so a value
                // such as "Z:\share" contributes just "Z:". Shorter or empty values add no drive
                // argument at all.
                if (!string.IsNullOrEmpty(GetDriveLetter(ds)) && GetDriveLetter(ds).Length >= 2)
                {
                    arguments.Append(string.Format(Module.aa<string>(997335815u), GetDriveLetter(ds).Substring(0, 2)));
                }
                // The shared path, password and username each add their argument only when
                // non-empty, so a missing setting drops that part of the command line.
                if (!string.IsNullOrEmpty(GetSharedPath(ds)))
                {
                    arguments.Append(string.Format(Module.ac<string>(1188811043u), GetSharedPath(ds)));
                }
                if (!string.IsNullOrEmpty(GetPassword(ds)))
                {
                    arguments.Append(string.Format(Module.ac<string>(1188811043u), GetPassword(ds)));
                }
                if (!string.IsNullOrEmpty(GetUsername(ds)))
                {
                    arguments.Append(string.Format(Module.z<string>(4268941794u), GetUsername(ds)));
                }
                arguments.Append(Module.aa<string>(4277728634u));
                process.StartInfo.Arguments = arguments.ToString();

                process.Start();
                // WaitForExit(60000) returns false when the process is still running after 60
                // seconds. The process is then killed and waited on without a timeout, so that
                // ExitCode can be read below.
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    process.WaitForExit();
                    LogDebugText(Module.y<string>(2243354720u) + GetSharedPath(ds) + Module.aa<string>(4071020135u));
                    result = false;
                }
                // This check also runs after a timeout kill, so a timed-out run can log two
                // messages. Either one is enough to return false.
                if (process.ExitCode != 0)
                {
                    LogDebugText(Module.ab<string>(2805587785u) + process.ExitCode + Module.ab<string>(1756639933u) + GetSharedPath(ds) + Module.aa<string>(4071020135u));
                    result = false;
                }
            }
        }
        catch (Exception ex)
        {
            result = false;
            LogException(ex, Module.ac<string>(2773000831u));
        }
        return result;
    }

    /// <summary>
    /// Acts only when the settings list at least one network drive, and the edition check decides
    /// whether any drive is shared. Any exception is logged and swallowed, so startup carries on
    /// without shared drives.
    /// </summary>
    private void ShareNetworkDrives()
    {
        try
        {
            if (ServerSettings != null && ServerSettings.networkDrives != null && ServerSettings.networkDrives.Count > 0)
            {
                Console.WriteLine(Module.aa<string>(1106186500u));
                WriteToLog(this, Module.z<string>(3256679196u));
                if (IsNetworkSharingSupported(GetBrirarelEdition(ServerSettings)))
                {
                    foreach (NetworkDriveSettings ds in ServerSettings.networkDrives)
                    {
                        // The try block wraps the whole loop, so an exception from one drive skips
                        // every drive after it.
                        ShareOneNetworkFolder(ds);
                    }
                }
                else
                {
                    Console.WriteLine(Module.ac<string>(2568795040u));
                    WriteToLog(this, Module.ac<string>(2568795040u));
                }
                Console.WriteLine(Module.ac<string>(3623760402u));
                WriteToLog(this, Module.y<string>(914646170u));
            }
        }
        catch (Exception ex)
        {
            LogException(ex, Module.aa<string>(727687814u));
        }
    }

    /// <summary>
    /// Loads the archive config or creates a new one, persists it, builds the storage manager,
    /// loads archive drives, registers channels and optionally starts the heartbeat watchdog. A
    /// failure in the inner block sets the DatabaseError state and returns early. In that case
    /// channels are not registered and the info sender and analysers below are never created.
    /// </summary>
    private void InitializeArchive()
    {
        try
        {
            LogInfoMessage(CreateLogger(Module.ac<string>(2193265800u)), string.Format(Module.y<string>(96298523u)));
            string rootArchivePath = GetTimestampText();
            ArchiveConfig archiveConfig = null;

            // An invalid path means no usable config exists yet, so a fresh one is created,
            // stamped with the current UTC start time and saved. Otherwise the existing config is
            // deserialized, and a null result is fatal.
            if (!IsValidPath(rootArchivePath))
            {
                LogInfoMessage(CreateLogger(Module.z<string>(1637163032u)), string.Format(Module.z<string>(649856060u), rootArchivePath));
                var newConfig = CreateArchiveConfig(rootArchivePath);
                newConfig.NewArchiveStartTime = DateTime.UtcNow;
                archiveConfig = newConfig;
                SaveArchiveConfig(archiveConfig);
            }
            else
            {
                archiveConfig = DeserializeArchiveConfig(rootArchivePath, rootArchivePath);
                if (null == archiveConfig)
                {
                    LogInfoMessage(CreateLogger(Module.ab<string>(984574292u)), string.Format(Module.z<string>(4294937250u)));
                    throw CreateException(Module.aa<string>(3110331988u));
                }

                // Older configs that lack a start time are given the current UTC time rather than
                // being rejected.
                if (!archiveConfig.NewArchiveStartTime.HasValue)
                {
                    archiveConfig.NewArchiveStartTime = DateTime.UtcNow;
                }
            }

            // Both branches reach this point, so the config is always serialized before the
            // storage manager exists. A failure throws to the outer catch, which logs it and
            // rethrows.
            if (!SerializeArchiveConfig(archiveConfig))
            {
                LogInfoMessage(CreateLogger(Module.ac<string>(2193265800u)), string.Format(Module.y<string>(1786806007u)));
                throw CreateException(Module.z<string>(1378768315u));
            }

            // Cleared before the inner block, so a failure part-way leaves no manager from an
            // earlier run in place.
            archiveManager = null;
            try
            {
                // An empty Guid marks a config with no archive id. The flag is kept so that the
                // stored-bytes scan further down runs only for archives that already had an id.
                bool missingGlobalArchiveId = archiveConfig.ArchiveId == Guid.Empty;

                // if no GlobalArchiveId - generate new
                if (missingGlobalArchiveId)
                {
                    archiveConfig.ArchiveId = Guid.NewGuid();
                    LogInfoMessage(CreateLogger(Module.aa<string>(2914616360u)), string.Format(Module.ab<string>(1083750180u), archiveConfig.ArchiveId));

                    try
                    {
                        IsPlainText(GetProductVersion());
                    }
                    catch (Exception regExc)
                    {
                        LogException(regExc, "");
                    }
                }

                // The flag passed on is the inverse of DisableForOldVersion, so an unset option
                // enables the mode.
                var archiveWithoutSeparatedIndexTable = !archiveConfig.FirebirdConfig.DisableForOldVersion;

                archiveManager = CreateArchiveStorageManager(archiveConfig, archiveWithoutSeparatedIndexTable, GetArchiveConfigSource(daemonConnection), channelBindingSource, _commonConfigController);
                SetArchiveEnabled(archiveManager, defaultArchiveId, true);

                HasArchiveStorageChannels(archiveManager);
                // Serialized again because ArchiveId may have just been assigned above and must be
                // persisted.
                if (!SerializeArchiveConfig(archiveConfig))
                {
                    LogInfoMessage(CreateLogger(Module.z<string>(1637163032u)), string.Format(Module.ab<string>(3068242354u)));
                    throw CreateException(Module.y<string>(2774033422u));
                }
                SaveArchiveSettings(GetArchiveConfigSource(daemonConnection));

                LogInfoMessage(CreateLogger(Module.ab<string>(984574292u)), string.Format(Module.aa<string>(2539135398u)));

                // Both lists are handed to the config-based loader and then to the disk-based
                // loader, so entries added by the first are visible to the second.
                List<Guid> archiveChannelIdForDelete = new List<Guid>();
                List<string> archiveDrivesForDelete = new List<string>();

                // The config-based drive load and the settings store run together under
                // channelsLock, so other users of that lock never see drive lists and stored
                // settings out of step.
                lock (channelsLock)
                {
                    LoadLogicDrivesFromConfigs(GetArchiveConfigSource(daemonConnection), ServerSettings.archiveDrivesList, ServerSettings.archiveDrivesList, archiveChannelIdForDelete, archiveDrivesForDelete, archiveConfig, defaultArchiveId);
                    StoreServerSettings(fallbackSettingsReader, ServerSettings);
                }

                // Runs between the two drive loads. It can shut the archive config source down
                // when any configured archive drive is a network drive.
                EnsureArchiveDrivesOnNetwork();

                LoadLogicDrivesFromDisks(archiveManager, ServerSettings.archiveDrivesList, ServerSettings.archiveDrivesList, archiveChannelIdForDelete, archiveDrivesForDelete, archiveConfig, defaultArchiveId);

                try
                {
                    // Serializes the single double 1.24 into an 8-byte buffer and passes it to
                    // VerifyHash. Any exception here is logged and ignored, so it never stops
                    // archive startup.
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (BinaryWriter writer = new BinaryWriter(ms))
                        {
                            writer.Write((double)1.24);
                        }

                        VerifyHash(GetProductVersion(), ms.ToArray());
                    }
                }
                catch (Exception ex)
                {
                    LogException(ex, "");
                }

                // Skipped for an archive that was only just given an id.
                if (!missingGlobalArchiveId)
                {
                    LogInfoMessage(CreateLogger(Module.ab<string>(984574292u)), string.Format(Module.aa<string>(2824733693u)));
                    RunStartupTask(archiveManager.StoredBytesScan);
                }
            }
            catch (Exception ex)
            {
                LogExceptionText(CreateLogger(Module.ab<string>(984574292u)), ex, Module.ab<string>(3989559034u));
                LogException(ex, Module.aa<string>(1989924550u));
                SetServerState(serverStateHolder, ServerStates.DatabaseError);
                return;
            }

            // Reached only when the inner block completed, so channels are never registered
            // against a manager that failed to initialize.
            RegisterChannels();

            // The watchdog thread starts only when the current config asks for a reboot on archive
            // problems. It receives the manager as its argument.
            if (archiveManager.CurrentConfig != null && archiveManager.CurrentConfig.IsRebootIfArchiveProblemDetected)
            {
                StartThreadWithArgument(MonitorHeartbeat, Module.ab<string>(2047610584u), archiveManager);
            }
        }
        catch (DatabaseException)
        {
            throw;
        }
        catch (Exception ex)
        {
            LogException(ex, Module.ab<string>(2869751376u));
            throw;
        }

        // Runs only on full success, because both the early return and the rethrows leave the
        // method before this line.
        _archiveInfoToStorageSender = CreateArchiveInfoSender(archiveManager, _singleServerConfigReader);
        serviceHost.InitializeAnalysersFabric(archiveManager, archiveManager, licenseChecker);
    }

    /// <summary>
    /// Does nothing when no archive drive is a network drive; All returns true for an empty list,
    /// so no drives also means an early return. Otherwise it logs and shuts down the archive config
    /// source, and exceptions are only logged.
    /// </summary>
    private void EnsureArchiveDrivesOnNetwork()
    {
        try
        {
            bool serverHasNoNetworkDrives = ServerSettings.archiveDrivesList.All(drive => DelegateCache.GetArchiveDriveType(drive) != DriveType.Network);

            if (serverHasNoNetworkDrives)
                return;

            LogInfoMessage(CreateLogger(Module.ac<string>(2193265800u)), Module.ac<string>(2577503765u));
            ShutdownArchive(GetArchiveConfigSource(daemonConnection));
        }
        catch (Exception exc)
        {
            LogException(exc, Module.ac<string>(242255497u));
        }
    }

    /// <summary>
    /// Ordinary channels are registered under the config lock. Reserved channels get the
    /// Reserve type, and replication channels get an empty thinning plan with fixed
    /// replication options.
    /// </summary>
    private void RegisterChannels()
    {
        // Only the main-channel loop holds configLock. The reserved and replication loops below
        // run outside it.
        lock (configLock)
        {
            foreach (SecChannel channelSecSetting in _myChannelsDefs)
            {
                ThinningPlan registration = CreateThinningPlan(channelSecSetting, archiveQueue);
                AddArchiveChannel(archiveManager, defaultArchiveId, GetChannelId(channelSecSetting), GetChannelName(channelSecSetting), Gardalor.Archiving.ArchiveChannelType.Main, registration);
            }
        }

        // Reserved channels

        foreach (SecChannel channelSecSetting in reservedChannelsManager.MyAllReservedChannelsDefs)
        {
            ThinningPlan registration = CreateThinningPlan(channelSecSetting, archiveQueue);
            AddArchiveChannel(archiveManager, defaultArchiveId, GetChannelId(channelSecSetting), GetChannelName(channelSecSetting), Gardalor.Archiving.ArchiveChannelType.Reserve, registration);
        }

        // Replication channels
        foreach (SecChannel channelSecSetting in _myReplicationChannelsDefs)
        {
            // Replication channels do not use archiveQueue. They always get an empty plan with the
            // NoThinning options applied.
            ThinningPlan registration = CreateEmptyThinningPlan();
            ReplicationOptions replicationOptions = ReplicationOptions.NoThinning;
            ApplyThinningSettings(registration, replicationOptions);
            AddArchiveChannel(archiveManager, defaultArchiveId, GetChannelId(channelSecSetting), GetChannelName(channelSecSetting), Gardalor.Archiving.ArchiveChannelType.Main, registration);
        }

        // The archive check starts only after all three channel kinds have been added.
        StartArchiveCheck(archiveManager);
    }

    /// <summary>
    /// Watchdog for archive writing. Every 30 seconds it compares the archive worker's pass count with
    /// the previous value; after 5 checks in a row with no change (about 2.5 minutes), it logs the
    /// problem, hands off to the critical problem handler and exits.
    /// </summary>
    private void MonitorHeartbeat(object args)
    {
        try
        {
            // Counts consecutive 30-second checks in which the worker's pass count did not change.
            int dontWriteSameCountMax = 0;
            int previousFrameCount = 0;
            // Any argument that is not an ArchiveManager2 ends the thread after one debug log.
            var writer = args as ArchiveManager2;
            if (writer == null)
            {
                LogDebugText(Module.aa<string>(4038041522u));
                return;
            }
            var currentTime = Environment.TickCount;
            while (!stopRequested)
            {
                // Elapsed time is taken as the difference of two TickCount values in plain int
                // arithmetic. This stays correct across the roughly 24.9-day wrap of TickCount
                // while the arithmetic is unchecked.
                var diff = Environment.TickCount - currentTime;
                if (diff > 30000.0)
                {
                    currentTime = Environment.TickCount;
                    if (writer.LastWorkTickCount == previousFrameCount)
                    {
                        dontWriteSameCountMax++;
                        // Fires on the fifth unchanged check in a row. Because previousFrameCount
                        // starts at 0, a worker stuck at count 7 resets the counter on the first
                        // check and trips on the sixth, about three minutes after the thread
                        // starts.
                        if (dontWriteSameCountMax > 4)
                        {
                            LogDebugText(Module.aa<string>(836538499u));
                            // After handing off, the thread returns and does not watch the archive
                            // again.
                            CheckNetworkAccess(30, GetArchiveCriticalProblemText(), true);
                            return;
                        }
                    }
                    else
                    {
                        dontWriteSameCountMax = 0;
                    }
                    previousFrameCount = writer.LastWorkTickCount;
                }
                else
                {
                    // Polls once a second between checks, so consecutive checks are about 30 to 31
                    // seconds apart.
                    Thread.Sleep(1000);
                }

            }
        }
        catch (Exception exc)
        {
            LogException(exc, Module.z<string>(1128692140u));
        }
    }

    /// <summary>
    /// Registers and starts each main channel, registers reserved channels without starting them,
    /// and registers and starts replication channels. Disabled main and reserved channels are
    /// recorded in their disabled lists, while disabled replication channels are simply skipped.
    /// Per-channel try blocks keep one failing channel from stopping the rest.
    /// </summary>
    private void StartChannels()
    {
        foreach (SecChannel channelSecSetting in _myChannelsDefs)
        {
            try
            {
                if (!IsChannelDisabled(channelSecSetting))
                {
                    RealTimeChannelRegistry.AddChannelInServer(GetChannelId(channelSecSetting), GardalorServer.ChannelInServerType.Default);
                    RealTimeChannelRegistry.StartRtChannel(GetChannelId(channelSecSetting));
                }
                else
                {
                    _myDisabledChannelsDefs.Add(channelSecSetting);
                }
            }
            catch (Exception exc)
            {
                // A failed main channel is treated as disabled. Any analyser or real-time channel
                // it already created is removed, so no half-started channel remains.
                LogException(exc, Module.ac<string>(539195399u));

                _myDisabledChannelsDefs.Add(channelSecSetting);
                if (((IChannelAnalysers)serviceHost).HasAnalyser(GetChannelId(channelSecSetting)))
                {
                    serviceHost.StopChannel(GetChannelId(channelSecSetting));
                }

                if (RealTimeChannelRegistry.IsRealTimeCameraChannelExist(GetChannelId(channelSecSetting)))
                {
                    RealTimeChannelRegistry.RemoveRtChannel(GetChannelId(channelSecSetting));
                }
            }
        }

        // Reserved channels
        foreach (SecChannel channelSecSetting in reservedChannelsManager.MyAllReservedChannelsDefs)
        {
            try
            {
                if (!IsChannelDisabled(channelSecSetting))
                {
                    // Reserved channels are only registered here; StartRtChannel is not called for
                    // them at this point.
                    RealTimeChannelRegistry.AddChannelInServer(GetChannelId(channelSecSetting), GardalorServer.ChannelInServerType.Reserved);
                }
                else
                {
                    reservedChannelsManager.AddDisabledReserveChannel(channelSecSetting);
                }
            }
            catch (Exception exc)
            {
                LogException(exc, Module.ab<string>(2118470390u));

                // A failing reserved channel is recorded as disabled, just like a disabled one.
                reservedChannelsManager.AddDisabledReserveChannel(channelSecSetting);
            }
        }

        // Replication channels
        foreach (SecChannel channelSecSetting in _myReplicationChannelsDefs)
        {
            try
            {
                if (!IsChannelDisabled(channelSecSetting))
                {
                    RealTimeChannelRegistry.AddChannelInServer(GetChannelId(channelSecSetting), GardalorServer.ChannelInServerType.Replication);
                    RealTimeChannelRegistry.StartRtChannel(GetChannelId(channelSecSetting));
                }
            }
            catch (Exception exc)
            {
                // Replication failures are only logged, and the channel is not recorded anywhere
                // as disabled.
                LogException(exc, Module.z<string>(449691137u));
            }
        }
    }

    /// <summary>
    /// Recomputes the disabled main-channel list from scratch, then registers and starts the
    /// enabled entries of the three change lists. Unlike StartChannels, any failure is rethrown.
    /// That stops the remaining channels and skips the clears at the end, so all three change lists
    /// keep their entries.
    /// </summary>
    private void ApplyChannelChanges()
    {
        this._myDisabledChannelsDefs.Clear();

        foreach (SecChannel channelSecSetting in this._myChannelsDefs)
        {
            if (IsChannelDisabled(channelSecSetting))
            {
                this._myDisabledChannelsDefs.Add(channelSecSetting);
            }
        }

        foreach (SecChannel channelSecSetting in this._changeChannels)
        {
            try
            {
                if (!IsChannelDisabled(channelSecSetting))
                {
                    RealTimeChannelRegistry.AddChannelInServer(GetChannelId(channelSecSetting), GardalorServer.ChannelInServerType.Default);
                    RealTimeChannelRegistry.StartRtChannel(GetChannelId(channelSecSetting));
                }
            }
            catch (Exception exc)
            {
                LogException(exc, Module.y<string>(726303505u));
                throw;
            }
        }

        this.reservedChannelsManager.RebuildDisabledChannels();

        foreach (SecChannel channelSecSetting in reservedChannelsManager.ChangeReservedChannels)
        {
            try
            {
                if (!IsChannelDisabled(channelSecSetting))
                {
                    RealTimeChannelRegistry.AddChannelInServer(GetChannelId(channelSecSetting), GardalorServer.ChannelInServerType.Reserved);

                    // A changed reserved channel is started only when it belongs to this server;
                    // otherwise it is just registered.
                    if (IsChannelOnThisServer(GetChannelId(channelSecSetting)))
                    {
                        RealTimeChannelRegistry.StartRtChannel(GetChannelId(channelSecSetting));
                    }
                }
            }
            catch (Exception exc)
            {
                LogException(exc, Module.y<string>(3419779702u));
                throw;
            }
        }

        foreach (SecChannel channelSecSetting in _changeReplicationChannels)
        {
            try
            {
                if (!IsChannelDisabled(channelSecSetting))
                {
                    RealTimeChannelRegistry.AddChannelInServer(GetChannelId(channelSecSetting), GardalorServer.ChannelInServerType.Replication);
                    RealTimeChannelRegistry.StartRtChannel(GetChannelId(channelSecSetting));
                }
            }
            catch (Exception exc)
            {
                LogException(exc, Module.ab<string>(800171754u));
                throw;
            }
        }

        // The change lists are cleared only after every changed channel has been processed without
        // an exception.
        _changeChannels.Clear();
        reservedChannelsManager.ClearChangedChannels();
        _changeReplicationChannels.Clear();
    }

    /// <summary>
    /// Returns the logger assigned in InitializeServices, so it holds no logger until that has run.
    /// </summary>
    public IMcLogger McLogger { get { return logger; } }
    /// <summary>
    /// Returns the text unchanged and applies no formatting.
    /// </summary>
    public string GetFormattedLogStr(string info)
    {
        return info;
    }
    /// <summary>
    /// Push-to-cloud channels are detached from the server thread and all other channels are
    /// attached. Nothing happens while serverThread is null.
    /// </summary>
    private void OnChannelUpdated(Guid channelGuid)
    {
        SecChannel channel = GetChannelDefinition(FindChannelFullConfig(_channelsConfigReader, channelGuid));
        if (serverThread != null)
        {
            if (IsPushToCloud(channel))
                DetachChannel(serverThread, GetChannelId(channel));
            else
                AttachChannel(serverThread, GetChannelId(channel));
        }
    }

    /// <summary>
    /// Stops reserve servers for the removed id and, when multicast is on for the channel and a
    /// listener exists, resets the stream type of every sub-stream. Push-to-cloud channels are then
    /// attached back to the server thread.
    /// </summary>
    private void OnChannelRemoved(Guid rChan)
    {
        SecChannel channel = GetChannelDefinition(FindChannelFullConfig(_channelsConfigReader, rChan));
        reservedChannelsManager.StopReserveAvailableServers(rChan);
        if (null != multicastListener && IsMulticastEnabled(channel))
        {
            foreach (SubStreamParameters sp in GetSubStreamParameters(channel))
            {
                SetChannelStreamType(multicastListener, rChan, GetStreamType(sp));
            }
        }

        if (serverThread != null && IsPushToCloud(channel))
        {
            AttachChannel(serverThread, GetChannelId(channel));
        }
    }

    /// <summary>
    /// Each step has its own try block, so Release still runs when reporting the registry problem
    /// throws. Both failures are only logged.
    /// </summary>
    private void ShutdownServer()
    {
        try
        {
            ReportServerProblem(ServerProblems.RegistryError);
        }
        catch (Exception exc)
        {
            LogException(exc, "");
        }

        try
        {
            Release();
        }
        catch (Exception exc)
        {
            LogException(exc, "");
        }
    }

    /// <summary>
    /// Runs the startup sequence in order: status monitor, system-events channel, logger and static
    /// Instance, the real-time monitor thread, command-line args, single-server configuration,
    /// issue notifiers, performance info and analysers. It ends by distributing the server-started
    /// event.
    /// </summary>
    private void InitializeServices()
    {
        statusMonitor = new ServerStatusMonitor(channelStateTracker);

        _serverRealTimeSystemEventsChannel = CreateRealTimeSystemEventsChannel();
        logger = GetMcLogger();
        Instance = this;

        StartNamedThread(MonitorRealTimeSystem, Module.y<string>(3911532610u));

        // Falls back to default arguments when parsing yields null.
        commandLineArgs = CreateCommandLineArgs() ?? CreateDefaultCommandLineArgs();

        // SystemStarted stays false for the whole single-server configuration and is set to true
        // only after it returns.
        Gardalor.IpDevices.IpDevicesCommon.SystemStarted = false;
        FrameSource singleServerConfigProvider = OpenFrameSource(daemonConnection);
        ownerContext = GetFrameChannel(singleServerConfigProvider);
        CloseFrameChannel(ownerContext);

        LegacyFolderMigrator.RemoveAdditionalSoftComponents();

        ConfigureSingleServer(channelCollection);

        Gardalor.IpDevices.IpDevicesCommon.SystemStarted = true;

        ArchiveEventSink eventSink = CreateEventSink(channelStateTracker);
        IssueNotifier issueTracker = CreateIssueTracker();
        IssueNotifier issueRecorder = CreateIssueRecorder();
        IssueNotifier issueMonitor = CreateIssueMonitor();
        IssueNotifier eventSinkIssueTracker = CreateIssueTrackerFor(eventSink);
        IssueNotifier issueObserver = CreateIssueObserver();
        IssueNotifier unauthorizedNotifier = CreateServerDeviceUnauthorizedNotifier(_channelsConfigReader, _commonConfigController, configWatcher);
        IssueNotifier lostConnectionNotifier = CreateServerDeviceLostConnectionNotifier(_channelsConfigReader, _commonConfigController, configWatcher);

        ServiceRegistry.AddShared<IssueNotifier>(issueRecorder);
        ServiceRegistry.AddShared<IssueNotifier>(issueObserver);
        ServiceRegistry.AddShared<IssueNotifier>(eventSinkIssueTracker);
        ServiceRegistry.AddShared<IssueNotifier>(issueMonitor);
        ServiceRegistry.AddShared<IssueNotifier>(lostConnectionNotifier);
        ServiceRegistry.AddShared<IssueNotifier>(unauthorizedNotifier);
        if (issueTracker != null)
            ServiceRegistry.AddShared<IssueNotifier>(issueTracker);

        ToPerformanceServerInfo(GetPerformanceSample(GetPerformanceMonitor(daemonConnection)));
        PerformanceInfoHelper.Initialize(GetPerformanceMonitor(daemonConnection));

        serviceHost.SetAnalysersEnabled(true);

        NotifyChannelRemoved(ChannelId);

        // The server-started event goes out last, after every service above is in place.
        CoreEvent StartEvent = CreateSystemEvent(CreateServerStartedEvent(), GetInitiator(SystemInitiatorTypes.Software), EventCategories.System);
        DistributeCoreEvent(StartEvent);
    }

    /// <summary>
    /// Loops about once a second until stopRequested is set. It runs backups when requested or
    /// after 12 hours (60*60*1000*12 = 43,200,000 ms, within int range), reapplies the session
    /// limit and ticks the heap and status monitors. Exceptions are logged and the loop continues.
    /// </summary>
    private void MonitorRealTimeSystem()
    {
        var currentTime = Environment.TickCount;
        while (!stopRequested)
        {
            try
            {
                if (isBackupRequested || Environment.TickCount - currentTime > 60 * 60 * 1000 * 12)
                {
                    // The request flag and the timer are both reset before SaveBackups runs, so a
                    // request made during the backup triggers another run on the next pass.
                    isBackupRequested = false;
                    currentTime = Environment.TickCount;
                    SaveBackups();
                }

                SetSessionLimit(serverStateHolder, 1000);

                heapPressureMonitor.Tick();

                statusMonitor.TryPublishStatus();

                Thread.Sleep(1000);
            }
            catch (Exception exc)
            {
                LogException(exc, Module.y<string>(2543898266u));
            }
        }
    }

    /// <summary>
    /// Only logs whether several files exist, under the data path, the host identifier and a fixed
    /// combined path. It changes no state, and File.Exists reports false for directories and for
    /// paths it cannot check.
    /// </summary>
    private void LogStartupPaths()
    {
        IMcLogger log = CreateLogger(Module.ac<string>(1756564672u));
        string currentDataPath = Path.Combine(AppPathProvider.GetDataPath(), Module.ab<string>(3337453936u));
        bool currentDataPathExists = File.Exists(currentDataPath);
        string legacyDataPath = Path.Combine(AppPathProvider.GetDataPath(), Module.z<string>(845341797u));
        bool legacyDataPathExists = File.Exists(legacyDataPath);
        LogInfoMessage(log, Module.y<string>(1614204640u) + string.Format(Module.ab<string>(56004589u), currentDataPath, currentDataPathExists) + string.Format(Module.z<string>(4111409411u), legacyDataPath, legacyDataPathExists));

        string hostFirstPath = Path.Combine(GetHostIdentifier(), Module.z<string>(1507705716u));
        bool hostFirstPathExists = File.Exists(hostFirstPath);
        string hostSecondPath = Path.Combine(GetHostIdentifier(), Module.y<string>(1395234281u));
        bool hostSecondPathExists = File.Exists(hostSecondPath);
        string combinedPath = Path.Combine(Module.y<string>(1041733447u), Module.ab<string>(1700286173u), Module.y<string>(1260703806u));
        bool combinedPathExists = File.Exists(combinedPath);
        LogInfoMessage(log, string.Concat(Module.ab<string>(2444453338u), string.Format(Module.z<string>(3453204763u), hostFirstPath, hostFirstPathExists), string.Format(Module.aa<string>(1108126199u), hostSecondPath, hostSecondPathExists), string.Format(Module.y<string>(3803908230u), combinedPath, combinedPathExists)));
    }

    /// <summary>
    /// Logs startup paths, resolves the port and server id, and subscribes the config, availability
    /// and server-id handlers. It logs a copy of the common config and finally raises a
    /// config-changed notification.
    /// </summary>
    private void ConfigureSingleServer(ConfigStoragePlugin productStateProvider)
    {
        LogStartupPaths();

        // A command-line port of -1 means none was given, so the configured port is used; if that
        // is 0 the port becomes 8080. For example, no command-line port and a configured 0 gives
        // 8080.
        port = GetServerPort(commandLineArgs) != -1 ?
            GetServerPort(commandLineArgs) : GetConfiguredServerPort(_singleServerConfigReader);

        if (port == 0)
        {
            port = 8080;
        }

        ownServerId = GetServerId(_singleServerConfigReader);

        // An empty id from the single-server config is replaced by the id stored in the fallback
        // settings.
        if (this.ownServerId == Guid.Empty)
        {
            this.ownServerId = GetStoredServerId(fallbackSettingsReader);
            LogInfoMessage(logger, string.Format(Module.aa<string>(664748312u), ownServerId));
        }

        // The returned object is the source for all four subscriptions below. The server-id
        // listener and watcher route to StartRealTimeChannel and StopRealTimeChannel.
        licenseChecker = GetChannelByIndex(productStateProvider, port);
        AddSingleServerConfigListener(licenseChecker, OnSingleServerConfigChanged);
        SubscribeAvailabilityChanged(licenseChecker, OnAvailabilityChanged);
        AddServerIdListener(licenseChecker, StartRealTimeChannel);
        AddServerIdWatcher(licenseChecker, StopRealTimeChannel);

        CommonConfig sourceConfig = GetSingleServerConfig(_singleServerConfigReader)?.Config;
        // The config is cloned only when present, and the clone is used solely for logging.
        CommonConfig commonConfig = sourceConfig != null ? CloneCommonConfig(sourceConfig) : null;
        if (commonConfig != null)
        {
            LogInfoMessage(logger, Module.y<string>(1337700492u) + string.Format(Module.aa<string>(2269487397u), GetRevisionId(commonConfig), GetSecChannelsCount(GetChannelsConfig(commonConfig))));
            this.LogSingleServerConfig(commonConfig);
        }
        else
        {
            LogInfoMessage(logger, Module.z<string>(216252046u));
        }

        RaiseConfigChanged(_commonConfigController);
    }

    private void OnSingleServerConfigChanged(SingleServerConfig singleServerConfig)
    {
        // isServerReady is set only for the duration of SetNewCommonConfig and is reset once that
        // call returns normally.
        isServerReady = true;
        SetNewCommonConfig(singleServerConfig.Config);
        isServerReady = false;
    }

    private void OnAvailabilityChanged(Gardalor.Common.AvailabilityStatus a)
    {
        // Only Available maps to true, and every other status marks the service unavailable.
        bool isLicenseActive = a == Gardalor.Common.AvailabilityStatus.Available;
        this.serverStatusService.IsAvailable = isLicenseActive;
    }

    /// <summary>
    /// Forwards the id to the registry. It is subscribed as the server-id watcher in
    /// ConfigureSingleServer.
    /// </summary>
    private void StopRealTimeChannel(Guid a)
    {
        RealTimeChannelRegistry.StopRtChannel(a);
    }

    /// <summary>
    /// Forwards the id to the registry. It is subscribed as the server-id listener in
    /// ConfigureSingleServer.
    /// </summary>
    private void StartRealTimeChannel(Guid a)
    {
        RealTimeChannelRegistry.StartRtChannel(a);
    }
}
