/*
 * A view model that copies a ParsecSettings into six bindable properties and builds a new
 * ParsecSettings from them on request. Each property reads and writes its value through the base
 * class helpers NotifyPropertyGet and NotifyPropertySet, keyed by the property expression. The
 * settings object passed in is only read, never kept.
 */
using GUISDK.Helpers;
using ParsecPlugin.Parsec;
using ParsecPlugin.FaceSync.Settings;

namespace ParsecPlugin.FaceSync.Settings
{
    class ParsecSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Name is not copied. GetSettings goes through the six-argument constructor, which sets
        /// Name to the default again.
        /// </summary>
        public ParsecSettingsViewModel(ParsecSettings settings)
        {
            ParsecAddress = settings.Host;
            ParsecPort = settings.Port;
            ParsecLogin = settings.Login;
            ParsecPassword = settings.Password;
            ParsecIsSecureConnectionEnabled = settings.IsSecureConnectionEnabled;
            ParsecDomain = settings.Domain;
        }

        public string ParsecLogin
        {
            get { return NotifyPropertyGet(() => ParsecLogin); }
            set { NotifyPropertySet(() => ParsecLogin, value); }
        }

        public bool ParsecIsSecureConnectionEnabled
        {
            get { return NotifyPropertyGet(() => ParsecIsSecureConnectionEnabled); }
            set { NotifyPropertySet(() => ParsecIsSecureConnectionEnabled, value); }
        }

        public string ParsecAddress
        {
            get { return NotifyPropertyGet(() => ParsecAddress); }
            set { NotifyPropertySet(() => ParsecAddress, value); }
        }

        public int ParsecPort
        {
            get { return NotifyPropertyGet(() => ParsecPort); }
            set { NotifyPropertySet(() => ParsecPort, value); }
        }

        public string ParsecPassword
        {
            get { return NotifyPropertyGet(() => ParsecPassword); }
            set { NotifyPropertySet(() => ParsecPassword, value); }
        }

        public string ParsecDomain
        {
            get { return NotifyPropertyGet(() => ParsecDomain); }
            set { NotifyPropertySet(() => ParsecDomain, value); }
        }

        public ParsecSettings GetSettings()
        {
            // Arguments must follow the constructor order: secure, host, port, login, password,
            // domain. Swapping two of the string arguments would still compile but would store
            // values in the wrong fields.
            return new ParsecSettings(ParsecIsSecureConnectionEnabled, ParsecAddress, ParsecPort, ParsecLogin, ParsecPassword, ParsecDomain);
        }
    }
}
