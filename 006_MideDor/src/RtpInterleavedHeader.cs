/// <summary>
/// Reads a four-byte header: the top two bits of the first byte as version, bit 5 as padding, then
/// a channel byte and a big-endian 16-bit payload length.
/// </summary>
public abstract class RtpInterleavedHeader {
    public byte version;
    public byte padding;
    public byte reserved;
    public byte channel;
    public int payloadLength;
    public RtpInterleavedHeader(byte[] buffer, int offset, int length) {
        version = (byte)(buffer[offset] >> 6);
        padding = (byte)((buffer[offset] & 32) >> 5);
        reserved = (byte)(buffer[offset] << 3);
        channel = buffer[offset + 1];
        payloadLength = buffer[offset + 2] << 8 | buffer[offset + 3];
    }
    public static int HeaderLength = 4;
}
