/*
 * Serializable settings for one channel, grouping the message-type, employee and driver filters.
 * Each filter starts as a new default instance. After deserialization, any filter missing from
 * older saved data is recreated, so the three properties are not null unless a setter assigns
 * null.
 */
using System;
using System.Runtime.Serialization;

namespace MiteNo
{
    [Serializable]
    [GardalorSerializable]
    internal class RusGuardChannelSettings
    {
        [OptionalField]
        private MsgTypeFilterSettings _msgTypeFilterSettings = new MsgTypeFilterSettings();
        [OptionalField]
        private EmployeeFilterSettings _employeeFilterSettings = new EmployeeFilterSettings();
        [OptionalField]
        private DriverFilterSettings _driverFilterSettings = new DriverFilterSettings();

        public MsgTypeFilterSettings MsgTypeFilterSettings
        {
            get
            {
                return _msgTypeFilterSettings;
            }

            set
            {
                _msgTypeFilterSettings = value;
            }
        }

        public EmployeeFilterSettings EmployeeFilterSettings
        {
            get
            {
                return _employeeFilterSettings;
            }

            set
            {
                _employeeFilterSettings = value;
            }
        }

        public DriverFilterSettings DriverFilterSettings
        {
            get
            {
                return _driverFilterSettings;
            }

            set
            {
                _driverFilterSettings = value;
            }
        }

        /// <summary>
        /// Optional fields absent from the stream stay null, because field initializers are skipped
        /// on deserialization. Each null filter is therefore replaced here with a new default
        /// instance.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if ( _msgTypeFilterSettings == null )
            {
                _msgTypeFilterSettings = new MsgTypeFilterSettings();
            }

            if ( _employeeFilterSettings == null )
            {
                _employeeFilterSettings = new EmployeeFilterSettings();
            }

            if (_driverFilterSettings == null)
            {
                _driverFilterSettings = new DriverFilterSettings();
            }
        }
    }
}
