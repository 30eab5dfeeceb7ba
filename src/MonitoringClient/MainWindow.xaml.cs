/*
 * Main window of the monitoring client. The constructor loops on a login dialog until a server
 * returns its common configuration. It then connects a state receiver to the observe view, gives
 * the auth data and configuration to the settings view, shows the observe view and starts the
 * receiver. Cancelling login, a missing configuration or any exception ends the process. Two
 * toggle buttons swap which of the two views is the single child of svContent, and closing the
 * window disposes that child if it is disposable.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ClientLib;
using Gardalor.GUI;
using Gardalor.Monitoring;
using Gardalor.MonitoringClient;
using Localization;
using SharedLIB;
using Strings = Localization.Strings.McMonitorClient.MainWindow;

namespace MonitoringClient
{
    public partial class MainWindow : Window
    {
        #region Construction

        public MainWindow()
        {
            // Runs before InitializeComponent, so login localization is initialized before the
            // XAML content is built.
            SetupLocalization();
            InitializeComponent();

            try
            {
                // Sets the UI thread's culture to the selected language, so culture-sensitive
                // formatting on this thread follows it.
                System.Threading.Thread.CurrentThread.CurrentCulture = LocalizationManager.Instance.CurrentLanguage;
                this.Title = Strings.ProgramName + " " + new VersionInfo().ProductVersion();

                MonitoringCommonConfig monCmnConfig;
                MonAuthData monAuthData;
                if (!TryLoginToMonServer(out monAuthData, out monCmnConfig))
                {
                    // Exit code 0 here covers a cancelled login and any failure caught inside the
                    // login method; the process ends without the main window being shown.
                    Environment.Exit(0);
                }
                if (monCmnConfig == null)
                {
                    Environment.Exit(0);
                }

                var systemStateReceiver = new Gardalor.MonitoringClient.SystemStateReceiver(monAuthData);

                this._observeControl = new ObserveControl();
                // Subscribed before Start is called at the end, so every state the receiver raises
                // reaches the observe view.
                systemStateReceiver.NewStateReceived += _observeControl.NewStateHandler;

                this._settingsControl = new SettingsControl();
                this._settingsControl.SetConfig(monAuthData, monCmnConfig);

                this.SwitchToObserve();
                systemStateReceiver.Start();
            }
            catch (Exception ex)
            {
                // Any failure during setup is logged and ends the process with exit code 1.
                SharedLIB.ErrorHandling.RegisterErrorAndContinueCurrentOperation(ex, "Ошибка при запуске клиента");
                Environment.Exit(1);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Пытаемся подключиться к монитринг серверу
        /// </summary>
        /// <param name="monAuthData"></param>
        /// <param name="monCmnConfig"></param>
        /// <returns>Получилось передать данные авторизации и настройки</returns>
        private bool TryLoginToMonServer(out MonAuthData monAuthData, out MonitoringCommonConfig monCmnConfig)
        {
            // Filled with the server URL only after a successful login; both outputs stay null on
            // every false return.
            var data = new MonAuthData();
            monAuthData = null;
            monCmnConfig = null;
            try
            {
                MonitoringCommonConfig monConfig = null;

                //Пытаемся подключиться пока не войдем или не нажмем кнопку "Отмена"
                ConnectionCredentials credentials = ConnectionCredentials.GetDefaultCredentials;
                AuthenticateHistoryReaderWriter readerWriter = new AuthenticateHistoryReaderWriter();
                // A fresh window and view model are built on each pass. The loop ends when a
                // configuration arrives, cancelling the dialog returns false, and exceptions not
                // caught inside reach the outer handlers.
                while (monConfig == null)
                {
                    AuthenticateWindow authorizeWnd = new AuthenticateWindow();
                    var authorizeWindowViewModel = new AuthenticateWindowViewModel(readerWriter);

                    authorizeWnd.DataContext = authorizeWindowViewModel;
                    // Closing the window on the view model's request ends ShowDialog, which blocks
                    // until then.
                    authorizeWindowViewModel.ClosingRequest += (obj, args) => authorizeWnd.Close();
                    authorizeWnd.ShowDialog();

                    if (!authorizeWindowViewModel.DialogResult)
                        return false; // отказался от авторизации

                    credentials = authorizeWindowViewModel.GetConnectionCredentials();
                    try
                    {
                        // Sends the configuration request over HTTP with empty credential strings.
                        // A reply of another type throws InvalidCastException, handled below as a
                        // retry, and a null reply leaves monConfig null, so the loop asks again.
                        monConfig = (MonitoringCommonConfig)new CommonConfigRequest(UrlBuilder.BuildUrl(credentials.ServerIp, credentials.Port, Gardalor.Network.NetworkProtocol.Http),
                                                    AuthInfo.CreateFromStrings(string.Empty, string.Empty)).Execute();

                        // Reached only after the request succeeded, so the history holds addresses
                        // that answered, written as ServerIp, a colon, then Port.
                        readerWriter.AddToHistory(credentials.ServerIp + ":" + credentials.Port);
                    }
                    catch (ServerConnectionException exc)
                    {
                        // Each handler logs its own message, shows the same disconnect notice, and
                        // lets the loop open a fresh dialog.
                        ErrorHandling.RegisterErrorAndContinueCurrentOperation(exc, "Ошибка при попытке подключения к серверу мониторинга");
                        GUIcommon.ShowInfo(this, Localization.Strings.McMonitorClient.ObserveControl.ServerDisconnect);
                    }
                    catch (FormatException exc)
                    {
                        ErrorHandling.RegisterErrorAndContinueCurrentOperation(exc, "Ошибка при формировании адреса сервера");
                        GUIcommon.ShowInfo(this, Localization.Strings.McMonitorClient.ObserveControl.ServerDisconnect);
                    }
                    catch (InvalidCastException exc)
                    {
                        ErrorHandling.RegisterErrorAndContinueCurrentOperation(exc, "Ошибка при получении конфигурации");
                        GUIcommon.ShowInfo(this, Localization.Strings.McMonitorClient.ObserveControl.ServerDisconnect);
                    }
                    catch (ArgumentException exc)
                    {
                        ErrorHandling.RegisterErrorAndContinueCurrentOperation(exc, "Ошибка при записи в историю");
                        GUIcommon.ShowInfo(this, Localization.Strings.McMonitorClient.ObserveControl.ServerDisconnect);
                    }
                }

                // Built from the credentials of the last pass, which are the ones that returned
                // the configuration.
                data.MonServerUrl = UrlBuilder.BuildUrl(credentials.ServerIp, credentials.Port, Gardalor.Network.NetworkProtocol.Http);
                monAuthData = data;
                monCmnConfig = monConfig;

                //Все хорошо
                return true;
            }
            catch (ArgumentException exc)
            {
                // These catch exceptions raised outside the inner try, such as by the URL build
                // after the loop; the method then returns false and the constructor exits.
                ErrorHandling.RegisterErrorAndContinueCurrentOperation(exc, "Ошибка при авторизации");
            }
            catch (FormatException exc)
            {
                ErrorHandling.RegisterErrorAndContinueCurrentOperation(exc, "Ошибка при авторизации");
            }

            return false;
        }

        private static void SetupLocalization()
        {
            LoginLocalizationManager.Initialize();
        }


        private void bMonitoring_Click(object sender, RoutedEventArgs e)
        {
            SwitchToObserve();
        }

        private void bSettings_Click(object sender, RoutedEventArgs e)
        {
            this.SwitchToSettings();
        }

        void SwitchToObserve()
        {
            // Clearing first keeps exactly one view in svContent. The view objects live in fields
            // and are reused, so their state survives switching.
            if (this.svContent.Children.Count > 0)
            {
                this.svContent.Children.Clear();
            }
            this.bSettings.IsChecked = false;
            this.bMonitoring.IsChecked = true;
            this.svContent.Children.Add(this._observeControl);
        }

        void SwitchToSettings()
        {
            if (this.svContent.Children.Count > 0)
            {
                this.svContent.Children.Clear();
            }
            this.bSettings.IsChecked = true;
            this.bMonitoring.IsChecked = false;
            this.svContent.Children.Add(this._settingsControl);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                // Only the view shown at close time is in svContent, so only that view is disposed
                // here; the hidden one is not visited.
                foreach (var control in this.svContent.Children)
                {
                    IDisposable disposable = control as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            catch (Exception exc)
            {
                ErrorHandling.RegisterErrorAndContinueCurrentOperation(exc, "adasfafhyjgkk");
            }
        }

        #endregion

        #region Fields

        private readonly ObserveControl _observeControl;
        private readonly SettingsControl _settingsControl;

        #endregion
    }
}
