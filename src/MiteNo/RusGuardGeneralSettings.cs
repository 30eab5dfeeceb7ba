/*
 * Serializable connection settings for the external server: a path, a user name and a password.
 * The constructor fills in defaults. Equals compares all three strings by ordinal value, so two
 * instances are equal only when every field matches exactly.
 */
using System;
using System.Runtime.Serialization;

namespace MiteNo
{
    [Serializable]
    [GardalorSerializable]
    internal class RusGuardGeneralSettings : IEquatable<RusGuardGeneralSettings>
    {
        [OptionalField]
        private string _serverPath;
        [OptionalField]
        private string _userName;
        [OptionalField]
        private string _password;

        /// <summary>
        /// This constructor is skipped on deserialization, so saved data missing one of the
        /// optional fields leaves that field null rather than at its default.
        /// </summary>
        public RusGuardGeneralSettings()
        {
            _serverPath = "127.0.0.1";
            _userName = "Admin";
            _password = string.Empty;
        }

        public string ServerPath
        {
            get
            {
                return _serverPath;
            }

            set
            {
                _serverPath = value;
            }
        }

        public string UserName
        {
            get
            {
                return _userName;
            }

            set
            {
                _userName = value;
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }

            set
            {
                _password = value;
            }
        }

        /// <summary>
        /// A null argument returns false. String comparison with == is case-sensitive, and two null
        /// values count as equal.
        /// </summary>
        public bool Equals(RusGuardGeneralSettings other)
        {
            return other != null &&
                ServerPath == other.ServerPath &&
                UserName == other.UserName &&
                Password == other.Password;
        }
    }
}
