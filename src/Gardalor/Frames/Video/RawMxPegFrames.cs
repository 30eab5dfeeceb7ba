namespace Gardalor.Frames.Video
{
    /// <summary>An MxPEG frame: a JPEG picture, or the changed blocks of one ("MXM" marker).</summary>
    [System.Serializable, GardalorSerializable]
    public abstract class RawMxPegFrame : RawVideoFrame
    {
        protected RawMxPegFrame()
        {
        }

        protected RawMxPegFrame(IReferencedBytes undecodedRefData)
            : base(undecodedRefData)
        {
        }
    }

    /// <summary>An MxPEG key frame: a whole JPEG picture.</summary>
    [System.Serializable, GardalorSerializable]
    public class RawMxPegIFrame : RawMxPegFrame
    {
        public RawMxPegIFrame()
        {
        }

        public RawMxPegIFrame(IReferencedBytes undecodedRefData)
            : base(undecodedRefData)
        {
        }
    }

    /// <summary>An MxPEG frame holding only the blocks changed since the last picture.</summary>
    [System.Serializable, GardalorSerializable]
    public class RawMxPegPFrame : RawMxPegFrame
    {
        public RawMxPegPFrame()
        {
        }

        public RawMxPegPFrame(IReferencedBytes undecodedRefData)
            : base(undecodedRefData)
        {
        }
    }
}
