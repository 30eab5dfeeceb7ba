/*
 * Tracks one detected object: its rectangle, id, zone, state and appearance time. Id and zone are
 * fixed at construction, while position, state and appearance time can change afterwards.
 */
namespace AbandonedObject.Common
{
    using System;
    using System.Windows;

    using Guid = System.Guid;

    [Serializable]
    [GardalorSerializable]
    public class AbandonedObjectPositionData
    {
        private readonly Guid _id;
        private readonly Guid _zoneId;
        private AbandonedObjectState _state;
        private DateTime _appearanceTime;

        public Rect Position { get; set; }

        public Guid Id
        {
            get { return _id; }
        }

        public Guid ZoneId
        {
            get { return _zoneId; }
        }

        public AbandonedObjectState State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
            }
        }

        public DateTime AppearanceTime
        {
            get
            {
                return _appearanceTime;
            }
            set
            {
                _appearanceTime = value;
            }
        }

        /// <summary>
        /// State is not set here, so a new instance starts in Deleting, the first member of
        /// AbandonedObjectState.
        /// </summary>
        public AbandonedObjectPositionData(Rect pos, Guid id, Guid zone, DateTime appTime)
        {
            Position = pos;
            _id = id;
            _zoneId = zone;
            _appearanceTime = appTime;
        }
    }
}
