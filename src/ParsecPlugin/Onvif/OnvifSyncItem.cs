/*
 * Synchronization item with a fixed id and name and a last-update time that starts at the UTC
 * moment of construction and can be changed. Its type id comes from the class's Type.GUID, so
 * every instance has the same one.
 */
using System;

namespace ParsecPlugin.Onvif
{
    internal class OnvifSyncItem : IExternalSyncItem
    {
        private readonly string _id;
        private readonly string _name;
        private DateTime _lastUpdateTime = DateTime.UtcNow;
        private readonly Guid _typeId = typeof(OnvifSyncItem).GUID;

        public OnvifSyncItem(string id, string name)
        {
            _id = id;
            _name = name;
        }

        public string Id => _id;

        public string Name => _name;

        public DateTime LastUpdateTime
        {
            get => _lastUpdateTime;
            set => _lastUpdateTime = value;
        }

        public Guid TypeId => _typeId;
    }
}
