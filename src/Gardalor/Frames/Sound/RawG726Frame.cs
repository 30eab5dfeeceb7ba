namespace Gardalor.Frames.Sound
{
    /// <summary>
    /// G.726 ADPCM sound at a bit rate (16, 24, 32 or 40 kbit/s), its code words packed in the bit order given.
    /// </summary>
    public class RawG726Frame : RawSoundFrame
    {
        public RawG726Frame()
        {
        }

        public RawG726Frame(IReferencedBytes undecodedRefData, int bitrate, GBitOrder bitOrder)
            : this(undecodedRefData, bitrate, bitOrder, 8000)
        {
        }

        public RawG726Frame(IReferencedBytes undecodedRefData, int bitrate, GBitOrder bitOrder, int samplesPerSecond)
            : base(undecodedRefData)
        {
            Bitrate = bitrate;
            BitOrder = bitOrder;
            SamplesPerSecond = samplesPerSecond;
        }

        /// <summary>
        /// The bytes a splitter cuts G.726 sound into: 60 bytes hold whole groups of 8 code words at every rate
        /// (2, 3, 4 or 5 bytes a group at 16, 24, 32 or 40 kbit/s).
        /// </summary>
        public static int Granularity()
        {
            return 60;
        }

        public int Bitrate { get; }

        public GBitOrder BitOrder { get; }

        public int SamplesPerSecond { get; }
    }
}
