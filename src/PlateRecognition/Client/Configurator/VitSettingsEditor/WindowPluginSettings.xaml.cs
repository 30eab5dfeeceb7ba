/*
 * Edits one channel's plate-recognition plugin settings in a WPF dialog whose DataContext is a
 * Settings object. InitializeDataContext disables that object, fetches extra information from the
 * host on a worker thread, then merges the server's channel settings, allowed countries and
 * version back in and re-runs the DataContextChanged handler to refresh the version text, country
 * checks, port, password and quality. The setup buttons open modal editors, route live frames to
 * them through the host, and copy values back only when the editor returns true. OK writes the
 * password and countries, checks the required fields and may ask before closing with a true
 * DialogResult.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Gardalor.Analysis;
using Gardalor.GUI;
using AutoVPRSPlugin;
using Common.VisualElements;
using PlateRecognition.Client.Configurator.Common;
using PlateRecognition.Client.Configurator.Common.AutoSavePlateDirectoryEditor;
using PlateRecognition.Client.Configurator.Common.DirectoryEditor;
using PlateRecognition.Client.Common;
using PlateRecognition.Client.Controls;
using PlateRecognition.Common;
using ChannelSettings = AutoVPRSPlugin.ChannelSettings;
using DetectionQuality = PlateRecognition.Client.Common.DetectionQuality;
using SizesSetterWindow = PlateRecognition.Client.Configurator.Common.SizesSetterWindow;
using PluginStrings = Localization.Strings.AutoVPRSPlugin;

namespace PlateRecognition.Client.Configurator.VitSettingsEditor
{
    using Settings = AutoVPRSPlugin.Settings;

    /// <summary>
    /// Логика взаимодействия для WindowPluginSettings.xaml
    /// </summary>
    public partial class VitPluginSettingsWindow : Window
    {
        /// <summary>
        /// Host used for server queries and frame routing; SetSettingsHost can replace it after
        /// construction.
        /// </summary>
        private ISettingsHost _host;
        private readonly Guid _channelId;
        private Settings _currentSettings;
        /// <summary>
        /// Stays null until the server replies with settings; its presence decides which branch of
        /// Window_DataContextChanged refreshes the UI.
        /// </summary>
        private ChannelSettings _serverSettings;

        /// <summary>
        /// Enum descriptions shown by the quality combo box, built once in the constructor.
        /// </summary>
        readonly IList _qualityList;

        /// <summary>
        /// Returns whatever Settings object Window_DataContextChanged last took from DataContext,
        /// so it reflects the defaults after a reset.
        /// </summary>
        public Settings Settings
        {
            get { return _currentSettings; }
        }



        /// <summary>
        /// The quality list is built before InitializeComponent, and the combo box binds to this
        /// window, so Qualities already has its items when bound; UpdateSelectedQuality does
        /// nothing while no Settings has been picked up.
        /// </summary>
        public VitPluginSettingsWindow(ISettingsHost settingsHost, Guid channelId)
        {
            _qualityList = AssignItems(typeof(DetectionQuality));
            InitializeComponent();
            _host = settingsHost;
            _channelId = channelId;

            ComboBoxQuality.DataContext = this;
            UpdateSelectedQuality();
        }

        /// <summary>
        /// The object is disabled while the server call runs and re-enabled in UpdateDataContext;
        /// after the await the rest runs back on the UI thread.
        /// </summary>
        public async void InitializeDataContext()
        {
            var dc1 = this.DataContext as Settings;
            if (dc1 != null)
                dc1.IsEnabled = false;
            var info = await GetInfoFromServerAsync();
            UpdateDataContext(info);
        }

        /// <summary>
        /// Any exception from the host is logged and turned into a null result, so the caller never
        /// sees it. The call is wrapped in Task.Run so a slow host does not block the dialog.
        /// </summary>
        private async Task<SettingsWithAllowedCountries> GetInfoFromServerAsync()
        {
            try
            {
                var cparser = await Task.Run(() => _host.GetAdditionalInfoFromServer() as SettingsWithAllowedCountries);
                return cparser;
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, "Автономера Complete. Ошибка при получении данных с сервера.");
            }
            return null;
        }

        /// <summary>
        /// Does nothing if DataContext is not a Settings object, which leaves it disabled. With no
        /// server data, Version is replaced by a multi-line "module not found, check the server,
        /// install" message, which the handler later shows in red.
        /// </summary>
        private void UpdateDataContext(SettingsWithAllowedCountries settings)
        {
            var cparser = settings;
            var dc = this.DataContext as Settings;
            //'this.DataContext as Settings' could be null
            if (dc == null)
                return;

            if (cparser != null)
            {
                _serverSettings = cparser.ChannelSettings;
                SetAllowedCountries(settings);
                // The null-conditional keeps the fast-mode flag null when the server sent no
                // channel settings; a null flag later triggers the no-key message.
                dc.ChannelSettings.ModuleEnableFastMode = cparser.ChannelSettings?.ModuleEnableFastMode;
                dc.GeneralSettings.Version = (cparser.GeneralSettings != null ? cparser.GeneralSettings.Version : "");
            }
            else
            {
                dc.GeneralSettings.Version = PluginStrings.Messages.ModuleNotFoundMessage + "\r\n" +
                                             PluginStrings.Messages.CheckServerMessage + " " +
                                             PluginStrings.Messages.InstallMessage + "\r\n" + PluginStrings.Name.ToLowerInvariant() + ".";
            }

            // Called by hand with default event args, which the handler never reads, so the server
            // data just stored is pushed to the controls.
            Window_DataContextChanged(this, default(DependencyPropertyChangedEventArgs));


            dc.IsEnabled = true;
        }

        /// <summary>
        /// The password is copied by hand because the PasswordBox value is not bound. These changes
        /// and the assigned-settings flags are written before the confirm dialog, so they stay in
        /// the object even if the user declines and the window remains open.
        /// </summary>
        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            _currentSettings.GeneralSettings.Password = PbPassword.Password;
            _currentSettings.ChannelSettings.AutoVPRSCountries = CountriesSettings.GetCheckedTemplates();
            _currentSettings.ChannelSettings.UsedCountries = null;
            _currentSettings.ChannelSettings.UseConfCountrySettings = true;
            string missing;
            // A true result means every required value is present; the message is then cleared so
            // no stale list is stored.
            bool recquired = CheckRecquiredSettings(out missing);
            if (recquired)
                missing = string.Empty;
            _currentSettings.ChannelSettings.SetAssignedSettings(true, recquired, missing);
            if (!recquired)
            {
                if (!Gardalor.GUI.GUIcommon.ConfirmDlg(null, PluginStrings.WindowPluginSettings.ObligatorySettingsNotSet + missing + Environment.NewLine + PluginStrings.WindowPluginSettings.DoYouWantSave))
                    return;
            }
         
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Collects a localized name for each missing item, joined by ", ". Example: if the minimum
        /// size and the zones are missing, the text becomes "MinSize, RecognitionZones, " and the
        /// last separator is replaced, giving "MinSize, RecognitionZones.".
        /// </summary>
        private bool CheckRecquiredSettings(out string missed)
        {
            bool ret = true;
            missed = string.Empty;
            if (ChannelSettings.MinWidthMissed(_currentSettings.ChannelSettings.PlateMinSize))
            {
                missed += PluginStrings.WindowPluginSettings.MinSize + ", ";
                ret = false;
            }
            if (ChannelSettings.MaxWidthMissed(_currentSettings.ChannelSettings.PlateMaxSize))
            {
                missed += PluginStrings.WindowPluginSettings.MaxSize + ", ";
                ret = false;
            }
            if (_currentSettings.ChannelSettings.FrameAnalisedZones == null || _currentSettings.ChannelSettings.FrameAnalisedZones.Count == 0)
            {
                missed += PluginStrings.WindowPluginSettings.RecognitionZones + ", ";
                ret = false;
            }
            // Any non-empty result always ends with ", ", so index Length - 2 is always a valid
            // position.
            if (!string.IsNullOrEmpty(missed) && missed[missed.Length - 2] == ',')
            {
                missed = missed.Remove(missed.Length - 2, 2);
                missed += ".";
            }
            return ret;
        }

        public void SetSettingsHost(ISettingsHost host)
        {
            _host = host;
        }

        public void SetAllowedCountries(SettingsWithAllowedCountries parser)
        {
            CountriesSettings.SetAllowedCountries(parser);
        }


        private void BSetupPlateObjMinSizeClick(object sender, RoutedEventArgs e)
        {
            // The editor receives the active country template and the current limits; new sizes
            // are stored only if the dialog returns true.
            var editor = new SizesSetterWindow(CountriesSettings.ActiveTemplate, _currentSettings.ChannelSettings.PlateMinSize, _currentSettings.ChannelSettings.PlateMaxSize, _channelId);
            editor.Title = PluginStrings.WindowPluginSettings.PlateSizesSettings;
            _host.SetFramesHandler(editor.OnNewFrameCame);
            var ret = editor.ShowDialog();
            if (ret.HasValue && ret.Value)
            {
                _currentSettings.ChannelSettings.PlateMinSize = editor.MinWidth;
                _currentSettings.ChannelSettings.PlateMaxSize = editor.MaxWidth;
            }
        }

        private void BSetupAnalyseZonesClick(object sender, RoutedEventArgs e)
        {
            // The direct cast throws InvalidCastException if DataContext is not a Settings object,
            // unlike the "as" casts used elsewhere.
            var chSettings = ((Settings)DataContext).ChannelSettings;
            var editor = new PaZoneEditorWindow {Title = PluginStrings.WindowPluginSettings.TitleZones};
            _host.SetFramesHandler(editor.OnNewFrameCame);
            editor.ValueZones = chSettings.FrameAnalisedZones;
            var ret = editor.ShowDialog();
            if (ret.HasValue && ret.Value)
            {
                chSettings.FrameAnalisedZones = editor.ValueZones;
            }
        }

        /// <summary>
        /// Text that does not parse, such as an empty box, leaves the previous port unchanged.
        /// </summary>
        private void ftbPort_TextChanged(object sender, TextChangedEventArgs e)
        {
            int value;
            if (int.TryParse(FtbPort.Text, out value))
            {
                _currentSettings.GeneralSettings.Port = value;
            }
        }

        /// <summary>
        /// Replacing DataContext resets the bound text, so the version and mode text are saved
        /// first and written back afterwards.
        /// </summary>
        private void defaultSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            var ver = VersionText.Text;
            var mode = PluginModeText.Text;
            var defaults = new Settings()
            {
                ChannelSettings = ChannelSettings.Default(),
                IsEnabled = true
            };
            defaults.ChannelSettings.UseConfCountrySettings = true;
            DataContext = defaults;
            PluginModeText.Text = mode;
            VersionText.Text = ver;
        }

        /// <summary>
        /// Without server settings only the stored version text is shown, in red. With them, the
        /// server's country list is used only when neither side uses the configured country
        /// settings; otherwise the local list stays. A missing fast-mode flag then replaces the
        /// black version text with a red no-key message.
        /// </summary>
        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _currentSettings = DataContext as Settings;

            if (_currentSettings != null && _serverSettings == null)
            {
                VersionText.Text = _currentSettings.GeneralSettings.Version;
                VersionText.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
            }

            if (_currentSettings != null && _serverSettings != null)
            {
                if (!_currentSettings.ChannelSettings.UseConfCountrySettings && !_serverSettings.UseConfCountrySettings)
                {
                    CountriesSettings.CheckedCountries = _serverSettings.AutoVPRSCountries;
                }
                else
                {
                    CountriesSettings.CheckedCountries = _currentSettings.ChannelSettings.AutoVPRSCountries;
                }

                FtbPort.Text = _currentSettings.GeneralSettings.Port.ToString(CultureInfo.InvariantCulture);
                PbPassword.Password = _currentSettings.GeneralSettings.Password;
                VersionText.Text = PluginStrings.WindowPluginSettings.Version + " " + _currentSettings.GeneralSettings.Version;
                VersionText.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                if (!_currentSettings.ChannelSettings.ModuleEnableFastMode.HasValue)
                {
                    VersionText.Text = PluginStrings.WindowPluginSettings.NoKey + "\r\n" + PluginStrings.WindowPluginSettings.NoKeyMessage1 + "\r\n" + PluginStrings.WindowPluginSettings.NoKeyMessage2;
                    VersionText.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
                }
            }

            if (_currentSettings != null)
            {
                UpdateSelectedQuality();
            }
        }

        /// <summary>
        /// Setting Handled to true rejects the typed text, so any input containing a character
        /// other than 0 to 9 is blocked.
        /// </summary>
        private void NumericOnly(object sender, TextCompositionEventArgs e)
        {
            e.Handled = IsTextNumeric(e.Text);
        }

        /// <summary>
        /// Returns true when the string contains at least one character outside 0 to 9, for example
        /// "4a" gives true and "42" gives false.
        /// </summary>
        private static bool IsTextNumeric(string str)
        {
            Regex reg = new Regex("[^0-9]"); //regex that matches disallowed text
            return reg.IsMatch(str);
        }

        private void SetDirectionIn_Click(object sender, RoutedEventArgs e)
        {
            var view = new DirectionEditorView();
            // The false argument is passed through to the direction editor unchanged; the chosen
            // direction is stored only on a true dialog result.
            var vm = new DirectionEditorViewModel(_currentSettings.ChannelSettings.PluginMotionDirection, false);
            view.DataContext = vm;
            _host.SetFramesHandler(vm.OnNewFrameCame);
            var ret = view.ShowDialog();
            if (ret.HasValue && ret.Value)
            {
                _currentSettings.ChannelSettings.PluginMotionDirection = vm.Dir;
            }
        }

        /// <summary>
        /// Unlike the other editors, this one gets no frame handler; the path and size limit are
        /// copied back only on a true result.
        /// </summary>
        private void SetDirectory_Click(object sender, RoutedEventArgs e)
        {
            var view = new AutoSavePlatesDirectoryEditorView();
            var vm = new AutoSavePlatesDirectoryEditorVm(_currentSettings.ChannelSettings.AutoSaveFullPath, _currentSettings.ChannelSettings.AutoSaveMaxFolderSize);
            view.DataContext = vm;
            var ret = view.ShowDialog();
            if (ret.HasValue && ret.Value)
            {
                _currentSettings.ChannelSettings.AutoSaveFullPath = vm.AutoSaveFullPath;
                _currentSettings.ChannelSettings.AutoSaveMaxFolderSize = vm.MaxAutoSaveFolderSize;
            }
        }

        /// <summary>
        /// Items follow the order of Enum.GetValues, which sorts by underlying value, so a combo
        /// box index matches an enum value only if the values are 0, 1, 2 and so on.
        /// </summary>
        private static IList AssignItems(Type enums)
        {
            var items = new List<object>();
            Array values = Enum.GetValues(enums);
            int valuesCount = values.Length;
            for (int i = 0; i < valuesCount; i++)
            {
                var item = EnumExt.GetDescription((Enum)values.GetValue(i));
                items.Add(item);

            }
            return items;
        }

        public IList Qualities
        {
            get { return _qualityList; }
        }

        /// <summary>
        /// Relies on the index-to-enum mapping above; the chosen level is converted to a minimum
        /// plate probability and stored in the current settings.
        /// </summary>
        private void ComboBoxQuality_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            uint qValue = QualityConverter.GetValue((DetectionQuality)ComboBoxQuality.SelectedIndex);
            Settings.ChannelSettings.PlateProbabilityMin = qValue;
        }

        /// <summary>
        /// Maps the stored minimum probability back to a quality level and selects it by index,
        /// which also raises the selection-changed handler.
        /// </summary>
        private void UpdateSelectedQuality()
        {
            if (_currentSettings == null)
                return;
            var quality = QualityConverter.GetQuality(_currentSettings.ChannelSettings.PlateProbabilityMin);
            ComboBoxQuality.SelectedIndex = (int)quality;
        }
    }
}
