/*
 * Serializable record of general server connection settings with built-in defaults. Its fields are
 * marked optional so saved data lacking some of them still loads, and the OnDeserialized hook
 * restores defaults for a missing host name, ports and user name. Equals compares all seven stored
 * values, and PrefixedServerPath puts an http or https scheme before the host.
 */
using System;
using System.Runtime.Serialization;

namespace VelvoVik.Settings
{
    [Serializable]
    internal class ZallerenGeneralSettings : IEquatable<ZallerenGeneralSettings>
    {
        private const string DefaultHostName = "127.0.0.1";
        private const int DefaultRestServerPort = 8080;
        private const int DefaultSignalRServerPort = 8080;
        private const string DefaultUserName = "System engineer";
        private const bool DefaultIsSecureConnectionEnabled = false;

        /// <summary>
        /// OptionalField lets a stream that lacks this field deserialize without error. The
        /// initializer value applies only to new instances, since deserialization does not run
        /// field initializers.
        /// </summary>
        [OptionalField]
        private string _serverPath = DefaultHostName;

        [OptionalField]
        private int _restServerPort = DefaultRestServerPort;

        [OptionalField]
        private int _signalRServerPort = DefaultSignalRServerPort;

        [OptionalField]
        private string _userName = DefaultUserName;

        /// <summary>
        /// Password and ClientId start empty in new instances but are not repaired after
        /// deserialization, so if they are absent from saved data they stay null.
        /// </summary>
        [OptionalField]
        private string _password = string.Empty;

        [OptionalField]
        private string _clientId = string.Empty;

        [OptionalField]
        private bool _isSecureConnectionEnabled = DefaultIsSecureConnectionEnabled;

        public string ServerPath
        {
            get => _serverPath;
            set => _serverPath = value;
        }

        public string UserName
        {
            get => _userName;
            set => _userName = value;
        }

        public string Password
        {
            get => _password;
            set => _password = value;
        }

        public int SignalRServerPort
        {
            get => _signalRServerPort;
            set => _signalRServerPort = value;
        }

        public int RestServerPort
        {
            get => _restServerPort;
            set => _restServerPort = value;
        }

        public string ClientId
        {
            get => _clientId;
            set => _clientId = value;
        }

        public bool IsSecureConnectionEnabled
        {
            get => _isSecureConnectionEnabled;
            set => _isSecureConnectionEnabled = value;
        }

        public string PrefixedServerPath =>
            IsSecureConnectionEnabled 
                ? $"https://{ServerPath}" : $"http://{ServerPath}";

        /// <summary>
        /// Compares field by field and returns at the first difference. Strings use ordinal value
        /// equality, so two null passwords match, but null and empty do not. A null argument gives
        /// false.
        /// </summary>
        public bool Equals(ZallerenGeneralSettings updatedSettings)
        {
            if (updatedSettings == null)
            {
                return false;
            }

            if (ServerPath != updatedSettings.ServerPath)
            {
                return false;
            }

            if (SignalRServerPort != updatedSettings.SignalRServerPort)
            {
                return false;
            }

            if (RestServerPort != updatedSettings.RestServerPort)
            {
                return false;
            }

            if (UserName != updatedSettings.UserName)
            {
                return false;
            }

            if (Password != updatedSettings.Password)
            {
                return false;
            }

            if (ClientId != updatedSettings.ClientId)
            {
                return false;
            }

            if (IsSecureConnectionEnabled != updatedSettings.IsSecureConnectionEnabled)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs after deserialization. A null or empty host name or user name, or a port of 0, is
        /// replaced with its default, so older saved data gets usable values; a port that was saved
        /// as 0 is replaced as well.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            if (string.IsNullOrEmpty(_serverPath))
            {
                _serverPath = DefaultHostName;
            }

            if (_restServerPort == 0)
            {
                _restServerPort = DefaultRestServerPort;
            }

            if (_signalRServerPort == 0)
            {
                _signalRServerPort = DefaultSignalRServerPort;
            }

            if (string.IsNullOrEmpty(_userName))
            {
                _userName = DefaultUserName;
            }
        }
    }
}
