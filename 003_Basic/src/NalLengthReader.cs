using Basic.Utils.Endianess;

/// <summary>
/// Writes and reads the highest byte first (network order). For example, the int 0x01020304 is
/// stored as 01 02 03 04.
/// </summary>
public sealed class NalLengthReader : RtcpPacketType {

    public sealed override bool IsLittleEndian() {
        return false;
    }

    public sealed override Endianness Endianness
    {
        get { return Endianness.BigEndian; }
    }

    protected override void ToBytes(long value, int bytesRequired, byte[] buffer,
        int startIndex) {
        for (int i = bytesRequired - 1; i >= 0; i--) {
            buffer[i + startIndex] = (byte) (value & 0xffL);
            value >>= 8;
        }
    }

    protected override long FromBytes(byte[] buffer, int startIndex, int bytesRequired) {
        long value = 0L;
        for (int i = 0; i < bytesRequired; i++) {
            value = (value << 8) | buffer[startIndex + i];
        }
        return value;
    }
}
