/*
 * Serializable per-channel settings holding lists of user, device, door and operator IDs, plus a
 * flag for filtering by objects. Every list starts empty and the flag starts true. The setters
 * store whatever they are given, including null, so a deserialized or reassigned instance is not
 * guaranteed to hold non-null lists.
 */
using System;
using System.Collections.Generic;

namespace VelvoVik.Settings
{
    [Serializable]
    [GardalorSerializable]
    class ZallerenChannelSettings
    {
        private List<int> _userIdList = new List<int>();
        public List<int> UserIdList
        {
            get => _userIdList;
            set => _userIdList = value;
        }

        private List<int> _deviceIdList = new List<int>();
        public List<int> DeviceIdList
        {
            get => _deviceIdList;
            set => _deviceIdList = value;
        }

        private List<int> _doorIdList = new List<int>();
        public List<int> DoorIdList
        {
            get => _doorIdList;
            set => _doorIdList = value;
        }

        private List<int> _operatorIdList = new List<int>();
        public List<int> OperatorIdList
        {
            get => _operatorIdList;
            set => _operatorIdList = value;
        }

        /// <summary>
        /// Defaults to true for new settings objects; the lists and this flag are read elsewhere,
        /// for example when the channel settings feed ZallerenUserInfoProvider.
        /// </summary>
        private bool _isFilteringByObjects = true;
        public bool IsFilteringByObjects
        {
            get => _isFilteringByObjects;
            set => _isFilteringByObjects = value;
        }
    }
}
