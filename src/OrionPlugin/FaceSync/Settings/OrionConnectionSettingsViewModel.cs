/*
 * View model that copies an OrionSettings snapshot into change-notifying properties for binding.
 * On request it builds a new OrionSettings from the edited values, and it never modifies the
 * settings object it was given.
 */
using Gardalor.BasicModels;
using GUISDK.Helpers;
using Localization;

namespace OrionPlugin.FaceSync.Settings
{
    internal class OrionConnectionSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Host maps to OrionAddress, and the other properties keep their settings names with an
        /// Orion prefix.
        /// </summary>
        public OrionConnectionSettingsViewModel(OrionSettings setting)
        {
            OrionAddress = setting.Host;
            OrionPort = setting.Port;
            OrionLogin = setting.Login;
            OrionPassword = setting.Password;
            OrionIsSecureConnectionEnabled = setting.IsSecureConnectionEnabled;
        }

        public string OrionLogin
        {
            get => NotifyPropertyGet(() => OrionLogin);
            set => NotifyPropertySet(() => OrionLogin, value);
        }

        public bool OrionIsSecureConnectionEnabled
        {
            get => NotifyPropertyGet(() => OrionIsSecureConnectionEnabled);
            set => NotifyPropertySet(() => OrionIsSecureConnectionEnabled, value);
        }

        public string OrionAddress
        {
            get => NotifyPropertyGet(() => OrionAddress);
            set => NotifyPropertySet(() => OrionAddress, value);
        }

        public int OrionPort
        {
            get => NotifyPropertyGet(() => OrionPort);
            set => NotifyPropertySet(() => OrionPort, value);
        }

        public string OrionPassword
        {
            get => NotifyPropertyGet(() => OrionPassword);
            set => NotifyPropertySet(() => OrionPassword, value);
        }

        /// <summary>
        /// The arguments run secure flag, host, port, login, password, matching the OrionSettings
        /// constructor; swapping the same-typed strings would still compile.
        /// </summary>
        public OrionSettings CreateOrionSettings()
        {
            OrionSettings orionSettings = new OrionSettings(OrionIsSecureConnectionEnabled, OrionAddress, OrionPort,
                OrionLogin, OrionPassword);

            return orionSettings;
        }
    }
}
