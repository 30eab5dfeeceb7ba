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
            : base(undecodedRefData)
        {
            Bitrate = bitrate;
            BitOrder = bitOrder;
        }

        public int Bitrate { get; }

        public GBitOrder BitOrder { get; }
    }
}
