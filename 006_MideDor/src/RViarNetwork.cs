
/// <summary>
/// Decodes values at fixed byte offsets in a raw frame buffer into read-only header fields, and
/// separately holds per-stream settings. FrameHeader reads everything once in its constructor, so
/// later changes to the buffer do not affect an instance.
/// </summary>
public class FrameHeader
{
    static public readonly int ExtendedOffset = 70;
    static public readonly int LowBitMask = 511;
    static public readonly byte[] DefaultHeaderBytes = new byte[] { 0xff, 0x01, 0x00, 0x00 };

    public readonly int FirstWord;
    public readonly int SecondWord;
    public readonly int PayloadLength;
    public readonly byte FlagsByte;
    public readonly int ExtendedPayloadLength;
    public readonly byte ChannelByte;

    /// <summary>
    /// The buffer must hold at least offset + 51 bytes, because offset + 50 is the highest index
    /// read. A shorter buffer throws IndexOutOfRangeException.
    /// </summary>
    public FrameHeader(byte[] buffer, int offset, int count)
    {
        // Both 32-bit words are read little-endian, with the lowest byte first.
        FirstWord = buffer[offset] | buffer[offset + 1] << 8 | buffer[offset + 2] << 16 | buffer[offset + 3] << 24;
        SecondWord = buffer[offset + 4] | buffer[offset + 5] << 8 | buffer[offset + 6] << 16 | buffer[offset + 7] << 24;
        // Big-endian 24-bit value, so bytes 0x00, 0x01, 0x02 give 258 and ExtendedPayloadLength
        // then becomes 328.
        PayloadLength = buffer[offset + 48] << 16 | buffer[offset + 49] << 8 | buffer[offset + 50];
        FlagsByte = buffer[offset + 44];
        ExtendedPayloadLength = PayloadLength + ExtendedOffset;
        ChannelByte = buffer[offset + 40];
    }
}

public class StreamDescriptor
{
    public GarvoLixStreamType StreamType;
    public AudioCodecType AudioCodec;
    /// <summary>
    /// Each descriptor gets its own new arrays, so changing one instance's bytes leaves the others
    /// unchanged.
    /// </summary>
    public byte[] VersionBytes = new byte[] { 1, 2 };
    public byte[] StatusBuffer = new byte[1];
}
