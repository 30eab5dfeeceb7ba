/*
 * View model for the Light settings dialog. The constructor unpacks the general and channel
 * settings into notifying properties, using defaults when either is missing. It also builds enum
 * option lists and the nested work-time zone view model, then starts a background check of module
 * state through the settings host. GetSettings packs the current property values into a new
 * PluginSettings. CheckDbConnectionAsync tests the Firebird connection with those values, and a
 * shared cancellation token guards each step.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using FaceRecognition.Client.Common;
using FaceRecognition.Settings;
using GUISDK;
using GUISDK.Helpers;

namespace FaceRecognition.Client.Configurator.Light
{
    /// <summary>
    /// Settings view model.
    /// </summary>
    internal class LightSettingsVm : BaseViewModel
    {
        /// <summary>
        /// The host supplies the channel description for the zone editor, the server URL for error
        /// text and the extra server info used by the module-state check.
        /// </summary>
        private readonly ISettingsHost _settingsHost;
        /// <summary>
        /// FirebirdConfigChanged and the connection check both read this token; once it is
        /// cancelled, those calls throw OperationCanceledException.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// .ctor.
        /// </summary>
        /// <param name="settings"> Plugin settings. </param>
        /// <param name="settingsHost"> Plugin settings host. </param>
        public LightSettingsVm(PluginSettings settings, ISettingsHost settingsHost)
        {
            _settingsHost = settingsHost;
            _cancellationTokenSource = new CancellationTokenSource();

            // Each list holds every value of its enum, boxed, in the order Enum.GetValues returns
            // them.
            Sensitivity = AssignItems(typeof(FaceDetectorSenstivity));
            TimePresets = AssignItems(typeof(FaceTimePreset));

            // A null entry falls back to a new GeneralSettings, but a non-null object of another
            // type makes this cast throw InvalidCastException.
            GeneralSettings generalSettings =
                (GeneralSettings)settings.generalSettings ?? new GeneralSettings();

            // Missing channel settings fall back to the Light defaults, so every property below
            // gets a value on first use.
            LightFaceChannelSettings channelSettings =
                (LightFaceChannelSettings)settings.channelSpecificSettings ??
                LightFaceChannelSettings.GetDefaultSettings();

            MinObjectSize = channelSettings.MinObjectSize;
            MaxObjectSize = channelSettings.MaxObjectSize;
            DetectionZone = channelSettings.Zone;
            // The stored threshold is rounded to an int with Math.Round's default to-even mode:
            // 84.5 becomes 84 and 85.5 becomes 86. GetSettings writes back this rounded value.
            UnknownFaceThreshold = (int)Math.Round(channelSettings.UnknownFaceThreshold);
            MinTrajLengthForAnalysis = channelSettings.MinTrajLenForAnalyse;
            DetectorSenstivity = channelSettings.FaceDetectorSenstivity;
            TimeBetweenDetections = channelSettings.TimeBetweenDetections;

            IsDbDedicated = generalSettings.IsDedicated;
            IpAddress = generalSettings.IpAddress;
            Port = generalSettings.Port;
            User = generalSettings.User;
            Password = generalSettings.Password;

            var description = _settingsHost.GetChannelSettingsInfo().HostSettings;
            WorkTimeTrackingZonesSettingsVm = new WorkTimeTrackingZonesSettingsVm(generalSettings.WorkTimeZones, description, ClientFaceUtils.LightAnalystId);
            // Only Windows maps to true. GetSettings turns false into Linux, so any other stored
            // OS type is saved back as Linux.
            IsRemoteServerWindows = generalSettings.OSType == OSType.Windows;

            DbId = channelSettings.DbId;
            // The database id is shown only when the channel settings carry a non-empty one.
            IsDbIdVisible = !string.IsNullOrEmpty(channelSettings.DbId);
            CheckDbResult = string.Empty;
            // The returned task is not awaited, so the constructor finishes before the server
            // answers and the error properties update later. CheckModuleState catches and logs its
            // own exceptions.
            CheckModuleState();
        }

        /// <summary>
        /// Min recognition threshold.
        /// </summary>
        public int MinRecognitionSensitivityThreshold => 70;

        /// <summary>
        /// Max recognition threshold.
        /// </summary>
        public int MaxRecognitionSensitivityThreshold => 99;

        /// <summary>
        /// Min trajectory length value.
        /// </summary>
        public int MinTrajectoryLength => 1;

        /// <summary>
        /// Max trajectory length value.
        /// </summary>
        public int MaxTrajectoryLength => 5;

        /// <summary>
        /// Face detection sensetivity options.
        /// </summary>
        public ObservableCollection<object> Sensitivity { get; private set; }

        /// <summary>
        /// Time presets.
        /// </summary>
        public ObservableCollection<object> TimePresets { get; private set; }

        /// <summary>
        /// Work time tracking zones settings view model.
        /// </summary>
        public WorkTimeTrackingZonesSettingsVm WorkTimeTrackingZonesSettingsVm { get; }

        /// <summary>
        /// Min object size on frame.
        /// </summary>
        public Rect MinObjectSize
        {
            get => NotifyPropertyGet(() => MinObjectSize);
            set => NotifyPropertySet(() => MinObjectSize, value);
        }

        /// <summary>
        /// Max object size on frame.
        /// </summary>
        public Rect MaxObjectSize
        {
            get => NotifyPropertyGet(() => MaxObjectSize);
            set => NotifyPropertySet(() => MaxObjectSize, value);
        }

        /// <summary>
        /// Detection zone.
        /// </summary>
        public ZoneBase DetectionZone
        {
            get => NotifyPropertyGet(() => DetectionZone);
            set => NotifyPropertySet(() => DetectionZone, value);
        }

        /// <summary>
        /// Unknown person threshold.
        /// </summary>
        public int UnknownFaceThreshold
        {
            get => NotifyPropertyGet(() => UnknownFaceThreshold);
            set => NotifyPropertySet(() => UnknownFaceThreshold, value);
        }

        /// <summary>
        /// Face detection sensetivity.
        /// </summary>
        public FaceDetectorSenstivity DetectorSenstivity
        {
            get => NotifyPropertyGet(() => DetectorSenstivity);
            set => NotifyPropertySet(() => DetectorSenstivity, value);
        }

        /// <summary>
        /// Min target trajectory length for analyse.
        /// </summary>
        public int MinTrajLengthForAnalysis
        {
            get => NotifyPropertyGet(() => MinTrajLengthForAnalysis);
            set => NotifyPropertySet(() => MinTrajLengthForAnalysis, value);
        }

        /// <summary>
        /// BD is dedicated.
        /// </summary>
        public bool IsDbDedicated
        {
            get => NotifyPropertyGet(() => IsDbDedicated);
            set => NotifyPropertySet(() => IsDbDedicated, value);
        }

        /// <summary>
        /// IP address.
        /// </summary>
        public string IpAddress
        {
            get => NotifyPropertyGet(() => IpAddress);
            set => NotifyPropertySet(() => IpAddress, value);
        }

        /// <summary>
        /// Port.
        /// </summary>
        public int Port
        {
            get => NotifyPropertyGet(() => Port);
            set => NotifyPropertySet(() => Port, value);
        }

        /// <summary>
        /// User.
        /// </summary>
        public string User
        {
            get => NotifyPropertyGet(() => User);
            set => NotifyPropertySet(() => User, value);
        }

        /// <summary>
        /// Password.
        /// </summary>
        public string Password
        {
            get => NotifyPropertyGet(() => Password);
            set => NotifyPropertySet(() => Password, value);
        }

        /// <summary>
        /// Db connectin result.
        /// </summary>
        public string CheckDbResult
        {
            get => NotifyPropertyGet(() => CheckDbResult);
            set => NotifyPropertySet(() => CheckDbResult, value);
        }

        /// <summary>
        /// Minimun time before next detection.
        /// </summary>
        public FaceTimePreset TimeBetweenDetections
        {
            get => NotifyPropertyGet(() => TimeBetweenDetections);
            set => NotifyPropertySet(() => TimeBetweenDetections, value);
        }

        /// <summary>
        /// ErrorMessage.
        /// </summary>
        public string ErrorMessage
        {
            get => NotifyPropertyGet(() => ErrorMessage);
            set => NotifyPropertySet(() => ErrorMessage, value);
        }

        /// <summary>
        /// Flag to indicate whether error occured.
        /// </summary>
        public bool IsErrorOccured
        {
            get => NotifyPropertyGet(() => IsErrorOccured);
            set => NotifyPropertySet(() => IsErrorOccured, value);
        }

        /// <summary>
        /// Is remote server on Windows.
        /// </summary>
        public bool IsRemoteServerWindows
        {
            get => NotifyPropertyGet(() => IsRemoteServerWindows);
            set => NotifyPropertySet(() => IsRemoteServerWindows, value);
        }

        /// <summary>
        /// Databse id.
        /// </summary>
        public string DbId
        {
            get => NotifyPropertyGet(() => DbId);
            set => NotifyPropertySet(() => DbId, value);
        }

        /// <summary>
        /// Is db id visible.
        /// </summary>
        public bool IsDbIdVisible
        {
            get => NotifyPropertyGet(() => IsDbIdVisible);
            set => NotifyPropertySet(() => IsDbIdVisible, value);
        }

        /// <summary>
        /// Get settings from VM.
        /// </summary>
        /// <returns> Light settings. </returns>
        public PluginSettings GetSettings()
        {
            // The boolean flag holds only two states, so the saved OS type is always Windows or
            // Linux.
            var osType = IsRemoteServerWindows ? OSType.Windows : OSType.Linux;
            // A new channel settings object is built on every call from the current property
            // values, so edits reach the caller only through the returned object.
            var channel = new LightFaceChannelSettings(
                MinObjectSize,
                MaxObjectSize,
                DetectionZone,
                UnknownFaceThreshold,
                MinTrajLengthForAnalysis,
                DetectorSenstivity,
                TimeBetweenDetections,
                DbId);

            var settings = new GeneralSettings
            {
                IsDedicated = IsDbDedicated,
                IpAddress = IpAddress,
                Port = Port,
                User = User,
                Password = Password,
                OSType = osType,
                WorkTimeZones = WorkTimeTrackingZonesSettingsVm.GetWorkTimeZones()
            };

            // LightClient uses this result only when the dialog is confirmed, and
            // CheckDbConnectionAsync uses it to test unsaved edits.
            return new PluginSettings { generalSettings = settings, channelSpecificSettings = channel };
        }

        /// <summary>
        /// Firebird config was changed.
        /// </summary>
        public void FirebirdConfigChanged()
        {
            // This throws if the token is cancelled. Otherwise it clears any earlier result so a
            // past "success" is not shown for changed connection details.
            _cancellationTokenSource.Token.ThrowIfCancellationRequested();
            CheckDbResult = string.Empty;
        }

        /// <summary>
        /// The method shows a progress text, awaits the Firebird check and checks the token again
        /// after the await so a cancelled run reports nothing. It returns the localized success or
        /// not-available text without storing it in CheckDbResult.
        /// </summary>
        private async Task<string> CheckDbConnectionAction(GeneralSettings settings)
        {
            _cancellationTokenSource.Token.ThrowIfCancellationRequested();
            CheckDbResult = Localization.Strings.FaceRecognitionPlugin.SettingsWindow.CheckingInProgress;
            var isSucceed = await settings.CheckFirebirdConnection();
            _cancellationTokenSource.Token.ThrowIfCancellationRequested();
            return isSucceed ? Localization.Strings.FaceRecognitionPlugin.SettingsWindow.Success : Localization.Strings.FaceRecognitionPlugin.SettingsWindow.ServerIsNotAvailable;
        }

        /// <summary>
        /// Check db connection.
        /// </summary>
        /// <returns> Check result in string view. </returns>
        public async Task<string> CheckDbConnectionAsync()
        {
            // The settings are taken from the current properties rather than the saved ones, so
            // the test uses what the user has typed.
            GeneralSettings settings = (GeneralSettings)GetSettings().generalSettings;
            try
            {
                return await CheckDbConnectionAction(settings);
            }
            catch (Exception e)
            {
                // Any failure, including cancellation, is logged, and the caller gets an empty
                // string.
                LogManager.LogException(e, "Failed to connect to the firebird server.");
            }

            return string.Empty;
        }

        /// <summary>
        /// Values are boxed as object so a single collection type can serve any enum.
        /// </summary>
        private static ObservableCollection<object> AssignItems(Type enums)
        {
            ObservableCollection<object> collection = new ObservableCollection<object>();
            var values = Enum.GetValues(enums);
            for (int i = 0; i < values.Length; i++)
                collection.Add(values.GetValue(i));
            return collection;
        }

        /// <summary>
        /// Three outcomes: true clears the error; false shows the neural library message; null
        /// shows a connection error with the server URL. Exceptions are logged and leave the
        /// properties as they were.
        /// </summary>
        private async Task CheckModuleState()
        {
            try
            {
                var hasAccess = await GetInfoFromServerAsync();

                // Null arises when the host returns a non-bool value or when the fetch throws.
                if (hasAccess.HasValue)
                {
                    IsErrorOccured = false;
                    if (hasAccess.Value)
                    {
                        ErrorMessage = string.Empty;
                    }
                    else
                    {
                        ErrorMessage = $"{Localization.Strings.Plugins.NeuroLibFull}";
                        IsErrorOccured = true;
                    }
                }
                else
                {
                    IsErrorOccured = true;
                    ErrorMessage = $"{Localization.Strings.Plugins.ServerConnectionError} {_settingsHost.ServerUrl}";
                }
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, "FaceRecognition Light. Failed to check module state.");
            }
        }

        private bool? GetInfoFromServer()
        {
            // The as-cast yields null for a null or any non-bool result instead of throwing.
            return _settingsHost.GetAdditionalInfoFromServer() as bool?;
        }

        private async Task<bool?> GetInfoFromServerAsync()
        {
            try
            {
                // LongRunning asks for a dedicated thread, so the blocking host call does not hold
                // the caller or a pool thread. Its exceptions surface at the await, are logged
                // here and turn into null.
                Task<bool?> task = new Task<bool?>(GetInfoFromServer, TaskCreationOptions.LongRunning);
                task.Start();
                bool? result = await task;
                return result;
            }
            catch (Exception ex)
            {
                LogManager.LogException(ex, "FaceRecognition Light. Failed to recieve data from server.");
            }

            return null;
        }
    }
}
