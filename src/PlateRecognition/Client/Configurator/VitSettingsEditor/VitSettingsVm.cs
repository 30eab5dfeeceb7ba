/*
 * Top-level view model of the channel settings window; it combines database, recognition, barrier
 * and parking-zone child view models built from the same settings. Initialize fetches server info
 * on a worker thread, shows the version and mode or an error text, and passes the settings to
 * RecognitionSettingsVm. GetGeneralSettings and GetChannelSettings start from defaults and let
 * each child write its part. CheckSettings decides whether saving may go on: it checks the
 * database id, then asks the user to confirm when required settings are missing. Child validity
 * and import events are wired up in the constructor.
 */
using System;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.Analysis;
using AutoVPRSPlugin;
using GUISDK;
using GUISDK.Helpers;
using PlateRecognition.Client.Configurator.Common;
using PlateRecognition.Client.Configurator.Common.ParkingZones;
using PlateRecognition.Common;
using PlateRecognition.Settings.Vit.Settings;
using PlateRecognition.Settings.Vit.Validatiors;
using static Localization.Strings.AutoVPRSPlugin;

namespace PlateRecognition.Client.Configurator.VitSettingsEditor
{
	internal class VitSettingsVm : BaseViewModel
	{
		#region private fields

		/// <summary>
		/// Not assigned in this class; CheckSettings uses it for the info message and the
		/// confirmation prompt.
		/// </summary>
		[InjectableField]
		private readonly IUserInteractiveService _userInteractiveService;

		private readonly ISettingsHost _settingsHost;

		private readonly VitPlateRecognitionSettingsValidator _plateRecognitionSettingsValidator;

		#endregion

		public VitSettingsVm(
			ISettingsHost settingsHost,
			Guid channelId,
			IPluginClientToolSet toolSet,
			GeneralSettings generalSettings,
			ChannelSettings channelSettings
		)
		{
			_settingsHost = settingsHost;
			_plateRecognitionSettingsValidator = new VitPlateRecognitionSettingsValidator();
			DataBaseSettingsVm = new DataBaseSettingsVm(
				channelId,
				toolSet,
				generalSettings,
				channelSettings,
				settingsHost
			);

			RecognitionSettingsVm = new RecognitionSettingsVm(settingsHost, channelId, toolSet, channelSettings);
			BarrierSettingsVm = new BarrierSettingsVm(channelSettings);
			// Only the barrier and parking-zone children feed this view model's validity.
			BarrierSettingsVm.AreAllPropertiesValidChanged += ValidateBarrierSettingsVm;
			ISecObjectDescription hostSettings = settingsHost.GetChannelSettingsInfo().HostSettings;
			// Parsed from a fixed string and passed to ParkingZonesSettingsVm as its entity type
			// argument.
			Guid entityTypeEventModule = Guid.Parse("B102C212-4E53-3BA0-83A3-E761274BCBA9");
			ParkingZonesSettingsVm = new ParkingZonesSettingsVm(
				generalSettings.ParkingZones,
				hostSettings,
				entityTypeEventModule,
				generalSettings,
				toolSet.ConfigReader
			);
			ParkingZonesSettingsVm.AreAllPropertiesValidChanged += ValidateParkingZonesSettingsVm;
			RecognitionSettingsVm.SettingsImported += OnRecognitionSettingsVmSettingsImported;
		}

		#region public properties

		public string PluginVersion
		{
			get => NotifyPropertyGet(() => PluginVersion);
			set => NotifyPropertySet(() => PluginVersion, value);
		}

		public bool IsErrorOccured
		{
			get => NotifyPropertyGet(() => IsErrorOccured);
			set => NotifyPropertySet(() => IsErrorOccured, value);
		}

		public bool IsLoading
		{
			get => NotifyPropertyGet(() => IsLoading);
			set => NotifyPropertySet(() => IsLoading, value);
		}

		public string PluginMode
		{
			get => NotifyPropertyGet(() => PluginMode);
			set => NotifyPropertySet(() => PluginMode, value);
		}

		public DataBaseSettingsVm DataBaseSettingsVm
		{
			get => NotifyPropertyGet(() => DataBaseSettingsVm);
			set => NotifyPropertySet(() => DataBaseSettingsVm, value);
		}

		public RecognitionSettingsVm RecognitionSettingsVm
		{
			get => NotifyPropertyGet(() => RecognitionSettingsVm);
			set => NotifyPropertySet(() => RecognitionSettingsVm, value);
		}

