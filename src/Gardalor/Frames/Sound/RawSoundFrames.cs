namespace Gardalor.Frames.Sound
{
    /// <summary>A coded sound frame.</summary>
    public abstract class RawSoundFrame : RawFrame
    {
        protected RawSoundFrame()
        {
        }

        protected RawSoundFrame(IReferencedBytes undecodedRefData)
            : base(undecodedRefData)
        {
        }
    }

    /// <summary>The MPEG-4 audio object type of an AAC stream (an ADTS profile field holds it less one).</summary>
    public enum AACProfile
    {
        Main = 1,
        LC = 2,
        SSR = 3,
        LTP = 4,
    }

    /// <summary>One AAC access unit, without its ADTS header, with the stream's parameters.</summary>
    public class RawAACFrame : RawSoundFrame
    {
        public RawAACFrame()
        {
        }

        public RawAACFrame(IReferencedBytes undecodedRefData, AACProfile profile, int sampleRate, int bitsPerSample,
            int channels, int tag)
            : base(undecodedRefData)
        {
            Profile = profile;
            SampleRate = sampleRate;
            BitsPerSample = bitsPerSample;
            Channels = channels;
            Tag = tag;
        }

        public AACProfile Profile { get; }

        public int SampleRate { get; }

        public int BitsPerSample { get; }

        public int Channels { get; }

        /// <summary>What the stream's configuration tags its frames with.</summary>
        public int Tag { get; }
    }

    /// <summary>
    /// The AAC configuration an SDP announces: the AudioSpecificConfig (two bytes, as an int), a tag, and the
    /// AU-header field sizes of RFC 3640 (sizeLength, indexLength, indexDeltaLength).
    /// </summary>
    public class DecoderConfig
    {
        public int Config { get; set; }

        public int Tag { get; set; }

        public int SizeLength { get; set; }

        public int IndexLength { get; set; }

        public int IndexDeltaLength { get; set; }
    }
}
