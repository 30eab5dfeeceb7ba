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
