namespace Andromeda
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an Andromeda plugin settings.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    public class AndromedaSettings
    {
        /// <summary>
        /// Server ip address setting.
        /// </summary>
        [OptionalField]
        string _serverAddress = "127.0.0.1";

        /// <summary>
        /// Server port setting.
        /// </summary>
        [OptionalField]
        int _port = 10003;

        /// <summary>
        /// Account code setting.
        /// </summary>
        [OptionalField]
        int _accountCodes = 8000;

        /// <summary>
        /// Event code setting.
        /// </summary>
        [OptionalField]
        int _eventCode = 306;

        /// <summary>
        /// Group number setting.
        /// </summary>
        [OptionalField]
        int _groupNumber;

        /// <summary>
        /// Zone code setting.
        /// </summary>
        [OptionalField]
        int _zoneCodes;

        /// <summary>
        /// Date - time setting.
        /// </summary>
        [OptionalField]
        bool _isDateTimeEnabled;

        /// <summary>
        /// Gets or sets Server ip address setting.
        /// </summary>
        public string ServerAddress
        {
            get
            {
                return _serverAddress;
            }

            set
            {
                _serverAddress = value;
            }
        }

        /// <summary>
        /// Gets or sets Server port setting.
        /// </summary>
        public int Port
        {
            get
            {
                return _port;
            }

            set
            {
                _port = value;
            }
        }

        /// <summary>
        /// Gets or sets Account code setting.
        /// </summary>
        public int AccountCodes
        {
            get
            {
                return _accountCodes;
            }

            set
            {
                _accountCodes = value;
            }
        }

        /// <summary>
        /// Gets or sets Event code setting.
        /// </summary>
        public int EventCode
        {
            get
            {
                return _eventCode;
            }

            set
            {
                _eventCode = value;
            }
        }

        /// <summary>
        /// Gets or sets Group code setting.
        /// </summary>
        public int GroupNumber
        {
            get
            {
                return _groupNumber;
            }

            set
            {
                _groupNumber = value;
            }
        }

        /// <summary>
        /// Gets or sets Zone code setting.
        /// </summary>
        public int ZoneCodes
        {
            get
            {
                return _zoneCodes;
            }

            set
            {
                _zoneCodes = value;
            }
        }

        /// <summary>
        /// Gets or sets Date time signal setting.
        /// </summary>
        public bool IsDateTimeEnabled
        {
            get
            {
                return _isDateTimeEnabled;
            }

            set
            {
                _isDateTimeEnabled = value;
            }
        }
    }
}
