/*
 * Main window of the standalone server. It hosts the status view, reacts to the tray menu, and
 * controls whether a close request exits the application or only hides the window. The _canClose
 * flag carries that decision into the Closing handler. A tray exit asks for confirmation,
 * authenticates a user with shutdown rights and then sets the flag, while an ordinary close leaves
 * it false and hides the window to the tray. Another process in the same folder can ask this
 * window to show itself through an interprocess event file, and the constructor also starts client
 * autostart.
 */
namespace DordeTec
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;
    using Basic.Utils.Events;
    using Gardalor;
    using Gardalor.Bugtool.Shared;
    using Gardalor.Config;
    using Gardalor.Configurator;
    using Gardalor.GUI;
    using Gardalor.GUI.Authentication;
    using Gardalor.GUI.Bugtool;
    using Gardalor.GUI.Feedback;
    using Gardalor.Reports.DataContracts;
    using Gardalor.SelfDiagnostics.Issues;
    using GUISDK.Helpers;
    using Localization.Strings;
    using MessageBox = GUISDK.Controls.McMessageBox;
    using Strings = Localization.Strings;
    using User = Gardalor.Config.User;

    public partial class StandaloneWindow : DxHostWindow, IDisposable, IAppUpdateableWindow, IWindowLanguageChanger, global::DordeTec.Utils.Auth.IClientAuthorizationService
    {
        public event IssueEventHandler IssueHasBeenDetected;
        public event IssueEventHandler IssueHasBeenResolvedItself;

        private readonly NvrHelper _nvrHelper;
        private readonly SystrayMenu _systrayMenu;
        private readonly StandaloneInfoUpdater _standaloneInfoUpdater;
        /// <summary>
        /// Set to true only by AllowAndClose and to false by CloseClientAndHide; in the demo
        /// version the Closing handler overwrites it with the user's answer.
        /// </summary>
        private bool _canClose;
        private readonly bool _hideStandaloneStatusWindowOnStartup;
        private readonly InterproccessEventsExchange _interproccessEventsExchange;
        private readonly IAuthorizator _authorizator;
        private readonly IChannelsConfigReader _channelsConfigReader;

        public StandaloneWindow(bool hideStandaloneStatusWindowOnStartup, 
                                NvrHelper nvrHelper,
                                SystrayMenu systrayMenu,
                                StandaloneInfoUpdater standaloneInfoUpdater,
                                IAuthorizator authorizator,
                                IChannelsConfigReader channelsConfigReader,
                                IServerSelfDiagnostics serverSelfDiagnostics,
                                ClientAutostarter clientAutostarter)
        {
            // Only this argument is checked, and before InitializeComponent, so a null reader
            // fails before any UI is built.
            if (channelsConfigReader == null)
            {
                throw new ArgumentNullException("channelsConfigReader");
            }
            InitializeComponent();

            _hideStandaloneStatusWindowOnStartup = hideStandaloneStatusWindowOnStartup;
            _nvrHelper = nvrHelper;
            _systrayMenu = systrayMenu;
            _standaloneInfoUpdater = standaloneInfoUpdater;
            _authorizator = authorizator;
            _channelsConfigReader = channelsConfigReader;
            Title = GetProgTitle();
            
            _systrayMenu.CloseAndStopEvent += SystemTrayCloseAndStop;
            _systrayMenu.ShowAndActivateEvent += SystemTrayShowAndActivate;

            var statusWindow = new StatusWindow(_nvrHelper, _standaloneInfoUpdater, _channelsConfigReader, serverSelfDiagnostics);
            AttachContent(statusWindow);
            
            _interproccessEventsExchange = new InterproccessEventsExchange("statuswndcexchange.bin")
                                               {
                                                   EventReceived = ProcessShowStatusWindowEvent
                                               };
            // Listening begins in the constructor and stops only in AllowAndClose.
            _interproccessEventsExchange.StartListen(false);

            SourceInitialized += StandaloneWindowSourceInitialized;
            Loaded += StandaloneWindow_Loaded;
            Closing += StandaloneWindow_Closing;

            // Called last; it returns at its first await, so the constructor does not wait for the
            // server to come online.
            clientAutostarter.LaunchClientIfNeeded();
        }

        public void Dispose()
        {
        }
        
        private void ProcessShowStatusWindowEvent(object sender, EventArg<InterprocessEventBase> arg)
        {
            try
            {
                // Events of any other type are ignored.
                var notify = arg.Value as ShowStatusWindowNotify;
                if (notify == null)
                {
                    return;
                }
                
                if (String.IsNullOrEmpty(notify.InitiatorFullPath)) { return; }
                var notifyDir = Path.GetDirectoryName(notify.InitiatorFullPath);
                
                var localExecuteDir = Path.GetDirectoryName(PlatformInfo.ExecuteFullFileName);

                // Only a request from an executable in the same directory as this one shows the
                // window; the comparison is case-sensitive, so paths that differ only in letter
                // case count as different.
                if (!String.Equals(notifyDir, localExecuteDir, StringComparison.InvariantCulture)) { return; }

                GUIcommon.BeginInvokeIfRequired(CheckClientDialogAndShowWindow);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "sdjiosjqwidhsqwuidhuqwdhiwshdiq");
            }
        }

        /// <summary>
        /// Вызывается при создании окна
        /// </summary>
        private async void StandaloneWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is StandaloneWindow)
                {
                    // The window is activated one second after loading; the optional hide and the
                    // start of info updates follow two seconds later.
                    await Task.Delay(1000);
                    Activate();
                    await Task.Delay(2000);

                    if (_hideStandaloneStatusWindowOnStartup)
                    {
                        Hide();
                    }

                    _standaloneInfoUpdater.StartUpdate();
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "stwndld");
            }
        }

        /// <summary>
        /// Заголовок окна
        /// </summary>
        private static string GetProgTitle()
        {
            // For example, a product version 5.0 gives "5.0 " with a trailing space outside the
            // demo, and the version followed by the demo name in the demo.
            var addendum = PlatformInfo.IsDemoVersion() ? Strings.DordeTec.StatusWindow.DemoVersionProgramName : string.Empty;
            addendum = string.Format("{0} {1}", ExeVersionInfo.GetProductVersion(), addendum);
            return addendum;
        }

        /// <summary>
        /// Функция вызывается из системного трея. Делает окно активным
        /// </summary>
        private void SystemTrayShowAndActivate(object sender, EventArgs e)
        {
            GUIcommon.InvokeIfRequired(CheckClientDialogAndShowWindow);
        }
        /// <summary>
        /// Сразу закрывает окно
        /// </summary>
        private void AllowAndClose()
        {
            // Stops the interprocess listener before the real close, so no further show requests
            // are handled afterwards.
            _interproccessEventsExchange.StopListen();
            _canClose = true;
            Close();
        }

        public void CloseClientAndHide()
        {
            // Leaves _canClose false, so the Closing handler cancels the close and hides the
            // window instead, except in the demo version, where the user is asked.
            _canClose = false;
            Close();
        }

        /// <summary>
        /// Показывает и активирует окно
        /// </summary>
        private void CheckClientDialogAndShowWindow()
        {
            Visibility = Visibility.Visible;
            Activate();
        }
        /// <summary>
        /// Запрос авторизации для возможности закрытия приложения.
        /// </summary>
        private void SystemTrayCloseAndStop(object sender, EventArgs e)
        {
            try
            {
                // Declining the confirmation leaves the application running.
                if (!GUIcommon.ConfirmDlg(this, Strings.DordeTec.StatusWindow.ExitConfirm))
                {
                    return;
                }

                var realtimeInfo = _standaloneInfoUpdater.GetStandaloneInfo();
                // When the server is reported invalid, the application exits without asking for
                // credentials.
                if (realtimeInfo.IsInvalidServer)
                {
                    AllowAndClose();
                    return;
                }

                var serverAdress = string.Format("{0}:{1}", "127.0.0.1", realtimeInfo.ServerPort);

                UserCredentials credentials;
                var authenticationService = AuthenticationServiceFactory.Create();
                var capInfo = new CaptionInfo(Strings.Configurator.ConfigStorage.StandNameClose, serverAdress);

                // This window is passed twice; it implements IClientAuthorizationService, whose
                // TryAuthorize checks the entered user. The service is disposed on both outcomes,
                // and the application exits only when authentication succeeds.
                if (!authenticationService.Authenticate(this, this, capInfo, out credentials))
                {
                    authenticationService.Dispose();
                    return;
                }

                authenticationService.Dispose();
                AllowAndClose();
            }
            catch(Exception ex)
            {
                ExceptionLogger.LogException(ex, "lkdoqwdkqpwkdp[qwkdp[");
            }
        }

        /// <summary>
        /// Запрос авторизации при закрытии клиента через меню трея
        /// </summary>
        public bool TryAuthorize(UserCredentials credentials)
        {
            User user;
            try
            {
                // Three outcomes return false with a message: a failing check, which also raises
                // IssueHasBeenDetected with the user name; no matching user; and a user whose
                // group lacks shutdown rights.
                user = _authorizator.TryGetAuthenticatedUser(credentials.ClientCredentials);
            }
            catch (Exception)
            {
                // Copied to a local so the null check and the call use the same handler.
                var issueHandler = IssueHasBeenDetected;

                if (issueHandler != null)
                {
                    var issueEventArgs = new IssueEventArgs(IssueCode.UnableToAuthenticate);

                    issueEventArgs.AddIssueParam(credentials.Username);
                    issueHandler(issueEventArgs);
                }

                GUIcommon.ShowInfo(null, Strings.Configurator.ConfigStorage.ErrorCheckUser);
                return false;
            }

            if (user == null)
            {
                GUIcommon.ShowInfo(null, Strings.Common.MsgWrongAuthentificate);
                return false;
            }

            if (!user.Group.CanShutdown)
            {
                GUIcommon.ShowInfo(this, Strings.DordeTec.StatusWindow.UserHasNoRights);
                return false;
            }

            return true;
        }

        private void StandaloneWindow_Closing(object sender, CancelEventArgs e)
        {
            // In the demo version the user's answer replaces _canClose, so a confirmed close
            // always exits, whichever path requested it, and a declined one is cancelled; the
            // questionnaire is shown before exiting.
            if (PlatformInfo.IsDemoVersion())
            {
                _canClose = GUIcommon.ConfirmDlg(this, Strings.DordeTec.StatusWindow.DemoVersionCloseConfirm);

                if (!_canClose)
                {
                    e.Cancel = true;
                    return;
                }

                DemoPresenter.ShowDemoQuestionary(this);
            }

            // This is a real exit: the close proceeds after info updates are stopped and the Excel
            // temporary folder is cleared.
            if (_canClose)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _standaloneInfoUpdater.StopUpdate();

                ExcelHelper.ClearTmpDir();
                return;
            }

            // From here on the close is always cancelled; the window is either left as it is or
            // hidden to the tray.
            e.Cancel = true;

            var currentUser = Authorizator.CurrentUser;

            // A signed-in user without shutdown rights gets a message and the window stays
            // visible; with no signed-in user the check is skipped.
            if (currentUser != null && !currentUser.Group.CanShutdown)
            {
                GUIcommon.ShowInfo(this, Strings.GUI.MainWindow.UserHaveNoRightsToCloseClient, currentUser.Name);
                return;
            }

            // In NVR mode the window is not hidden to the tray, and no balloon is shown.
            if (_nvrHelper.IsNvrMode)
            {
                return;
            }

            Hide();
            _systrayMenu.ShowBallonInTray(_standaloneInfoUpdater.GetStandaloneInfo().BallonServerState);
        }

        /// <summary>
        /// Событие до отображения окна, но после создания дескриптора окна
        /// </summary>
        private static void StandaloneWindowSourceInitialized(object sender, EventArgs e)
        {
            try
            {
                var window = (StandaloneWindow)sender;

                // Only in NVR mode is the window hidden through its native handle, right after the
                // handle exists and before the window first appears; a missing source or a zero
                // handle skips the step.
                if (!window._nvrHelper.IsNvrMode)
                {
                    return;
                }

                var src = (HwndSource)PresentationSource.FromVisual(window);
                if (src == null)
                {
                    return;
                }

                var hWnd = src.Handle;
                if (hWnd == IntPtr.Zero)
                {
                    return;
                }
                SetWindowPosJob.HideWindow(hWnd);  
            }
            catch (Exception ex)
            {
                ExceptionLogger.Logger.LogException(ex, "Standalone Source Initialized fail.");
            }
        }
    }
}
