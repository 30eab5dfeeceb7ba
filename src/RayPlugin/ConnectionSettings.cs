/*
 * Serializable connection parameters for the event source: server address, port, user name and
 * password. A newly constructed instance uses the local loopback address, port 3306 and the
 * default credentials below. Equals compares all four values. Clone makes a field-by-field copy,
 * so the settings dialog can edit it without touching the stored settings. Validate hands both the
 * rule messages and the verdict to the validator it is given.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Gardalor;

namespace RayPlugin
{
    [Serializable]
    public class ConnectionSettings : IEquatable<ConnectionSettings>, IValidatable<ConnectionSettings>, ICloneable
    {
        [NonSerialized]
        private const string DefaultServerIp = "127.0.0.1";
        [NonSerialized]
        private const int DefaultPort = 3306;
        [NonSerialized]
        private const string DefaultUserName = "root";
        [NonSerialized]
        private const string DefaultUserPassword = "root";

        /// <summary>
        /// Binary deserialization does not run the constructor, so a field missing from older data
        /// stays at its default. For example, a missing port becomes 0, which
        /// RayConnectionSettingsValidator rejects.
        /// </summary>
        [OptionalField]
        private string _serverIp;
        [OptionalField]
        private int _port;
        [OptionalField]
        private string _userName;
        [OptionalField]
        private string _userPassword;

        public string ServerIp
        {
            get { return _serverIp; }
            set { _serverIp = value; }
        }
        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }
        public string UserPassword
        {
            get { return _userPassword; }
            set { _userPassword = value; }
        }

        public ConnectionSettings()
        {
            _serverIp = DefaultServerIp;
            _port = DefaultPort;
            _userName = DefaultUserName;
            _userPassword = DefaultUserPassword;
        }

        #region Implementations
        /// <summary>
        /// Strings are compared by value with ==, so two separate instances with the same four
        /// values are equal.
        /// </summary>
        public bool Equals(ConnectionSettings other)
        {
            return _serverIp == other.ServerIp 
                && _port == other.Port 
                && _userName == other.UserName 
                && _userPassword == other.UserPassword;
        }

        /// <summary>
        /// rules is the validator's sequence as returned. With RayConnectionSettingsValidator it is
        /// lazy, so each enumeration runs the checks again.
        /// </summary>
        public bool Validate(IValidator<ConnectionSettings> validator, out IEnumerable<string> rules)
        {
            rules = validator.Rules(this);
            return validator.IsValid(this);
        }

        /// <summary>
        /// All members are strings or an int, so the copy shares no mutable state with the source.
        /// </summary>
        public object Clone()
        {
            return new ConnectionSettings
            {
                ServerIp = ServerIp,
                Port = Port,
                UserName = UserName,
                UserPassword = UserPassword
            };
        }
        #endregion
    }
}
