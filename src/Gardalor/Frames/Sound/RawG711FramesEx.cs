namespace Gardalor.Frames.Sound
{
    /// <summary>
    /// G.711 mu-law sound at the sample rate and channel count its codec gives (not only 8000 Hz mono).
    /// </summary>
    public class RawG711UFrameEx : RawG711UFrame
    {
        public RawG711UFrameEx(IReferencedBytes undecodedRefData, int samplesPerSecond, int channels)
            : base(undecodedRefData)
        {
            SamplesPerSecond = samplesPerSecond;
            Channels = channels;
        }

        public new int SamplesPerSecond { get; }

        public int Channels { get; }
    }

    /// <summary>
    /// G.711 A-law sound at the sample rate and channel count its codec gives (not only 8000 Hz mono).
    /// </summary>
    public class RawG711AFrameEx : RawG711AFrame
    {
        public RawG711AFrameEx(IReferencedBytes undecodedRefData, int samplesPerSecond, int channels)
            : base(undecodedRefData)
        {
            SamplesPerSecond = samplesPerSecond;
            Channels = channels;
        }

        public new int SamplesPerSecond { get; }

        public int Channels { get; }
    }
}
