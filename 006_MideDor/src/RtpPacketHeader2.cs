/// <summary>
/// Reads fields at fixed offsets from at least 24 bytes starting at the given offset: a big-endian
/// first word, a payload type byte at offset 4, a three-byte sequence number, a 16-bit value from
/// bytes 10–11, and big-endian 32-bit timestamp, ssrc and csrc words from bytes 12, 16 and 20.
/// </summary>
public class RtpPacketHeader2 {
    public int firstWord;
    public byte payloadType;
    public int sequenceNumber;
    public int extensionFlags;
    public int timestamp;
    public int ssrc;
    public int csrc;
    public RtpPacketHeader2(byte[] buffer, int offset) {
        firstWord = buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3];
        payloadType = buffer[offset + 4];
        sequenceNumber = buffer[offset + 5] << 16 | buffer[offset + 6] << 8 | buffer[offset + 7];
        extensionFlags = buffer[offset + 10] << 8 | buffer[offset + 11];
        timestamp = buffer[offset + 12] << 24 | buffer[offset + 13] << 16 | buffer[offset + 14] << 8 | buffer[offset + 15];
        ssrc = buffer[offset + 16] << 24 | buffer[offset + 17] << 16 | buffer[offset + 18] << 8 | buffer[offset + 19];
        csrc = buffer[offset + 20] << 24 | buffer[offset + 21] << 16 | buffer[offset + 22] << 8 | buffer[offset + 23];
    }
}
