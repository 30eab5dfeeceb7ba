/*
 * A modal WPF window for editing plate-recognition settings on a SettingsEditorDataContext that
 * the caller assigns as DataContext and reads back through Settings after OK.
 * InitializeDataContext fetches server settings off the UI thread. UpdateDataContext merges them
 * into the channel settings, then calls Window_DataContextChanged to push values into controls
 * that are not bound: port, password, countries and version text. Button handlers open child
 * dialogs, register them with the host for live frames, and write results back only when the
 * dialog returns true. When no server settings arrived, the version text shows an error in red.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Gardalor.Analysis;
using Localization;
using PlateRecognition.Client.Configurator.Common;
using PlateRecognition.Client.Configurator.Common.AutoSavePlateDirectoryEditor;
using PlateRecognition.Client.Configurator.Common.DirectoryEditor;
using PlateRecognition.Common;
using PlateRecognition.Common.CountryParsing;
using PlateRecognition.Common.Settings.LannoNia;
using Window = System.Windows.Window;

namespace PlateRecognition.Client.Configurator.LannoNiaSettingsEditor
{
    /// <summary>
    /// Логика взаимодействия для SettingsEditor.xaml
    /// </summary>
    public partial class SettingsEditor : Window
    {
        #region Fields (2) 

        /// <summary>
        /// The host supplies server data and routes incoming frames to whichever child dialog is
        /// currently open.
        /// </summary>
        private ISettingsHost _host;
        /// <summary>
        /// Mirrors DataContext as cast by Window_DataContextChanged, so it is null until that
        /// method has run with a SettingsEditorDataContext.
        /// </summary>
        private SettingsEditorDataContext _currentSettings;
        /// <summary>
        /// Set only when the server answered; null selects the module-not-found branches in
        /// UpdateDataContext and Window_DataContextChanged.
        /// </summary>
        private ServerCoreSettings _serverCommonSettings;
        #endregion Fields 

        #region Constructors (1) 

        public SettingsEditor(ISettingsHost settingsHost)
        {
            // InitializeComponent creates the named controls, so it must run before
            // CountriesSettings is touched.
            InitializeComponent();
            CountriesSettings.SetAllChannelsSettingsTextBoxVisible();
            _host = settingsHost;
        }

        #endregion Constructors 

        #region Properties (1) 

        public SettingsEditorDataContext Settings
        {
            get
            {
                return _currentSettings;
            }
        }
        #endregion Properties 

        #region Methods (11) 

        // Public Methods (2) 

        public async void InitializeDataContext()
        {
            // The context is disabled while the server is queried, and UpdateDataContext enables
            // it again. If DataContext is not a SettingsEditorDataContext, nothing is disabled and
            // UpdateDataContext returns early.
            SettingsEditorDataContext sEDC = DataContext as SettingsEditorDataContext;
            if (sEDC != null)
            {
                sEDC.IsEnabled = false;
            }
            // The await resumes on the WPF dispatcher, so UpdateDataContext can touch controls.
            ServerCoreSettings serverCoreSettings = await GetInfoFromServerAsync();
            UpdateDataContext(serverCoreSettings);
        }

        public void SetCountryParser(ICountriesParser parser)
        {
            CountriesSettings.SetCountryParser(parser);
        }

        // Private Methods (9) 

        private async Task<ServerCoreSettings> GetInfoFromServerAsync()
        {
            try
            {
                // Task.Run keeps the blocking host call off the UI thread. The `as` cast yields
                // null for a result of another type, which is handled the same way as a failure.
                var serverCoreSettings =
                    await Task.Run(() => _host.GetAdditionalInfoFromServer() as ServerCoreSettings);
                return serverCoreSettings;
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex,
                    "Автономера Light. Ошибка при получении данных с сервера.");
                // Null makes UpdateDataContext show the module-not-found message.
                return null;
            }
        }

        private void UpdateDataContext(ServerCoreSettings serverCoreSettings)
        {
            ServerCoreSettings serverSettings = serverCoreSettings;
            SettingsEditorDataContext dataContext = DataContext as SettingsEditorDataContext;
            if (dataContext == null)
            {
                return;
            }

            if (serverSettings != null)
            {
                _serverCommonSettings = serverSettings;
                
                ClientCountryParser parser = new ClientCountryParser(serverSettings.CoreParameters.AvailableCountries);
                SetCountryParser(parser);
                // With no channel settings yet, the IsRoadMode value is written into the shared
                // server defaults before cloning. Later clones made by defaultSettingsButton_Click
                // therefore carry it too.
                if (dataContext.ChannelSettings == null)
                {
                    //Если Сначала на канал, потом на плагин, то задуман IsRoadMode
                    serverSettings.ChannelDefaultSettings.ModuleEnableFastMode = serverSettings.CoreParameters.IsRoadMode;
                    dataContext.ChannelSettings = serverSettings.ChannelDefaultSettings.Clone();
                }
                else
                {
                    //Сначала на канал, потом на плагин, то дефолтный IsRoadMode
                    dataContext.ChannelSettings.ModuleEnableFastMode = serverSettings.CoreParameters.IsRoadMode;
                }
                dataContext.GeneralSettings.Version = serverSettings.CoreParameters.ModuleInfo;
            }
            else
            {
                // The message is assembled from localized strings and split into lines with CRLF.
                dataContext.GeneralSettings.Version = Strings.AutoVPRSPlugin.Messages.ModuleNotFoundMessage + "\r\n" +
                    Strings.AutoVPRSPlugin.Messages.CheckServerMessage + " " + Strings.AutoVPRSPlugin.Messages.InstallMessage + "\r\n" +
                    Strings.AutoVPRSPlugin.Name.ToLowerInvariant() + ".";
                if (dataContext.ChannelSettings == null)
                {
                    dataContext.ChannelSettings = new LannoNiaChannelSettings();
                }
                // Null fast mode marks the option as unknown because the module is absent.
                dataContext.ChannelSettings.ModuleEnableFastMode = null;
            }
            // The DataContext object itself was not replaced, so no change event fires. The
            // handler is called directly to refresh the unbound controls.
            Window_DataContextChanged(this, new DependencyPropertyChangedEventArgs());
            dataContext.IsEnabled = true;
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password is not bound, so it is copied by hand before the dialog closes,
            // together with the country checks.
            _currentSettings.GeneralSettings.Password = PbPassword.Password;
            _currentSettings.GeneralSettings.CheckedCountries = CountriesSettings.GetCheckedTemplatesAsDictionary();
            _currentSettings.ChannelSettings.UseConfCountrySettings = true;

            DialogResult = true;
            Close();
        }
           
        private void BSetupPlateObjMinSizeClick(object sender, RoutedEventArgs e)
        {
            SizeSetterWindow sizeSetter = new SizeSetterWindow();
            {
                sizeSetter.Title = Strings.AutoVPRSPlugin.WindowPluginSettings.TitleMinSize;
                sizeSetter.CloseDialogName = Strings.AutoVPRSPlugin.PlateSizeWindow.PlateSize;
                sizeSetter.HelpText = Strings.AutoVPRSPlugin.PlateSizeWindow.TbSizeWindow;
            }
            ;
            _host.SetFramesHandler(sizeSetter.OnNewFrameCame);
            // The rectangle is centred on 0.5, e.g. width 0.2 and height 0.1 give Rect(0.4, 0.45,
            // 0.2, 0.1).
            sizeSetter.Value = new Rect(0.5 - SlMinMOwidth.Value / 2, 0.5 - SlMinMOheight.Value / 2, SlMinMOwidth.Value, SlMinMOheight.Value);
            bool? dialogResult = sizeSetter.ShowDialog();
            if (dialogResult.HasValue && dialogResult.Value)
            {
                // Each side is capped at 0.5 and rounded to two places, e.g. 0.637 becomes 0.5 and
                // 0.3456 becomes 0.35.
                SlMinMOwidth.Value = Math.Round(Math.Min(sizeSetter.Value.Width, 0.5), 2);
                SlMinMOheight.Value = Math.Round(Math.Min(sizeSetter.Value.Height, 0.5), 2);
            }
        }

        private void BSetupPlateObjMaxSizeClick(object sender, RoutedEventArgs e)
        {
            SizeSetterWindow sizeSetter = new SizeSetterWindow()
            {
                Title = Strings.AutoVPRSPlugin.WindowPluginSettings.TitlemaxSize,
                CloseDialogName = Strings.AutoVPRSPlugin.PlateSizeWindow.PlateSize,
                HelpText = Strings.AutoVPRSPlugin.PlateSizeWindow.TbSizeWindow
            };
            _host.SetFramesHandler(sizeSetter.OnNewFrameCame);
            // The same centring and 0.5 cap as the minimum-size editor apply to the maximum-size
            // sliders.
            sizeSetter.Value = new Rect(0.5 - SlMaxMOwidth.Value / 2, 0.5 - SlMaxMOheight.Value / 2, SlMaxMOwidth.Value, SlMaxMOheight.Value);
            bool? dialogResult = sizeSetter.ShowDialog();
            if (dialogResult.HasValue && dialogResult.Value)
            {
                SlMaxMOwidth.Value = Math.Round(Math.Min(sizeSetter.Value.Width, 0.5), 2);
                SlMaxMOheight.Value = Math.Round(Math.Min(sizeSetter.Value.Height, 0.5), 2);
            }
        }

        private void BSetupAnalyseZonesClick(object sender, RoutedEventArgs e)
        {
            SizeSetterWindow sizeSetter = new SizeSetterWindow()
            {
                Title = Strings.AutoVPRSPlugin.WindowPluginSettings.TitleZones,
                CloseDialogName = Strings.AutoVPRSPlugin.PAZoneEditor.Zones,
                HelpText = Strings.AutoVPRSPlugin.PAZoneEditor.TbPAZone,
                IsNeedShowRectValues = false
            };
            _host.SetFramesHandler(sizeSetter.OnNewFrameCame);
            sizeSetter.Value = _currentSettings.ChannelSettings.RecognitionArea;
            bool? dialogResult = sizeSetter.ShowDialog();
            if (dialogResult.HasValue && dialogResult.Value)
            {
                // Each component is capped at 1 separately and rounded to two places, e.g. X
                // 0.4567 becomes 0.46.
                double x = Math.Round(Math.Min(sizeSetter.Value.X, 1), 2);
                double y = Math.Round(Math.Min(sizeSetter.Value.Y, 1), 2);
                double width = Math.Round(Math.Min(sizeSetter.Value.Width, 1), 2);
                double height = Math.Round(Math.Min(sizeSetter.Value.Height, 1), 2);
                _currentSettings.ChannelSettings.RecognitionArea = new Rect(x, y, width, height);
            }
        }

        private void ftbPort_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            int port;
            // Text that does not parse, including empty text, leaves the previous port unchanged.
            if (Int32.TryParse(FtbPort.Text, out port))
            {
                _currentSettings.GeneralSettings.Port = port;
            }
        }

        private void defaultSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            // Version and mode texts are captured before the swap and written back after it, so
            // the shown values survive the new data context.
            string version = VersionText.Text;
            string mode = PluginModeText.Text;
            SettingsEditorDataContext dataContext = new SettingsEditorDataContext
            {
                IsEnabled = true,
            };
            // Channel settings are reset to a clone of the server defaults only when those were
            // loaded. Otherwise the new context keeps whatever its constructor gives. General
            // settings such as port and password come from the new context as well.
            if (_serverCommonSettings != null && _serverCommonSettings.ChannelDefaultSettings!=null)
            {
                dataContext.ChannelSettings = _serverCommonSettings.ChannelDefaultSettings.Clone();
            }
            DataContext = dataContext;
            PluginModeText.Text = mode;
            VersionText.Text = version;
        }

        #endregion Methods 

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _currentSettings = this.DataContext as SettingsEditorDataContext;

            // Without server settings, only the version text, holding the error message, is shown
            // in red.
            if (_currentSettings != null && _serverCommonSettings == null)
            {
                VersionText.Text = _currentSettings.GeneralSettings.Version;
                VersionText.Foreground = new SolidColorBrush(Colors.Red);
            }

            if (_currentSettings != null && _serverCommonSettings != null)
            {
                // When AvailableCountries is null, the country list keeps its previous content.
                // Checked countries are still applied.
                if (_serverCommonSettings.CoreParameters.AvailableCountries != null)
                {
                    CountriesSettings.AvailableCountries = _serverCommonSettings.CoreParameters.AvailiableCountriesIds;
                }
                CountriesSettings.CheckedCountries = _currentSettings.GeneralSettings.CheckedCountries;

                // The invariant culture keeps the port free of group separators, so
                // ftbPort_TextChanged can parse it back.
                FtbPort.Text = _currentSettings.GeneralSettings.Port.ToString(CultureInfo.InvariantCulture);
                PbPassword.Password = _currentSettings.GeneralSettings.Password;

                // The Ok state shows a black "Version" line and returns early. Any other state
                // shows the module text in red and disables country selection.
                if (_serverCommonSettings.CoreParameters.ModuleState == ModuleState.Ok)
                {
                    VersionText.Text = Strings.AutoVPRSPlugin.WindowPluginSettings.Version + " " + _currentSettings.GeneralSettings.Version;
                    VersionText.Foreground = new SolidColorBrush(Colors.Black);
                    return;
                }

                VersionText.Text = _currentSettings.GeneralSettings.Version;
                VersionText.Foreground = new SolidColorBrush(Colors.Red);
                CountriesSettings.IsEnabled = false;
            }
        }
        private void NumericOnly(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled cancels the typed text, so input is rejected when it contains any
            // non-digit, e.g. "12" passes and "1a" is blocked.
            e.Handled = IsTextNumeric(e.Text);
        }

        private static bool IsTextNumeric(string str)
        {
            // The pattern matches any character other than 0-9, so the method returns true for
            // non-numeric text and false for an empty string.
            Regex reg = new Regex("[^0-9]");
            return reg.IsMatch(str);
        }

        private void SetDirectionIn_Click(object sender, RoutedEventArgs e)
        {
            DirectionEditorView editWindow = new DirectionEditorView();
            // The dialog edits a copy held by the view model; the settings change only when the
            // dialog returns true.
            DirectionEditorViewModel directionEditor = new DirectionEditorViewModel(_currentSettings.ChannelSettings.PluginMotionDirection, true);

            editWindow.DataContext = directionEditor;
            // The view model, not the window, receives the live frames.
            _host.SetFramesHandler(directionEditor.OnNewFrameCame);
            bool? dialogResult = editWindow.ShowDialog();

            if (dialogResult.HasValue && dialogResult.Value)
            {
                _currentSettings.ChannelSettings.PluginMotionDirection = directionEditor.Dir;
            }
        }

        private void SetDirectory_Click(object sender, RoutedEventArgs e)
        {
            // No frame handler is registered here because this dialog only edits the save path and
            // the folder size limit.
            AutoSavePlatesDirectoryEditorView editWindow = new AutoSavePlatesDirectoryEditorView();
            AutoSavePlatesDirectoryEditorVm directionEditor =
                new AutoSavePlatesDirectoryEditorVm(
                    _currentSettings.ChannelSettings.AutoSaveFullPath,
                    _currentSettings.ChannelSettings.AutoSaveMaxFolderSize);
            editWindow.DataContext = directionEditor;
            bool? dialogResult = editWindow.ShowDialog();
            if (dialogResult.HasValue && dialogResult.Value)
            {
                _currentSettings.ChannelSettings.AutoSaveFullPath = directionEditor.AutoSaveFullPath;
                _currentSettings.ChannelSettings.AutoSaveMaxFolderSize = directionEditor.MaxAutoSaveFolderSize;
            }
        }

        private void OnUseMotionDetectorUnchecked(object sender, RoutedEventArgs e)
        {
            // Clearing the motion detector also clears this dependent checkbox.
            MakeUnrecogDecisionCheckbox.IsChecked = false;
        }

        private void Expander_OnExpanded(object sender, RoutedEventArgs e)
        {
            // Scrolling to the end brings the newly expanded content into view.
            ScrollViewer.ScrollToEnd();
        }
    }
}
