/*
 * Runs the bridge's configuration synchronization on a worker thread, and ties client windows to
 * the lifetime of external processes. SyncThread's thread first releases open windows and
 * real-time channels. It then polls the server until a configuration arrives, sets up and
 * restricts the current user, authorizes, and refreshes the camera list. A server configuration
 * change whose id and revision both differ from the stored snapshot triggers Restart, which posts
 * Stop then Start to the UI dispatcher. WindowClosingSynchronizer maps windows to process ids: a
 * background thread closes a window whose process is gone, and closing a window kills its process.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using Gate.VideoBridge.Gui;
using Gate.VideoBridge.Gui.Settings;
using Gate.VideoBridge.Services;
using GUISDK.Helpers;


namespace Gate.VideoBridge.Common
{
    using Gardalor.Configurator;
    using ClientLib = ClientConfigHolder;
    using Logger = Gate.VideoBridge.Log;

    public class SyncThread
    {
        public static SyncThread Instance;


        private readonly ICommonConfigController _commonConfigController;
        private readonly ClientWindowsVideoSystemContext _context;
        private readonly WindowPresenterService _windowPresenterService;
        private readonly RtChannelsProvider _rtChannelsProvider;


        static SyncThread()
		{
		}

        /// <summary>
        /// Builds and initializes a client system context and registers for configuration-changed
        /// system events. The synchronization thread itself is not started until Start is called.
        /// </summary>
        public SyncThread(ICommonConfigController commonConfigController, RtChannelsProvider rtChannelsProvider, WindowPresenterService windowPresenterService, ServerUrlStorage connectionServersUrlsStorage)
        {
            _commonConfigController = commonConfigController;
            _rtChannelsProvider = rtChannelsProvider;
            _windowPresenterService = windowPresenterService;
            // The target field is static, so each new instance overwrites the value stored by the
            // previous one.
            _connectionServersUrlsStorage = connectionServersUrlsStorage;

            var contextBuilder = ClientSystemContextFactory.GetInstance().CreateBuilder();
            _context = contextBuilder.Build();
            _context.Initialize();

            // Removes any registration under the fixed subscriber id before adding one, so only
            // the current handler is bound to that id.
            _clientRealTimeSystemEventsChannel.UnsubscribeEvents(_systemEventsSubscriberId);
            _clientRealTimeSystemEventsChannel.SubscribeEvents(_systemEventsSubscriberId, new SystemEventsSubscriber(
                SelectedItems<Guid>.CreateSelective(typeof(CmnConfigChangedEvent).GUID),
                CmnConfigChangeEventHandler));
        }

        private readonly IClientRealTimeSystemEventsChannel _clientRealTimeSystemEventsChannel = new ClientRealTimeSystemEventsChannel();
        private readonly Guid _systemEventsSubscriberId = new Guid("A066CFF0-8DFE-4F2A-B8E4-8E662F555038");

        /// <summary>
        /// Only CmnConfigChangedEvent payloads pass through; any other raw event type is ignored.
        /// The controller is then told the change is critical, which is how OnServerConfigChanged
        /// gets raised once SyncThreadFunc has subscribed it.
        /// </summary>
        private void CmnConfigChangeEventHandler(object sender, NewChannelEventEventArgs ea)
        {
            var cmnConfigChangedEvent = ea.ChEvent.RawEvent as CmnConfigChangedEvent;
            if(cmnConfigChangedEvent == null)
                return;
            _commonConfigController.OnConfigChangedCritical();
        }


        /// <summary>
        /// Compares the freshly read configuration against the snapshot taken in SetupCurrentUser
        /// and restarts only when both identifiers differ.
        /// </summary>
        private void OnServerConfigChanged()
        {
            var cmnConfig = _commonConfigController.GetCommonConfig();
            // For example, stored Id 5 / RevId 3 against new Id 5 / RevId 4 returns here, while
            // new Id 6 / RevId 4 goes on to restart.
            if (cmnConfig.Id == _cmnConf.Id)
                return;
            if (cmnConfig.RevId == _cmnConf.RevId)
                return;

            // The notification, log and restart run on the UI dispatcher because they touch the
            // application's windows.
            Application.Current.Dispatcher.BeginInvoke((Action)delegate
            {
#pragma warning disable 612
                Kostyl.ShowConfigurationChangedBalloonTip();
                Logger.PrintMessage("A configuration has changed, global restarting...");
#pragma warning restore 612
                // This pause happens before Restart queues Stop and Start.
                ThreadUtils.SleepSmart(1000); // 1 sec
                Restart();
            }, SDKCommon.DefaultPluginDispatcherPriority);
        }


        private ThreadWrapper _syncThread;
        /// <summary>
        /// Snapshot of the common configuration taken when the user is set up. It serves as the
        /// baseline for change detection in OnServerConfigChanged.
        /// </summary>
        private CommonConfig _cmnConf;
        private static ServerUrlStorage _connectionServersUrlsStorage;

        /// <summary>
        /// Exceptions are logged and swallowed, so a failure here does not stop SyncThreadFunc from
        /// continuing with authorization.
        /// </summary>
        private void SetupCurrentUser()
        {
            try
            {
                _cmnConf = ClientLib.ClientCmnConfig;

                //устанавливаем текущего пользователя системы
                var userCredentials = new UserCredentials(
                        GateVideoBridgeSettings.Instance.ServerIp,
                        GateVideoBridgeSettings.Instance.ServerPort,
                        GateVideoBridgeSettings.Instance.UserName,
                        GateVideoBridgeSettings.Instance.UserPasswordHash,
                        UserType.Native);

                GuiSystemContext.SetCurrentUser(userCredentials);
                // If no user could be set, the group restrictions below are skipped.
                if (GuiSystemContext.CurrentUser == null)
                    return;
                GuiSystemContext.CurrentUser.Group.CanChangeChannelMode = false;
                GuiSystemContext.CurrentUser.Group.CanManageRec = false;
            }
            catch (Exception ex)
            {
                Logger.PrintMessageAndException(ex, string.Empty);
            }
        }   

        private void SyncThreadFunc(ThreadArgs threadArgs)
        {
            // Detach runs first so windows and real-time channels from a previous run are released
            // before new configuration is loaded.
            try
            {
                //освобождаем ресурсы
                Detach();

                Logger.PrintMessage("Receiving a configuration...");
                // Retries every 500 ms until the server returns a configuration or the thread is
                // canceled.
                while (threadArgs.IsNotCanceled && !ServerBridge.Instance.GetConfigFromServer())
                {
                    ThreadUtils.SleepSmart(500);
                }

                SetupCurrentUser();

                // This handler is added on every run. Stop removes it, so a Restart does not leave
                // duplicate subscriptions.
                _commonConfigController.ConfigOnServerChangedCritical += OnServerConfigChanged;

                Logger.PrintMessage("Ok");
                Logger.PrintMessage("Receiving info-channels...");

                ClientLib.Authorize(AuthInfo.CreateFromStrings(GateVideoBridgeSettings.Instance.UserName, GateVideoBridgeSettings.Instance.UserPasswordHash));

                Logger.PrintMessage("Ok");

                SettingsForm.Instance.UpdateCameras();
            }
            catch (ThreadInterruptedException)
            {
            }
            catch (ThreadAbortException)
            {
                Logger.PrintMessage("A synchronization thread has exited by force.");
            }
            catch (Exception e)
            {
                Logger.PrintMessageAndException(e, "An exception occurred while running a synchronization thread, global restarting...");
                // Any other failure schedules a full Stop/Start cycle instead of leaving the
                // bridge half-synchronized.
                Application.Current.Dispatcher.BeginInvoke((Action)Restart, SDKCommon.DefaultPluginDispatcherPriority);
            }
        }

        public void Start()
        {
            // Stores the wrapper so Stop can interrupt this thread later.
            _syncThread = ThreadWrapper.Run(SyncThreadFunc, "SyncThread");
        }

        public void Stop()
        {
            try
            {
                try
                {
                    // Unsubscribing first keeps a configuration change from triggering Restart
                    // while the thread is being torn down.
                    _commonConfigController.ConfigOnServerChangedCritical -= OnServerConfigChanged;
                    _syncThread?.InterruptAndStop();
                    _syncThread = null;
                }
                finally
                {
                    // Placed in finally so windows and channels are released even if stopping the
                    // thread throws.
                    Detach();
                }
            }
            catch (Exception e)
            {
                Logger.PrintMessageAndException(e, string.Empty);
            }
        }

      
        /// <summary>
        /// Posts Stop and Start together to the UI dispatcher, so they run as one step, in that
        /// order.
        /// </summary>
        public void Restart()
        {
            Application.Current.Dispatcher.BeginInvoke((Action)delegate
            {
                Stop();
                Start();
            }, SDKCommon.DefaultPluginDispatcherPriority);
        }


        private void Detach()
        {
            try
            {
                _windowPresenterService.CloseAllWindows();
                _rtChannelsProvider.Dispose();
            }
            catch (Exception e)
            {
                Logger.PrintMessageAndException(e, string.Empty);
            }
        }
    }

    /// <summary>
    /// Binds each window to the process id it depends on, so the two are closed together, whichever
    /// goes first.
    /// </summary>
    public class WindowClosingSynchronizer
    {
        /// <summary>
        /// Задержка для потока, проверяющего не завершается ли наш процесс. Чем меньше задержка, тем выше отзывчивость программы, но выше нагрузка на процессор.
        /// </summary>
        private const int ObserverTerminationWatchingThreadDelay = 100;


        private readonly Thread _observerTerminationWatchingThread;
        /// <summary>
        /// ConcurrentDictionary lets the watcher thread enumerate and remove entries while the UI
        /// thread adds or updates them.
        /// </summary>
        private readonly ConcurrentDictionary<Window, int> _windowProcessIdBindings = new ConcurrentDictionary<Window, int>();


        public WindowClosingSynchronizer()
        {
            // A background thread does not keep the application alive on exit.
            _observerTerminationWatchingThread = new Thread(WatchObserverTerminationThreadFunc) { IsBackground = true };
            _observerTerminationWatchingThread.Start();
        }


        /// <summary>
        /// Calling this again for the same window only replaces its process id; the Closed handler
        /// is attached once. For example, binding with 10 and then 20 leaves one handler and id 20.
        /// </summary>
        public void SynchronizeClosing(Window window, int observerProcessId)
        {
            int _;
            if (_windowProcessIdBindings.TryGetValue(window, out _))
            {
                // The update succeeds only if the value still equals the one just read. If another
                // thread changed it in between, the update is silently skipped.
                _windowProcessIdBindings.TryUpdate(window, observerProcessId, _);
            }
            else
            {
                window.Closed += OnWindowClosed;
                _windowProcessIdBindings.TryAdd(window, observerProcessId);
            }
        }


        /// <summary>
        /// Polls forever at the configured delay; an exception is logged and the loop continues.
        /// </summary>
        private void WatchObserverTerminationThreadFunc()
        {
            while (true)
            {
                try
                {
                    WatchAllBoundProcesses();
                    Thread.Sleep(ObserverTerminationWatchingThreadDelay);
                }
                catch (Exception exception)
                {
#pragma warning disable 612
                    Logger.PrintMessageAndException(exception, "An exception occurred in a thread watching a termination of Observer.");
#pragma warning restore 612
                }
            }
        }


        private void WatchAllBoundProcesses()
        {
            // Enumerating a ConcurrentDictionary tolerates the TryRemove calls made inside this
            // loop.
            foreach (var kvp in _windowProcessIdBindings)
            {
                var processId = kvp.Value;
                try
                {
                    // GetProcessById throws ArgumentException when no process with that id is
                    // running. That exception is the signal used here.
                    Process.GetProcessById(processId);
                }
                catch (ArgumentException)
                {
                    var window = kvp.Key;
                    // The handler is detached first so that closing the window here does not try
                    // to kill an already gone process.
                    window.Closed -= OnWindowClosed;

                    // Window.Close must run on the window's own thread, hence the dispatch.
                    Invoking.InvokeIfRequired(window.Close);

                    int _;
                    _windowProcessIdBindings.TryRemove(window, out _);
                }
            }
        }


        /// <summary>
        /// Fires when the user or code closes a bound window. It removes the binding and kills the
        /// associated process.
        /// </summary>
        private void OnWindowClosed(object sender, EventArgs e)
        {
            var window = sender as Window;
            if (window == null)
                return;

            window.Closed -= OnWindowClosed;

            int processId;
            // If the window is no longer in the map, TryRemove fails and processId is left at 0.
            _windowProcessIdBindings.TryRemove(window, out processId);

            // The ArgumentException and InvalidOperationException handlers cover a process that
            // had already exited. Win32Exception means the process exists but could not be
            // terminated.
            try
            {
                var process = Process.GetProcessById(processId);
                process.Kill();
            }
            catch (ArgumentException)
            {
                Logger.PrintMessage($"Window closed. But Observer has been terminated before trying to terminate it (process ID {processId}).");
            }
            catch (Win32Exception)
            {
#pragma warning disable 612
                Logger.PrintError($"Window closed. But Observer can not be terminated (process ID {processId}).");
#pragma warning restore 612
            }
            catch (InvalidOperationException)
            {
                Logger.PrintMessage($"Window closed. But Observer has been terminated before trying to terminate it (process ID {processId}).");
            }
        }
    }
}
