using System;

namespace Gardalor.Frames
{
    /// <summary>
    /// A coded frame as it came from a device: its undecoded bytes, the time it was taken, and (for frames a
    /// decoder can start from) the codec's initialization data.
    /// </summary>
    [System.Serializable, GardalorSerializable]
    public abstract class RawFrame
    {
        protected RawFrame()
        {
        }

        protected RawFrame(IReferencedBytes undecodedRefData)
        {
            UndecodedRefData = undecodedRefData;
        }

        // The bytes are not serialized with the frame: its holders send them apart (the web-socket RawFrameSerializer).
        [field: System.NonSerialized]
        public IReferencedBytes UndecodedRefData { get; set; }

        public DateTime TimeStamp { get; set; }

        /// <summary>Length of the undecoded bytes.</summary>
        public int Length => UndecodedRefData?.Length ?? 0;

        /// <summary>Codec initialization data (parameter sets and the like); none unless the frame carries it.</summary>
        public virtual byte[] SpecInitData { get; set; }
    }
}
