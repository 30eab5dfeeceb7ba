/*
 * Hosts the application in standalone mode: on startup a StandaloneConstructor and the parsed
 * command-line options go to the container, and on exit or system shutdown the container is
 * released. StandaloneConstructor resolves services from a locator and builds the tray menu, the
 * status updater, the status window and the guardian helper. Its Construct must run before Run,
 * because Run uses the window, the server builder and the guardian helper that Construct creates.
 * StandaloneInfoUpdater polls once a second, replaces its snapshot with a StandaloneInfo over
 * fresh server info when the status changed, and raises an event on the UI thread. GuardianHelper
 * watches for the guardian process in NVR mode and terminates the app when that process is gone.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Common;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Gardalor.Db.ConfigProvider;
using Gardalor.DbAppService.DbAppServiceClient;
using Gardalor.GUI;
using Gardalor.GUI.Themes;
using Gardalor.NvrIpConfig.NvrIpServices;
using Gardalor.OSSpecific.DbusImpl;
using Gardalor.OSSpecific.WindowsServiceImpl;
using Gardalor.ProcessMnemonics;
using Gardalor.Resources;
using Gardalor.RuntimeCommands;
using Gardalor.RuntimeCommands.ChannelRelated;
using Gardalor.Server;
using Gardalor.ServerModules.CardetectorGardalor;
using Gardalor.ServerModules.Hippodrome;
using Gardalor.ServerModules.Hmncp;
using Gardalor.ServerModules.HotListComparing;
using Gardalor.ServerModules.Iva;
using Gardalor.ServerModules.LumaNet;
using Gardalor.ServerModules.AxisVapix;
using Gardalor.Software.InterviewAnalytics;
using Gardalor.SubsystemsActivation;
using Gardalor.UserSessions;
using Gardalor.Util;
using Localization;
using GalsaVel.Watchdog;
using GUIcommon = Gardalor.GUI.GUIcommon;
using Gardalor.GardalorProcessPriorityService;
using Gardalor.ConfigurationService.ConfigurationServiceDeclare;
using Gardalor.ConfigurationService.ConfigurationServiceProvider;
using Gardalor.DataStorage.DeclareDataStorage;
using Gardalor.Archive.DeclareArchive;
using Gardalor.ClientCommon;
using Gardalor.Common.Frameworks;
using Gardalor.Server.Streams;
using Gardalor.Server.CommandService;
using Gardalor.Server.Network;
using Gardalor.Server.UidPlay;
using Gardalor.ServerMessages;
using Gardalor.DataStorage.LicenseManager;
using Gardalor.Server.Streams.RemoteCommandService;
using Gardalor.DataStorage;
using Gardalor.Server.Onvif;
using Gardalor.Server.Onvif.Device;
using Gardalor.Server.UidPlay.TransportationUidPlay;
using Gardalor.GardalorSystemPowerModeServices.GardalorSystemSuspendModeService;
using Gardalor.Modbus;
using Gardalor.ServerModules.BaseModuleInteraction;
using DordeTec.Watchdog;
using GalsaVel.Config.Common;
using DordeTec.Audit;
using GalsaVel.Performance.Monitoring;
using Gardalor.Server.Streams.StreamReceivers;
using Gardalor.OCSProviding;
using Gardalor.StorageArea;
using IPushSender = Gardalor.MobilePush.IMobilePushService;
using McLogger = ErrorLogger;
using Strings = Localization.Strings;
using SensorScreenHelper = GUISDK.SensorScreenHelper;
using IGuiForeignBehaviorManager = Gardalor.Server.ISelfDiagnosticsCollector;
using ServerBuilder = ServerHost;

namespace DordeTec
{
    public partial class App : Application
    {
        /// <summary>
        /// Exit code that selects the restart path in KillGuardianAndClient: the guardian is left
        /// running, the exit log line is skipped, and ApplicationExit is unsubscribed so the
        /// container is not released a second time on exit.
        /// </summary>
        private const int UpgradeAndRestartExitCode = 12;

        /// <summary>
        /// Null until ApplicationStartup builds it, which is why ApplicationExit uses a
        /// null-conditional call.
        /// </summary>
        private AppContainer _app;

        private void ApplicationSessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            // The session end is always cancelled first. For a logoff or any reason other than
            // Shutdown nothing else happens and the app keeps running. For a shutdown the exit
            // reason is recorded and the container is released with exit code 0.
            e.Cancel = true;

            if (e.ReasonSessionEnding != ReasonSessionEnding.Shutdown)
                return;

            LastExitReason.WriteSessionEnding();
            _app.Release(0, nameof(ApplicationSessionEnding));
        }

        private void ApplicationStartup(object sender, StartupEventArgs e)
        {
            // WPF tablet support and the standard resources are set up before the container
            // exists, so that they are in place before any window is created.
            SensorScreenHelper.FixWpfTabletSupportProblems();
            GUISDK.SdkGui.InitializeStandartResources();

            // The constructor object is passed to the container build together with the options
            // parsed from the startup arguments.
            var builder = new StandaloneConstructor();
            _app = AppContainer.BuildContainer<StandaloneModule>(builder, new CommandLineOptions(e.Args, false));

            // Start runs first, then the runtime command executor is registered, and Initialize
            // comes last. Initialize receives KillGuardianAndClient as the callback that takes an
            // exit code.
            _app.Start();

            RuntimeCommandDispatcher.RegisterExecutor(new StandaloneCommandExcecutor());

            _app.Initialize(KillGuardianAndClient);
        }

        private void ApplicationExit(object sender, ExitEventArgs e)
        {
            _app?.Release(0, nameof(ApplicationExit));
        }

        /// <summary>
        /// Collects the client processes and, unless the code is the restart code, the guardian
        /// processes too. It kills them all, then waits for each one and disposes it. With exit
        /// code 0 the method logs and kills both the client and the guardian. With 12 it kills only
        /// the client and unhooks the Exit handler.
        /// </summary>
        private void KillGuardianAndClient(int exitCode)
        {
            if (exitCode != UpgradeAndRestartExitCode)
            {
                McLogger.GetLogger("Application").LogInfo("Exit App With Killing Guardian And Client");
            }

            var processService = AppContainer.GetPlatformServices().GetManagedProcessService();

            var processes = processService.GetProcessesByName(new ProcessName(ProcessNames.ClientProcessName)).ToList();
            if (exitCode != UpgradeAndRestartExitCode)
                processes.AddRange(processService.GetProcessesByName(new ProcessName(ProcessNames.Guardian)));

            // Every process is killed before any wait starts, so they all shut down at the same
            // time instead of one after another.
            foreach (var p in processes)
            {
                p.Kill();
            }

            // Ждем завершения процессов.
            foreach (var p in processes)
            {
                // Each process gets at most 60000 ms, so the worst-case total is 60 s times the
                // number of processes found. Each handle is disposed whether or not the process
                // exited.
                if (!p.HasExited)
                    p.WaitForExit(60000);

                p.Dispose();
            }

            if (exitCode == UpgradeAndRestartExitCode)
            {
                // The Exit handler is removed on the UI thread, which owns the Application events.
                GUIcommon.InvokeIfRequired(() =>
                {
                    Exit -= ApplicationExit;
                });
            }
        }

        /// <summary>
        /// Unhandled dispatcher exceptions are logged and marked handled, so WPF keeps the
        /// application running instead of shutting it down.
        /// </summary>
        private void ApplicationDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            McLogger.LogError(string.Format("Необработанное исключение.\n{0}", e.Exception));
            e.Handled = true;
        }
    }

    /// <summary>
    /// Builds and owns the standalone objects. Construct creates them from the service locator, Run
    /// starts them, and Release tears them down, with each teardown step guarded so that one
    /// failure does not skip the rest.
    /// </summary>
    internal class StandaloneConstructor :
        IChannelEvents,
        IIntArrayPair
    {
        private readonly IMcLogger _logger = McLogger.GetLogger("Standalone");
        private IAuthorizator _authorizator;
        private NvrHelper _nvrHelper;
        private ServerBuilder _serverBuilder;
        private GuardianHelper _guardianHelper;

        private SystrayMenu _systrayMenu;
        private StandaloneInfoUpdater _standaloneInfoUpdater;
        private StandaloneWindow _standaloneWindow;
        /// <summary>
        /// Started at the top of Construct and disposed in the before-release callback on every
        /// exit code.
        /// </summary>
        private ProgramProcessesWatchDog _processesWatchDog;
        /// <summary>
        /// Set only as the last step of Run; OnAppTerminatorOnBeforeRelease polls it on a clean
        /// shutdown.
        /// </summary>
        private bool _started;

        private IPushSender _mobilePush;

        #region ISAStandaloneConstructor
        /// <summary>
        /// Forwards to NvrHelper, so it can be read only after Construct has created that helper.
        /// </summary>
        public bool IsShellGardalor
        {
            get { return _nvrHelper.IsShellGardalor; }
        }
        #endregion

        public void Construct(IServiceLocator serviceLocator)
        {
            // Falls back to default arguments when Create returns null, so the later reads of
            // NvrFlag, ServerInstance and HideStandaloneStatusWindow always have an object.
            var args = CommandLineArgs.Create() ?? new CommandLineArgs();
            var processServices = serviceLocator.TryResolve<IProcessServices>();
            var processService = processServices.GetManagedProcessService();
            // The process watchdog is created for the configured server instance and started
            // before any other service is resolved.
            _processesWatchDog = new ProgramProcessesWatchDog(processService, args.ServerInstance, _logger);
            _processesWatchDog.StartWatch();

            _authorizator = serviceLocator.TryResolve<IAuthorizator>();
            _mobilePush = serviceLocator.TryResolve<IPushSender>();

            var configReader = serviceLocator.TryResolve<ISingleServerConfigReader>();
            var overlayRenderer = serviceLocator.TryResolve<IOverlayRenderer>();
            var screenshotMaker = serviceLocator.TryResolve<IScreenshotMaker>();
            var appTerminator = serviceLocator.TryResolve<IAppTerminator>();
            var channelsConfigReader = serviceLocator.TryResolve<IChannelsConfigReader>();
            var guiForeignBehavior = serviceLocator.TryResolve<IGuiForeignBehaviorManager>();
            var serverReserving = serviceLocator.TryResolve<IServerReserving>();
            var exportTaskReminder = processServices.GetExportTaskReminder();

            // Names the UI thread and sets the global standalone flag before any of the objects
            // below are created.
            Application.Current.Dispatcher.Thread.Name = "Main";
            GeneralConfig.IsStandaloneMode = true;

            var idleDetectionEnabled = false;
            try
            {
                // Idle detection is on only when a file named EnableWatchdog exists in the app
                // data directory. If the check fails, the error is logged and detection stays off.
                // The watchdog writer is created only when detection is enabled; otherwise null is
                // passed.
                idleDetectionEnabled = File.Exists(Path.Combine(GeneralConfig.GetAppDataDir(), "EnableWatchdog"));
            }
            catch (Exception exc)
            {
                McLogger.LogException(exc, "Ошибка при проверки файла EnableWatchdog");
            }
            LastExitReason.EnableIdleDetection(idleDetectionEnabled, idleDetectionEnabled ? new Watchdog.WatchdogWriter() : null);

            _systrayMenu = new SystrayMenu();
            // ServerInfoSource is wrapped in DeviceInfoHolder and then in DeviceRightControlState,
            // which serves as the updater's IServerInfoGetter.
            var deviceRightControlState = new DeviceRightControlState(new DeviceInfoHolder(new ServerInfoSource(configReader, overlayRenderer, screenshotMaker, processServices, serverReserving)));
            _standaloneInfoUpdater = new StandaloneInfoUpdater(processServices.GetServerTimerFactory(), deviceRightControlState);

            _nvrHelper = new NvrHelper(args.NvrFlag, _standaloneInfoUpdater, appTerminator, _authorizator, exportTaskReminder);
            _serverBuilder = new ServerBuilder();
            // The server builder is built from the same service locator as the rest of the
            // objects.
            _serverBuilder.Construct(serviceLocator);
            if (args.NvrFlag)
            {
                // In NVR mode a single log message records the argument count and each
                // command-line argument.
                var logMessage = "Режим запуска NvrMode:=true\n";
                logMessage += String.Format("Кол-во параметры коммандной строки={0}\n", Environment.GetCommandLineArgs().Length);
                if (Environment.GetCommandLineArgs().Length > 0)
                {
                    foreach (var param in Environment.GetCommandLineArgs())
                        logMessage += String.Format("Параметр коммандной строки: {0}", param);
                }
                _logger.LogInfo(logMessage);
            }

            LastExitReason.Initialize();
            var clientAutostarter = new ClientAutostarter(args);
            // The status window starts hidden only when the hide option is set and NVR mode is
            // off; in NVR mode the window always starts visible.
            var hideStatusWindowOnShow = !args.NvrFlag && args.HideStandaloneStatusWindow;
            _standaloneWindow = new StandaloneWindow(hideStatusWindowOnShow, _nvrHelper, _systrayMenu, _standaloneInfoUpdater, _authorizator, channelsConfigReader, guiForeignBehavior, clientAutostarter);
            Application.Current.MainWindow = _standaloneWindow;
            // Created last because it needs the NvrHelper and the process service resolved above.
            _guardianHelper = new GuardianHelper(_nvrHelper, appTerminator, processService);
        }

        public void Run(ApplicationTerminator appTerminator)
        {
            // The before-release callback is registered before anything starts, so a shutdown
            // requested while Run is still working can wait for it in
            // OnAppTerminatorOnBeforeRelease.
            appTerminator.Initialize(OnAppTerminatorOnBeforeRelease);
            _standaloneWindow.Show();

            if (GeneralConfig.IsDemoMode())
            {
                DemoPresenter.ShowSlides(_standaloneWindow);
                DemoPresenter.ShowDemoInfo(_standaloneWindow);
            }
            _serverBuilder.Run(appTerminator);
            // From this point a logger shutdown request runs OutOfMemoryReleaseAction.
            McLogger.ShutdownHandler = OutOfMemoryReleaseAction;

            // The guardian is not started under a debugger or when several servers share one
            // machine. GuardianHelper.Start also checks for a debugger on its own.
            if (!Debugger.IsAttached && !_processesWatchDog.MultiServerOnOneMachineMode)
                _guardianHelper.Start();

            // Becomes true only after every step above has returned. If one of them throws, it
            // stays false, and a clean shutdown then waits the full timeout.
            _started = true;
        }

        /// <summary>
        /// The watchdog is disposed on every exit code. A nonzero code returns at once. Code 0
        /// blocks the calling thread, checking _started every 500 ms for up to 20000 ms (about 40
        /// checks), so a clean shutdown during Run waits until Run finishes or 20 s pass.
        /// </summary>
        private void OnAppTerminatorOnBeforeRelease(int exitCode)
        {
            _processesWatchDog.Dispose();
            if (exitCode != 0)
                return;

            // Ждем 20 сек пока станет true
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < 20000)
            {
                if (_started)
                    break;

                Thread.Sleep(500);
            }
            sw.Stop();
        }

        /// <summary>
        /// Each step has its own try block: a failure to show the out-of-memory message still lets
        /// the 5000 ms pause and the Release that follows run.
        /// </summary>
        private void OutOfMemoryReleaseAction()
        {
            try
            {
                ServerProblemsCommon.ShowServerProblemMessage(ServerProblems.OutOfMemory);
            }
            catch (Exception exc)
            {
                McLogger.LogException(exc, "");
            }

            try
            {
                ThreadUtils.SleepSmart((int)TimeSpan.FromSeconds(5).TotalMilliseconds);
                Release();
            }
            catch (Exception exc)
            {
                McLogger.LogException(exc, "");
            }
        }

        /// <summary>
        /// Closes the client and hides the window, then releases the server builder, disposes the
        /// tray menu and the window, and stops push notifications. The first step is queued with
        /// BeginInvokeIfRequired, so when Release is called off the UI thread it can run after the
        /// later steps. Errors from the last two steps are caught by the outer block.
        /// </summary>
        public void Release()
        {
            try
            {
                GUIcommon.BeginInvokeIfRequired(() =>
                {
                    try
                    {
                        _standaloneWindow.CloseClientAndHide();
                    }
                    catch (Exception exc)
                    {
                        McLogger.LogException(exc, "kdoskdosako");
                    }
                });

                // The server builder is released through its IChannelEvents implementation; errors
                // are logged and do not stop the steps that follow.
                try
                {
                    ((IChannelEvents)_serverBuilder).Release();
                }
                catch (Exception exc)
                {
                    McLogger.LogException(exc, "hn47yf847");
                }

                try
                {
                    // An empty using block disposes the menu. Because using accepts null, this
                    // also works when the menu field was never set.
                    using (_systrayMenu) { }
                }
                catch (Exception exc)
                {
                    McLogger.LogException(exc, "hkasw438thasekj");
                }

                _standaloneWindow.Dispose();
                _mobilePush.StopSendingNotifications();
            }
            catch (Exception exc)
            {
                _logger.LogException(exc, "Application builder release fail.");
            }
        }

        /// <summary>
        /// Both explicit interface properties return the server builder's values as they are, and
        /// they require Construct to have run.
        /// </summary>
        int[] IIntArrayPair.K2Arr1
        {
            get
            {
                return _serverBuilder.K2Arr1;
            }
        }

        int[] IIntArrayPair.K2Arr2
        {
            get
            {
                return _serverBuilder.K2Arr2;
            }
        }
    }

    /// <summary>
    /// Placeholder snapshot that StandaloneInfoUpdater holds until the first status change: every
    /// flag is false, every string is empty, and the port is fixed.
    /// </summary>
    public class StandaloneInfoEmpty : IStandaloneInfo
    {
        public string ServerStateString
        {
            get { return string.Empty; }
        }

        public bool IsStatusCorrect
        {
            get { return false; }
        }

        // Don't worry about available information. This is "empty" info.
        public string BallonServerState
        {
            get { return string.Empty; }
        }

        public int ServerPort
        {
            // 8080 is also the port StandaloneInfo reports when it has no server info.
            get { return 8080; } 
        }

        public bool IsServerActive
        {
            get { return false; }
        }

        public bool IsServerNotConfigured
        {
            get { return false; }
        }

        public bool IsCanConfigureServer
        {
            get { return false; }
        }

        public bool IsInvalidServer
        {
            get { return false; }
        }

        public bool IsAnyChannelExist
        {
            get { return false; }
        }

        public bool IsLicenceCorrect
        {
            get { return false; }
        }

        public string GetStandaloneInfoString()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Sets the guardian's state at startup. In NVR mode it also runs a background thread that
    /// terminates the app once no guardian process can be found.
    /// </summary>
    public class GuardianHelper
    {
        private Thread _nvrGuardianHeartbeatTread;
        private readonly bool _isNvr;
        private readonly NvrHelper _nvrHelper;
        private readonly IAppTerminator _appTerminator;
        private readonly IManagedProcessService _managedProcessService;
        /// <summary>
        /// Volatile because the heartbeat thread both writes and reads it across loop passes. Start
        /// sets it to true again before starting the thread.
        /// </summary>
        private volatile bool _nvrCheackGuardianHeartbeat = true;

        public GuardianHelper(NvrHelper nvrHelper, IAppTerminator appTerminator, IManagedProcessService managedProcessService)
        {
            _nvrHelper = nvrHelper;
            _isNvr = nvrHelper.IsNvrMode;
            _appTerminator = appTerminator;
            _managedProcessService = managedProcessService;
        }

        /// <summary>
        /// Does nothing under a debugger. Any exception from setting the state or starting the
        /// thread is logged and not rethrown.
        /// </summary>
        public void Start()
        {
            if (Debugger.IsAttached)
            {
                return;
            }

            try
            {
                if (_isNvr)
                {
                    Guardian.SetNvrState();
                    _nvrCheackGuardianHeartbeat = true;
                    _nvrGuardianHeartbeatTread = ThreadUtils.CreateThread(NvrGuardianHeartBeat, "Nvr Guardian Heartbeat Thread");
                    _nvrGuardianHeartbeatTread.Start();
                }
                else
                {
                    Guardian.SetNormalState();
                }
            }
            catch (Exception exc)
            {
                McLogger.LogException(exc, "start guardian process");
            }
        }

        /// <summary>
        /// Every 1500 ms, looks up the guardian processes by name. When the result is null or
        /// empty, it clears the flag, logs, and synchronously asks the terminator on the UI thread
        /// to exit with code 0. If the guardian disappears, the next lookup finds zero processes
        /// and the app terminates within about 1.5 s. A failed lookup is logged and the loop
        /// continues.
        /// </summary>
        private void NvrGuardianHeartBeat()
        {
            try
            {
                while (_nvrCheackGuardianHeartbeat)
                {
                    Process[] guardianProcesses = null;
                    try
                    {
                        try
                        {
                            guardianProcesses = _managedProcessService.GetProcessesByName(new ProcessName(ProcessNames.Guardian));
                            if (guardianProcesses == null || guardianProcesses.Length == 0)
                            {
                                _nvrCheackGuardianHeartbeat = false;
                                McLogger.LogError(String.Format
                                    ("Сняли флаг контроля _nvrCheackGuardianHeartbeat = {0} ", _nvrCheackGuardianHeartbeat));
                                GUIcommon.InvokeIfRequired(() =>
                                {
                                    _appTerminator.Terminate(0, "nvr firmware update");
                                });
                            }
                        }
                        catch (Exception exc)
                        {
                            McLogger.LogException(exc, "wdklwqkdlwqkdkdlwqkdlkdl");
                        }
                    }
                    finally
                    {
                        // The process objects found on this pass are disposed every time, even
                        // when the lookup or the termination threw. Each disposal is guarded on
                        // its own.
                        if (guardianProcesses != null)
                            foreach (var guardianProcess in guardianProcesses)
                            {
                                try
                                {
                                    if (guardianProcess != null)
                                        guardianProcess.Dispose();
                                }
                                catch (Exception exc)
                                {
                                    McLogger.LogException(exc, "ekdfjkeweofjkwefnweifheuif");
                                }
                            }
                    }
                    // Leaves right after the pass that cleared the flag, without the extra sleep.
                    if (!_nvrCheackGuardianHeartbeat)
                        break;
                    Thread.Sleep(1500);
                }
            }
            catch (Exception exc)
            {
                McLogger.LogException(exc, "nwdnewkldnlwek");
            }
        }
    }

    /// <summary>
    /// Maps one ServerInfoEx snapshot onto the status flags the window shows.
    /// </summary>
    public class StandaloneInfo : IStandaloneInfo
    {
        private readonly ServerInfoEx _serverInfo;

        public StandaloneInfo(ServerInfoEx serverInfo)
        {
            _serverInfo = serverInfo;
        }

        public string ServerStateString
        {
            get
            {
                // The Unknown state shows as an empty string; every other state shows its
                // localized enum description. BallonServerState below uses the same mapping.
                if (_serverInfo.ServerState == ServerStates.Unknown)
                    return string.Empty;

                return EnumDescriptionProvider.GetLocalizedDescription(_serverInfo.ServerState);
            }
        }

        public bool IsStatusCorrect
        {
            get { return _serverInfo.IsServerStatusCorrect(); }
        }

        public string BallonServerState
        {
            get
            {
                if (_serverInfo.ServerState == ServerStates.Unknown)
                    return string.Empty;

                return EnumDescriptionProvider.GetLocalizedDescription(_serverInfo.ServerState);
            }
        }

        public int ServerPort
        {
            get { return _serverInfo == null ? 8080 : _serverInfo.ServerPort; }
        }

        public bool IsServerActive
        {
            // Active only in the Started state; null info counts as inactive.
            get { return _serverInfo != null && _serverInfo.ServerState == ServerStates.Started; }
        }

        public bool IsCanConfigureServer
        {
            get { return _serverInfo != null && _serverInfo.ServerState == ServerStates.Unconfigured; }
        }

        /// <summary>
        /// Invalid for Unconfigured, Invalid or NoLicense, so an Unconfigured server is both
        /// configurable and invalid at once.
        /// </summary>
        public bool IsInvalidServer
        {
            get
            {
                return _serverInfo != null
                       && (_serverInfo.ServerState == ServerStates.Unconfigured
                           || _serverInfo.ServerState == ServerStates.Invalid
                           || _serverInfo.ServerState == ServerStates.NoLicense);
            } 
        }
        
        public bool IsLicenceCorrect
        {
            // True for every state of non-null info except Unconfigured.
            get { return _serverInfo != null && _serverInfo.ServerState != ServerStates.Unconfigured; }
        }

        public string GetStandaloneInfoString()
        {
            return _serverInfo.GetServerInfoStringForLicenseDialog();
        }
    }

    /// <summary>
    /// Holds the latest status snapshot and announces changes. A timer ticks every second on the
    /// main dispatcher, rebuilds the snapshot only when ServerStatusTracker reports a change, and
    /// raises StandaloneInfoChanged on the UI thread.
    /// </summary>
    public class StandaloneInfoUpdater : IStandaloneInfoGetter
    {
        private readonly IServerInfoGetter _serverInfoGetter;
        private readonly ITimer _updateTimer;
        private IStandaloneInfo _info;

        public event StandaloneInfoChangedHandler StandaloneInfoChanged;

        /// <summary>
        /// Never returns null, because the constructor sets an empty snapshot before the first
        /// change.
        /// </summary>
        public IStandaloneInfo GetStandaloneInfo()
        {
            return _info;
        }

        public void StopUpdate()
        {
            _updateTimer.Stop();
        }

        public void StartUpdate()
        {
            _updateTimer.Start();
        }

        /// <summary>
        /// Null arguments are rejected. The timer is created already running, so StartUpdate is
        /// needed only after StopUpdate.
        /// </summary>
        public StandaloneInfoUpdater(IServerTimerFactory serverTimerFactory, IServerInfoGetter serverInfoGetter)
        {
            if (serverTimerFactory == null)
                throw new ArgumentNullException("serverTimerFactory");

            if (serverInfoGetter == null)
                throw new ArgumentNullException("serverInfoGetter");

            _serverInfoGetter = serverInfoGetter;
            _info = new StandaloneInfoEmpty();

            _updateTimer = serverTimerFactory.CreateAndStartTimer(
                TimeSpan.FromSeconds(1),
                SDKCommon.DefaultPluginDispatcherPriority,
                UpdateStatusTick,
                AppContainer.GetMainDispatcher());
        }

        private void UpdateStatusTick(object sender, EventArgs e)
        {
            try
            {
                // Returns before building anything when the tracker reports no change, so most
                // ticks cost only this check.
                if (!ServerStatusTracker.IsStatusChanged())
                    return;

                var serverInfo = _serverInfoGetter.GetServerInfo();

                _info = new StandaloneInfo(serverInfo);

                GUIcommon.BeginInvokeIfRequired(() =>
                {
                    // The lambda reads the _info field when it runs, not when it is queued. If a
                    // later tick has already replaced the field, handlers receive the newer
                    // snapshot.
                    StandaloneInfoChanged?.Invoke(_info);
                });
            }
            catch (Exception exc)
            {
                // Exceptions are logged here, so a failing tick does not propagate into the
                // dispatcher.
                McLogger.LogException(exc, "asopkoskqwoskqo");
            }
        }
    }

    /// <summary>
    /// Tray icon with a context menu of Show, a separator and Stop. The Show item and a left
    /// double-click raise ShowAndActivateEvent; the Stop item raises CloseAndStopEvent. When the
    /// debug option disables the tray, no controls are created and every method does nothing.
    /// </summary>
    public class SystrayMenu : IDisposable, ISystrayMenu
    {
        private System.Windows.Forms.NotifyIcon _trayNotifyIcon;
        private System.Windows.Forms.ContextMenu _contextMenu;
        private System.Windows.Forms.MenuItem _menuItemShowWindow;
        private System.Windows.Forms.MenuItem _menuItemSeparator;
        private System.Windows.Forms.MenuItem _menuItemStopApp;
        private bool _disposed;

        public event EventHandler CloseAndStopEvent;
        public event EventHandler ShowAndActivateEvent;

        public SystrayMenu()
        {
            if (!DebugParams.Instance.DebugVisualizationParams.DisableIconTray)
                Initialize();
        }

        /// <summary>
        /// Shows the balloon for 1000 ms. An empty text is logged as an error, and without an icon
        /// the call does nothing.
        /// </summary>
        public void ShowBallonInTray(string ballonTipText)
        {
            if (!String.IsNullOrEmpty(ballonTipText))
            {
                if (_trayNotifyIcon != null)
                {
                    _trayNotifyIcon.BalloonTipText = ballonTipText;
                    _trayNotifyIcon.ShowBalloonTip((int)TimeSpan.FromSeconds(1).TotalMilliseconds);
                }
            }
            else
            {
                McLogger.LogError("Invalid text then show balloon in tray");
            }
        }

        public void Dispose()
        {
            // Repeated calls return here. The first call unhooks the handlers and detaches the
            // menu from the icon before disposing the icon, then disposes the menu and each item.
            if (_disposed)
                return;

            if (_trayNotifyIcon != null)
            {
                _trayNotifyIcon.MouseDoubleClick -= TrayNotifyIconClick;
                _trayNotifyIcon.ContextMenu = null;
                _trayNotifyIcon.Icon = null;
                _trayNotifyIcon.Dispose();
                _trayNotifyIcon = null;
            }

            if (_contextMenu != null)
            {
                _contextMenu.MenuItems.Clear();
                _contextMenu.Dispose();
                _contextMenu = null;
            }

            if (_menuItemSeparator != null)
            {
                _menuItemSeparator.Dispose();
                _menuItemSeparator = null;
            }

            if (_menuItemStopApp != null)
            {
                _menuItemStopApp.Click -= MenuItemStopAppClick;
                _menuItemStopApp.Dispose();
                _menuItemStopApp = null;
            }

            if (_menuItemShowWindow != null)
            {
                _menuItemShowWindow.Click -= MenuItemShowWindowClick;
                _menuItemShowWindow.Dispose();
                _menuItemShowWindow = null;
            }

            GC.SuppressFinalize(this);
            _disposed = true;
        }

        private void Initialize()
        {
            try
            {
                // The icon is hidden in demo mode. If building fails partway, the error is logged
                // and Dispose still copes with the fields left null.
                _trayNotifyIcon = new System.Windows.Forms.NotifyIcon
                {
                    Icon    = Properties.Resources.Brirarel,
                    BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info,
                    BalloonTipTitle = "Brirarel",
                    Text = "Brirarel",
                    Visible = !GeneralConfig.IsDemoMode()
                };

                _contextMenu = new System.Windows.Forms.ContextMenu();

                _menuItemShowWindow = new System.Windows.Forms.MenuItem(Strings.DordeTec.StatusWindow.ShowWindowMenuItem);
                // WinForms draws a MenuItem whose text is a single dash as a separator line.
                _menuItemSeparator = new System.Windows.Forms.MenuItem("-");
                _menuItemStopApp = new System.Windows.Forms.MenuItem(Strings.DordeTec.StatusWindow.StopNExitMenuItem);

                _contextMenu.MenuItems.Add(_menuItemShowWindow);
                _contextMenu.MenuItems.Add(_menuItemSeparator);
                _contextMenu.MenuItems.Add(_menuItemStopApp);

                _trayNotifyIcon.ContextMenu = _contextMenu;

                _menuItemShowWindow.Click += MenuItemShowWindowClick;
                _menuItemStopApp.Click += MenuItemStopAppClick;
                _trayNotifyIcon.MouseDoubleClick += TrayNotifyIconClick;
            }
            catch (Exception exc)
            {
                McLogger.LogException(exc, "Initialize NotifyIcon in tray");
            }
        }

        private void MenuItemShowWindowClick(object sender, EventArgs e)
        {
            OnShowAndActivateEvent();
        }

        private void TrayNotifyIconClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only a left double-click opens the window; double-clicks with other buttons are
            // ignored.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
                OnShowAndActivateEvent();
        }

        private void OnShowAndActivateEvent()
        {
            // The handler is copied to a local so that it cannot be removed between the null check
            // and the call.
            var handler = ShowAndActivateEvent;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void MenuItemStopAppClick(object sender, EventArgs e)
        {
            var handler = CloseAndStopEvent;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
