/*
 * Edits the shared monitoring configuration: the list of bound monitoring servers, alarm
 * thresholds, notification switches, test mode and frequency, and SMS modem settings. SetConfig
 * loads a MonitoringCommonConfig and fills the controls from it. Later edits write back into that
 * same object. Each list entry's Tag holds its MonitoringServerSettings, and serversUrl mirrors
 * their ServerUrl values for duplicate checks, so adding, removing or renaming a server must
 * update the config, serversUrl and lbServers together. The apply button copies the checkbox and
 * radio choices into the config, stamps a new revision and sends the whole config to the server
 * named in _monAuthData.
 */
using Gardalor;
using Gardalor.ConfigProviding;
using Gardalor.GUI;
using GUISDK.Controls;
using Gardalor.Monitoring;
using Gardalor.MonitoringClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MonitoringClient
{
    using Image = System.Windows.Controls.Image;
    using SelectActionTemplate = PelsaTro.ClientUpdaters.SelectActionTemplate;

    /// <summary>
	/// Interaction logic for SettingsControl.xaml
	/// </summary>
	public partial class SettingsControl : UserControl
    {
        /// <summary>
        /// Config being edited. SetConfig replaces it with the caller's object, so later edits
        /// reach the caller's instance. The mail, SNMP and SMS dialogs receive this same object.
        /// </summary>
        private MonitoringCommonConfig _cmnConf = new MonitoringCommonConfig();

        /// <summary>
        /// Supplies MonServerUrl, the target of the apply request; replaced by SetConfig.
        /// </summary>
        private MonAuthData _monAuthData = new MonAuthData();
        /// <summary>
        /// Holds the ServerUrl ("host:port") of every server shown in lbServers and is used only to
        /// detect duplicates. It is never cleared, so entries from an earlier SetConfig call stay
        /// in it.
        /// </summary>
        private List<string> serversUrl = new List<string>();

        public SettingsControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Wraps ServerRequester.ReceiveObject so that each failure becomes a message box instead
        /// of an exception. The result stays null whenever any exception is caught, so callers must
        /// treat null as failure.
        /// </summary>
        public static object ReceiveObjFromServer(Gardalor.ClientServer.ServerRequest requestObj)
        {
            object result = null;
            
            try
            {
                result = ServerRequester.ReceiveObject(requestObj);
            }
            catch (Gardalor.ClientServer.ServerLicenseException)
            {
                // Each known server exception type gets its own localized message, shown without
                // an owner window.
                GUIcommon.ShowInfo(null, Localization.Strings.Common.MsgIncorrectLicense);
            }
            catch (Gardalor.ClientServer.ServerNotConfiguredException)
            {
                GUIcommon.ShowInfo(null, Localization.Strings.Common.MsgNotConfigured);
            }
            catch (Gardalor.ClientServer.ServerNotAuthentificatedException)
            {
                GUIcommon.ShowInfo(null, Localization.Strings.Common.MsgWrongAuthentificate);
            }
            catch (Gardalor.ClientServer.ServerAccessDeniedException)
            {
                GUIcommon.ShowInfo(null, Localization.Strings.Common.MsgNotAuthorizated);
            }
            catch (Gardalor.ClientServer.ServerRequestErrorException ex)
            {
                // Request errors are the one case where the server's own exception text is shown
                // instead of a fixed string.
                GUIcommon.ShowInfo(null, ex.Message);
            }
            catch (Gardalor.ClientServer.ServerConnectionException)
            {
                GUIcommon.ShowInfo(null, Localization.Strings.Common.MsgServerUnavailable);
            }
            catch (Gardalor.ClientServer.ServerArchiveFilesCorrupted)
            {
                GUIcommon.ShowInfo(null, Localization.Strings.Common.MsgArchiveFilesCorrupted);
            }
            catch (Gardalor.ClientServer.ServerIncorrectConfigException)
            {
                GUIcommon.ShowInfo(null, Localization.Strings.Common.MsgIncorrectConfig);
            }
            catch (Exception ex)
            {
                // Unknown exceptions are logged before being reported as an unavailable server, so
                // the cause is kept only in the log.
                Log.Err(ex, "");
                GUIcommon.ShowInfo(null, Localization.Strings.Common.MsgServerUnavailable);
            }
            return result;
        }

        /// <summary>
        /// Adds a server after checking that the address is well-formed, not already bound, and
        /// reachable with the given login. The server reaches the config and the list only when
        /// every check passes.
        /// </summary>
        private void bBindServer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!AddressHelper.IsValidAddress(tbIp.Text))
                {
                    GUIcommon.ShowInfo(null, Localization.Strings.McMonitorAgent.SettingsControl.ServerAddressIncorrectMsg);
                }
                else
                {
                    // The host and port are split out so the duplicate key is normalised. 8080 is
                    // passed as the fallback port, so an entry such as "srv" and one such as
                    // "srv:8080" compare as the same key whenever the helper applies that
                    // fallback.
                    string host = Gardalor.Util.UrlHelper.GetHostFromUrl(tbIp.Text);
                    int port = Gardalor.Util.UrlHelper.GetPortFromUrl(tbIp.Text, 8080);
                    // This "host:port" string, not connectionUrl, is what gets stored as ServerUrl
                    // and compared against serversUrl.
                    string serverUrl = host + ":" + port;
                    // The connection URL is built for HTTP only and is used just for the
                    // connectivity check below.
                    string connectionUrl = Gardalor.ClientServer.UrlBuilder.BuildUrl(host, port, Gardalor.Network.NetworkProtocol.Http);
                    if (serversUrl.Contains(serverUrl))
                    {
                        GUIcommon.ShowInfo(null, Localization.Strings.McMonitorAgent.SettingsControl.ServerAlreadyExistMsg);
                    }
                    else
                    {
                        string login = tbLogin.Text;
                        string password;
                        // A non-empty password is stored and sent as its MD5 hash. An empty
                        // password stays empty instead of being hashed, so the server sees an
                        // empty credential rather than the hash of an empty string.
                        if (tbPassword.Password != string.Empty)
                        {
                            password = MD5Helper.MD5Hash(tbPassword.Password);
                        }
                        else
                        {
                            password = string.Empty;
                        }

                        AuthInfo ai = AuthInfo.CreateFromStrings(login, password);
                        // The 60000 value is passed to ConfigProvider as-is; the probe only
                        // fetches the single-user config to prove that the address and credentials
                        // work.
                        ConfigProvider configProvider = new ConfigProvider(connectionUrl, ai, 60000);
                        // WaitDialog runs the fetch while showing a "connecting" message. A null
                        // Result means the fetch failed or returned nothing, and the method
                        // returns before anything is added.
                        using (WaitDialog dlg = new WaitDialog(this, Localization.Strings.Configurator.ConfiguratorMain.ConnectingToServer, (nh) => configProvider.GetSingleUserConfig(), false, WaitDialogStyle.Standard))
                        {
                            dlg.Run();
                            if (dlg.Result == null)
                            {
                                return;
                            }
                        }

                        // The settings store the same hashed password that was just verified, not
                        // the plain text.
                        MonitoringServerSettings serverSettings = new MonitoringServerSettings(serverUrl, login, password);

                        // The config, serversUrl and the list box are updated in this order. An
                        // exception in a later step would leave the earlier ones changed, since
                        // the catch only logs.
                        _cmnConf.ServerSettings.Add(serverSettings);
                        serversUrl.Add(serverSettings.ServerUrl);

                        // Selecting the new entry fires lbServers_SelectionChanged, which binds
                        // the checkbox group to the new server's settings.
                        lbServers.SelectedItem = AddServer(serverSettings);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Err(ex, "Ошибка при добавлении сервера");
                return;
            }
        }

        /// <summary>
        /// Removes the selected server from all three places it is kept. A null selection is a
        /// no-op.
        /// </summary>
        private void bUnbindServer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (lbServers.SelectedItem == null)
                {
                    return;
                }
                // The Tag was set by AddServer, so the cast relies on every list item having been
                // created there.
                MonitoringServerSettings monitoringServerSettings = (MonitoringServerSettings)((ListBoxItem)lbServers.SelectedItem).Tag;

                string serverUrl = monitoringServerSettings.ServerUrl;
                // List.Remove drops only the first matching string, which matches the single entry
                // that the duplicate check allows.
                serversUrl.Remove(serverUrl);

                _cmnConf.ServerSettings.Remove(monitoringServerSettings);

                lbServers.Items.Remove(lbServers.SelectedItem);
            }
            catch (Exception ex)
            {
                Log.Err(ex, "Ошибка при отключении сервера");
                return;
            }
        }

        /// <summary>
        /// Renames the selected server's ServerUrl in place. Unlike binding, the new text is not
        /// validated, probed for connectivity or checked for duplicates.
        /// </summary>
        private void bChangeAddress_Click(object sender, RoutedEventArgs e)
        {
            if (lbServers.SelectedItem == null)
            {
                return;
            }
            ListBoxItem listBoxItem = (ListBoxItem)lbServers.SelectedItem;
            MonitoringServerSettings monitoringServerSettings = (MonitoringServerSettings)listBoxItem.Tag;
            string newUrl = InputBox(this, Localization.Strings.McMonitorClient.SettingsControl.NewServerAdressInputDialog, Localization.Strings.McMonitorClient.SettingsControl.NewServerAdressInputDialogTitle, monitoringServerSettings.ServerUrl);

            // InputBox returns an empty string both on cancel and on empty input, so both leave
            // the server unchanged.
            if (string.IsNullOrEmpty(newUrl))
            {
                return;
            }
            // The old key is removed and the new one added so that serversUrl keeps matching the
            // settings objects.
            serversUrl.Remove(monitoringServerSettings.ServerUrl);
            monitoringServerSettings.ServerUrl = newUrl;
            serversUrl.Add(newUrl);
            ((TextBlock)((StackPanel)listBoxItem.Content).Children[1]).Text = newUrl;
        }

        /// <summary>
        /// Shows McInputBox on the UI thread through GUIcommon.InvokeIfRequired and returns what it
        /// produced. The local starts as string.Empty, so that is the result if the delegate never
        /// assigns it.
        /// </summary>
        public static string InputBox(Visual owner, string prompt, string title, string defValue)
        {
            string input = string.Empty;
            GUIcommon.InvokeIfRequired(delegate
                {
                    input = McInputBox.Show(owner, prompt, title, defValue);
                });
            return input;
        }

        /// <summary>
        /// Copies the dialog choices into _cmnConf, gives it a new revision and sends it. Any
        /// exception, including one from reading a null IsChecked, is logged and nothing is sent.
        /// </summary>
        private void bApplyConfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveSendSettings();
                SaveCommonSettings();
                // Revision id, number and UTC timestamp are changed before sending. For example,
                // RevNum 4 becomes 5 even if the server then rejects the request, so a retry sends
                // 6.
                _cmnConf.RevId = Guid.NewGuid();
                _cmnConf.RevNum++;
                _cmnConf.TimeStamp = DateTime.UtcNow;
                // A null reply from SendCommand counts as success. Any returned object is treated
                // as a refusal and shows the "not applied" message.
                if (ServerRequester.SendCommand(new ApplyMonitoringCommonConfigRequest(_monAuthData.MonServerUrl, _cmnConf)) == null)
                {
                    GUIcommon.ShowInfo(this, Localization.Strings.McMonitorClient.SettingsControl.ApplyConfig);
                }
                else
                {
                    GUIcommon.ShowInfo(this, Localization.Strings.McMonitorClient.SettingsControl.DontApply);
                }
            }
            catch (Exception ex)
            {
                Log.Err(ex, "Ошибка при применении конфигурации");
                return;
            }
        }

        /// <summary>
        /// Points the checkbox group's DataContext at the selected server's settings, or clears it
        /// when nothing is selected. The `as` cast also gives null when a Tag holds some other
        /// type.
        /// </summary>
        private void lbServers_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                spChbGroup.DataContext = lbServers.SelectedItem == null ? null : (((ListBoxItem)lbServers.SelectedItem).Tag as MonitoringServerSettings);
            }
            catch (Exception ex)
            {
                Log.Err(ex, "");
            }
        }

        private void lbServers_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void lbServers_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void lbServers_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Builds a list entry with a 48×48 server icon and the ServerUrl text, and adds it to
        /// lbServers. The entry is returned so the caller can select it.
        /// </summary>
        private ListBoxItem AddServer(MonitoringServerSettings serverSettings)
        {
            ListBoxItem listBoxItem = new ListBoxItem();
            StackPanel stackPanel = new StackPanel();

            stackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;

            Image image = new Image();
            image.Margin = new Thickness(2.0);
            image.Width = 48.0;
            image.Height = 48.0;
            image.Stretch = System.Windows.Media.Stretch.Fill;
            // The icon is loaded from the application's resources through a pack URI, so
            // Images/server.png must be built into the assembly.
            image.Source = new BitmapImage(new Uri("pack://application:,,,/Images/server.png"));
            RenderOptions.SetBitmapScalingMode(this, System.Windows.Media.BitmapScalingMode.HighQuality);

            TextBlock textBlock = new TextBlock();
            textBlock.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            textBlock.Text = serverSettings.ServerUrl;

            // The image must stay child 0 and the text child 1, because bChangeAddress_Click
            // updates the text through Children[1].
            stackPanel.Children.Add(image);
            stackPanel.Children.Add(textBlock);

            listBoxItem.Content = stackPanel;
            // The Tag is the only link from a list entry back to its settings object. Unbinding,
            // renaming and selection all read it.
            listBoxItem.Tag = serverSettings;
            lbServers.Items.Add(listBoxItem);

            return listBoxItem;
        }

        /// <summary>
        /// Takes ownership of the given config and auth data and fills the controls from them.
        /// Servers whose URL is already in serversUrl are skipped, so repeated calls add no
        /// duplicate list entries.
        /// </summary>
        public void SetConfig(MonAuthData authData, MonitoringCommonConfig cmnConf)
        {
            _monAuthData = authData;
            _cmnConf = cmnConf;
            try
            {
                bool isFirstConf = false;
                // Alarm checkboxes and thresholds are read only from the first server in the
                // config. The other servers only add list entries.
                foreach (MonitoringServerSettings serverSettings in _cmnConf.ServerSettings)
                {
                    // Filling list of server names
                    if (!serversUrl.Contains(serverSettings.ServerUrl))
                    {
                        serversUrl.Add(serverSettings.ServerUrl);
                        AddServer(serverSettings);
                    }

                    // Filling parameters from the first Monitoring Server
                    if (!isFirstConf)
                    {
                        cbAvailable.IsChecked = serverSettings.Alarm_is_available;
                        // A threshold of 0 means that alarm is off: the checkbox is cleared and
                        // the box shows 70 as a starting value. Any other value, such as 85,
                        // checks the box and shows "85". The same pattern follows for RAM and
                        // network.
                        if (serverSettings.Alarm_cpu == 0)
                        {
                            cbCPU.IsChecked = false;
                            tbCPU.Text = "70";
                        }
                        else
                        {
                            cbCPU.IsChecked = true;
                            tbCPU.Text = serverSettings.Alarm_cpu.ToString();
                        }
                        if (serverSettings.Alarm_ram == 0)
                        {
                            cbRam.IsChecked = false;
                            tbRam.Text = "70";
                        }
                        else
                        {
                            cbRam.IsChecked = true;
                            tbRam.Text = serverSettings.Alarm_ram.ToString();
                        }
                        if (serverSettings.Alarm_ntw == 0)
                        {
                            cbNtw.IsChecked = false;
                            tbNtw.Text = "70";
                        }
                        else
                        {
                            cbNtw.IsChecked = true;
                            tbNtw.Text = serverSettings.Alarm_ntw.ToString();
                        }
                        // Set after the first server so later iterations skip the threshold block.
                        isFirstConf = true;
                    }
                }
                // The notification switches and test settings come from the config as a whole, not
                // from any server, and are applied even when the server list is empty.
                cbIsSNMP.IsChecked = _cmnConf.SnmpTrap;
                cbIsMail.IsChecked = _cmnConf.MailSending;
                cbIsSms.IsChecked = _cmnConf.SmsSending;

                // IsDecoding true selects the complete test, false the fast test.
                // SaveCommonSettings writes the reverse mapping.
                if (_cmnConf.IsDecoding)
                {
                    rbCompleteTest.IsChecked = true;
                }
                else
                {
                    rbFastTest.IsChecked = true;
                }

                // LocalTestingInterval 0 selects high frequency and 1 medium. Every other value,
                // including 2 or any larger number, selects low.
                if (_cmnConf.LocalTestingInterval == 0)
                {
                    rbHighFreq.IsChecked = true;
                }
                else if (_cmnConf.LocalTestingInterval == 1)
                {
                    rbMedFreq.IsChecked = true;
                }
                else
                {
                    rbLowFreq.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                Log.Err(ex, "Ошибка при установке конфигурации в окно настройки");
                return;
            }
        }

        /// <summary>
        /// Writes the three notification checkboxes back into the config. IsChecked.Value throws if
        /// a checkbox is in the indeterminate state, and the apply handler catches that.
        /// </summary>
        private void SaveSendSettings()
        {
            _cmnConf.SnmpTrap = cbIsSNMP.IsChecked.Value;
            _cmnConf.MailSending = cbIsMail.IsChecked.Value;
            _cmnConf.SmsSending = cbIsSms.IsChecked.Value;
        }

        /// <summary>
        /// Maps the test mode and frequency radio buttons back to IsDecoding and
        /// LocalTestingInterval. The three checks run one after another rather than as else-if.
        /// </summary>
        private void SaveCommonSettings()
        {
            _cmnConf.IsDecoding = rbCompleteTest.IsChecked.Value;
            if (rbHighFreq.IsChecked == true)
            {
                _cmnConf.LocalTestingInterval = 0;
            }
            if (rbMedFreq.IsChecked == true)
            {
                _cmnConf.LocalTestingInterval = 1;
            }
            // Low frequency writes 2 only when the stored value is at most 2. For example, a
            // stored 0 becomes 2, while a stored 5 (loaded as "low" by SetConfig) is kept as 5.
            if (rbLowFreq.IsChecked == true && _cmnConf.LocalTestingInterval <= 2)
            {
                _cmnConf.LocalTestingInterval = 2;
            }
        }

        /// <summary>
        /// Opens MailSettings on the shared config in a modal window that copies the parent
        /// window's title. Each failure is logged instead of propagated.
        /// </summary>
        private void bMailSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MailSettings mailSettingsControl = new MailSettings(_cmnConf);
                SelectActionTemplate selectActionTemplate = new SelectActionTemplate();
                selectActionTemplate.TemplateContent = mailSettingsControl;
                selectActionTemplate.Title = Localization.Strings.McMonitorClient.MailSettings.TitleMailSettings;
                Window window = new Window();
                // FindAncestor is called here outside the inner try, so if it fails the outer
                // catch logs the error and no window opens.
                window.Title = GUIcommon.FindAncestor<Window>(this).Title;
                window.Content = selectActionTemplate;
                window.ResizeMode = System.Windows.ResizeMode.NoResize;
                window.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
                window.ShowInTaskbar = false;
                window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                // Assigning the owner is best-effort. If it fails, the dialog still opens, centred
                // on the screen and without an owner.
                try
                {
                    window.Owner = GUIcommon.FindAncestor<Window>(this);
                }
                catch (Exception)
                {
                }
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.Err(ex, "Ошибка при вызове окна настройки электронной почты");
                return;
            }
        }

        /// <summary>
        /// Same modal pattern as the mail dialog, hosting SNMPSettings on the shared config.
        /// </summary>
        private void bSNMPSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SNMPSettings SNMPSettingsControl = new SNMPSettings(_cmnConf);
                SelectActionTemplate selectActionTemplate = new SelectActionTemplate();
                selectActionTemplate.TemplateContent = SNMPSettingsControl;
                selectActionTemplate.Title = Localization.Strings.McMonitorClient.SNMPSettings.Title;
                Window window = new Window();
                window.Title = GUIcommon.FindAncestor<Window>(this).Title;
                window.Content = selectActionTemplate;
                window.ResizeMode = System.Windows.ResizeMode.NoResize;
                window.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
                window.ShowInTaskbar = false;
                window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                try
                {
                    window.Owner = GUIcommon.FindAncestor<Window>(this);
                }
                catch (Exception)
                {
                }
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                Log.Err(ex, "Ошибка при вызове окна настройки электронной почты");
                return;
            }
        }

        /// <summary>
        /// Builds the SMS modem dialog in code. Its handlers write each choice straight into one
        /// settings object while the dialog is open. OK keeps the result; any other close restores
        /// the values saved at the start.
        /// </summary>
        private void bSmsSettings_Click(object sender, RoutedEventArgs e)
        {
            MonitoringSmsSettings monitoringSmsSettings;
            // If the config has no SMS settings, a new object is edited. Otherwise the config's
            // own object is edited in place, so cancelling must undo the edits through the saved
            // originals.
            MonitoringSmsSettings smsSettings = this._cmnConf.SmsSettings;
            if (smsSettings == null)
            {
                monitoringSmsSettings = new MonitoringSmsSettings();
            }
            else
            {
                monitoringSmsSettings = smsSettings;
            }
            // Snapshot of every editable field, taken before any handler runs, for the restore on
            // cancel.
            var origPortName = monitoringSmsSettings.portName;
            var origBaudRate = monitoringSmsSettings.baudRate;
            var origParity = monitoringSmsSettings.parity;
            var origDataBits = monitoringSmsSettings.dataBits;
            var origStopBits = monitoringSmsSettings.stopBits;
            var origPhoneNumber = monitoringSmsSettings.phoneNumber;
            var origInterval = monitoringSmsSettings.interval;
            StackPanel stackPanel = new StackPanel();
            stackPanel.Margin = new Thickness(10.0);
            SelectActionTemplate selectActionTemplate = new SelectActionTemplate();
            selectActionTemplate.Title = Localization.Strings.McMonitorClient.SettingsControl.TitleSmsSettings;
            selectActionTemplate.TemplateContent = stackPanel;
            Window window = new Window();
            window.Title = GUIcommon.FindAncestor<Window>(this).Title;
            window.Content = selectActionTemplate;
            window.ResizeMode = System.Windows.ResizeMode.NoResize;
            window.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            window.ShowInTaskbar = false;
            window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            StackPanel stackPanel2 = new StackPanel();
            stackPanel2.Margin = new Thickness(2.0);
            stackPanel2.Orientation = System.Windows.Controls.Orientation.Horizontal;
            Label label = new Label();
            label.Content = Localization.Strings.Common.Action.SMSModemComPort;
            label.Width = 175.0;
            stackPanel2.Children.Add(label);
            ComboBox comboBox = new ComboBox();
            comboBox.Width = 150.0;
            comboBox.Margin = new Thickness(2.0);
            try
            {
                // Failures while listing serial ports are ignored and treated as finding no ports.
                string[] portNames = System.IO.Ports.SerialPort.GetPortNames();
                foreach (string item in portNames)
                {
                    comboBox.Items.Add(item);
                }
            }
            catch
            {
            }
            // With no COM ports the method stops after a message box, before the dialog is shown,
            // and the settings stay untouched.
            if (comboBox.Items.Count == 0)
            {
                System.Windows.MessageBox.Show(Localization.Strings.Common.Action.SMSComPortsNotFound);
                return;
            }
            // Each handler below is attached before its SelectedIndex is set, so setting the
            // initial selection already writes that value into the settings. With new settings
            // this gives the first port, 9600, no parity, 8 data bits and one stop bit.
            comboBox.SelectionChanged += delegate (object snd, System.Windows.Controls.SelectionChangedEventArgs args)
            {
                if (args.AddedItems != null && args.AddedItems.Count != 0)
                {
                    monitoringSmsSettings.portName = (string)args.AddedItems[0];
                    return;
                }
                // Clearing the selection stores a null port name.
                monitoringSmsSettings.portName = null;
            };
            if (comboBox.Items.Count != 0)
            {
                if (smsSettings != null)
                {
                    // A stored port that is not among the current ports gives IndexOf = -1, which
                    // leaves the box empty and does not change portName.
                    comboBox.SelectedIndex = comboBox.Items.IndexOf(smsSettings.portName);
                }
                else
                {
                    comboBox.SelectedIndex = 0;
                }
            }
            stackPanel2.Children.Add(comboBox);
            stackPanel.Children.Add(stackPanel2);
            {
                StackPanel stackPanel3 = new StackPanel();
                stackPanel3.Margin = new Thickness(2.0);
                stackPanel3.Orientation = System.Windows.Controls.Orientation.Horizontal;
                Label label2 = new Label();
                label2.Content = Localization.Strings.Common.Action.SMSModemTransferSpeed;
                label2.Width = 175.0;
                stackPanel3.Children.Add(label2);
                ComboBox comboBox2 = new ComboBox();
                comboBox2.Width = 150.0;
                comboBox2.Margin = new Thickness(2.0);
                // Item order is what the index switch below relies on; the speed text is for
                // display only.
                comboBox2.Items.Add("9600 " + Localization.Strings.Common.Action.SMSModemTransferSpeedMeasure);
                comboBox2.Items.Add("19200 " + Localization.Strings.Common.Action.SMSModemTransferSpeedMeasure);
                comboBox2.Items.Add("38400 " + Localization.Strings.Common.Action.SMSModemTransferSpeedMeasure);
                comboBox2.Items.Add("57600 " + Localization.Strings.Common.Action.SMSModemTransferSpeedMeasure);
                comboBox2.Items.Add("115200 " + Localization.Strings.Common.Action.SMSModemTransferSpeedMeasure);
                comboBox2.SelectionChanged += delegate (object snd, System.Windows.Controls.SelectionChangedEventArgs args)
                {
                    switch (comboBox2.SelectedIndex)
                    {
                        case 0:
                            monitoringSmsSettings.baudRate = 9600;
                            return;
                        case 1:
                            monitoringSmsSettings.baudRate = 19200;
                            return;
                        case 2:
                            monitoringSmsSettings.baudRate = 38400;
                            return;
                        case 3:
                            monitoringSmsSettings.baudRate = 57600;
                            return;
                        case 4:
                            monitoringSmsSettings.baudRate = 115200;
                            return;
                        default:
                            // -1 marks "no speed selected"; the loading code below maps -1 back to
                            // the first entry.
                            monitoringSmsSettings.baudRate = -1;
                            return;
                    }
                };
                // A stored speed of -1, or no stored settings, selects 9600. Any other speed not
                // in the list matches no case and leaves the box unselected.
                if (smsSettings == null || smsSettings.baudRate == -1)
                {
                    comboBox2.SelectedIndex = 0;
                }
                else
                {
                    switch (smsSettings.baudRate)
                    {
                        case 9600:
                            comboBox2.SelectedIndex = 0;
                            break;
                        case 19200:
                            comboBox2.SelectedIndex = 1;
                            break;
                        case 38400:
                            comboBox2.SelectedIndex = 2;
                            break;
                        case 57600:
                            comboBox2.SelectedIndex = 3;
                            break;
                        case 115200:
                            comboBox2.SelectedIndex = 4;
                            break;
                    }
                }
                stackPanel3.Children.Add(comboBox2);
                stackPanel.Children.Add(stackPanel3);
            }
            {
                StackPanel stackPanel4 = new StackPanel();
                stackPanel4.Margin = new Thickness(2.0);
                stackPanel4.Orientation = System.Windows.Controls.Orientation.Horizontal;
                Label label3 = new Label();
                label3.Content = Localization.Strings.Common.Action.SMSModemParityControl;
                label3.Width = 175.0;
                stackPanel4.Children.Add(label3);
                ComboBox comboBox3 = new ComboBox();
                comboBox3.Width = 150.0;
                comboBox3.Margin = new Thickness(2.0);
                comboBox3.Items.Add(Localization.Strings.Common.Action.SMSModemParityControlItem1);
                comboBox3.Items.Add(Localization.Strings.Common.Action.SMSModemParityControlItem2);
                comboBox3.Items.Add(Localization.Strings.Common.Action.SMSModemParityControlItem3);
                comboBox3.Items.Add(Localization.Strings.Common.Action.SMSModemParityControlItem4);
                comboBox3.Items.Add(Localization.Strings.Common.Action.SMSModemParityControlItem5);
                // Indices 0–4 map to Parity None, Even, Odd, Mark and Space, in the same order as
                // the localized items. A deselected box leaves parity unchanged.
                comboBox3.SelectionChanged += delegate (object snd, System.Windows.Controls.SelectionChangedEventArgs args)
                {
                    switch (comboBox3.SelectedIndex)
                    {
                        case 0:
                            monitoringSmsSettings.parity = System.IO.Ports.Parity.None;
                            return;
                        case 1:
                            monitoringSmsSettings.parity = System.IO.Ports.Parity.Even;
                            return;
                        case 2:
                            monitoringSmsSettings.parity = System.IO.Ports.Parity.Odd;
                            return;
                        case 3:
                            monitoringSmsSettings.parity = System.IO.Ports.Parity.Mark;
                            return;
                        case 4:
                            monitoringSmsSettings.parity = System.IO.Ports.Parity.Space;
                            return;
                        default:
                            return;
                    }
                };
                if (smsSettings == null)
                {
                    comboBox3.SelectedIndex = 0;
                }
                else
                {
                    switch (smsSettings.parity)
                    {
                        case System.IO.Ports.Parity.None:
                            comboBox3.SelectedIndex = 0;
                            break;
                        case System.IO.Ports.Parity.Even:
                            comboBox3.SelectedIndex = 1;
                            break;
                        case System.IO.Ports.Parity.Odd:
                            comboBox3.SelectedIndex = 2;
                            break;
                        case System.IO.Ports.Parity.Mark:
                            comboBox3.SelectedIndex = 3;
                            break;
                        case System.IO.Ports.Parity.Space:
                            comboBox3.SelectedIndex = 4;
                            break;
                    }
                }
                stackPanel4.Children.Add(comboBox3);
                stackPanel.Children.Add(stackPanel4);
            }
            {
                StackPanel stackPanel5 = new StackPanel();
                stackPanel5.Margin = new Thickness(2.0);
                stackPanel5.Orientation = System.Windows.Controls.Orientation.Horizontal;
                Label label4 = new Label();
                label4.Content = Localization.Strings.Common.Action.SMSModemDataBits;
                label4.Width = 175.0;
                stackPanel5.Children.Add(label4);
                ComboBox comboBox4 = new ComboBox();
                comboBox4.Width = 150.0;
                comboBox4.Margin = new Thickness(2.0);
                // Items run from 8 down to 5, so index and bit count convert as bits = 8 - index.
                // For example, index 1 gives 7 bits, and a stored 6 gives index 2.
                comboBox4.Items.Add(8);
                comboBox4.Items.Add(7);
                comboBox4.Items.Add(6);
                comboBox4.Items.Add(5);
                comboBox4.SelectionChanged += delegate (object snd, System.Windows.Controls.SelectionChangedEventArgs args)
                {
                    monitoringSmsSettings.dataBits = 8 - comboBox4.SelectedIndex;
                };
                if (smsSettings == null)
                {
                    comboBox4.SelectedIndex = 0;
                }
                else
                {
                    // The index comes straight from the stored value, so a bit count outside 5–8
                    // gives an index outside the four items.
                    comboBox4.SelectedIndex = 8 - smsSettings.dataBits;
                }
                stackPanel5.Children.Add(comboBox4);
                stackPanel.Children.Add(stackPanel5);
            }
            {
                StackPanel stackPanel6 = new StackPanel();
                stackPanel6.Margin = new Thickness(2.0);
                stackPanel6.Orientation = System.Windows.Controls.Orientation.Horizontal;
                Label label5 = new Label();
                label5.Content = Localization.Strings.Common.Action.SMSModemStopBits;
                label5.Width = 175.0;
                stackPanel6.Children.Add(label5);
                ComboBox comboBox5 = new ComboBox();
                comboBox5.Width = 150.0;
                comboBox5.Margin = new Thickness(2.0);
                comboBox5.Items.Add(1);
                // Items show 1, 1.5 and 2, and indices 0–2 map to StopBits One, OnePointFive and
                // Two.
                comboBox5.Items.Add(1.5);
                comboBox5.Items.Add(2);
                comboBox5.SelectionChanged += delegate (object snd, System.Windows.Controls.SelectionChangedEventArgs args)
                {
                    switch (comboBox5.SelectedIndex)
                    {
                        case 0:
                            monitoringSmsSettings.stopBits = System.IO.Ports.StopBits.One;
                            return;
                        case 1:
                            monitoringSmsSettings.stopBits = System.IO.Ports.StopBits.OnePointFive;
                            return;
                        case 2:
                            monitoringSmsSettings.stopBits = System.IO.Ports.StopBits.Two;
                            return;
                        default:
                            return;
                    }
                };
                if (smsSettings == null)
                {
                    comboBox5.SelectedIndex = 0;
                }
                else
                {
                    // This reads the object being edited, which is the stored settings object
                    // whenever smsSettings is not null. A stop-bits value outside the three cases
                    // leaves the box unselected.
                    switch (monitoringSmsSettings.stopBits)
                    {
                        case System.IO.Ports.StopBits.One:
                            comboBox5.SelectedIndex = 0;
                            break;
                        case System.IO.Ports.StopBits.OnePointFive:
                            comboBox5.SelectedIndex = 1;
                            break;
                        case System.IO.Ports.StopBits.Two:
                            comboBox5.SelectedIndex = 2;
                            break;
                    }
                }
                stackPanel6.Children.Add(comboBox5);
                stackPanel.Children.Add(stackPanel6);
            }
            {
                StackPanel stackPanel7 = new StackPanel();
                stackPanel7.Margin = new Thickness(0.0, 0.0, 2.0, 2.0);
                stackPanel7.Orientation = System.Windows.Controls.Orientation.Horizontal;
                Label label6 = new Label();
                label6.Width = 175.0;
                label6.Content = Localization.Strings.Common.Action.SMSTelephoneNumber;
                label6.Margin = new Thickness(0.0, 3.0, 2.0, 0.0);
                stackPanel7.Children.Add(label6);
                TextBox phoneNumberBox = new TextBox();
                phoneNumberBox.Width = 150.0;
                phoneNumberBox.Margin = new Thickness(0.0, 8.0, 0.0, 4.0);
                // The phone number and interval boxes start empty for new settings. The object
                // keeps its own defaults for those fields until the user types.
                if (smsSettings != null)
                {
                    phoneNumberBox.Text = smsSettings.phoneNumber;
                }
                // The phone number is capped at 12 characters and copied to the settings on every
                // change, with no format check.
                phoneNumberBox.MaxLength = 12;
                phoneNumberBox.TextChanged += delegate (object snd, System.Windows.Controls.TextChangedEventArgs args)
                {
                    monitoringSmsSettings.phoneNumber = phoneNumberBox.Text;
                };
                stackPanel7.Children.Add(phoneNumberBox);
                stackPanel.Children.Add(stackPanel7);
            }
            {
                StackPanel stackPanel8 = new StackPanel();
                stackPanel8.Margin = new Thickness(0.0, 0.0, 2.0, 2.0);
                stackPanel8.Orientation = System.Windows.Controls.Orientation.Horizontal;
                Label label7 = new Label();
                label7.Width = 175.0;
                label7.Content = Localization.Strings.McMonitorClient.SettingsControl.LbInterval;
                label7.Margin = new Thickness(0.0, 3.0, 2.0, 0.0);
                stackPanel8.Children.Add(label7);
                TextBox intervalBox = new TextBox();
                intervalBox.Width = 150.0;
                intervalBox.Margin = new Thickness(0.0, 8.0, 0.0, 4.0);
                if (smsSettings != null)
                {
                    intervalBox.Text = smsSettings.interval.ToString();
                }
                intervalBox.MaxLength = 12;
                // Only text that parses as an int updates the interval. For example, typing "3a"
                // leaves the last valid value, such as 3, in place.
                intervalBox.TextChanged += delegate (object snd, System.Windows.Controls.TextChangedEventArgs args)
                {
                    int interval;
                    if (intervalBox.Text.ToString() != string.Empty && int.TryParse(intervalBox.Text, out interval))
                    {
                        monitoringSmsSettings.interval = interval;
                    }
                };
                stackPanel8.Children.Add(intervalBox);
                stackPanel.Children.Add(stackPanel8);
            }
            {
                StackPanel stackPanel9 = new StackPanel();
                stackPanel9.Margin = new Thickness(2.0);
                stackPanel9.Orientation = System.Windows.Controls.Orientation.Horizontal;
                Button button = new Button();
                button.Content = Localization.Strings.Common.Action.OKButton;
                button.Margin = new Thickness(5.0);
                button.IsDefault = true;
                button.Width = 100.0;
                button.Height = 25.0;
                // OK sets DialogResult true, which alone counts as confirmation below. Cancel is
                // marked IsCancel, so Esc or the button closes with false.
                button.Click += delegate (object snd, RoutedEventArgs args)
                {
                    window.DialogResult = true;
                    window.Close();
                };
                stackPanel9.Children.Add(button);
                Button button2 = new Button();
                button2.Content = Localization.Strings.Common.Action.CancelButton;
                button2.Margin = new Thickness(5.0);
                button2.IsCancel = true;
                button2.Width = 100.0;
                button2.Height = 25.0;
                stackPanel9.Children.Add(button2);
                stackPanel.Children.Add(stackPanel9);
            }
            try
            {
                window.Owner = GUIcommon.FindAncestor<Window>(this);
            }
            catch (Exception)
            {
            }
            // ShowDialog blocks here until the window closes. The value is true only through the
            // OK handler.
            bool? dialogResult = window.ShowDialog();
            if (dialogResult != null && dialogResult == true)
            {
                // Assignment is needed when a new object was created. For existing settings it
                // assigns the same object that was already edited in place.
                this._cmnConf.SmsSettings = monitoringSmsSettings;
            }
            else
            {
                // Cancel or closing the window puts back every saved field, which undoes the live
                // edits to the shared settings object.
                monitoringSmsSettings.portName = origPortName;
                monitoringSmsSettings.baudRate = origBaudRate;
                monitoringSmsSettings.parity = origParity;
                monitoringSmsSettings.dataBits = origDataBits;
                monitoringSmsSettings.stopBits = origStopBits;
                monitoringSmsSettings.phoneNumber = origPhoneNumber;
                monitoringSmsSettings.interval = origInterval;
            }
        }

        
        /// <summary>
        /// Modal single-line text prompt. It returns the typed text on confirmation and
        /// string.Empty on cancel or on any exception, so callers cannot tell cancel from an empty
        /// entry.
        /// </summary>
        public static class McInputBox
        {
            /// <summary>Отображение окна с полем ввода строки</summary>
            /// <param name="owner">Владелец окна (для отображения в его центре)</param>
            /// <param name="prompt">Приглашение к вводу</param>
            /// <param name="title">Заголовок</param>
            /// <param name="defaultValue">Значение по умолчанию</param>
            /// <returns>Введенная строка или пустая строка (при отмене)</returns>
            public static string Show(System.Windows.Media.Visual owner, string prompt, string title, string defaultValue = "")
            {
                try
                {
                    System.Windows.FrameworkElement template;

                    Gardalor.GUI.McInputBoxControl inputBox = new Gardalor.GUI.McInputBoxControl();
                    // The default value prefills the text box, so confirming without typing
                    // returns it unchanged.
                    inputBox.TbInput.Text = defaultValue;

                    if (!string.IsNullOrEmpty(prompt))
                        inputBox.AdditionalStr = prompt;

                    template = inputBox;

                    // The input control is wrapped in the styled frame that shows the title.
                    var contentControler = new McStyledContentControl() { Content = template, Title = title };

                    System.Windows.Window wnd = new System.Windows.Window()
                    {
                        Content = contentControler,
                        ResizeMode = System.Windows.ResizeMode.NoResize,
                        SizeToContent = System.Windows.SizeToContent.WidthAndHeight,
                        ShowInTaskbar = false,
                        WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
                    };

                    if (owner != null)
                    {
                        // The owner is the visual itself if it is a window, otherwise its nearest
                        // ancestor window. It is used only when that window is visible.
                        System.Windows.Window owningWindow =
                            owner as System.Windows.Window ??
                            Gardalor.GUI.GUIcommon.FindAncestor<System.Windows.Window>(owner);

                        if (owningWindow != null && owningWindow.IsVisible)
                            wnd.Owner = owningWindow;
                    }

                    // Fallback owner: the first visible and active window of the application, so
                    // the prompt still centres on something and stays above it.
                    if (wnd.Owner == null && System.Windows.Application.Current.Windows != null)
                    {
                        foreach (System.Windows.Window possibleOwner in System.Windows.Application.Current.Windows)
                        {
                            if (possibleOwner.IsVisible && possibleOwner.IsActive)
                            {
                                wnd.Owner = possibleOwner;
                                break;
                            }
                        }
                    }

                    // The window title copies the owner's title. The given title appears only
                    // inside the styled frame.
                    if (wnd.Owner != null)
                        wnd.Title = wnd.Owner.Title;

                    var dialogResult = wnd.ShowDialog();

                    // Only an explicit true result returns the text; every other outcome falls
                    // through to the empty string.
                    if (dialogResult != null && dialogResult == true)
                        return inputBox.TbInput.Text;
                }
                catch (Exception e)
                {
                    // Errors are logged with an empty message and turned into the same empty
                    // result as a cancel.
                    Log.Err(e, string.Empty);
                }

                return string.Empty;
            }
        }
    }
}
