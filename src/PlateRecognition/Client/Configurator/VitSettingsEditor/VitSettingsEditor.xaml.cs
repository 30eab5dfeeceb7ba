/*
 * Backs a WPF window for editing plate-recognition settings of one camera channel, binding itself
 * as DataContext to the Settings object it was given. After construction the caller runs
 * Initialize, which fetches server data off the UI thread, shows version and mode text, builds a
 * name-sorted list of countries with template images and marks the countries and templates already
 * chosen. Buttons open modal sub-editors (zones, plate sizes, direction, frame saving) that write
 * back into Settings.ChannelSettings only when they return true. Confirm, restore-defaults and a
 * successful import close the window with DialogResult true, so the caller reads the edited
 * Settings afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using Gardalor;
using Gardalor.Analysis;

using AutoVPRSPlugin;

using GUISDK;
using GUISDK.Controls;
using GUISDK.Helpers;

using static Localization.Strings.AutoVPRSPlugin;
using Strings = Localization.Strings;

using Microsoft.Win32;

using PlateRecognition.Client.Common;
using PlateRecognition.Client.Configurator.Common;
using PlateRecognition.Client.Configurator.Common.AutoSavePlateDirectoryEditor;
using PlateRecognition.Client.Configurator.Common.DirectoryEditor;
using PlateRecognition.Commands;
using PlateRecognition.Common;
using PlateRecognition.Settings;
using PlateRecognition.Settings.Vit.Settings;
using PlateRecognition.Settings.Vit.Validatiors;

namespace PlateRecognition.Client.Configurator.VitSettingsEditor
{
	public partial class VitSettingsEditor : Window, INotifyPropertyChanged
	{
		#region Testing
		/// <summary>
		/// Host that supplies the server info and feeds camera frames to the sub-editors opened
		/// from this window.
		/// </summary>
		private readonly ISettingsHost _settingsHost;
		private readonly Guid _cameraId;
		#endregion

		#region Fields

		private CountryWithTemplates _selectedCountry;

		private ObservableCollection<CountryWithTemplates> _countriesWithTemplates;

		private ObservableCollection<AutoTemplate> _templates;

		/// <summary>
		/// Channel settings reported by the server; Initialize uses them to decide which country
		/// list marks the current selection.
		/// </summary>
		private ChannelSettings _serverSettings;

		private string _pluginVersion;

		private string _pluginMode;

		private bool _isErrorOccured;

		private bool _isLoading;

		private string _checkDbResult;

		/// <summary>
		/// Its token is checked before and after the database check and when the connection fields
		/// change.
		/// </summary>
		private readonly CancellationTokenSource _cancellationTokenSource;

		/// <summary>
		/// Raw settings-file lines received from the server; export writes them out unchanged, and
		/// export is refused while this is null or empty.
		/// </summary>
		private string[] _settingsFileLines;

		private readonly VitPlateRecognitionSettingsValidator _plateRecognitionSettingsValidator;

		private readonly IPluginClientToolSet _pluginClientToolSet;

		#endregion

		#region Properties

		public ObservableCollection<CountryWithTemplates> CountriesWithTemplates
		{
			get => _countriesWithTemplates;
			set
			{
				_countriesWithTemplates = value;
				NotifyPropertyChanged("CountriesWithTemplates");
			}
		}

		public ObservableCollection<AutoTemplate> Templates
		{
			get => this._templates;
			set
			{
				this._templates = value;
				NotifyPropertyChanged("Templates");
			}
		}

		public CountryWithTemplates SelectedCountry
		{
			get => this._selectedCountry;
			set
			{
				this._selectedCountry = value;
				// Templates always follows the selected country, so the template list shows that
				// country's templates; a null country leaves Templates null.
				this.Templates = this.SelectedCountry?.AutoTemplates;
				this.NotifyPropertyChanged("SelectedCountry");
			}
		}

		/// <summary>
		/// Has no backing field: the value is converted to and from
		/// Settings.ChannelSettings.PlateProbabilityMin on every get and set.
		/// </summary>
		public DetectionQuality DetectionQuality
		{
			get => QualityConverter.GetQuality(Settings.ChannelSettings.PlateProbabilityMin);
			set
			{
				Settings.ChannelSettings.PlateProbabilityMin = QualityConverter.GetValue(value);
				NotifyPropertyChanged("DetectionQuality");
			}
		}

		public string PluginVersion
		{
			get => _pluginVersion;
			set
			{
				_pluginVersion = value;
				NotifyPropertyChanged("PluginVersion");
			}
		}

		public string PluginMode
		{
			get => _pluginMode;
			set
			{
				_pluginMode = value;
				NotifyPropertyChanged("PluginMode");
			}
		}

		public bool IsErrorOccured
		{
			get => _isErrorOccured;
			private set
			{
				_isErrorOccured = value;
				NotifyPropertyChanged("IsErrorOccured");
			}
		}

		public bool IsLoading
		{
			get => _isLoading;
			private set
			{
				_isLoading = value;
				NotifyPropertyChanged("IsLoading");
			}
		}

		public string CheckDbResult
		{
			get => _checkDbResult;
			set
			{
				_checkDbResult = value;
				NotifyPropertyChanged(nameof(CheckDbResult));
			}
		}

		/// <summary>
		/// Maps the checkbox onto OSType: true stores Windows, false stores Linux.
		/// </summary>
		public bool IsRemoteServerWindows
		{
			get => Settings.GeneralSettings.OSType == OSType.Windows;
			set
			{
				Settings.GeneralSettings.OSType = value ? OSType.Windows : OSType.Linux;
				NotifyPropertyChanged(nameof(IsRemoteServerWindows));
			}
		}

		public VitSettingsEditorVm SettingsVm { get; private set; }

		public AutoVPRSPlugin.Settings Settings { get; private set; }
		#endregion

		#region Ctors and initializing

		/// <summary>
		/// Only stores dependencies and shows the loading state; the window stays unbound until
		/// Initialize is called.
		/// </summary>
		public VitSettingsEditor(AutoVPRSPlugin.Settings pluginSettings, ISettingsHost settingsHost, VitSettingsEditorVm vitSettingsVm, Guid cameraId, IPluginClientToolSet pluginClientToolSet)
		{
			Settings = pluginSettings;
			SettingsVm = vitSettingsVm;
			this._settingsHost = settingsHost;
			this._cameraId = cameraId;
			_countriesWithTemplates = new ObservableCollection<CountryWithTemplates>();
			_cancellationTokenSource= new CancellationTokenSource();
			_plateRecognitionSettingsValidator = new VitPlateRecognitionSettingsValidator();
			_pluginClientToolSet = pluginClientToolSet;
			InitializeComponent();
			IsLoading = true;
		}

		/// <summary>
		/// Async void, so every failure is caught and logged here and the caller cannot await it;
		/// DataContext is set only at the end, so if Settings is null the method returns before any
		/// binding happens.
		/// </summary>
		public async void Initialize()
		{
			try
			{
				if (Settings == null)
					return;

				// Yields null when the server call throws or returns another type, which takes the
				// error branch below.
				var serverInfo = await GetInfoFromServerAsync();
				var settings = serverInfo?.Settings;

				// Loading ends whether or not data arrived, so the error text can be shown.
				IsLoading = false;

				if (settings != null)
				{
					IsErrorOccured = false;
					_serverSettings = settings.ChannelSettings;
					_settingsFileLines = settings.SettingsFileLines;

					var channelSettings = settings.ChannelSettings;
					Settings.ChannelSettings.ModuleEnableFastMode = channelSettings.ModuleEnableFastMode;

					// A missing GeneralSettings on the server side leaves the local version empty
					// instead of throwing.
					Settings.GeneralSettings.Version = settings.GeneralSettings != null ? settings.GeneralSettings.Version : string.Empty;
					PluginVersion = $"{WindowPluginSettings.Version} {Settings.GeneralSettings.Version}.";
					string pluginMode;
					// The mode text has three cases: no value means the no-key text, true means
					// fast mode on, false means fast mode off.
					if (!Settings.ChannelSettings.ModuleEnableFastMode.HasValue)
						pluginMode = WindowPluginSettings.NoKey;
					else if (Settings.ChannelSettings.ModuleEnableFastMode.Value)
						pluginMode = WindowPluginSettings.EnableFastMode;
					else
						pluginMode = WindowPluginSettings.DisableFastMode;
					PluginMode = $"{WindowPluginSettings.PluginMode}: {pluginMode} ";
					Password.Password = settings.GeneralSettings?.Password ?? string.Empty;

					var countries = settings.AllAllowedCountries;
					if (countries != null)
					{
						// Countries are added and sorted first, so FirstOrDefault picks the
						// alphabetically first country.
						AddCountriesAndTemplates(countries);
						SelectedCountry = CountriesWithTemplates.FirstOrDefault();
					}
				}
				else
				{
					IsErrorOccured = true;

					Settings.GeneralSettings.Version = Strings.AutoVPRSPlugin.Messages.ModuleCompleteNotFoundMessage + " " +
														Strings.AutoVPRSPlugin.Messages.CheckServerMessage + " " +
														Strings.AutoVPRSPlugin.Messages.InstallMessage;

					PluginVersion = Settings.GeneralSettings.Version;
				}

				// Runs only when server settings were received, since it compares local and server
				// country choices.
				if (Settings != null && _serverSettings != null)
				{
					List<AutoVPRSCountry> countriesWithTemplates;
					// The server's country list is used only when neither the local nor the server
					// settings set UseConfCountrySettings; otherwise the locally saved list is
					// used.
					if (!Settings.ChannelSettings.UseConfCountrySettings && !_serverSettings.UseConfCountrySettings)
						countriesWithTemplates = _serverSettings.AutoVPRSCountries;
					else
						countriesWithTemplates = Settings.ChannelSettings.AutoVPRSCountries;

					foreach (var country in CountriesWithTemplates)
					{
						// Countries are matched by DllName; a country missing from the saved list
						// stays unchecked and its templates keep their default state.
						AutoVPRSCountry oldCountry = countriesWithTemplates.FirstOrDefault(c => c.DllName == country.Country.DllName);

						if (oldCountry == null)
							continue;

						country.IsSelected = true;
						foreach (var template in country.AutoTemplates)
							template.IsSelected = oldCountry.AutoTemplates.Exists(templateNumber => templateNumber == template.TemplateNumber);
					}

					Port.Text = Settings.GeneralSettings.Port.ToString(CultureInfo.InvariantCulture);
					Password.Password = Settings.GeneralSettings.Password;

					// Replaces the version text set above with the version without the trailing
					// period.
					PluginVersion = WindowPluginSettings.Version + " " + Settings.GeneralSettings.Version;

					if (!Settings.ChannelSettings.ModuleEnableFastMode.HasValue && settings != null)
					{
						// serverInfo is non-null here because settings came from it; a missing key
						// with the SDK installed gets the no-key message, any other case the
						// module-not-found message.
						if (!serverInfo.IsLoadedKey && serverInfo.IsInstalledSdk)
							PluginVersion = Strings.AutoVPRSPlugin.WindowPluginSettings.NoKey + " " + Strings.AutoVPRSPlugin.WindowPluginSettings.NoKeyMessage1 + " " + Strings.AutoVPRSPlugin.WindowPluginSettings.NoKeyMessage2;
						else
							PluginVersion = Strings.AutoVPRSPlugin.Messages.ModuleCompleteNotFoundMessage + " " + Strings.AutoVPRSPlugin.Messages.CheckServerMessage + " " + Strings.AutoVPRSPlugin.Messages.InstallMessage;

						IsErrorOccured = true;
					}
				}

				DataContext = this;
			}
			catch (Exception e)
			{
				PlateRecognitionCommon.Logger.LogException(e, "Plates recognition module (Complete). Failed to initialize module.");
			}
		}

		/// <summary>
		/// Returns an empty string when the check throws, which clears the result text shown to the
		/// user.
		/// </summary>
		public async Task<string> CheckDbConnectionAsync()
		{
			var result = string.Empty;
			var settings = Settings.GeneralSettings;
			try
			{
				result = await CheckDbConnectionAction(settings);
			}
			catch (Exception exception)
			{
				PlateRecognitionCommon.Logger.LogException(exception, "Failed to connect to the firebird server.");
			}
			return result;
		}
		#endregion

		#region EventHandlers
		/// <summary>
		/// Editing the port or address clears the previous check result so it no longer describes
		/// the shown values.
		/// </summary>
		private void FtbPortTextChanged(object sender, TextChangedEventArgs e)
		{
			FirebirdConfigChanged();
		}

		private void TbIpAddressTextChanged(object sender, TextChangedEventArgs e)
		{
			FirebirdConfigChanged();
		}

		private void FirebirdConfigChanged()
		{
			_cancellationTokenSource.Token.ThrowIfCancellationRequested();
			CheckDbResult = string.Empty;
		}

		private async void BtnCheckDbOnClick(object sender, RoutedEventArgs e)
		{
			var checkDbResult = await CheckDbConnectionAsync();
			CheckDbResult = checkDbResult;
		}

		/// <summary>
		/// Shows an in-progress text first; the caller then replaces it with the returned success
		/// or not-available text.
		/// </summary>
		private async Task<string> CheckDbConnectionAction(GeneralSettings settings)
		{
			_cancellationTokenSource.Token.ThrowIfCancellationRequested();
			CheckDbResult = Localization.Strings.FaceRecognitionPlugin.SettingsWindow.CheckingInProgress;

			// The check is sent for this camera through the plugin tool set and yields a plain
			// true or false.
			var connectionResult = await GeneralSettingsExtention.CheckFirebirdConnection(settings, _pluginClientToolSet, _cameraId);
			_cancellationTokenSource.Token.ThrowIfCancellationRequested();

			var result = connectionResult ? Localization.Strings.FaceRecognitionPlugin.SettingsWindow.Success : Localization.Strings.FaceRecognitionPlugin.SettingsWindow.ServerIsNotAvailable;
			return result;
		}

		/// <summary>
		/// Mutates the given country objects: a non-empty head name is prefixed in parentheses
		/// unless the name already contains it, e.g. head "A" and name "B" become "(A) B", so a
		/// second pass does not add it twice.
		/// </summary>
		private void AddCountriesAndTemplates(List<VitCountry> countries)
		{
			foreach (var country in countries)
			{
				var countryHeadNameIsNotEmpty = !string.IsNullOrEmpty(country.CountryHeadName);

				var countryNameAlreadyContainsHeadName =
					country.CountryName.Contains($"({country.CountryHeadName})");

				if (countryHeadNameIsNotEmpty && !countryNameAlreadyContainsHeadName)
					country.CountryName = $"({country.CountryHeadName}) {country.CountryName}";

				var countryWithTemplates = new CountryWithTemplates { Country = country };

				foreach (var template in country.Templates)
				{
					// A template whose image bytes cannot be decoded still gets added, with a null
					// image.
					var image = CreateBitmap(template.TemplateImage);

					var templateWithImage = new AutoTemplate
					{
						TemplateNumber = template.TemplateNumber,
						TemplateImage = image
					};

					countryWithTemplates.AutoTemplates.Add(templateWithImage);

					// Checking or unchecking any template notifies its country, which keeps the
					// country check in step with its templates.
					templateWithImage.TemplateCheckedChanged += countryWithTemplates.CheckCountryIfAnyTemplateChecked;
				}

				CountriesWithTemplates.Add(countryWithTemplates);
			}

			SortCountriesByName();
		}

		/// <summary>
		/// Reorders the existing collection with Move instead of replacing it, so bindings to
		/// CountriesWithTemplates keep the same instance; the loop stops before the last item
		/// because it is already in place once the others are, and an empty list skips the loop.
		/// </summary>
		private void SortCountriesByName()
		{
			var sortedCountries = this._countriesWithTemplates.ToList();
			sortedCountries = sortedCountries.OrderBy(x => x.Country.CountryName).ToList();
			for (var i = 0; i < sortedCountries.Count - 1; i++)
				this._countriesWithTemplates.Move(this._countriesWithTemplates.IndexOf(sortedCountries[i]),
					i);
		}

		private BitmapSource CreateBitmap(byte[] imageBytes)
		{
			BitmapSource image = null;
			try
			{
				using (var stream = new MemoryStream(imageBytes))
				{
					var bitmap = new BitmapImage();
					bitmap.BeginInit();
					// OnLoad decodes the whole image during EndInit, which is required because the
					// stream is disposed when the using block ends.
					bitmap.CacheOption = BitmapCacheOption.OnLoad;
					bitmap.StreamSource = stream;
					bitmap.EndInit();

					image = bitmap;
				}
			}
			catch (Exception e)
			{
				PlateRecognitionCommon.Logger.LogException(e, "Plates recognition module (Complete). Unable to create plate bitmap.");
			}

			return image;
		}

		private async Task<SettingsTranslationOutput> GetInfoFromServerAsync()
		{
			try
			{
				// The host call runs on a thread-pool thread so the UI stays responsive while the
				// window shows the loading state.
				var getSettings = await Task.Run(() => _settingsHost.GetAdditionalInfoFromServer() as SettingsTranslationOutput);
				return getSettings;
			}
			catch (Exception e)
			{
				PlateRecognitionCommon.Logger.LogException(e, "Автономера Complete. Ошибка при получении данных с сервера.");
			}

			return null;
		}

		private void OnSetSearchZonesButtonClicked(object sender, RoutedEventArgs e)
		{
			var zoneEditor = new PaZoneEditorWindow
			{
				Title = WindowPluginSettings.TitleZones
			};

			// Camera frames are routed to the zone editor before it opens so it can show a live
			// picture.
			_settingsHost.SetFramesHandler(zoneEditor.OnNewFrameCame);

			zoneEditor.ValueZones = Settings.ChannelSettings.FrameAnalisedZones;
			var dialogResult = zoneEditor.ShowDialog();
			// ShowDialog returns a nullable bool; only an explicit true copies the edited zones
			// back, while cancel or null leaves the settings unchanged.
			if (dialogResult != null && (bool)dialogResult)
			{
				Settings.ChannelSettings.FrameAnalisedZones = zoneEditor.ValueZones;
			}
		}

		private void OnSetPlateSizeButtonClicked(object sender, RoutedEventArgs e)
		{
			// Prefers the template highlighted in the list and otherwise searches for a checked
			// one to size the plate preview against.
			var selectedTemplate = CountryTemplates.SelectedItem as AutoTemplate ?? FindFirstSelectedTemplate();

			var sizesSetter = new SizesSetterWindow(selectedTemplate, Settings.ChannelSettings.PlateMinSize, Settings.ChannelSettings.PlateMaxSize, _cameraId)
			{
				Title = WindowPluginSettings.PlateSizesSettings,
			};

			_settingsHost.SetFramesHandler(sizesSetter.OnNewFrameCame);

			var dialogResult = sizesSetter.ShowDialog();
			if (dialogResult != null && (bool)dialogResult)
			{
				Settings.ChannelSettings.PlateMinSize = sizesSetter.MinWidth;
				Settings.ChannelSettings.PlateMaxSize = sizesSetter.MaxWidth;
			}
		}

		/// <summary>
		/// Walks countries in their sorted order and returns the first checked template; with none
		/// checked it falls back to the first template of the current country, and it returns null
		/// when that list is null or empty.
		/// </summary>
		private AutoTemplate FindFirstSelectedTemplate()
		{
			AutoTemplate selectedTemplate = null;

			foreach (var country in CountriesWithTemplates)
			{
				var template = country.AutoTemplates.FirstOrDefault(x => x.IsSelected);
				if (template != null)
				{
					selectedTemplate = template;
					break;
				}
			}

			if (selectedTemplate == null)
			{
				selectedTemplate = Templates?.FirstOrDefault();
			}

			return selectedTemplate;
		}
		private void FrameSavingSettingsButtonClicked(object sender, RoutedEventArgs e)
		{
			var dialog = new AutoSavePlatesDirectoryEditorView();
			// The dialog edits a separate view model seeded from the current path and size limit,
			// so cancelling discards the changes.
			var vm = new AutoSavePlatesDirectoryEditorVm(Settings.ChannelSettings.AutoSaveFullPath, Settings.ChannelSettings.AutoSaveMaxFolderSize);
			dialog.DataContext = vm;
			var dialogResult = dialog.ShowDialog();
			if (dialogResult != null && (bool)dialogResult)
			{
				Settings.ChannelSettings.AutoSaveFullPath = vm.AutoSaveFullPath;
				Settings.ChannelSettings.AutoSaveMaxFolderSize = vm.MaxAutoSaveFolderSize;
			}
		}

		private void OnSetDirectionButtonClicked(object sender, RoutedEventArgs e)
		{
			var dirEditor = new DirectionEditorView();

			// The view model is built from the current direction, and frames go to it so the
			// editor can draw on a live picture.
			var vm = new DirectionEditorViewModel(Settings.ChannelSettings.PluginMotionDirection, false);

			dirEditor.DataContext = vm;

			_settingsHost.SetFramesHandler(vm.OnNewFrameCame);

			var dialogResult = dirEditor.ShowDialog();
			if (dialogResult != null && (bool)dialogResult)
			{
				Settings.ChannelSettings.PluginMotionDirection = vm.Dir;
			}
		}

		private void NumericOnly(object sender, TextCompositionEventArgs e)
		{
			// Input is suppressed whenever the helper returns true for the typed text.
			e.Handled = PlateNumberHelper.IsTextNumeric(e.Text);
		}

		private void OnRestoreDefaultsButtonClicked(object sender, RoutedEventArgs e)
		{
			if (!McMessageBox.ConfirmDlg(this, Strings.Configurator.ChannelSettingsEditor.ClearSettingsDialogText))
				return;

			// Builds fresh default settings with country settings taken from the local
			// configuration, then closes with true so the caller takes this new object.
			var settings = new AutoVPRSPlugin.Settings { ChannelSettings = ChannelSettings.Default(), IsEnabled = true };
			settings.ChannelSettings.UseConfCountrySettings = true;
			Settings = settings;
			this.DataContext = this;
			DialogResult = true;
			Close();

			McMessageBox.ShowInfo(this, Strings.Configurator.ChannelTab.SettingsSuccessCleaned);
		}

		private void OnCancelButtonClicked(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
			Close();
		}

		private void OnConfirmButtonClicked(object sender, RoutedEventArgs e)
		{
			// The password box is not data-bound, so its value is copied into the settings
			// explicitly here.
			Settings.GeneralSettings.Password = Password.Password;
			Settings.ChannelSettings.AutoVPRSCountries = GetCheckedCountriesWithTemplates();
			Settings.ChannelSettings.UsedCountries = null;
			// Marks the saved country list as authoritative, so the next Initialize selects from
			// it rather than from the server list.
			Settings.ChannelSettings.UseConfCountrySettings = true;

			Settings.ChannelSettings.UseDnnDetector = SettingsVm.UseDnnDetector;
			Settings.ChannelSettings.UseDnnAnalyser = SettingsVm.UseDnnAnalyser;

			Settings.ChannelSettings.UsePreciseAnalysis = SettingsVm.UsePreciseAnalysis;
			Settings.ChannelSettings.UseExtraAngleAnalysis = SettingsVm.UseExtraAngleAnalysis;
			Settings.ChannelSettings.UseExtraRangesAnalysis = SettingsVm.UseExtraRangesAnalysis;

			Settings.ChannelSettings.DbId = SettingsVm.DbId;
			// An invalid database id stops the confirm with a warning and leaves the window open.
			if (!_plateRecognitionSettingsValidator.ValidateDbId(Settings.ChannelSettings.DbId))
			{
				McMessageBox.Show(GUISDK.Helpers.AncestorHelper.FindActiveWindow(), Localization.Strings.FaceRecognitionPlugin.SettingsWindow.DbIdInvalidMessage, Localization.Strings.GUI.GUIcommon.InvalidValue, GUISDK.Controls.McMessageBoxButton.OK, GUISDK.Controls.MessageBoxType.Warning);
				return;
			}

			var settingsAreSet = CheckRecquiredSettings(out var missed);

			if (settingsAreSet)
			{
				// missed is cleared when everything is set, so SetAssignedSettings records an
				// empty list in that case.
				missed = string.Empty;
			}
			// The completeness flag and the list of missing items are stored in the settings even
			// when the user saves anyway.
			Settings.ChannelSettings.SetAssignedSettings(true, settingsAreSet, missed);

			// With required settings missing the user must confirm saving; declining returns and
			// keeps the window open.
			if (!settingsAreSet && !McMessageBox.ConfirmDlg(null, $"{Strings.AutoVPRSPlugin.WindowPluginSettings.ObligatorySettingsNotSet}{missed}{Environment.NewLine}{Strings.AutoVPRSPlugin.WindowPluginSettings.DoYouWantSave}"))
			{
                return;
			}

			DialogResult = true;
			Close();
		}

		/// <summary>
		/// Collects the names of unset required values, each followed by ", ", and returns false if
		/// any is missing, e.g. missing min size and zones give "MinSize, RecognitionZones, ".
		/// </summary>
		private bool CheckRecquiredSettings(out string missed)
		{
			var result = true;
			missed = string.Empty;
			if (ChannelSettings.MinWidthMissed(Settings.ChannelSettings.PlateMinSize))
			{
				missed += $"{Strings.AutoVPRSPlugin.WindowPluginSettings.MinSize}, ";
				result = false;
			}
			if (ChannelSettings.MaxWidthMissed(Settings.ChannelSettings.PlateMaxSize))
			{
				missed += $"{Strings.AutoVPRSPlugin.WindowPluginSettings.MaxSize}, ";
				result = false;
			}
			if (Settings.ChannelSettings.FrameAnalisedZones == null || Settings.ChannelSettings.FrameAnalisedZones.Count == 0)
			{
				missed += $"{Strings.AutoVPRSPlugin.WindowPluginSettings.RecognitionZones}, ";
				result = false;
			}

			// Replaces the final ", " with a period, turning the example into "MinSize,
			// RecognitionZones.".
			if (!string.IsNullOrEmpty(missed))
			{
				if (missed[missed.Length - 2] == ',')
				{
					missed = missed.Remove(missed.Length - 2, 2);
					missed += ".";
				}
			}
			return result;
		}

		/// <summary>
		/// Converts checked countries into their saved form; a checked country with no checked
		/// templates is kept with an empty template-number list.
		/// </summary>
		private List<AutoVPRSCountry> GetCheckedCountriesWithTemplates()
		{
			var countriesWithTemplates = new List<AutoVPRSCountry>();

			var checkedCountriesWithTemplates = CountriesWithTemplates.Where(country => country.IsSelected);
			foreach (var country in checkedCountriesWithTemplates)
			{
				var adaptedCountry = new AutoVPRSCountry
				{
					DllName = country.Country.DllName,
					FeatureId = country.Country.FeatureId,
					AutoTemplates = new List<int>()
				};

				var checkedTemplates = country.AutoTemplates.Where(template => template.IsSelected);
				foreach (var template in checkedTemplates)
				{
					adaptedCountry.AutoTemplates.Add(template.TemplateNumber);
				}

				countriesWithTemplates.Add(adaptedCountry);
			}

			return countriesWithTemplates;
		}
		#endregion

		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string property)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
		}
		#endregion

		/// <summary>
		/// Импортирование настроек из Xml файла
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnImportSettingsOnClick(object sender, RoutedEventArgs e)
		{
			var openDialog = new OpenFileDialog
			{
				Filter = "Configuration files (*.xml)|*.xml",
				InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal)
			};

			if (openDialog.ShowDialog() == true)
			{
				var fpath = openDialog.FileName;
				var channelSettings = Settings.ChannelSettings;
				// The file is applied to a local copy passed by ref; Settings is replaced only
				// when parsing succeeds.
				if (CommonSettingProcessor.SetDynamicParamsFromFile(ref channelSettings, fpath))
				{
					var settingsContent = new SettingsFileContent(File.ReadAllLines(fpath));
					// The raw file lines are also sent to the server for this channel; a send
					// failure is only logged, so import still reports success.
					SendSettingsFileToServer(_pluginClientToolSet, _cameraId, settingsContent);
					this.Settings.ChannelSettings = channelSettings;

					this.DataContext = this;

					// A successful import closes the window as accepted so the caller keeps the
					// imported settings.
					DialogResult = true;
					Close();
					McMessageBox.ShowInfo(this, Strings.AutoVPRSPlugin.WindowPluginSettings.SettingsImportSuccess);
				}
				else
				{
					McMessageBox.ShowInfo(this, Strings.AutoVPRSPlugin.WindowPluginSettings.SettingsImportError);
				}
			}
		}

		/// <summary>
		/// Экспортирование настроек в Xml файл
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BtnExportSettingsOnClick(object sender, RoutedEventArgs e)
		{
			// Export writes the lines received from the server in Initialize, so it is refused
			// when the server supplied none.
			if (_settingsFileLines == null || _settingsFileLines.Length == 0)
			{
				McMessageBox.ShowInfo(this, Strings.AutoVPRSPlugin.WindowPluginSettings.SettingsExportError);
				return;
			}

			var saveDialog = new SaveFileDialog
			{
				InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
				FileName = "ChannelSettings",
				DefaultExt = ".xml",
				Filter = "Configuration files (*.xml)|*.xml"
			};

			if (saveDialog.ShowDialog() == true)
			{
				// Writes the server's lines verbatim rather than serializing the current edits in
				// this window.
				File.WriteAllLines(saveDialog.FileName, _settingsFileLines);
			}
		}

		private void SendSettingsFileToServer(IPluginClientToolSet pluginClientToolSet, Guid channelId, SettingsFileContent fileContent)
		{
			// A file content without lines is not sent at all.
			if (fileContent.FileLines == null)
				return;

			try
			{
				var vitSettingsImportCommand = new ImportSettingsCommand(fileContent);
				// The command goes to the single channel given, under a fixed command-target
				// identifier.
				pluginClientToolSet.SendChannelsCommand(new Guid("B102C212-4E53-3BA0-83A3-E761274BCBA9"), new List<Guid> { channelId }, vitSettingsImportCommand);
			}
			catch (Exception e)
			{
				PlateRecognitionCommon.Logger.LogException(e, "VitClient: An error occurred while sending the settings file to the server");
			}
		}
	}
}
