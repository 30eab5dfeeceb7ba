namespace Gardalor.Frames.Video
{
    /// <summary>A coded video frame.</summary>
    public abstract class RawVideoFrame : RawFrame
    {
        protected RawVideoFrame()
        {
        }

        protected RawVideoFrame(IReferencedBytes undecodedRefData)
            : base(undecodedRefData)
        {
        }
    }

    /// <summary>Kind of an H.264 frame, by the type of its slices.</summary>
    public enum H264_FrameTypes
    {
        Other,
        I,
        P,
        B,
    }

    /// <summary>
    /// The NAL unit type of an H.264 RTP payload (RFC 6184): 1-23 a single NAL unit, 24-27 aggregation
    /// packets, 28-29 fragmentation units.
    /// </summary>
    public enum NALPacketizationMode
    {
        SingleNAL = 1,
        STAP_A = 24,
        STAP_B = 25,
        MTAP16 = 26,
        MTAP24 = 27,
        FU_A = 28,
        FU_B = 29,
    }

    /// <summary>An H.264 frame in Annex B form (start codes before each NAL unit).</summary>
    public abstract class RawH264Frame : RawVideoFrame
    {
        protected RawH264Frame()
        {
        }

        protected RawH264Frame(IReferencedBytes undecodedRefData)
            : base(undecodedRefData)
        {
        }

        public abstract H264_FrameTypes FrameType { get; }
    }

    /// <summary>An H.264 key frame; it carries the parameter sets (SPS, PPS) a decoder starts from.</summary>
    public class RawH264IFrame : RawH264Frame
    {
        public RawH264IFrame()
        {
        }

        public RawH264IFrame(IReferencedBytes undecodedRefData)
            : base(undecodedRefData)
        {
        }

        public RawH264IFrame(IReferencedBytes undecodedRefData, byte[] parameterSets)
            : base(undecodedRefData)
        {
            SpecInitData = parameterSets;
        }

        public override H264_FrameTypes FrameType => H264_FrameTypes.I;
    }

    public class RawH264PFrame : RawH264Frame
    {
        public RawH264PFrame()
        {
        }

        public RawH264PFrame(IReferencedBytes undecodedRefData)
            : base(undecodedRefData)
        {
        }

        public override H264_FrameTypes FrameType => H264_FrameTypes.P;
    }

    public class RawH264BFrame : RawH264Frame
    {
        public RawH264BFrame()
        {
        }

        public RawH264BFrame(IReferencedBytes undecodedRefData)
            : base(undecodedRefData)
        {
        }

        public override H264_FrameTypes FrameType => H264_FrameTypes.B;
    }

    /// <summary>An MPEG-4 Part 2 frame: the VOP with its start code (and, for a key frame, the headers before it).</summary>
    public abstract class RawMPEG4Frame : RawVideoFrame
    {
        protected RawMPEG4Frame()
        {
        }

        protected RawMPEG4Frame(IReferencedBytes undecodedRefData)
            : base(undecodedRefData)
        {
        }
    }

    /// <summary>An MPEG-4 key frame; it carries the VOS, VO and VOL headers a decoder starts from.</summary>
    public class RawMPEG4IFrame : RawMPEG4Frame
    {
        public RawMPEG4IFrame()
        {
        }

        public RawMPEG4IFrame(IReferencedBytes undecodedRefData, byte[] headers)
            : base(undecodedRefData)
        {
            SpecInitData = headers;
        }
    }

    public class RawMPEG4PFrame : RawMPEG4Frame
    {
        public RawMPEG4PFrame()
        {
        }

        public RawMPEG4PFrame(IReferencedBytes undecodedRefData)
            : base(undecodedRefData)
        {
        }
    }
}
