/*
 * Orion server connection settings: address, login, password and the HTTPS flag. All of them are
 * settable, and they default to empty strings and false. Equals compares every field.
 */
using System;
using System.Xml.Serialization;

namespace OrionPlugin.Settings
{
    [Serializable, GardalorSerializable]
    internal class OrionGeneralSettings : IEquatable<OrionGeneralSettings>
    {
        private string _address;
        private string _login;
        private string _password;
        /// <summary>
        /// Будет ли установлено защищенное соединение по протоколу https 
        /// </summary>
        private bool _isSecureConnectionEnabled;

        public OrionGeneralSettings()
        {
            // Empty strings rather than null, so Equals can call string methods on a newly created
            // instance.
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

        public bool Equals(OrionGeneralSettings other)
        {
            if (other == null)
                return false;

            // Ordinal, case-sensitive string comparison. A null on the other side gives false, but
            // a null Address, Login or Password set on this instance throws.
            return Address.Equals(other.Address) && Login.Equals(other.Login) && IsSecureConnectionEnabled.Equals(other.IsSecureConnectionEnabled) && Password.Equals(other.Password);
        }


    }
}
