/*
 * Holds the connection settings for the Orion integration module: the address, the login, the
 * password and a secure-connection flag. A new instance starts with empty strings and the flag
 * off. Equals compares all four values.
 */
using System;

namespace OrionPlugin.Settings
{
    [Serializable]
    [GardalorSerializable]
    internal class OrionGeneralSettings : IEquatable<OrionGeneralSettings>
    {
        string _address;
        string _login;
        string _password;

        bool _isSecureConnectionEnabled;

        public OrionGeneralSettings()
        {
            _address = string.Empty;
            _login = string.Empty;
            _password = string.Empty;
            _isSecureConnectionEnabled = false;
        }

        public bool IsSecureConnectionEnabled
        {
            get { return _isSecureConnectionEnabled; }
            set { _isSecureConnectionEnabled = value; }
        }

        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }

        public string Login
        {
            get { return _login; }
            set { _login = value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// Strings are compared with string.Equals, which is ordinal and case-sensitive, so "Admin"
        /// and "admin" count as different logins. A null argument gives false.
        /// </summary>
        public bool Equals(OrionGeneralSettings other)
        {
            if (other == null) return false;

            return Address.Equals(other.Address) &&
                    Login.Equals(other.Login) &&
                    IsSecureConnectionEnabled.Equals(other.IsSecureConnectionEnabled) &&
                    Password.Equals(other.Password);
        }
    }
}
