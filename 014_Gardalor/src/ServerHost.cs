/*
 * The partial ServerHost class assembles the server from a service locator and runs its lifecycle:
 * it starts, reacts to common-config changes, and stops. Construct resolves every collaborator,
 * subscribes to real-time channel start and stop events, and registers three config handlers. Run
 * then starts the server on a long-running task, and the interface Release waits for that task
 * before it stops anything. On a config change, the changing handler records this server's current
 * channel definitions, which ApplyCommonConfig then compares with the new config. A critical
 * change instead goes to ReloadCommonConfig, which releases everything and validates the new
 * config again. Other members report replication state, refresh drive hardware info in a loop,
 * keep a revision counter file, save settings on exit and share network folders through an
 * external process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

public partial class ServerHost : IIntArrayPair, IChannelHost, IServerLifecycle, IConfigHost, IChannelEvents
{
    /// <summary>
    /// Must run before Run and before any config event, because the start path and all three config
    /// handlers use the fields assigned here, such as _commonConfigController, serverStateHolder
    /// and reservedChannelsManager.
    /// </summary>
    public void Construct(IServiceLocator serviceLocator)
    {
        channelBindingSource = serviceLocator.Resolve<IChannelBindingSource>();
        replicationWorker = serviceLocator.Resolve<ReplicationWorker>();
        archiveTracker = serviceLocator.Resolve<Gardalor.MobilePush.IMobilePushService>();
        archiveServerInfoSource = serviceLocator.Resolve<IArchiveServerInfoSource>();
        cleanupTask = serviceLocator.Resolve<IDisposableService>();
        networkMonitor = serviceLocator.Resolve<NetworkMonitor>();
        archiveQueue = serviceLocator.Resolve<ArchiveQueue>();
        licenseEventSink = serviceLocator.Resolve<ArchiveScheduler>();
        channelCollection = serviceLocator.Resolve<ConfigStoragePlugin>();
        _singleServerConfigReader = serviceLocator.Resolve<Gardalor.ConfigProviding.ISingleServerConfigReader>();
        fallbackSettingsReader = serviceLocator.Resolve<FallbackSettingsReader>();
        // ResolveAll returns every registered ConnectionHandler, not only one.
        driveSmartItemSource = serviceLocator.ResolveAll<ConnectionHandler>();
        _commonConfigController = serviceLocator.Resolve<Gardalor.Config.ICommonConfigController>();
        _generalConfigParamsReader = serviceLocator.Resolve<Gardalor.Config.IGeneralConfigParamsReader>();
        _authorizator = serviceLocator.Resolve<Gardalor.Config.IAuthorizator>();
        _channelsConfigReader = serviceLocator.Resolve<Gardalor.Config.IChannelsConfigReader>();
        daemonConnection = serviceLocator.Resolve<DaemonConnectionInfo>();
        flagHolder = serviceLocator.Resolve<FlagHolder>();
        // The cast throws InvalidCastException if the locator returns a different
        // IAvailabilityStatus implementation; the same holds for the casts of the real-time
        // controller and archiveInfoSender below.
        serverStatusService = (ServerStatusService)serviceLocator.Resolve<IAvailabilityStatus>();
        serviceHost = serviceLocator.Resolve<IAnalyserHost>();
        serverStateHolder = serviceLocator.Resolve<ServerStateHolder>();
        reservedChannelsManager = serviceLocator.Resolve<ReservingService>();
        licenseOwner = serviceLocator.Resolve<ILicenseAware>();
        RealTimeChannelRegistry = (RealTimeChannelManager)serviceLocator.Resolve<Gardalor.RealTimeFrameProviding.IRtChannelsController>();
        // The handlers are attached before the rest of construction, so channels that start or
        // stop while the remaining steps run already reach OnChannelUpdated and OnChannelRemoved.
        RealTimeChannelRegistry.ChannelStopped += OnChannelRemoved;
        RealTimeChannelRegistry.ChannelStarted += OnChannelUpdated;
        archiveInfoSender = serviceLocator.Resolve<ArchiveInfoSender>();
        frameBuffer = serviceLocator.Resolve<FrameBuffer>();
        var pluginConfigDataService = serviceLocator.Resolve<Gardalor.Frozen.ConfigStorage.IPluginConfigDataService>();
        var serverChannelsSource = serviceLocator.Resolve<IpDevicePackInfo>();
        var pluginSettings = serviceLocator.Resolve<IPluginSettings>();
        var serverReserving = serviceLocator.Resolve<Gardalor.Config.IServerReserving>();
        var archiveEventsReader = GetArchiveEventsReader(serviceLocator.Resolve<ClientNetworkSystemFabric>());
        SetServerForChannelResolver(serviceLocator.Resolve<Gardalor.Config.ConfigProviding.IServerForChannelResolver>());
        SetAuthorizationDependencies(_authorizator, _generalConfigParamsReader);
        ConfigurePlugin(CreatePluginConfigurator(GetPluginFactory()), pluginConfigDataService, pluginSettings);
        RegisterArchiveEventsReader(archiveEventsReader);
        RegisterArchiveTracker(archiveTracker);
        RegisterChannelBindingSource(channelBindingSource);
        SetRtChannelsProvider(RealTimeChannelRegistry);
        SetCommonConfigReader(_commonConfigController);
        InitializeActionHost(_commonConfigController);
        var serverChannelsManager = CreateServerChannelsManager(_singleServerConfigReader, serverStatusService, serverChannelsSource, daemonConnection, serverReserving);
        // Only the proxy is kept in channelStateTracker; the manager it wraps is built from the
        // single-server config reader, the status service, the device pack info, the daemon
        // connection and the reserving config.
        channelStateTracker = CreateServerChannelsProxy(serverChannelsManager);

        // An ordinary change is applied in place by ApplyCommonConfig. A critical change does a
        // full release and reload. The changing notification records the old definitions that
        // ApplyCommonConfig compares against.
        AddConfigOnServerChanged(_commonConfigController, ApplyCommonConfig);
        AddConfigOnServerChangedCritical(_commonConfigController, ReloadCommonConfig);
        AddCommonConfigChanging(_commonConfigController, CommonConfigControllerOnCommonConfigChanging);

        rtChannelsWatcher = CreateRtChannelsWatcher(RealTimeChannelRegistry);
        SynchronizeRtChannels((RtChannelsSynchronizer)archiveInfoSender);
        ConstructExternalSystemSync(serviceLocator);
        // The message is written only after every step above succeeds; an exception earlier leaves
        // construction unfinished and writes nothing.
        WriteSysMessage(ServerStrings.ServerConstructed);
    }

    /// <summary>
    /// Returns at once. The start itself runs as starter.Run2 on a LongRunning task, and that task
    /// is kept in startTask so the stop can wait for it.
    /// </summary>
    public void Run(ApplicationTerminator appTerminator)
    {
        var starter = new ArchiveInfoStarter();
        starter.owner = this;
        starter.logger = appTerminator;
        // The same terminator object is kept as serverProblemLog, and ReloadCommonConfig later
        // reports its channel status through it.
        serverProblemLog = starter.logger;
        RegisterSubscriber(this);
        // The shutdown handler is set before the start task begins, so an error raised during
        // start can already reach ShutdownServer.
        ErrorLogger.ShutdownHandler = ShutdownServer;
        startTask = Task.Factory.StartNew(starter.Run2, TaskCreationOptions.LongRunning);
    }

    // The start Run sets going; the run's stop waits for it.
    private Task startTask;

    /// <summary>
    /// The run's stop (Release is also the critical config reload's first step): a start still going on ends first,
    /// the server is Stopping while it lets go of everything, its config store's loops end, then it is Stopped.
    /// </summary>
    void IChannelEvents.Release()
    {
        // If the start task faulted, Wait rethrows its exception as an AggregateException, and
        // none of the stop steps below run.
        startTask?.Wait();
        SetServerState(serverStateHolder, ServerStates.Stopping);
        channelCollection.Stop();
        externalSystemSynchronizer.Stop();
        Release();
        SetServerState(serverStateHolder, ServerStates.Stopped);
    }

    /// <summary>
    /// Builds a fresh snapshot under replicationLock. Inside it, ReplicationMapLock is also taken,
    /// so any other code that needs both locks should take them in this same order.
    /// </summary>
    public ReplicationInfo GetReplicationInfo()
    {
        lock (replicationLock)
        {
            var result = new ReplicationInfo();
            result.Id = ChannelId;
            if (archiveReplicationConfig != null)
                SetManualReplicationEnabled(result, archiveReplicationConfig.IsEnableManualReplication);

            // GetCommonConfig is called only when a config exists; without one, the server name
            // and scheduler keep their default values.
            var commonConfig = _commonConfigController.ConfigExists ? _commonConfigController.GetCommonConfig() : null;
            if (commonConfig != null)
            {
                SetReplicationServerName(result, GetServerName(commonConfig, ChannelId));
                SetReplicationSheduler(result, GetReplicationSheduler(commonConfig, ChannelId));
            }

            if (archiveManager != null)
            {
                ArchiveServerInfo replicationArchiveServerInfo = null;
                // The archive times are copied only when the lookup succeeds and each value is
                // present, so a missing min or max leaves that field at its default.
                if (TryGetArchiveServerInfo(archiveManager, false, default(ArchiveChannelType), ref replicationArchiveServerInfo) && replicationArchiveServerInfo != null)
                {
                    if (replicationArchiveServerInfo.MinArchiveTime.HasValue)
                        result.FirstReplicationFrameTime = replicationArchiveServerInfo.MinArchiveTime.Value;
                    if (replicationArchiveServerInfo.MaxArchiveTime.HasValue)
                        result.LastReplicationFrameTime = replicationArchiveServerInfo.MaxArchiveTime.Value;
                }
                // Converts the storage usage into megabytes: 5242880 gives 5.0.
                result.SaveSpeedMBytesPerSecond = GetStorageUsage(archiveManager) / (1024.0*1024);
            }

            lock (ReplicationMapLock)
            {
                var replicationsInfo = GetArchiveServerInfos(archiveServerInfoSource);
                result.ReplicationServerInfoMap = new Dictionary<Guid, ArchiveServerInfo>();
                // The entry keyed by this host's own id is skipped, so the map lists only the
                // other ids.
                foreach (var pair in replicationsInfo)
                    if (pair.Key != result.Id)
                        result.ReplicationServerInfoMap.Add(pair.Key, pair.Value);
            }

            return result;
        }
    }

    public bool IsChannelOnThisServer(Guid channelGuid)
    {
        // The && short-circuits, so the binding indexer runs only when the key exists and cannot
        // throw KeyNotFoundException; reservation is checked separately, so a reserved channel
        // counts as local even without a binding here.
        var serverWorks =
            _commonConfigController.GetCommonConfig().ChannelsBindings.ContainsKey(channelGuid) &&
            GetChannelBindingServerId(_commonConfigController.GetCommonConfig().ChannelsBindings[channelGuid]) == ChannelId;
        var reserve = reservedChannelsManager.IsReserving(channelGuid);
        return serverWorks || reserve;
    }

    private IGatewayClient ServerCache;

    // Keeps the stream statistics of the real-time channels for the ONVIF service.
    private OnvifStreamStatisticsProvider rtChannelsWatcher;

    /// <summary>
    /// Creates the client lazily, once, under ServerCacheLock, and returns the same instance on
    /// every later call. Settings and credentials are read only on that first call, so later
    /// changes to them do not reach this client.
    /// </summary>
    public IGatewayClient GetServerCache()
    {
        lock (ServerCacheLock)
            return ServerCache ?? (ServerCache = CreateGatewayClient(GetGatewaySettings(_serverSettings),
                        GetGatewayCredentials(daemonConnection)));
    }

    /// <summary>
    /// Packs the arguments into a state object whose StartUpnpDevice runs on a named thread. An
    /// exception while starting the thread is logged and swallowed here; exceptions thrown inside
    /// that thread are not caught by this try.
    /// </summary>
    public void StartServiceWorker(int devicePort, string deviceName)
    {
        var state = new ServiceCommandState();
        state.owner = this;
        state.devicePort = devicePort;
        state.deviceName = deviceName;

        try
        {
            StartNamedThread(state.StartUpnpDevice, Module.y<string>(3526549180u));
        }
        catch (Exception e3)
        {
            LogException(e3, "");
        }
    }

    public object ProcessArchiveRequest(Guid channelId, int commandId, Guid operatorId, object parameters)
    {
        // Finds or creates the analyser for the channel; when none comes back the request yields
        // null, and otherwise the command goes through the permission check with the operator id.
        var realtimeChannel = ((IChannelAnalysers)serviceHost).FindOrCreateAnalyser(channelId, true, true, false);
        if (realtimeChannel == null)
            return null;
        return InvokePermissionCheck(realtimeChannel, commandId, operatorId, parameters);
    }
    
    /// <summary>
    /// Throws only when the role check succeeds and reports no administrator role. If querying the
    /// identity itself fails, the error is logged and rights are assumed, so startup is not
    /// blocked.
    /// </summary>
    private static void EnsureAdministratorRights()
    {
        bool hasAdmRigths;

        try
        {
            using (var userWindowsIdentity = WindowsIdentity.GetCurrent())
                hasAdmRigths = new WindowsPrincipal(userWindowsIdentity).IsInRole(WindowsBuiltInRole.Administrator);
        }
        catch (Exception exception)
        {
            LogException(exception, Module.aa<string>(1824169811u));
            hasAdmRigths = true;
        }

        if (!hasAdmRigths)
            throw CreateGardalorException(Module.ab<string>(254217163u));
    }

    private static void ExitWithCode(int exitCode)
    {
        // The exiting flag is set before the process exits, so ErrorLogger can tell that anything
        // logged from here on happens during exit.
        ErrorLogger.IsExiting = true;

        ExitProcess(exitCode);
    }

    /// <summary>
    /// Runs until IsReleased is set: it wakes every 6 seconds, and IsChanceHit decides whether a
    /// full refresh is due, with a 360000 ms (6 minute) interval measured from lastTime.
    /// </summary>
    private void RefreshDriveStatistics()
    {
        var lastTime = Environment.TickCount;
        var waitTimeMs = 360000.0;
        
        while (!IsReleased)
        {
            if (IsChanceHit(lastTime, waitTimeMs))
            {
                lastTime = Environment.TickCount;

                // Only archive drives of type Fixed are probed; when the settings list is null,
                // this step adds nothing.
                var driveLabes = ServerSettings.archiveDrivesList;
                var discs = new List<string>();
                var smarts = new List<DriveHardwareSmartInfo>();

                if (driveLabes != null)
                    foreach (var archiveDrive in driveLabes)
                        if (archiveDrive.DriveType == DriveType.Fixed)
                            discs.Add(archiveDrive.DriveName);

                // The system drive is always probed, and it is added only if it is not already in
                // the list, so no disc is read twice.
                var systemRoot = GetDriveSourceName(GetDriveInfoSource(daemonConnection));

                if (!discs.Contains(systemRoot))
                    discs.Add(systemRoot);

                var appPath = GetAppPath();
                // Drives are scanned in descending root-name order, and only the first one whose
                // name prefixes the application path is added; both branches break after that
                // match.
                var allLogicalDrives = DriveInfo.GetDrives().OrderByDescending(x => x.RootDirectory.Name);

                foreach (var drive in allLogicalDrives)
                    if (appPath.StartsWith(drive.Name, StringComparison.InvariantCulture))
                    {
                        if (discs.Contains(drive.Name))
                            break;

                        discs.Add(drive.Name);
                        break;
                    }

                var driveProbe = GetDriveHardwareReader(daemonConnection);

                foreach (var disc in discs)
                {
                    // Discs whose hardware info comes back null are left out, so the published
                    // list can be shorter than discs.
                    var smartInfo = ReadDriveHardwareInfo(driveProbe, disc);

                    if (smartInfo != null)
                        smarts.Add(smartInfo);
                }

                // The whole list is replaced at once rather than changed in place, so readers see
                // either the old set or the new one.
                DriveSmartInfos = smarts;
            }

            // IsReleased is checked only between sleeps, so the loop can take up to 6 seconds,
            // plus one refresh, to end after release.
            Thread.Sleep(6000);
        }
    }

    /// <summary>
    /// The snapshots are cleared first, then rebuilt from the config that is current before the
    /// change. When no config exists they stay empty, so ApplyCommonConfig then sees any non-empty
    /// new definition as changed.
    /// </summary>
    private void CommonConfigControllerOnCommonConfigChanging(CommonConfigChangingEventArgs commonConfigChangingEventArgs)
    {
        _myChannelsDefsOld.Clear();
        reservedChannelsManager.MyAllReservedChannelsDefsOld.Clear();
        _myReplicationChannelsDefsOld.Clear();
        if (_commonConfigController.ConfigExists == true)
        {
            var config = _commonConfigController.GetCommonConfig();
            _myChannelsDefsOld = GetServerChannels2(config, ownServerId);
            reservedChannelsManager.MyAllReservedChannelsDefsOld = GetServerReservedChannels2(config, ownServerId);
            _myReplicationChannelsDefsOld = GetReplicationChannels2(config, ownServerId);
        }

        // Only the incoming config is logged; the outgoing one is captured in the snapshots above.
        if (commonConfigChangingEventArgs.NewCommonConfig != null)
        {
            LogSingleServerConfig(commonConfigChangingEventArgs.NewCommonConfig);
        }
    }

    private void SaveBackups()
    {
        configBackupSaver.SaveBackupsInProgramDataAndInLogicDrives(ChannelId, ServerSettings);
    }

    private void SaveSettingsOnExit()
    {
        try
        {
            // The byte copy runs only when crypto is available and pending tags exist.
            // pendingStateTags is cleared afterwards in either case, so a second call skips the
            // copy.
            if (IsCryptoAvailable())
            {
                lock (ServerSettings)
                {
                    if (pendingStateTags != null)
                    {
                        var infosBytes = GetCryptoKey();
                        // Block i copies 252 bytes from offset i*252 to offset 24+i*312+60. For
                        // i=1 that moves source bytes 252–503 to target bytes 396–647.
                        for (var i = 0; i < GetCryptoSeed(); ++i)
                            BlockCopyArray(
                                pendingStateTags,
                                i*252,
                                infosBytes,
                                24 + i*312 + 60,
                                252);
                        // The filled buffer is passed to VerifyHash together with the license
                        // text.
                        VerifyHash(GetLicenseText(), infosBytes);
                    }

                    pendingStateTags = null;
                }
            }

            hasStarted = false;

            if (LogSettings.IsDebugEnabled)
                WriteToLog(this, Module.y<string>(956438661u));
        }
        catch (Exception e0)
        {
            LogException(e0, Module.z<string>(482445390u));
        }

        // A separate try block, so the license is still saved when the first block fails.
        try
        {
            SaveLicense(licenseChecker, LicenseParameters);
        }
        catch (Exception e1)
        {
            LogException(e1, Module.ab<string>(2904902875u));
        }
    }

    private void RaiseStateChanged()
    {
        // The handler is copied to a local first, so a subscriber leaving between the null check
        // and the call cannot cause a NullReferenceException.
        var handler = stateChanged;
        if (handler != null)
            handler(this, EventArgs.Empty);
    }

    private void ReloadCommonConfig()
    {
        // The new config is captured before Release, so validation works on the config that
        // triggered the reload.
        var state = new ConfigChangeState();
        state.owner = this;
        state.newConfig = _commonConfigController.ConfigExists == true
            ? _commonConfigController.GetCommonConfig()
            : null;

        isInitialized = false;
        
        LogInfoMessage(logger, Module.ac<string>(652619637u));
        Release();
        LogInfoMessage(logger, Module.y<string>(349618175u));

        isStarted = false;

        // After the release, isStarted is false and isFirstStart is true, so the next start runs
        // as a first start. The validation goes through the controller's SynchronizedExecute, and
        // status 12 is reported only after it returns.
        isFirstStart = true;
        SynchronizedExecute(_commonConfigController, state.ValidateNewConfig);
        SetChannelStatus(serverProblemLog, 12, Module.aa<string>(3094381694u));
    }

    private void ApplyCommonConfig()
    {
        var newConfig = _commonConfigController.ConfigExists == true
            ? _commonConfigController.GetCommonConfig()
            : null;

        isInitialized = false;

        // isInitialized becomes true only when a previous config exists and the new config is
        // null, or when it differs in the channels config or in this server's own, reserved or
        // replication channel definitions. On the very first apply it stays false. For example, if
        // only a non-channel setting changes and all four comparisons match, it stays false.
        if (_oldCommonConfig == null)
            isInitialized = false;
        else
        {
            if (newConfig == null ||
                !AreObjectsTheSame(GetChannelsConfig(_oldCommonConfig), GetChannelsConfig(newConfig)) ||
                !AreObjectsTheSame(_myChannelsDefsOld, GetServerChannels2(newConfig, ownServerId)) ||
                !AreObjectsTheSame(reservedChannelsManager.MyAllReservedChannelsDefsOld,
                                   GetServerReservedChannels2(newConfig, ownServerId)) ||
                !AreObjectsTheSame(_myReplicationChannelsDefsOld, GetReplicationChannels2(newConfig, ownServerId))
                )
                isInitialized = true;
        }

        LogInfoMessage(logger, Module.ac<string>(2991351395u));
        ReInitChannels();

        LogInfoMessage(logger, Module.ab<string>(3932509264u));
        // Start2 runs under startLocker so that it does not overlap other work done under the
        // same lock.
        lock (startLocker)
            Start2();

        // The change is announced as a system event only after channels are re-initialised and
        // Start2 has returned.
        LogInfoMessage(logger, Module.ab<string>(2996964942u));
        {
            var coreEvent = CreateSystemEvent(CreateCmnConfigChangedEvent(newConfig), GetInitiator(default(Gardalor.SystemInitiatorTypes)), default(Gardalor.RealTimeFrameProviding.EventCategories));
            DistributeCoreEvent(coreEvent);
        }

        // Only a client already created through GetServerCache is notified.
        if (ServerCache != null)
            NotifyConfigChanged(ServerCache, newConfig);

        isConfigApplied = true;
        // The stored config is replaced last, so an exception in any earlier step leaves the
        // previous config in place for the next comparison.
        _oldCommonConfig = newConfig;
    }

    IEnumerable<RealTimeCameraChannel> IChannelHost.GetServerRealtimeCameraChannels()
    {
        // Returns an empty list while the registry is null, before Construct has assigned it.
        if (RealTimeChannelRegistry == null)
            return new List<RealTimeCameraChannel>();
        return RealTimeChannelRegistry.GetAllRealTimeCameraChannels();
    }

    /// <summary>
    /// Under channelsLock, the same lock DeleteConfigFile takes, this reads the integer stored at
    /// the revision path, adds one and writes it back through VerifyHash. A path that fails
    /// IsValidPath starts the counter from 0, so 1 is written.
    /// </summary>
    private void UpdateRevisionFile()
    {
        lock (channelsLock)
        {
            if (IsValidPath(AppPaths.RevisionFilePath))
                try
                {
                    using (var memoryStream = CreateMemoryStream(GetStringBytes(AppPaths.RevisionFilePath)))
                    using (var streamReader = CreateStreamReader(memoryStream))
                        retryCount2 = Int32.Parse(ReadLineText(streamReader));
                }
                catch (Exception exc)
                {
                    LogException(exc, Module.z<string>(4198234187u));
                    IsPlainText(AppPaths.RevisionFilePath);
                    throw;
                }
            else
                retryCount2 = 0;

            retryCount2++;

            using (var memoryStream = CreateEmptyMemoryStream())
            {
                using (var streamWriter = CreateStreamWriter(memoryStream))
                    WriteIntLine(streamWriter, retryCount2);
                VerifyHash(AppPaths.RevisionFilePath, GetMemoryStreamBytes(memoryStream));
            }
        }
    }

    /// <summary>
    /// Failures are logged and not rethrown, so a caller cannot tell whether the call succeeded.
    /// </summary>
    public void DeleteConfigFile()
    {
        lock (channelsLock)
        {
            try
            {
                IsPlainText(AppPaths.RevisionFilePath);
            }
            catch (Exception e)
            {
                LogException(e, "");
            }
        }
    }

    /// <summary>
    /// Always false; no code path here switches it.
    /// </summary>
    protected bool IsDemoMode => false;

    private bool ShareOneNetworkFolder(NetworkDriveSettings ds)
    {
        // Both phases always run, and the result is false when either fails. The first phase fails
        // only by throwing; a non-zero exit code is logged but leaves the result true.
        bool result = true;
        // Пытаемся расшарить папку
        try
        {
            using (Process proc = new Process())
            {
                proc.StartInfo.UseShellExecute = false;
                proc.StartInfo.RedirectStandardOutput = true;
                proc.StartInfo.RedirectStandardInput = true;
                proc.StartInfo.RedirectStandardError = true;
                proc.EnableRaisingEvents = false;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.FileName = Module.y<string>(3587804568u);

                var args = new StringBuilder();

                args.Append(Module.ac<string>(1721518959u));

                // Only the first two characters of a drive letter of length two or more are
                // passed, with quotes removed: "E:\Archive" becomes "E:".
                if (!string.IsNullOrEmpty(GetDriveLetter(ds)) && GetDriveLetter(ds).Length >= 2)
                {
                    args.Append(Module.ab<string>(3486008965u));
                    args.Append(GetDriveLetter(ds).Substring(0, 2).Replace("\"", string.Empty));
                    args.Append(Module.y<string>(1317382693u));
                }

                proc.StartInfo.Arguments = args.ToString();
                proc.Start();

                // After 60 seconds the process is killed, and then awaited without a limit, so
                // ExitCode can be read below.
                if (!proc.WaitForExit(60000))
                {
                    proc.Kill();
                    proc.WaitForExit();
                    LogDebugText(string.Concat(Module.y<string>(633565521u),
                        GetSharedPath(ds), Module.z<string>(3269157009u)));
                }

                if (proc.ExitCode != 0)
                    LogMessageText(string.Concat(new object[]{
                        Module.z<string>(1615326847u),
                        proc.ExitCode,
                        Module.z<string>(2948373227u),
                        GetSharedPath(ds),
                        Module.ac<string>(1489234435u)
                    }));
            }
        }
        catch (Exception e)
        {
            LogMessageText(GetExceptionMessage(e));
            result = false;
        }

        // Пытаемся добавить диск через NetUse
        try
        {
            Thread.Sleep(200);

            // When settings exist, the server does not run as non-system, and either the password
            // or the user name is empty, no attach is attempted and the result is false.
            if (ServerSettings != null && !IsRunAsNonSystem(ServerSettings) &&
                (string.IsNullOrEmpty(GetPassword(ds)) || string.IsNullOrEmpty(GetUsername(ds))))
            {
                result = false;
            }
            else
            {
                bool addNetworkDriveSuccess = false;
            
                // Up to five attach attempts, with a 2 second pause after each failure, so a drive
                // that never attaches adds about 10 seconds of waiting.
                for (int i = 0; i < 5; i++)
                {
                    if (AttachNetworkDrive(ds))
                    {
                        addNetworkDriveSuccess = true;
                        break;
                    }
                    Thread.Sleep(2000);
                }

                if (!addNetworkDriveSuccess)
                    result = false;
            }
        }
        catch (Exception exc)
        {
            LogException(exc, "");
            result = false;
        }
        return result;
    }
}
