namespace Gardalor.Frames.Sound
{
    /// <summary>
    /// IMA (DVI) ADPCM sound: 4-bit codes, the channels' codes alternating, packed in the bit order given.
    /// </summary>
    public class RawIMAFrame : RawSoundFrame
    {
        public RawIMAFrame()
        {
        }

        public RawIMAFrame(IReferencedBytes undecodedRefData, int samplesPerSecond, int bitsPerSample, int channels, GBitOrder bitOrder)
            : base(undecodedRefData)
        {
            SamplesPerSecond = samplesPerSecond;
            BitsPerSample = bitsPerSample;
            Channels = channels;
            BitOrder = bitOrder;
        }

        public int SamplesPerSecond { get; set; }

        public int BitsPerSample { get; set; }

        public int Channels { get; set; }

        public GBitOrder BitOrder { get; set; }
    }
}