		public BarrierSettingsVm BarrierSettingsVm
		{
			get => NotifyPropertyGet(() => BarrierSettingsVm);
			set => NotifyPropertySet(() => BarrierSettingsVm, value);
		}

		public ParkingZonesSettingsVm ParkingZonesSettingsVm
		{
			get => NotifyPropertyGet(() => ParkingZonesSettingsVm);
			set => NotifyPropertySet(() => ParkingZonesSettingsVm, value);
		}

		#endregion

		#region public methods

		/// <summary>
		/// Fields that neither the database child nor the parking-zone child writes keep their
		/// default values.
		/// </summary>
		public GeneralSettings GetGeneralSettings()
		{
			GeneralSettings generalSettings = GeneralSettings.GetDefaultSettings();
			DataBaseSettingsVm.UpdateGeneralSettings(generalSettings);
			ParkingZonesSettingsVm.UpdateGeneralSettings(generalSettings);
			return generalSettings;
		}

		public ChannelSettings GetChannelSettings()
		{
			ChannelSettings settings = ChannelSettings.Default();
			DataBaseSettingsVm.UpdateChannelSettings(settings);
			// Passed by ref, so RecognitionSettingsVm may replace the instance; the barrier child
			// then writes into whichever instance results.
			RecognitionSettingsVm.UpdateSettings(ref settings);
			BarrierSettingsVm.UpdateSettings(settings);
			bool isRequiredSettingsHasAssigned = CheckRequiredSettings(out string missed);
			// Records whether the required settings were filled and which were missing, so
			// settings the user chose to save anyway still carry that state.
			settings.SetAssignedSettings(true, isRequiredSettingsHasAssigned, missed);

			return settings;
		}

		public async Task Initialize()
		{
			try
			{
				IsLoading = true;
				// GetInfoFromServerAsync returns null instead of throwing when the fetch fails, so
				// that case ends in the settings == null branch.
				SettingsTranslationOutput data = await GetInfoFromServerAsync();
				SettingsWithAllowedCountries settings = data?.Settings;
				ChannelSettings channelSettings = settings?.ChannelSettings;
				// Cleared before the checks below, so every early return leaves loading off.
				IsLoading = false;
				IsErrorOccured = false;

				// A missing SDK or a missing key also stops here, before any countries are loaded
				// into RecognitionSettingsVm.
				if (settings == null)
				{
					IsErrorOccured = true;
					PluginVersion = Messages.ModuleCompleteNotFoundMessage + " " + Messages.CheckServerMessage + " " + Messages.InstallMessage;
					return;
				}

				if (data.IsInstalledSdk == false)
				{
					IsErrorOccured = true;
					PluginVersion = Messages.ModuleCompleteNotFoundMessage + " " + Messages.CheckServerMessage + " " + Messages.InstallMessage;
					return;
				}

				if (data.IsLoadedKey == false)
				{
					IsErrorOccured = true;
					PluginVersion = WindowPluginSettings.NoKey +
									" " + WindowPluginSettings.NoKeyMessage1 +
									" " + WindowPluginSettings.NoKeyMessage2;
					return;
				}

				string version = settings.GeneralSettings != null
					? settings.GeneralSettings.Version
					: "";

				// For example, version "1.2" gives the version label, a space, then "1.2.";
				// without GeneralSettings the label is followed by a space and a period only.
				PluginVersion = WindowPluginSettings.Version + " " + version + ".";

				string fastModeText;
				// A null fast-mode value is shown with the no-key text rather than as enabled or
				// disabled.
				if (channelSettings.ModuleEnableFastMode == null)
				{
					fastModeText = WindowPluginSettings.NoKey;
				}
				else
				{
					fastModeText = (bool)channelSettings.ModuleEnableFastMode
						? WindowPluginSettings.EnableFastMode
						: WindowPluginSettings.DisableFastMode;
				}

				string pluginMode = WindowPluginSettings.PluginMode;
				PluginMode = pluginMode + ": " + fastModeText + " ";

				RecognitionSettingsVm.UpdateCountriesFromParser(settings);
			}
			catch (Exception ex)
			{
				PlateRecognitionCommon.Logger.LogException(ex, "LPR (Complete). Failed to initialize module.");
				IsErrorOccured = true;
				PluginVersion = Messages.ModuleCompleteNotFoundMessage + " " + Messages.CheckServerMessage + " " + Messages.InstallMessage;
			}

		}

