/*
 * Hosts a WPF dialog that edits one channel's plate-recognition settings, bound to itself as
 * DataContext, with the SettingsEditorDataContext passed in as the edited model. After
 * construction the caller must invoke Initialize, which asks the settings host for server data on
 * a worker thread and then fills version, license mode, the country and template tree and the port
 * and password boxes. Dialog buttons open sub-editors (auto-save folder, motion direction, plate
 * sizes, search zone) that feed camera frames through the settings host and write back only on OK.
 * Confirm, restore-defaults and a successful import close with DialogResult true; import also
 * forwards the file's lines to the server as a channel command.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Gardalor;
using Gardalor.Analysis;
using AutoVPRSPlugin;
using GUISDK.Controls;
using static Localization.Strings.AutoVPRSPlugin;
using static Localization.Strings.Configurator;
using Microsoft.Win32;
using PlateRecognition.Client.Common;
using PlateRecognition.Client.Configurator.Common;
using PlateRecognition.Client.Configurator.Common.AutoSavePlateDirectoryEditor;
using PlateRecognition.Client.Configurator.Common.DirectoryEditor;
using PlateRecognition.Client.Utils.Extensions;
using PlateRecognition.Commands;
using PlateRecognition.Common;
using PlateRecognition.Common.CountryParsing;
using PlateRecognition.Common.Settings.LannoNia;

#endregion

namespace PlateRecognition.Client.Configurator.LannoNiaSettingsEditor
{
    public partial class LannoNiaSettingsEditor : Window, INotifyPropertyChanged
    {
        private readonly ISettingsHost _settingsHost;
        private CountryWithTemplates _selectedCountry;
        private ObservableCollection<CountryWithTemplates> _countriesWithTemplates;
        private ObservableCollection<AutoTemplate> _templates;
        /// <summary>
        /// Assigned only when the server reports the module Ready; restore-defaults and export
        /// null-check it before use.
        /// </summary>
        private ServerCoreSettings _serverSettings;
        private readonly SettingsHelper _settingsHelper;
        private readonly IPluginClientToolSet _pluginClientToolSet;
        private string _pluginVersion;
        private string _licenseType;
        private bool _isErrorOccured;
        private bool _isLoading;
        private readonly Guid _channelId;
        private bool _isDbIdVisible;

        /// <summary>
        /// Settings is kept by reference, so confirmed edits land in the caller's object; IsLoading
        /// starts true and is cleared only by Initialize after the server query returns.
        /// </summary>
        public LannoNiaSettingsEditor(SettingsEditorDataContext settings, ISettingsHost settingsHost, IPluginClientToolSet pluginClientToolSet, Guid channel)
        {
            InitializeComponent();
            DataContext = this;
            IsLoading = true;
            _settingsHost = settingsHost;
            Settings = settings;
            _countriesWithTemplates = new ObservableCollection<CountryWithTemplates>();
            _channelId = channel;
            _settingsHelper = new SettingsHelper(channel);
            _pluginClientToolSet = pluginClientToolSet;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<CountryWithTemplates> CountriesWithTemplates
        {
            get
            {
                return _countriesWithTemplates;
            }
            set
            {
                _countriesWithTemplates = value;
                NotifyPropertyChanged(nameof(CountriesWithTemplates));
            }
        }

        public ObservableCollection<AutoTemplate> Templates
        {
            get
            {
                return _templates;
            }
            set
            {
                _templates = value;
                NotifyPropertyChanged(nameof(Templates));
            }
        }

        /// <summary>
        /// A null value is ignored but still raises a change notification, so the view re-reads the
        /// current country.
        /// </summary>
        public CountryWithTemplates SelectedCountry
        {
            get
            {
                return _selectedCountry;
            }
            set
            {
                if (value != null)
                {
                    _selectedCountry = value;
                    // Templates shares the country's own AutoTemplates collection, so ticking a
                    // template in the list changes the country object directly.
                    Templates = SelectedCountry.AutoTemplates;
                    // Selects the first template in the list control; for a country with no
                    // templates FirstOrDefault gives null and nothing is selected.
                    CountryTemplates.SelectedItem = Templates.FirstOrDefault();
                }
                NotifyPropertyChanged(nameof(SelectedCountry));
            }
        }

        /// <summary>
        /// Has no backing field: it maps the stored PlateProbabilityMin to a quality level on read
        /// and back to a number on write, so the two conversions must agree for the value to
        /// round-trip.
        /// </summary>
        public DetectionQuality DetectionQuality
        {
            get
            {
                return QualityConverter.GetQuality(Settings.ChannelSettings.PlateProbabilityMin);
            }
            set
            {
                Settings.ChannelSettings.PlateProbabilityMin = QualityConverter.GetValue(value);
                NotifyPropertyChanged(nameof(DetectionQuality));
            }
        }

        public string PluginVersion
        {
            get
            {
                return _pluginVersion;
            }
            set
            {
                _pluginVersion = value;
                NotifyPropertyChanged(nameof(PluginVersion));
            }
        }

        public string LicenseType
        {
            get
            {
                return _licenseType;
            }
            set
            {
                _licenseType = value;
                NotifyPropertyChanged(nameof(LicenseType));
            }
        }

        public bool IsErrorOccured
        {
            get
            {
                return _isErrorOccured;
            }
            private set
            {
                _isErrorOccured = value;
                NotifyPropertyChanged(nameof(IsErrorOccured));
            }
        }

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            private set
            {
                _isLoading = value;
                NotifyPropertyChanged(nameof(IsLoading));
            }
        }

        public bool IsDbIdVisible
        {
            get
            {
                return _isDbIdVisible;
            }
            private set
            {
                _isDbIdVisible = value;
                NotifyPropertyChanged(nameof(IsDbIdVisible));
            }
        }

        public SettingsEditorDataContext Settings { get; private set; }

        /// <summary>
        /// Async void, so callers cannot await it or see its exceptions; all failures are caught
        /// and logged below, leaving the window in whatever partial state it reached.
        /// </summary>
        public async void Initialize()
        {
            try
            {
                // With no model the method leaves early and IsLoading stays true.
                if (Settings == null)
                {
                    return;
                }

                var serverSettings = await GetInfoFromServerAsync();
                // A failed or null server answer is treated as NotFound and falls into the default
                // branch.
                var moduleState = serverSettings?.CoreParameters.ModuleState ?? ModuleState.NotFound;
                IsLoading = false;
                switch (moduleState)
                {
                    // Any state other than the two named cases, including NotFound, shows the
                    // combined "module not found" text as the version and clears fast mode so the
                    // mode reads as undetected.
                    default:
                        IsErrorOccured = true;
                        Settings.GeneralSettings.Version = Localization.Strings.AutoVPRSPlugin.Messages.ModuleLightNotFoundMessage
                                                           + " " + Localization.Strings.AutoVPRSPlugin.Messages.CheckServerMessage
                                                           + " " + Localization.Strings.AutoVPRSPlugin.Messages.InstallMessage;
                        // Creates empty channel settings so the later DbId read and the bindings
                        // have an object to use.
                        if (Settings.ChannelSettings == null)
                        {
                            Settings.ChannelSettings = new LannoNiaChannelSettings();
                        }
                        Settings.ChannelSettings.ModuleEnableFastMode = null;
                        PluginVersion = Settings.GeneralSettings.Version;
                        break;
                    case ModuleState.LicenseFileOrUsbKeyNotFound:
                        IsErrorOccured = true;
                        if (Settings.ChannelSettings == null)
                        {
                            Settings.ChannelSettings = new LannoNiaChannelSettings();
                        }
                        Settings.ChannelSettings.ModuleEnableFastMode = null;
                        // serverSettings is non-null here because the state came from it.
                        PluginVersion = string.Format("{0}", serverSettings.CoreParameters.ModuleInfo);
                        break;
                    case ModuleState.Ready:
                        IsErrorOccured = false;
                        _serverSettings = serverSettings;
                        if (Settings.ChannelSettings == null)
                        {
                            // Writes the road-mode flag into the server's default object before
                            // cloning, so the clone carries it; the server object itself is also
                            // changed.
                            serverSettings.ChannelDefaultSettings.ModuleEnableFastMode = serverSettings.CoreParameters.IsRoadMode;
                            // CloneJson gives the editor its own copy, so edits never alter the
                            // server defaults kept in _serverSettings.
                            Settings.ChannelSettings = serverSettings.ChannelDefaultSettings.CloneJson<LannoNiaChannelSettings>();
                        }
                        else
                        {
                            Settings.ChannelSettings.ModuleEnableFastMode = serverSettings.CoreParameters.IsRoadMode;
                        }
                        var countryParser = new ClientCountryParser(serverSettings.CoreParameters.AvailableCountries);
                        var checkedCountries = Settings.ChannelSettings.CheckedCountries;
                        // Falls back to the general settings' checked countries, or to an empty
                        // map if the general settings are of another type, so
                        // AddCountriesAndTemplates always receives a dictionary.
                        if (checkedCountries == null)
                        {
                            var generalSettings = Settings.GeneralSettings as LannoNiaGeneralSettings;
                            checkedCountries = generalSettings != null
                                ? generalSettings.CheckedCountries
                                : new Dictionary<string, List<string>>();
                        }
                        AddCountriesAndTemplates(countryParser, checkedCountries);
                        SelectedCountry = CountriesWithTemplates.FirstOrDefault();
                        PluginVersion = string.Format("{0} {1}.", Localization.Strings.AutoVPRSPlugin.WindowPluginSettings.Version, serverSettings.CoreParameters.ModuleInfo);
                        break;
                }

                if (!IsErrorOccured)
                {
                    // Maps the fast-mode flag to a label: null gives the undetected text, false
                    // parking, true fast.
                    string lannoNialModeAsString = GetLannoNialModeAsString(Settings.ChannelSettings.ModuleEnableFastMode);
                    LicenseType = string.Format("{0}: {1}", WindowPluginSettings.PluginMode, lannoNialModeAsString);
                }
                else
                {
                    LicenseType = string.Empty;
                }
                // Port and password are pushed into the controls by hand; the password is read
                // back from the PasswordBox on confirm.
                Port.Text = Settings.GeneralSettings.Port.ToString(CultureInfo.InvariantCulture);
                Password.Password = Settings.GeneralSettings.Password;
                // The database id row is shown only when a non-empty DbId is stored.
                IsDbIdVisible = !string.IsNullOrEmpty(Settings.ChannelSettings.DbId);

                // Reassigning the DataContext makes bindings re-read properties changed above
                // without notifications, such as the ChannelSettings object.
                DataContext = this;
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, "Plates recognition module (Light). Failed to initialize module.");
            }
        }

        private string GetLannoNialModeAsString(bool? isFastMode)
        {
            if (!isFastMode.HasValue)
            {
                return LannoniaPluginSettings.NotDetectedMode;
            }
            return !isFastMode.Value ? LannoniaPluginSettings.ParkingMode : LannoniaPluginSettings.FastMode;
        }

        /// <summary>
        /// Builds one CountryWithTemplates per parser country with one AutoTemplate per template,
        /// ticking those listed in checkedCountries (country id to template ids), then sorts by
        /// name; it appends to CountriesWithTemplates without clearing it.
        /// </summary>
        private void AddCountriesAndTemplates(ICountriesParser parser, Dictionary<string, List<string>> checkedCountries)
        {
            foreach (var country in parser.GetAllCountries)
            {
                var countryWithTemplates = new CountryWithTemplates();
                countryWithTemplates.Country = country;
                foreach (var tempalte in parser.GetTemplatesForCountry(country))
                {
                    var autoTemplate = new AutoTemplate(tempalte);
                    countryWithTemplates.AutoTemplates.Add(autoTemplate);
                    // Subscribed before IsSelected is set, so restoring a ticked template already
                    // notifies its country.
                    autoTemplate.TemplateCheckedChanged += countryWithTemplates.CheckCountryIfAnyTemplateChecked;
                    if (checkedCountries.ContainsKey(country.Id))
                    {
                        var checkedCountryTemplates = checkedCountries[country.Id];
                        autoTemplate.IsSelected = checkedCountryTemplates.Contains(tempalte.Id);
                    }
                }
                // Runs after the templates so the final country tick is set by key presence alone:
                // a country stored with an empty list stays ticked with no templates, and one
                // absent from the map is unticked.
                countryWithTemplates.IsSelected = checkedCountries.ContainsKey(country.Id);

                CountriesWithTemplates.Add(countryWithTemplates);
            }

            SortCountriesByName();
        }

        /// <summary>
        /// Sorts in place with Move so the same objects stay in the bound collection and only move
        /// notifications are raised. Example: C,A,B sorted is A,B,C; i=0 moves A from index 1 to 0
        /// giving A,C,B; i=1 moves B from 2 to 1 giving A,B,C.
        /// </summary>
        private void SortCountriesByName()
        {
            var list = _countriesWithTemplates.ToList();
            list = list.OrderBy(x => x.Country.Name).ToList();
            // The last item needs no move once every earlier position holds its sorted item.
            for (int i = 0; i < list.Count - 1; i++)
            {
                _countriesWithTemplates.Move(_countriesWithTemplates.IndexOf(list[i]), i);
            }
        }

        /// <summary>
        /// Runs the blocking host call on the thread pool so the UI stays responsive; a thrown
        /// exception or a result of another type both end as null.
        /// </summary>
        private async Task<ServerCoreSettings> GetInfoFromServerAsync()
        {
            try
            {
                return await Task.Run(() => _settingsHost.GetAdditionalInfoFromServer() as ServerCoreSettings);
            }
            catch (Exception e)
            {
                PlateRecognitionCommon.Logger.LogException(e, "Автономера Light. Ошибка при получении данных с сервера.");
                return null;
            }
        }

        /// <summary>
        /// The sub-editor works on copies of the path and size, so cancelling leaves the channel
        /// settings unchanged.
        /// </summary>
        private void FrameSavingSettingsButtonClicked(object sender, RoutedEventArgs e)
        {
            var autoSavePlatesDir = new AutoSavePlatesDirectoryEditorView();
            var savePlatesViewModel = new AutoSavePlatesDirectoryEditorVm(Settings.ChannelSettings.AutoSaveFullPath, Settings.ChannelSettings.AutoSaveMaxFolderSize);
            autoSavePlatesDir.DataContext = savePlatesViewModel;

            bool? result = autoSavePlatesDir.ShowDialog();
            if (result.HasValue && result.Value)
            {
                Settings.ChannelSettings.AutoSaveFullPath = savePlatesViewModel.AutoSaveFullPath;
                Settings.ChannelSettings.AutoSaveMaxFolderSize = savePlatesViewModel.MaxAutoSaveFolderSize;
            }
        }

        private void OnSetDirectionButtonClicked(object sender, RoutedEventArgs e)
        {
            var directionEditor = new DirectionEditorView();
            var directionEditorVm = new DirectionEditorViewModel(Settings.ChannelSettings.PluginMotionDirection, true);
            directionEditor.DataContext = directionEditorVm;
            // Routes the host's live frames to the direction editor so it can draw over the
            // current picture.
            _settingsHost.SetFramesHandler(directionEditorVm.OnNewFrameCame);
            bool? result = directionEditor.ShowDialog();
            if (result.HasValue && result.Value)
            {
                Settings.ChannelSettings.PluginMotionDirection = directionEditorVm.Dir;
            }
        }

        /// <summary>
        /// Setting Handled cancels the typed text, so input is blocked exactly when IsTextNumeric
        /// returns true.
        /// </summary>
        private void NumericOnly(object sender, TextCompositionEventArgs e)
        {
            e.Handled = IsTextNumeric(e.Text);
        }

        /// <summary>
        /// Despite its name, returns true when the text contains any non-digit: "5" gives false and
        /// is accepted, "a" or "5a" gives true and is blocked, and an empty string gives false.
        /// </summary>
        private static bool IsTextNumeric(string str)
        {
            Regex reg = new Regex("[^0-9]");
            return reg.IsMatch(str);
        }

        /// <summary>
        /// After confirmation, replaces the whole model with a fresh enabled context whose channel
        /// settings are a copy of the server defaults when known, then closes with success.
        /// </summary>
        private void OnRestoreDefaultsButtonClicked(object sender, RoutedEventArgs e)
        {
            if (!McMessageBox.ConfirmDlg(this, ChannelSettingsEditor.ClearSettingsDialogText))
            {
                return;
            }
            // Only ChannelSettings is filled; every other member of the new context keeps what its
            // constructor gives it.
            var settings = new SettingsEditorDataContext {IsEnabled = true};
            if (_serverSettings?.ChannelDefaultSettings != null)
            {
                settings.ChannelSettings = _serverSettings.ChannelDefaultSettings.CloneJson<LannoNiaChannelSettings>();
            }
            Settings = settings;
            DataContext = this;

            DialogResult = true;
            Close();

            // The message is shown after Close, with this window passed as its owner.
            McMessageBox.ShowInfo(this, ChannelTab.SettingsSuccessCleaned);
        }

        private void OnCancelButtonClicked(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Copies the values that have no two-way binding (password and country tree) into the
        /// model before closing with success.
        /// </summary>
        private void OnConfirmButtonClicked(object sender, RoutedEventArgs e)
        {
            Settings.GeneralSettings.Password = Password.Password;
            Settings.ChannelSettings.CheckedCountries = GetCheckedCountriesWithTemplates();
            // Marks the country selection as configured in this dialog.
            Settings.ChannelSettings.UseConfCountrySettings = true;
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Produces the same shape AddCountriesAndTemplates reads, so a confirmed selection
        /// re-opens unchanged. Only ticked countries become keys, and a ticked country with no
        /// ticked templates maps to an empty list.
        /// </summary>
        private Dictionary<string, List<string>> GetCheckedCountriesWithTemplates()
        {
            var checkedCountriesWithTemplates = new Dictionary<string, List<string>>();
            var checkedCountries = CountriesWithTemplates.Where(c => c.IsSelected);
            foreach (var country in checkedCountries)
            {
                var checkedCountryTemplates = country.AutoTemplates
                                                .Where(template => template.IsSelected)
                                                .Select(template => template.Id)
                                                .ToList();
                checkedCountriesWithTemplates[country.Country.Id] = checkedCountryTemplates;
            }
            return checkedCountriesWithTemplates;
        }

        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        /// <summary>
        /// Sliders hold sizes as fractions of the frame; the current size is shown as a rectangle
        /// centred on the frame. Example: width 0.2, height 0.1 gives Rect(0.4, 0.45, 0.2, 0.1).
        /// </summary>
        private void OnSetMinimumPlateSizeButtonClicked(object sender, RoutedEventArgs e)
        {
            var sizeSetter = new SizeSetterWindow
            {
                Title = WindowPluginSettings.TitleMinSize,
                CloseDialogName = PlateSizeWindow.PlateSize,
                HelpText = PlateSizeWindow.TbSizeWindow
            };
            // Points the host's frames at the size window so it shows live video; each size or
            // zone handler re-points it to its own window.
            _settingsHost.SetFramesHandler(sizeSetter.OnNewFrameCame);
            var plateWidth = MinimumPlateWidthSlider.Value;
            var plateHeight = MinimumPlateHeightSlider.Value;
            sizeSetter.Value = new Rect(0.5 - plateWidth / 2, 0.5 - plateHeight / 2, plateWidth, plateHeight);
            bool? result = sizeSetter.ShowDialog();
            if (result.HasValue && result.Value)
            {
                // Results are capped at half the frame and rounded to two places: a drawn width of
                // 0.634 becomes 0.5, one of 0.1234 becomes 0.12.
                MinimumPlateWidthSlider.Value = Math.Round(Math.Min(sizeSetter.Value.Width, 0.5), 2);
                MinimumPlateHeightSlider.Value = Math.Round(Math.Min(sizeSetter.Value.Height, 0.5), 2);
            }
        }

        /// <summary>
        /// Same centred-rectangle flow as the minimum size, writing to the maximum sliders with the
        /// same 0.5 cap.
        /// </summary>
        private void OnSetMaximumPlateSizeButtonClicked(object sender, RoutedEventArgs e)
        {
            var sizeSetter = new SizeSetterWindow
            {
                Title = WindowPluginSettings.TitlemaxSize,
                CloseDialogName = PlateSizeWindow.PlateSize,
                HelpText = PlateSizeWindow.TbSizeWindow
            };
            _settingsHost.SetFramesHandler(sizeSetter.OnNewFrameCame);
            var plateWidth = MaximumPlateWidthSlider.Value;
            var plateHeight = MaximumPlateHeightSlider.Value;
            sizeSetter.Value = new Rect(0.5 - plateWidth / 2, 0.5 - plateHeight / 2, plateWidth, plateHeight);
            bool? result = sizeSetter.ShowDialog();
            if (result.HasValue && result.Value)
            {
                MaximumPlateWidthSlider.Value = Math.Round(Math.Min(sizeSetter.Value.Width, 0.5), 2);
                MaximumPlateHeightSlider.Value = Math.Round(Math.Min(sizeSetter.Value.Height, 0.5), 2);
            }
        }

        /// <summary>
        /// Edits the stored recognition area directly as a rectangle in frame fractions, with its
        /// numeric values hidden.
        /// </summary>
        private void OnSetupSearchZonesButtonClicked(object sender, RoutedEventArgs e)
        {
            var sizeSetter = new SizeSetterWindow
            {
                Title = WindowPluginSettings.TitleZones,
                CloseDialogName = PAZoneEditor.Zones,
                HelpText = PAZoneEditor.TbPAZone,
                IsNeedShowRectValues = false
            };

            _settingsHost.SetFramesHandler(sizeSetter.OnNewFrameCame);
            sizeSetter.Value = Settings.ChannelSettings.RecognitionArea;
            bool? result = sizeSetter.ShowDialog();
            if (result.HasValue && result.Value)
            {
                // Each coordinate and size is capped at 1 and rounded to two places on its own;
                // the sum of X and Width is not checked.
                var platesX = Math.Round(Math.Min(sizeSetter.Value.X, 1), 2);
                var platesY = Math.Round(Math.Min(sizeSetter.Value.Y, 1), 2);
                var platesWidth = Math.Round(Math.Min(sizeSetter.Value.Width, 1), 2);
                var platesHeight = Math.Round(Math.Min(sizeSetter.Value.Height, 1), 2);
                Settings.ChannelSettings.RecognitionArea = new Rect(platesX, platesY, platesWidth, platesHeight);
            }
        }

        private void OnMinimumPlateWidthSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Turns the fraction into a whole percentage by truncation, so 0.25 shows as 25 and
            // 0.257 as 25.
            var sliderValue = (int)(e.NewValue * 100);
            MinPlateWidth.Text = string.Format(LannoniaPluginSettings.MinPlateWidth, sliderValue);
        }

        private void OnMinimumPlateHeightSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var sliderValue = (int)(e.NewValue * 100);
            MinPlateHeight.Text = string.Format(LannoniaPluginSettings.MinPlateHeight, sliderValue);
        }

        private void OnMaximumPlateWidthSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var sliderValue = (int)(e.NewValue * 100);
            MaxPlateWidth.Text = string.Format(LannoniaPluginSettings.MaxPlateWidth, sliderValue);
        }

        private void OnMaximumPlateHeightSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var sliderValue = (int)(e.NewValue * 100);
            MaxPlateHeight.Text = string.Format(LannoniaPluginSettings.MaxPlateHeight, sliderValue);
        }

        /// <summary>
        /// Acts only when the direction checkbox is exactly false, not null, and then unticks all
        /// three direction options.
        /// </summary>
        private void OnDirectionCheckboxUnchecked(object sender, RoutedEventArgs e)
        {
            if (IsUseDirectionEnabled.IsChecked != false)
            {
                return;
            }
            // The null checks cover the handler running before these elements have been created.
            if (EntranceCheckBox != null)
            {
                EntranceCheckBox.IsChecked = false;
            }
            if (ExitCheckBox != null)
            {
                ExitCheckBox.IsChecked = false;
            }
            if (UndefinedCheckBox != null)
            {
                UndefinedCheckBox.IsChecked = false;
            }
        }

        /// <summary>
        /// Applies a .cfg file to the current channel settings, rebuilds the country tree from the
        /// server's country list, sends the file's lines to the server and closes with success; on
        /// any failure it restores a snapshot and stays open.
        /// </summary>
        private void BtnImportSettingsOnClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = LannoniaPluginSettings.SettingsFileName + " (*.cfg)|*.cfg",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
            };
            var fileChosen = dialog.ShowDialog();
            if (fileChosen.GetValueOrDefault() == true)
            {
                string filePath = dialog.FileName;
                // Snapshots are taken before changing anything: a JSON clone of the channel
                // settings, a copy of the country list and the selected country, which the catch
                // block puts back.
                var previousChannelSettings = Settings.ChannelSettings?.CloneJson<LannoNiaChannelSettings>();
                var previousCountries = CountriesWithTemplates.ToList();
                var previousSelectedCountry = SelectedCountry;
                try
                {
                    _settingsHelper.UpdateChannelSettingsFromFile(Settings.ChannelSettings, filePath);
                    // Uses _serverSettings, which only the Ready path assigns; if it is null the
                    // exception lands in the catch block and the snapshot is restored.
                    var countryParser = new ClientCountryParser(_serverSettings.CoreParameters.AvailableCountries);
                    var checkedCountries = Settings.ChannelSettings.CheckedCountries;
                    AddCountriesAndTemplates(countryParser, checkedCountries);
                    SelectedCountry = CountriesWithTemplates.FirstOrDefault();

                    var settingsFileContent = new SettingsFileContent(File.ReadAllLines(filePath));
                    // Errors while sending are logged inside SendSettingsFileToServer and not
                    // rethrown, so the import still reports success.
                    SendSettingsFileToServer(_pluginClientToolSet, _channelId, settingsFileContent);

                    DataContext = this;

                    DialogResult = true;
                    Close();
                    McMessageBox.ShowInfo(this, WindowPluginSettings.SettingsImportSuccess);
                }
                catch (Exception ex)
                {
                    PlateRecognitionCommon.Logger.LogException(ex, "LannoNiaClient: Failed to import the settings file.");
                    Settings.ChannelSettings = previousChannelSettings;
                    CountriesWithTemplates = new ObservableCollection<CountryWithTemplates>(previousCountries);
                    SelectedCountry = previousSelectedCountry;
                    // Clearing and resetting the DataContext forces every binding to re-read,
                    // including those on the restored ChannelSettings object.
                    DataContext = null;
                    DataContext = this;
                    McMessageBox.ShowInfo(this, WindowPluginSettings.SettingsImportError);
                }
            }
        }

        /// <summary>
        /// Writes the settings file lines received from the server; nothing happens when the module
        /// was not Ready or the server sent no lines.
        /// </summary>
        private void BtnExportSettingsOnClick(object sender, RoutedEventArgs e)
        {
            if (_serverSettings?.SettingsFileLines == null)
            {
                return;
            }
            SaveFileDialog dialog = new SaveFileDialog
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                FileName = "LannoNiaDynamicSettings",
                DefaultExt = ".cfg",
                Filter = LannoniaPluginSettings.SettingsFileName + " (*.cfg)|*.cfg"
            };
            var fileChosen = dialog.ShowDialog();
            if (fileChosen.GetValueOrDefault() == true)
            {
                File.WriteAllLines(dialog.FileName, _serverSettings.SettingsFileLines);
            }
        }

        /// <summary>
        /// Wraps the file lines in an ImportSettingsCommand and sends it for this one channel only;
        /// null lines send nothing and send errors are logged, not thrown.
        /// </summary>
        private void SendSettingsFileToServer(IPluginClientToolSet pluginClientToolSet, Guid channelId, SettingsFileContent fileContent)
        {
            if (fileContent.FileLines == null)
            {
                return;
            }
            try
            {
                ImportSettingsCommand command = new ImportSettingsCommand(fileContent);
                // The fixed Guid is passed unchanged as the first argument of SendChannelsCommand,
                // with a single-item channel list.
                pluginClientToolSet.SendChannelsCommand(new Guid("5E779E1C-6AC9-4561-A004-1F4B11760B31"), new List<Guid> { channelId }, command);
            }
            catch (Exception e)
            {
                PlateRecognitionCommon.Logger.LogException(e, "LannoNiaClient: An error occurred while sending the settings file to the server");
            }
        }
    }
}
