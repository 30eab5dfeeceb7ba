/*
 * Manages the server host's settings changes, channel lookups, health reporting and a set of
 * delayed background checks. Settings changes are fenced by a guard built on the isServerStopping
 * flag: TryBeginSettingsChange claims it for one thread and EndSettingsChange frees it only for
 * that same thread. ServerSubSystemStates turns static overload counters into flags and resets
 * them, so each read covers the interval since the previous read. The ActiveAnalysers and
 * AllServers getters schedule one-shot timers whose handlers start RunDelayedStepOne or
 * RunDelayedStepThree, and their setters may start other steps. Each step goes through
 * RunDelayedCheck, which waits, runs the step, waits again and then ends the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using Gardalor;
using CommonTools.DataQueue;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

public partial class ServerHost : IIntArrayPair, IChannelHost, IServerLifecycle, IConfigHost
{
    public void SetNewServerSettings(ServerSettings settings)
    {
        // If the guard cannot be claimed, the method returns without storing the new settings.
        if (!TryBeginSettingsChange())
        {
            LogInfoMessage(staticLogger, Module.ab<string>(191167188u));
            return;
        }
        try
        {
            // Saving happens under channelsLock so that channel code never sees the settings
            // half-applied.
            lock (channelsLock)
            {
                _serverSettings = settings;
                try
                {
                    // The run-as-non-system flag is made to match the identity this process really
                    // has; a failure here is only logged, so the save still goes ahead.
                    bool runAsNonSystem = !WindowsIdentity.GetCurrent().IsSystem;
                    if (_serverSettings != null && IsRunAsNonSystem(_serverSettings) != runAsNonSystem)
                    {
                        SetRunAsNonSystem(_serverSettings, runAsNonSystem);
                    }
                }
                catch (Exception ex)
                {
                    LogException(ex, "");
                }
                LogInfoMessage(staticLogger, Module.aa<string>(2535256000u));
                // Each save gets a fresh version Guid, so two saves of identical settings still
                // carry different version ids.
                SetVersionId(_serverSettings, Guid.NewGuid());
                StoreServerSettings(fallbackSettingsReader, _serverSettings);
                // The config file is deleted once the settings have been stored through
                // fallbackSettingsReader.
                DeleteConfigFile();
                LogInfoMessage(staticLogger, Module.ac<string>(612348689u));
            }
            LogInfoMessage(staticLogger, Module.y<string>(4151977661u));
            // The channel status is set after channelsLock is released but while the settings
            // guard is still held.
            SetChannelStatus(serverProblemLog, 12, Module.z<string>(1150528325u));
        }
        finally
        {
            // The guard is released in finally, so an exception during saving does not leave it
            // held.
            EndSettingsChange();
        }
    }

    IArchiveContext IChannelHost.GetArchiveContext()
    {
        return archiveManager;
    }

    RealTimeCameraChannel IChannelHost.GetServerRealTimeCameraChannel(Guid channelId)
    {
        return RealTimeChannelRegistry.GetRealTimeCameraChannel(channelId);
    }

    // Held while the channel list is read or the configuration is updated.
    private readonly object channelListLock = new object();

    /// <summary>
    /// Only the first num minus the disabled-definition and reserved-disabled counts are searched;
    /// the last match wins and null comes back when nothing matches.
    /// </summary>
    RealTimeCameraChannel IChannelHost.GetServerRealTimeCameraChannel(Guid channelId, int num)
    {
        lock (channelListLock)
        {
            RealTimeCameraChannel[] channels = RealTimeChannelRegistry.GetAllRealTimeCameraChannels().ToArray();
            RealTimeCameraChannel currentChannel = null;
            // Example: num 10, two disabled definitions and one reserved disabled channel give
            // indices 0 to 6; the registry must hold at least that many channels for the indexing
            // to succeed.
            for (int i = 0; i < num - _myDisabledChannelsDefs.Count - reservedChannelsManager.DisabledChannelCount; i++)
            {

                if (GetChannelIdFromRealTime(channels[i]) == channelId)
                {
                    currentChannel = channels[i];
                }
            }
            return currentChannel;
        }
    }

    public int[] K2Arr1 { get { return noiseSamples; } }

    public int[] K2Arr2 { get { return noiseSamplesSecondary; } }

    public void GetFaceDetectionVariables(out string address, out string apiKey) 
    {
        address = "https://face-service.example:21627/face-service";
        apiKey = "";
    }

    public string ServerName => serverName;

    // The account the server's process runs under.
    private readonly string executableUserName = Environment.UserName;

    public string ExecutableUserName => executableUserName;

    public IncorrectConfigProblem IncorrectConfigProblem => incorrectConfigProblem;

    /// <summary>
    /// Reading this property has side effects: it resets the shared overload counters and advances
    /// retryCount, so how often it is read sets both the measuring window and the five-read
    /// threshold.
    /// </summary>
    public SubSystemStates ServerSubSystemStates
    {
        get
        {
            SubSystemStates states = CreateSubSystemStates();
            string logMessage = "";
            // Analyser overload is flagged when the counter is above 30% of active channels; with
            // 10 channels and 2 disabled the limit is 2.4, so a count of 3 sets the flag.
            if (DataQueueBase<FrameRef>.AnalyserOverloadCounter > 0.3 * (_myChannelsDefs.Count - _myDisabledChannelsDefs.Count))
            {
                SetAnalyseOverload(states, true);
            }
            lock (configLock)
            {
                logMessage += string.Format("AnalyserFrameQueueOverloaded: {0} from {1}", DataQueueBase<FrameRef>.AnalyserOverloadCounter, _myChannelsDefs.Count - _myDisabledChannelsDefs.Count);
            }
            // The counter is cleared whether or not the flag was set, so the next read measures a
            // fresh interval.
            DataQueueBase<FrameRef>.ClearAnalyserOverloadCounter();

            // The DB write flag is consumed here. Five reads in a row that find it set mark the
            // archive as overloaded, and one clean read sets the streak back to zero.
            if (ChannelAnalyser.HasDbWriteProblem)
            {
                ChannelAnalyser.HasDbWriteProblem = false;
                ++retryCount;
                if (retryCount >= 5)
                {
                    SetArchiveOverload(states, true);
                }
            }
            else
            {
                retryCount = 0;
            }

            logMessage += string.Format(" ServerDBConnectProblemsProcessingfrequence: {0}", retryCount);

            int overloadsBeforeAlert = DataQueueBase<object>.ClientServerOverloadCounter + DataQueueBase<FrameRef>.ClientServerOverloadCounter;
            int concurrentRequests = StreamedRequestProcessor<ServerRequest, object>.ActiveSRProcessors + StreamedRequestProcessor<ServerRequest, FrameRef>.ActiveSRProcessors;

            // Client-server overload uses the same 30% rule, here against the active streamed
            // request processors of both queue types; with no active processors, any overload
            // count above zero sets the flag.
            if (overloadsBeforeAlert > 0.3 * concurrentRequests)
            {
                SetClientServerOverload(states, true);
            }

            logMessage += string.Format(" OverLoadCounter: {0} from {1}", overloadsBeforeAlert, concurrentRequests);

            // The overload counters of both generic instantiations and their SRProcessorsCounter
            // fields are zeroed so the next read starts from zero.
            DataQueueBase<object>.ClientServerOverloadCounter = 0;
            DataQueueBase<FrameRef>.ClientServerOverloadCounter = 0;
            StreamedRequestProcessor<ServerRequest, object>.SRProcessorsCounter = 0;
            StreamedRequestProcessor<ServerRequest, FrameRef>.SRProcessorsCounter = 0;

            // The summary is logged only when the server is initialized or a secondary licence
            // file is present.
            if (IsServerInitialized() || hasSecondaryLicenseFile)
            {
                LogInfoMessage(staticErrorLogger, logMessage);
            }

            return states;
        }
    }

    public ServerProblems SubSystemProblem => problemReports;

    public DateTime StartedAtUtc => startedAtUtc;

    /// <summary>
    /// Builds a single log line from the config's revision and identity, this server's port, URL
    /// and flags, the bindings of every enabled channel and each user's configure right. Any
    /// exception is logged and swallowed, so logging can never stop configuration handling.
    /// </summary>
    private void LogSingleServerConfig(CommonConfig config)
    {
        try
        {
            SecServer me = GetServer(config, ownServerId);
            string serverConfigLine = string.Concat(
                Module.z<string>(4133245596u),
                string.Format(Module.ab<string>(4280529685u), GetRevisionId(config), GetCommonConfigId(config), GetCriticalRevisionId(config), GetCommonConfigName(config)),
                string.Format(Module.aa<string>(451142691u), ownServerId, GetSecServerPort(me), GetSecServerUrl(me), GetSecServerName(me)),
                string.Format(Module.aa<string>(3209267827u), IsSecServerReplication(me), UsesSecServerFastReservation(me)));

            serverConfigLine += "Bindings:";
            foreach (KeyValuePair<Guid, ChannelBindings> pair in config.ChannelsBindings)
            {
                SecChannel channel = GetChannelById(GetChannelsConfig(config), pair.Key);
                // Disabled channels are left out of the bindings part of the line.
                if (IsChannelDisabled(channel))
                {
                    continue;
                }

                // Primary, reserve and replication entries are each appended only when the bound
                // server id resolves to a server in the config, so a channel can contribute zero
                // to three entries.
                SecServer primary = GetServer(config, GetChannelBindingServerId(pair.Value));
                if (primary != null)
                {
                    serverConfigLine = string.Concat(serverConfigLine,
                        string.Format(Module.y<string>(1497427258u), pair.Key, GetChannelName(channel)),
                        string.Format(Module.ab<string>(1445580637u), GetChannelBindingServerId(pair.Value), GetSecServerName(primary)));
                }

                SecServer reserve = GetServer(config, GetChannelReservedServerId(pair.Value));
                if (reserve != null)
                {
                    serverConfigLine = string.Concat(serverConfigLine,
                        string.Format(Module.aa<string>(2904701514u), pair.Key, GetChannelName(channel)),
                        string.Format(Module.ac<string>(158230111u), GetChannelReservedServerId(pair.Value), GetSecServerName(reserve)));
                }

                SecServer replication = GetServer(config, GetChannelReplicationServerId(pair.Value));
                if (replication != null)
                {
                    serverConfigLine = string.Concat(serverConfigLine,
                        string.Format(Module.aa<string>(2904701514u), pair.Key, GetChannelName(channel)),
                        string.Format(Module.ab<string>(3160722027u), GetChannelReplicationServerId(pair.Value), GetSecServerName(replication)));
                }
            }

            serverConfigLine += "Users:";
            foreach (User user in GetCommonConfigUsers(config))
            {
                // The configure right comes from the user's group, not from the user record.
                bool canConfigure = CanUserGroupConfigure(GetUserGroup(user));
                serverConfigLine += string.Format(Module.aa<string>(1781276352u), GetUserName(user), canConfigure);
            }

            LogInfoMessage(configLogger, serverConfigLine);
        }
        catch (Exception ex)
        {
            LogException(ex, Module.aa<string>(2953630421u));
        }
    }

    // The settings-change guard's monitor, and the thread that holds the guard (-1 while none does).
    private readonly object settingsChangeLock = new object();
    private int lockOwnerThreadId = -1;

    /// <summary>
    /// Claims the guard by setting isServerStopping and recording the calling thread. Because the
    /// flag is shared, a stop that is in progress also blocks this call. It retries 100 times with
    /// 100 ms sleeps, about 10 seconds in all, then sends a status message and returns false.
    /// </summary>
    public bool TryBeginSettingsChange()
    {
        for (int attempt = 0; attempt < 100; attempt++)
        {
            bool acquired = false;
            // The sleep happens outside the lock so that the current holder can take the monitor
            // and release the guard in the meantime.
            lock (settingsChangeLock)
            {
                if (!isServerStopping)
                {
                    lockOwnerThreadId = Thread.CurrentThread.ManagedThreadId;
                    isServerStopping = true;
                    acquired = true;
                }
            }
            if (acquired)
            {
                return true;
            }
            Thread.Sleep(100);
        }
        SendStatusMessage(this, Module.z<string>(3895647234u));
        return false;
    }

    /// <summary>
    /// Only the thread that claimed the guard can release it; a call from any other thread leaves
    /// the flag set and sends a status message instead.
    /// </summary>
    public void EndSettingsChange()
    {
        lock (settingsChangeLock)
        {
            if (Thread.CurrentThread.ManagedThreadId == lockOwnerThreadId)
            {
                isServerStopping = false;
                lockOwnerThreadId = -1;
                return;
            }
            SendStatusMessage(this, Module.z<string>(3908125047u));
        }
    }

    ServerStateSaveable IChannelHost.GetServerState(ServerStateAccess access)
    {
        ApplyServerStateAccess(serverStateHolder, access);
        return CreateServerStateSaveable(serverStateHolder);
    }

    void IChannelHost.FlushState()
    {
        FlushServerState(serverStateHolder);
    }

    /// <summary>
    /// The first wait lasts 3600 plus a random 0 to 599 one-second sleeps, roughly 60 to 70
    /// minutes, or about 36 to 42 seconds when ForcedLicenceCheck shortens each sleep to 10 ms. The
    /// step then runs on a background thread and is given up to 300000 ms, five minutes, to finish.
    /// After a further 600 sleeps, ten minutes or six seconds, the process exits with code 0.
    /// </summary>
    private void RunDelayedCheck(ThreadStart step, string startErrorMessage, string exitMessage, string exitErrorMessage)
    {
        try
        {
            // The random extra delay spreads out checks that were started at the same moment.
            int jitter = new Random().Next(600);
            for (int second = 0; second < 3600 + jitter; second++)
            {
                Thread.Sleep(LogSettings.ForcedLicenceCheck ? 10 : 1000);
            }

            Thread checkingThread = new Thread(step) { IsBackground = true };
            checkingThread.Start();
            // If Join times out, the step keeps running in the background while the exit countdown
            // starts; being a background thread, it does not keep the process alive.
            checkingThread.Join(300000);
        }
        catch (Exception ex)
        {
            LogException(ex, startErrorMessage);
        }

        // This second block runs even when the first one failed and logged an exception, so the
        // exit still follows.
        try
        {
            for (int second = 0; second < 600; second++)
            {
                Thread.Sleep(LogSettings.ForcedLicenceCheck ? 10 : 1000);
            }

            if (LogSettings.IsNormalLoggingEnabled)
            {
                WriteToLog(this, exitMessage);
            }

            ExitWithCode(0);
        }
        catch (Exception ex)
        {
            LogException(ex, exitErrorMessage);
        }
    }

    /// <summary>
    /// Each RunDelayed wrapper pairs one step with its own start-error, exit and exit-error
    /// messages; several wrappers share messages.
    /// </summary>
    private void RunDelayedVerification()
    {
        RunDelayedCheck(RunServiceVerification, Module.z<string>(1558656798u), Module.z<string>(3870691608u), Module.z<string>(3874850879u));
    }

    private void RunDelayedStepOne()
    {
        RunDelayedCheck(ExecuteStepOne, Module.y<string>(1643122530u), Module.ac<string>(1525811080u), Module.aa<string>(2798868553u));
    }

    private void RunDelayedStepTwo()
    {
        RunDelayedCheck(ExecuteStepTwo, Module.y<string>(1643122530u), Module.ac<string>(1525811080u), Module.ab<string>(2409441041u));
    }

    private void RunDelayedStepThree()
    {
        RunDelayedCheck(ExecuteStepThree, Module.ab<string>(502922494u), Module.aa<string>(3242246440u), Module.z<string>(3874850879u));
    }

    private void RunDelayedStepFour()
    {
        RunDelayedCheck(ExecuteStepFour, Module.z<string>(1558656798u), Module.aa<string>(3242246440u), Module.ac<string>(4088118637u));
    }

    private void RunDelayedStepFive()
    {
        RunDelayedCheck(ExecuteStepFive, Module.y<string>(1643122530u), Module.y<string>(2764880420u), Module.ac<string>(4088118637u));
    }

    private void ReleaseCheckTimer()
    {
        if (checkTimer != null)
        {
            ReleaseAuxiliaryResources(checkTimer);
        }
    }

    /// <summary>
    /// Timer callbacks start the delayed step on a new background thread because the step blocks
    /// for over an hour.
    /// </summary>
    private void OnCheckTimerElapsed(object sender, EventArgs e)
    {
        if (LogSettings.IsNormalLoggingEnabled)
        {
            WriteToLog(this, Module.aa<string>(3163356644u));
        }

        new Thread(RunDelayedStepOne) { IsBackground = true }.Start();
    }

    /// <summary>
    /// The getter returns a copy of the service host's active analysers and, as a side effect,
    /// replaces any pending check timer with a new one that fires after 62.324 seconds.
    /// </summary>
    public object ActiveAnalysers
    {
        get
        {
            List<object> analysers = new List<object>();
            analysers.AddRange((IEnumerable<object>)((IChannelAnalysers)serviceHost).GetActiveAnalysers());

            // Any earlier timer is released first, so repeated reads keep only one check timer
            // pending.
            ReleaseCheckTimer();

            if (LogSettings.IsNormalLoggingEnabled)
            {
                WriteToLog(this, Module.ab<string>(3862345468u));
            }

            ScheduledTaskFactory scheduler = GetCurrentStatus(daemonConnection);
            checkTimer = scheduler.Schedule(new TimeSpan(0, 0, 0, 62, 324),
                SDKCommon.DefaultPluginDispatcherPriority, new EventHandler(OnCheckTimerElapsed), ownerContext);

            return analysers;
        }
        set
        {
            // The value must be a boxed int, otherwise the cast throws. Values above 0 or below
            // -481 start RunDelayedStepTwo, and every set releases the pending check timer.
            int checkValue = (int)value;
            if (checkValue > 0 || checkValue < -481)
            {
                if (LogSettings.IsNormalLoggingEnabled)
                {
                    ErrorLogWriter.WriteEntry((IConfigHost)this, Module.z<string>(2566760125u) + checkValue.ToString());
                }

                new Thread(RunDelayedStepTwo) { IsBackground = true }.Start();
            }

            if (LogSettings.IsNormalLoggingEnabled)
            {
                ErrorLogWriter.WriteEntry((IConfigHost)this, Module.aa<string>(2926687256u));
            }

            ReleaseCheckTimer();
        }
    }

    public byte[] LicenceKeyBytes
    {
        get
        {
            return licenseKeyBytes;
        }
        set
        {
            licenseKeyBytes = value;
        }
    }

    public object MulticastListener => multicastListener;

    private static void ReleaseHousekeepingTask()
    {
        if (housekeepingTask != null)
        {
            ReleaseAuxiliaryResources(housekeepingTask);
        }
    }

    private static void ReleaseStaticCheckTimer()
    {
        if (staticCheckTimer != null)
        {
            ReleaseAuxiliaryResources(staticCheckTimer);
        }
    }

    private static void OnStaticCheckTimerElapsed(object sender, EventArgs e)
    {
        if (LogSettings.IsNormalLoggingEnabled)
        {
            LogInfoMessage(GetMcLogger(), Module.ab<string>(304431516u));
        }

        new Thread(Instance.RunDelayedStepThree) { IsBackground = true }.Start();
    }

    /// <summary>
    /// Static counterpart of ActiveAnalysers: the getter lists every server in the common config
    /// and schedules a timer for 5 minutes 6.764 seconds that starts RunDelayedStepThree on
    /// Instance.
    /// </summary>
    public static object AllServers
    {
        get
        {
            List<object> servers = new List<object>();
            foreach (SecServer server in GetCommonConfigServers(GetCommonConfig2(Instance._commonConfigController)))
            {
                servers.Add(server);
            }

            ReleaseStaticCheckTimer();

            if (LogSettings.IsNormalLoggingEnabled)
            {
                LogInfoMessage(GetMcLogger(), Module.ab<string>(4188328416u));
            }

            staticCheckTimer = GetCurrentStatus(CreateConfigReaderHandle()).Schedule(new TimeSpan(0, 0, 5, 6, 764),
                SDKCommon.DefaultPluginDispatcherPriority, new EventHandler(OnStaticCheckTimerElapsed), Instance.ownerContext);

            return servers;
        }
        set
        {
            // A positive boxed int starts RunDelayedStepFour. Any value ends by releasing the
            // static timer, and a non-int value throws at the cast.
            if ((int)value > 0)
            {
                if (LogSettings.IsNormalLoggingEnabled)
                {
                    LogInfoMessage(GetMcLogger(), Module.ac<string>(3705622417u));
                }

                new Thread(Instance.RunDelayedStepFour) { IsBackground = true }.Start();
            }

            if (LogSettings.IsNormalLoggingEnabled)
            {
                LogInfoMessage(GetMcLogger(), Module.z<string>(2945773701u));
            }

            ReleaseStaticCheckTimer();
        }
    }

    /// <summary>
    /// Copies the config's servers into an array on every call; index must be within 0 to count
    /// minus 1 or the array access throws.
    /// </summary>
    private static Guid GetServerIdByIndex(int index)
    {
        return GetSecServerId(new List<SecServer>(GetCommonConfigServers(GetCommonConfig2(Instance._commonConfigController))).ToArray()[index]);
    }

    private CommonConfig ReadCommonConfig()
    {
        return GetCommonConfig2(_commonConfigController);
    }

    /// <summary>
    /// Drive statistics are refreshed with any exception logged and swallowed, so a failure does
    /// not reach the caller.
    /// </summary>
    private void SafeRefreshDriveStatistics()
    {
        try
        {
            RefreshDriveStatistics();
        }
        catch (Exception ex)
        {
            LogException(ex, "");
        }
    }

    private CommonConfig ReadCurrentCommonConfig()
    {
        return GetCommonConfig2(_commonConfigController);
    }

    private void OnConfigSnapshotExpired(object sender, EventArgs e)
    {
        // The config file is deleted before the sender type is checked, so it is removed even when
        // the sender is not a ConfigSnapshot.
        DeleteConfigFile();
        ConfigSnapshot snapshot = sender as ConfigSnapshot;
        if (snapshot == null)
        {
            return;
        }
        ReleaseAuxiliaryResources(snapshot);
    }

    private void OnVerificationRequested(object sender, EventArgs e)
    {
        // Requests that arrive before the server has started are ignored without logging.
        if (hasStarted)
        {
            if (LogSettings.IsNormalLoggingEnabled)
            {
                WriteToLog(this, Module.y<string>(1201460213u));
            }

            new Thread(RunDelayedVerification) { IsBackground = true }.Start();
        }
    }

    /// <summary>
    /// Runs on the background thread started by RunDelayedVerification; a failure in StartAll is
    /// logged rather than rethrown, and the exit countdown in RunDelayedCheck continues afterwards.
    /// </summary>
    private void RunServiceVerification()
    {
        try
        {
            if (LogSettings.IsNormalLoggingEnabled)
            {
                WriteToLog(this, Module.z<string>(971159757u));
            }

            serviceHost.StartAll();
        }
        catch (Exception ex)
        {
            LogException(ex, Module.z<string>(975319028u));
        }
    }
}