		/// <summary>
		/// An invalid database id blocks saving outright. Missing required settings only produce a
		/// prompt, and the user's answer is returned.
		/// </summary>
		public bool CheckSettings()
		{
			if (!_plateRecognitionSettingsValidator.ValidateDbId(DataBaseSettingsVm.DbId))
			{
				_userInteractiveService.ShowInfo(Localization.Strings.FaceRecognitionPlugin.SettingsWindow.DbIdInvalidMessage);
				return false;
			}

			bool isCompleteFilled = CheckRequiredSettings(out string missed);
			if (isCompleteFilled)
			{
				return true;
			}

			bool needContinue = _userInteractiveService.GetUserConfirmation(
				WindowPluginSettings.ObligatorySettingsNotSet + missed +
				Environment.NewLine +
				WindowPluginSettings.DoYouWantSave,
				null);
			return needContinue;
		}
		#endregion

		#region private methods
		/// <summary>
		/// Copies the child's overall validity onto this property, so this view model's validity
		/// reflects it.
		/// </summary>
		private void ValidateBarrierSettingsVm()
		{
			if (BarrierSettingsVm.AreAllPropertiesValid)
			{
				MarkPropertyValid(() => BarrierSettingsVm);
			}
			else
			{
				MarkPropertyInvalid(() => BarrierSettingsVm);
			}
		}

		private void ValidateParkingZonesSettingsVm()
		{
			if (ParkingZonesSettingsVm.AreAllPropertiesValid)
			{
				MarkPropertyValid(() => ParkingZonesSettingsVm);
			}
			else
			{
				MarkPropertyInvalid(() => ParkingZonesSettingsVm);
			}
		}

		/// <summary>
		/// Adds "label, " for each missing item, then turns the final ", " into a period. For
		/// example, a missing minimum width and no recognition zones give "MinSize,
		/// RecognitionZones." built from the localized labels. A selected country that has no
		/// checked templates still counts as set here.
		/// </summary>
		private bool CheckRequiredSettings(out string missed)
		{
			bool isComplete = true;
			missed = string.Empty;
			if (ChannelSettings.MinWidthMissed(RecognitionSettingsVm.PlateMinWidth))
			{
				missed += WindowPluginSettings.MinSize + ", ";
				isComplete = false;
			}

			if (ChannelSettings.MaxWidthMissed(RecognitionSettingsVm.PlateMaxWidth))
			{
				missed += WindowPluginSettings.MaxSize + ", ";
				isComplete = false;
			}

			if (RecognitionSettingsVm.FrameAnalysisZones == null || RecognitionSettingsVm.FrameAnalysisZones.Count == 0)
			{
				missed += WindowPluginSettings.RecognitionZones + ", ";
				isComplete = false;
			}

			// A null templates view model and one with no checked country report the same Country
			// label.
			if (RecognitionSettingsVm.TemplatesSettingsVm == null)
			{
				missed += WindowPluginSettings.Country + ", ";
				isComplete = false;
			}
			else if (RecognitionSettingsVm.TemplatesSettingsVm.GetCheckedCountriesWithTemplates().Count == 0)
			{
				missed += WindowPluginSettings.Country + ", ";
				isComplete = false;
			}

			// Each append ends in ", ", so any non-empty text is at least two characters long and
			// the index is in range.
			if (!string.IsNullOrEmpty(missed) && missed[missed.Length - 2] == ',')
			{
				missed = missed.Remove(missed.Length - 2, 2);
				missed += ".";
			}

			return isComplete;
		}

		private async Task<SettingsTranslationOutput> GetInfoFromServerAsync()
		{
			SettingsTranslationOutput handlingInfo;
			try
			{
				// The host call runs on a thread-pool thread. A result of another type becomes
				// null through the as cast, the same outcome as a failure.
				handlingInfo = await Task.Run(() =>
				{
					return _settingsHost.GetAdditionalInfoFromServer(null) as SettingsTranslationOutput;
				});
			}
			catch (Exception ex)
			{
				PlateRecognitionCommon.Logger.LogException(ex, "LPR Complete. Failed to fetch settings from server.");
				handlingInfo = null;
			}

			return handlingInfo;
		}

		/// <summary>
		/// Raised when RecognitionSettingsVm reports an import.
		/// </summary>
		public event Action SettingsImported;

		private void OnRecognitionSettingsVmSettingsImported() =>
			SettingsImported?.Invoke();
		#endregion
	}
}
