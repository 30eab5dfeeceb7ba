namespace Gardalor.Frames.Video
{
    /// <summary>A coded video frame.</summary>
    [System.Serializable, GardalorSerializable]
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
    [System.Serializable, GardalorSerializable]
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
    [System.Serializable, GardalorSerializable]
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

        /// <summary>
        /// The parameter sets given to the frame; a key frame given none (as the decoding server reads it from the
        /// shared memory: RawFrameSerializer carries its bytes only, and the H.264 decoder starts from the parameter
        /// sets) has them among its own bytes: the SPS and PPS units before its first slice, each after 00 00 00 01.
        /// </summary>
        public override byte[] SpecInitData
        {
            get { return base.SpecInitData ?? FindParameterSets(UndecodedRefData); }
            set { base.SpecInitData = value; }
        }

        /// <summary>The parameter sets before the first slice (HEVC: VPS, SPS, PPS, NAL unit types 32-34).</summary>
        internal static byte[] FindParameterSets(IReferencedBytes bytes, bool hevc = false)
        {
            if (bytes == null)
                return null;
            var buffer = bytes.Buffer;
            int end = bytes.Offset + bytes.Length;
            var sets = new System.Collections.Generic.List<byte>();
            for (int unit = NextUnit(buffer, bytes.Offset, end); unit >= 0 && unit < end;)
            {
                int next = NextUnit(buffer, unit, end);
                int unitEnd = next < 0 ? end : next - 3;
                // A four-byte start code's first zero ends the unit before it.
                while (unitEnd > unit && buffer[unitEnd - 1] == 0)
                    unitEnd--;
                int type = hevc ? (buffer[unit] >> 1) & 0x3F : buffer[unit] & 0x1F;
                if (hevc ? type < 32 : type >= 1 && type <= 5)
                    break;
                if (hevc ? type >= 32 && type <= 34 : type == 7 || type == 8)
                {
                    sets.AddRange(new byte[] { 0, 0, 0, 1 });
                    for (int i = unit; i < unitEnd; i++)
                        sets.Add(buffer[i]);
                }
                unit = next;
            }
            return sets.Count == 0 ? null : sets.ToArray();
        }

        /// <summary>The first byte after the next start code (00 00 01) from index on, or -1.</summary>
        private static int NextUnit(byte[] buffer, int index, int end)
        {
            for (int i = index; i + 2 < end; i++)
                if (buffer[i] == 0 && buffer[i + 1] == 0 && buffer[i + 2] == 1)
                    return i + 3;
            return -1;
        }
    }

    [System.Serializable, GardalorSerializable]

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

    [System.Serializable, GardalorSerializable]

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
    [System.Serializable, GardalorSerializable]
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
    [System.Serializable, GardalorSerializable]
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

    [System.Serializable, GardalorSerializable]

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
