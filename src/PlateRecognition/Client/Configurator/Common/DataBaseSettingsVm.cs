/*
 * Edits a channel's database connection settings. The constructor copies the server address, port,
 * credentials, OS type and dedicated flag from GeneralSettings, and DbId from ChannelSettings. The
 * caller writes edits back through UpdateGeneralSettings and UpdateChannelSettings. The check
 * command builds a separate settings object from the current fields, sends it to the server
 * through the settings host off the UI thread, and shows the outcome in CheckDbResult. Editing the
 * address, port, user or password clears that result, so an earlier outcome is not shown for
 * different values.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.GUI;
using AutoVPRSPlugin;
using GUISDK.Helpers;
using GUISDK.Controls;
using Strings = Localization.Strings;
using PlateRecognition.Commands;
using PlateRecognition.Settings;
using PlateRecognition.Common;

namespace PlateRecognition.Client.Configurator.Common
{
    internal class DataBaseSettingsVm : BaseViewModel
    {
        private readonly Guid _channelId;
        private readonly IPluginClientToolSet _toolSet;
        private readonly ISettingsHost _settingsHost;

        public DataBaseSettingsVm(Guid channelId, IPluginClientToolSet toolSet, GeneralSettings generalSettings, ChannelSettings settings, ISettingsHost settingsHost)
        {
            _channelId         = channelId;
            _toolSet           = toolSet;
            _settingsHost      = settingsHost; 
            IsDedicated        = generalSettings.IsDedicated;
            IpAddress          = generalSettings.IpAddress;
            Port               = generalSettings.Port;
            User               = generalSettings.User;
            Password           = generalSettings.Password;
            RemoteServerOsType = generalSettings.OSType;
            DbId               = settings.DbId;
            // DbId visibility is decided once here; later edits to DbId do not change it.
            IsDbIdVisible      = !string.IsNullOrEmpty(DbId);

            CheckDbConnectionCommand = new RelayCommand(CheckDbConnection);
        }

        public ICommand CheckDbConnectionCommand { get; }

        public OSType RemoteServerOsType
        {
            get { return NotifyPropertyGet(() => RemoteServerOsType); }
            set { NotifyPropertySet(() => RemoteServerOsType, value); }
        }

        public bool IsDedicated
        {
            get { return NotifyPropertyGet(() => IsDedicated); }
            set { NotifyPropertySet(() => IsDedicated, value); }
        }

        public string IpAddress
        {
            get { return NotifyPropertyGet(() => IpAddress); }
            set
            {
                NotifyPropertySet(() => IpAddress, value);
                // The connection details changed, so the previous check result no longer applies
                // and is cleared; the IsDedicated and RemoteServerOsType setters do not do this.
                FirebirdConfigChanged();
            }
        }

        public int Port
        {
            get { return NotifyPropertyGet(() => Port); }
            set
            {
                NotifyPropertySet(() => Port, value);
                FirebirdConfigChanged();
            }
        }

        public string User
        {
            get { return NotifyPropertyGet(() => User); }
            set
            {
                NotifyPropertySet(() => User, value);
                FirebirdConfigChanged();
            }
        }

        public string Password
        {
            get { return NotifyPropertyGet(() => Password); }
            set
            {
                NotifyPropertySet(() => Password, value);
                FirebirdConfigChanged();
            }
        }

        public bool IsDbIdVisible
        {
            get { return NotifyPropertyGet(() => IsDbIdVisible); }
            set { NotifyPropertySet(() => IsDbIdVisible, value); }
        }

        public string DbId
        {
            get { return NotifyPropertyGet(() => DbId); }
            set { NotifyPropertySet(() => DbId, value); }
        }

        public string CheckDbResult
        {
            get { return NotifyPropertyGet(() => CheckDbResult); }
            set { NotifyPropertySet(() => CheckDbResult, value); }
        }

        /// <summary>
        /// Copies the edited fields onto the given object in place. CheckFirebirdConnection also
        /// uses this to fill a new settings object, which leaves the caller's settings untouched.
        /// </summary>
        public void UpdateGeneralSettings(GeneralSettings generalSettings)
        {
            generalSettings.IsDedicated = IsDedicated;
            generalSettings.IpAddress   = IpAddress;
            generalSettings.Port        = Port;
            generalSettings.User        = User;
            generalSettings.Password    = Password;
            generalSettings.OSType      = RemoteServerOsType;
        }

        public void UpdateChannelSettings(ChannelSettings settings)
        {
            settings.DbId = DbId;
        }

        private async Task<string> CheckDbConnectionAsync()
        {
            // Shown at once while the check runs; the caller replaces it with the returned text
            // when the await completes.
            CheckDbResult = Strings.FaceRecognitionPlugin.SettingsWindow.CheckingInProgress;

            return await CheckFirebirdConnection()
                ? Strings.FaceRecognitionPlugin.SettingsWindow.Success
                : Strings.FaceRecognitionPlugin.SettingsWindow.ServerIsNotAvailable;
        }

        private void FirebirdConfigChanged()
        {
            CheckDbResult = string.Empty;
        }

        /// <summary>
        /// This is async void because it handles a command. Exceptions are caught here because none
        /// may leave an async void method. After a failure, CheckDbResult shows that the server is
        /// not available.
        /// </summary>
        private async void CheckDbConnection(object o)
        {
            try
            {
                CheckDbResult = await CheckDbConnectionAsync();
            }
            catch (Exception ex)
            {
                PlateRecognitionCommon.Logger.LogException(ex, "Failed to connect to the firebird server.");
                CheckDbResult = Strings.FaceRecognitionPlugin.SettingsWindow.ServerIsNotAvailable;
            }
        }

        private async Task<bool> CheckFirebirdConnection()
        {
            // Starts from default settings and overlays the current fields, so unsaved edits are
            // tested without changing the settings passed to the constructor.
            var srvSettings = GeneralSettings.GetDefaultSettings();
            UpdateGeneralSettings(srvSettings);

            var cmd = new CheckRemoteDbConnCommand(srvSettings);

            // The server call runs on the thread pool so the window stays responsive, and its
            // result arrives as an object.
            var res = await Task.Run(() => _settingsHost.GetAdditionalInfoFromServer(cmd));

            // Only a boxed true counts as success; null, false or a value of any other type goes
            // to the error log and returns false.
            if (res is bool && (bool)res == true)
                return true;

            PlateRecognitionCommon.Logger.LogError(
                $"On a remote server {IpAddress}:{Port} Subdishes DBMS Firebird");
            return false;
        }
    }
}
