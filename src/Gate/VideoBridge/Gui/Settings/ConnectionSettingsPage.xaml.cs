/*
 * Settings page that edits the bridge's server address, port, user name and password, and checks
 * the connection. The constructor fills the boxes from GateVideoBridgeSettings.Instance. Each box
 * writes its value back to those settings when it loses focus, and raises CredentialsChanged only
 * if the value differs. The check button reads the stored settings, not the boxes. It gets the
 * server state and a license product comparison on a worker task, then reports the result in a
 * message box.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.Config;
using Gate.VideoBridge.Common;
using static Localization.Strings.Plugins.Integration.Gate;
using Strings = Localization.Strings;

namespace Gate.VideoBridge.Gui.Settings
{
    /// <summary>
    /// Логика взаимодействия для ConnectionSettingsPage.xaml
    /// </summary>
    public partial class ConnectionSettingsPage : UserControl
    {
        /// <summary>
        /// Raised once for each changed field, after the new value is already stored in
        /// GateVideoBridgeSettings.Instance; all four fields raise this same event.
        /// </summary>
        public event Action CredentialsChanged;

        public ConnectionSettingsPage()
        {
            InitializeComponent();

            ServerAddress.Text = GateVideoBridgeSettings.Instance.ServerIp;
            ServerPort.Text = GateVideoBridgeSettings.Instance.ServerPort.ToString();
            UserName.Text = GateVideoBridgeSettings.Instance.UserName;
            Password.Password = GateVideoBridgeSettings.Instance.UserPassword;
        }

        /// <summary>
        /// An async void click handler: the blocking server calls run on a worker task, and the
        /// code after the await resumes on the UI thread, which is needed for the Cursor and
        /// MessageBox calls.
        /// </summary>
        private async void CheckConnection(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;

            bool isConnectionEstablished = false;
            string connectionResultMessage = string.Empty;
            ServerStates serverState = ServerStates.Undefined;

            ProductTypeCompareResult productTypeCompareResult = null;

            // Results come out through captured locals; all exceptions are caught inside the task,
            // so the await never throws and the cursor is always restored.
            await Task.Run(() =>
            {
                try
                {
                    serverState = ServerBridge.GetServerState();
                    // Runs only if the state query succeeded; if either call throws,
                    // isConnectionEstablished stays false and only the exception message is shown.
                    productTypeCompareResult = GetProductTypeCompareResult();
                    isConnectionEstablished = true;
                }
                catch (Exception ex)
                {
                    connectionResultMessage = ex.Message;
                }
            });

            Cursor = Cursors.Arrow;

            // This early return keeps productTypeCompareResult from being dereferenced while it is
            // still null after a failure.
            if (!isConnectionEstablished)
            {
                MessageBox.Show(connectionResultMessage, Strings.Plugins.Integration.Gate.GateVideoBridge.Settings.ConnectionSettings.ConnectionChecking.Error, 
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The server state is reported only when the product types match; otherwise the
            // comparison's own message is shown as an error.
            if (productTypeCompareResult.IsOk)
            {
                connectionResultMessage = GetConnectionResultMessage(serverState);

                MessageBox.Show(connectionResultMessage,
                    Strings.Plugins.Integration.Gate.GateVideoBridge.Settings.ConnectionSettings.ConnectionChecking.CheckConnectionDialogTitle,
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show(productTypeCompareResult.Message, Strings.Plugins.Integration.Gate.GateVideoBridge.Settings.ConnectionSettings.ConnectionChecking.Error, 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Puts the "server accessible" text, a newline and a localized line for the state
        /// together, for example Active gives the accessible text followed by the active-state
        /// text; any value not listed returns only the accessible text.
        /// </summary>
        private static string GetConnectionResultMessage(ServerStates serverStates)
        {
            string connectionResultMessage = Strings.Plugins.Integration.Gate.GateVideoBridge.Settings.ConnectionSettings.ConnectionChecking.ServerAccessible;

            switch (serverStates)
            {
                case ServerStates.Active:
                    return string.Format("{0}{1}{2}", connectionResultMessage, Environment.NewLine,
                        Strings.Plugins.Integration.Gate.GateVideoBridge.Settings.ConnectionSettings.ConnectionChecking.ServerStateActive);

                case ServerStates.ConfigurationError:
                    return string.Format("{0}{1}{2}", connectionResultMessage, Environment.NewLine,
                        Strings.Plugins.Integration.Gate.GateVideoBridge.Settings.ConnectionSettings.ConnectionChecking.ServerStateIncorrectConfig);

                case ServerStates.InvalidLicense:
                    return string.Format("{0}{1}{2}", connectionResultMessage, Environment.NewLine,
                        Strings.Plugins.Integration.Gate.GateVideoBridge.Settings.ConnectionSettings.ConnectionChecking.ServerStateLicenceError);

                case ServerStates.ArchiveDisaster:
                    return string.Format("{0}{1}{2}", connectionResultMessage, Environment.NewLine,
                        Strings.Plugins.Integration.Gate.GateVideoBridge.Settings.ConnectionSettings.ConnectionChecking.ServerStateArchiveFilesCorrupted);

                case ServerStates.Undefined:
                    return string.Format("{0}{1}{2}", connectionResultMessage, Environment.NewLine,
                        Strings.Plugins.Integration.Gate.GateVideoBridge.Settings.ConnectionSettings.ConnectionChecking.ServerStateUndefined);

                case ServerStates.NotConfigured:
                    return string.Format("{0}{1}{2}", connectionResultMessage, Environment.NewLine,
                        Strings.Plugins.Integration.Gate.GateVideoBridge.Settings.ConnectionSettings.ConnectionChecking.ServerStateNotConfigured);

                case ServerStates.PortAlreadyUsed:
                    return string.Format("{0}{1}{2}", connectionResultMessage, Environment.NewLine,
                        Strings.Plugins.Integration.Gate.GateVideoBridge.Settings.ConnectionSettings.ConnectionChecking.ServerStatePortAlreadyUsed);
                default:
                    return connectionResultMessage;
            }
        }

        /// <summary>
        /// Builds the server URLs from the stored IP and port, then opens a ClientSession only long
        /// enough to read its user name and encrypted password. It passes them with the local
        /// product type to LicenseManager.CompareProductTypes, and the encrypted password is given
        /// twice.
        /// </summary>
        private static ProductTypeCompareResult GetProductTypeCompareResult()
        {
            string ip = GateVideoBridgeSettings.Instance.ServerIp;
            int port = GateVideoBridgeSettings.Instance.ServerPort;
            string serverAddress = UserCommonSettings.GetServerAdress(ip, port);
            var urls = new ServerUrls(serverAddress);
            ServerInfoRequest serverInfoRequest = new ServerInfoRequest(urls);
            string username;
            string encPassword;
            using (ClientSession clientSession = new ClientSession(serverInfoRequest))
            {
                encPassword = clientSession.EncryptedUserPassword;
                username = clientSession.UserName;
            }

            var productTypeCompareResult = LicenseManager.Instance.CompareProductTypes(LicenseManager.GetLocalProductType(), username, encPassword, encPassword, Strings.Plugins.Integration.Gate.GateVideoBridge.ProgramName);

            return productTypeCompareResult;
        }

        /// <summary>
        /// This handler and the ones below compare before writing, so moving focus through a box
        /// without editing it raises no CredentialsChanged.
        /// </summary>
        private void OnUserBoxLostFocus(object sender, RoutedEventArgs e)
        {
            if (GateVideoBridgeSettings.Instance.UserName == UserName.Text)
            {
                return;
            }

            GateVideoBridgeSettings.Instance.UserName = UserName.Text;
            CredentialsChanged?.Invoke();
        }

        private void OnPasswordBoxLostFocus(object sender, RoutedEventArgs e)
        {
            if (GateVideoBridgeSettings.Instance.UserPassword == Password.Password)
            {
                return;
            }

            GateVideoBridgeSettings.Instance.UserPassword = Password.Password;
            CredentialsChanged?.Invoke();
        }

        private void OnIpBoxLostFocus(object sender, RoutedEventArgs e)
        {
            if (GateVideoBridgeSettings.Instance.ServerIp == ServerAddress.Text)
            {
                return;
            }

            GateVideoBridgeSettings.Instance.ServerIp = ServerAddress.Text;
            CredentialsChanged?.Invoke();
        }

        private void OnPortBoxLostFocus(object sender, RoutedEventArgs e)
        {
            int port;
            // The TryParse result is ignored, so text that is not a number, such as "abc", stores
            // port 0 and raises the event unless the port was already 0; the box keeps showing the
            // typed text.
            int.TryParse(ServerPort.Text, out port);

            if (GateVideoBridgeSettings.Instance.ServerPort == port)
            {
                return;
            }

            GateVideoBridgeSettings.Instance.ServerPort = port;
            CredentialsChanged?.Invoke();
        }
    }
}
