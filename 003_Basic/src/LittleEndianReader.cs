/*
 * Little-endian byte order for the conversion base class: it writes the least significant byte
 * first and reads by walking the bytes from the last one backward.
 */
using Basic.Utils.Endianess;

public sealed class LittleEndianReader : RtcpPacketType {

    public sealed override bool IsLittleEndian() {
        return true;
    }

    public sealed override Endianness Endianness
    {
        get { return Endianness.LittleEndian; }
    }

    protected override void ToBytes(long value, int bytesRequired, byte[] buffer,
        int startIndex) {
        for (int i = 0; i < bytesRequired; i++) {
            buffer[i + startIndex] = (byte) (value & 0xffL);
            value >>= 8;
        }
    }

    protected override long FromBytes(byte[] buffer, int startIndex, int bytesRequired) {
        long value = 0L;
        for (int i = 0; i < bytesRequired; i++) {
            // Example: bytes 0x34, 0x12 with bytesRequired 2 give (0x12 << 8) | 0x34 = 0x1234.
            value = (value << 8) | buffer[(startIndex + bytesRequired) - (1 + i)];
        }
        return value;
    }
}
