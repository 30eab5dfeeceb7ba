namespace Gardalor.Frames.Sound
{
    /// <summary>
    /// Uncompressed sound as a device or a client gives it: samples at a rate, of a size and in a number of channels
    /// (interleaved), in the byte order given.
    /// </summary>
    public class RawPCMFrame : RawSoundFrame
    {
        public RawPCMFrame()
        {
        }

        public RawPCMFrame(IReferencedBytes undecodedRefData, int samplesPerSecond, int bitsPerSample, int channels, GBitOrder bitOrder)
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
