namespace Gardalor.Frames.Sound
{
    /// <summary>
    /// G.711 mu-law sound: one byte a sample, 8000 samples a second, one channel.
    /// </summary>
    public class RawG711UFrame : RawSoundFrame
    {
        public RawG711UFrame()
        {
        }

        public RawG711UFrame(IReferencedBytes undecodedRefData)
            : base(undecodedRefData)
        {
        }

        public int SamplesPerSecond => 8000;

        /// <summary>
        /// The bytes a splitter cuts G.711 sound into (both laws): 160 bytes, 20 ms at 8000 one-byte samples a
        /// second.
        /// </summary>
        public static int Granularity()
        {
            return 160;
        }
    }

    /// <summary>
    /// G.711 A-law sound: one byte a sample, 8000 samples a second, one channel.
    /// </summary>
    public class RawG711AFrame : RawSoundFrame
    {
        public RawG711AFrame()
        {
        }

        public RawG711AFrame(IReferencedBytes undecodedRefData)
            : base(undecodedRefData)
        {
        }

        public int SamplesPerSecond => 8000;
    }
}
