namespace Gardalor.Frames.Video
{
    /// <summary>An H.265 (HEVC) frame in Annex B form (start codes before each NAL unit).</summary>
    [System.Serializable, GardalorSerializable]
    public abstract class RawHevcFrame : RawVideoFrame
    {
        protected RawHevcFrame()
        {
        }

        protected RawHevcFrame(IReferencedBytes undecodedRefData)
            : base(undecodedRefData)
        {
        }
    }

    /// <summary>An H.265 key frame; it carries the parameter sets (VPS, SPS, PPS) a decoder starts from.</summary>
    [System.Serializable, GardalorSerializable]
    public class RawHevcIFrame : RawHevcFrame
    {
        public RawHevcIFrame()
        {
        }

        public RawHevcIFrame(IReferencedBytes undecodedRefData, byte[] parameterSets)
            : base(undecodedRefData)
        {
            SpecInitData = parameterSets;
        }

        /// <summary>
        /// The parameter sets given to the frame; a key frame given none (made from its bytes alone, as the archive
        /// and the decoding server read it) has them among its own bytes, as the camera layer's assembler puts them.
        /// </summary>
        public override byte[] SpecInitData
        {
            get { return base.SpecInitData ?? RawH264IFrame.FindParameterSets(UndecodedRefData, true); }
            set { base.SpecInitData = value; }
        }
    }

    [System.Serializable, GardalorSerializable]

    public class RawHevcPFrame : RawHevcFrame
    {
        public RawHevcPFrame()
        {
        }

        public RawHevcPFrame(IReferencedBytes undecodedRefData)
            : base(undecodedRefData)
        {
        }
    }

    [System.Serializable, GardalorSerializable]

    public class RawHevcBFrame : RawHevcFrame
    {
        public RawHevcBFrame()
        {
        }

        public RawHevcBFrame(IReferencedBytes undecodedRefData)
            : base(undecodedRefData)
        {
        }
    }
}
