/*
 * Read-only holder for a rectangle, a MotionObjectIndex, a Guid id and a UTC frame time, exposed
 * through IMotionObjectDescription and marked for both standard and GardalorSerializable
 * serialization.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;

namespace Gardalor.Analysis
{
    [Serializable]
    [GardalorSerializable]
    public class ObjectDescription : IMotionObjectDescription
    {
        private Rect _objectRect;

        private MotionObjectIndex _index;

        /// <summary>
        /// Marked optional so serialized data without it still loads, with the field left as
        /// Guid.Empty.
        /// </summary>
        [OptionalField]
        private Guid _id;

        /// <summary>
        /// Not serialized, so after deserialization FrameTimeUtc holds DateTime's default value.
        /// </summary>
        [NonSerialized]
        private readonly DateTime _frameTimeUtc;
       
        public ObjectDescription(Rect objectRect, MotionObjectIndex index, DateTime frameTimeUtc,
            Guid id = default(Guid))
        {
            _objectRect = objectRect;
            _index = index;

            // An omitted or empty id is replaced with a fresh Guid.
            _id = id == default(Guid) ? Guid.NewGuid() : id;

            _frameTimeUtc = frameTimeUtc;
        }

        public Rect ObjectRect
        {
            get { return _objectRect; }
        }

        public MotionObjectIndex Index
        {
            get { return _index; }
        }

        public Guid Id { get { return _id; } }

        public DateTime FrameTimeUtc { get { return _frameTimeUtc; } }

        public IMotionObjectDescription Clone()
        {
            // Passes the same Id so the clone keeps its identity. If Id is Guid.Empty, the
            // constructor assigns a new one instead.
            return new ObjectDescription(ObjectRect, Index, FrameTimeUtc, Id);
        }
    }
}
