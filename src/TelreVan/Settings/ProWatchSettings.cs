/*
 * Serializable plugin settings in two parts: a channel part holding the set of logical device IDs
 * to filter on, and a general part with address, two ports and credentials. Both parts offer
 * GetCopy, so the editor can change a copy without touching the stored settings. The general part
 * can also compare itself with its defaults or with another instance.
 */
using System;
using System.Collections.Generic;

namespace TelreVan.Settings
{
    [Serializable]
    [GardalorSerializable]
    class ProWatchChannelSettings
    {
        /// <summary>
        /// Starts empty. The setter replaces the whole set rather than merging into it.
        /// </summary>
        private HashSet<string> _filteredLogicalDeviceIds = new HashSet<string>();
        public HashSet<string> FilteredLogicalDeviceIds
        {
            get { return _filteredLogicalDeviceIds; }
            set { _filteredLogicalDeviceIds = value; }
        }

        public ProWatchChannelSettings GetCopy()
        {
            // Builds a new set from the current IDs, so adding or removing IDs in the copy leaves
            // this instance's set unchanged.
            var defaultSettings = new ProWatchChannelSettings
            {
                FilteredLogicalDeviceIds = new HashSet<string>(FilteredLogicalDeviceIds)
            };

            return defaultSettings;
        }
    }

    [Serializable]
    [GardalorSerializable]
    class ProWatchGeneralSettings : IEquatable<ProWatchGeneralSettings>
    {
        private const string DefaultIp = "127.0.0.1";
        /// <summary>
        /// Ports are stored as ushort, and both defaults fit its range of 0 to 65535.
        /// </summary>
        private const int DefaultSignalRPort = 8735;
        private const int DefaultRestPort = 8734;
        private const string DefaultUserName = "admin";

        private string _ip = DefaultIp;
        public string Ip
        {
            get { return _ip; }
            set { _ip = value; }
        }

        private ushort _signalRPort = DefaultSignalRPort;
        public ushort SignalRPort
        {
            get { return _signalRPort; }
            set { _signalRPort = value; }
        }

        private ushort _restPort = DefaultRestPort;
        public ushort RestPort
        {
            get { return _restPort; }
            set { _restPort = value; }
        }

        private string _userName = DefaultUserName;
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        private string _password = string.Empty;
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// Returns true only when every field matches its default. For example, changing RestPort
        /// from 8734 to 9000 makes the second check fail, so the result is false.
        /// </summary>
        public bool IsDefault()
        {
            return this.Ip.Equals(DefaultIp)
                   && this.RestPort == DefaultRestPort
                   && this.SignalRPort == DefaultSignalRPort
                   && this.UserName.Equals(DefaultUserName)
                   && this.Password.Equals(string.Empty);
        }

        public ProWatchGeneralSettings GetCopy()
        {
            // Strings are immutable, so copying the references field by field gives an independent
            // copy.
            var defaultSettings = new ProWatchGeneralSettings
            {
                Ip = this.Ip,
                RestPort = this.RestPort,
                SignalRPort = this.SignalRPort,
                UserName = this.UserName,
                Password = this.Password
            };

            return defaultSettings;
        }

        /// <summary>
        /// Compares all five fields, using ordinal, case-sensitive string equality. A user name
        /// that differs only in case therefore counts as different.
        /// </summary>
        public bool Equals(ProWatchGeneralSettings other)
        {
            if (other == null)
                return false;

            return (this.Ip.Equals(other.Ip)
                   && this.RestPort == other.RestPort
                   && this.SignalRPort == other.SignalRPort
                   && this.UserName.Equals(other.UserName)
                   && this.Password.Equals(other.Password));
        }

    }
}
