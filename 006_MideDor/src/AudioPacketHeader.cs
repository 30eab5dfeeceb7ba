/*
 * Parses a header from a byte array at an offset: a big-endian 32-bit identifier, a codec byte, a
 * name length byte, then that many ASCII name bytes.
 */
using System.Text;

public class AudioPacketHeader {
    public int identifier;
    public byte codec;
    public byte nameLength;
    public string name;
    public AudioPacketHeader(byte[] buffer, int offset) {
        identifier = buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3];
        codec = buffer[offset + 4];
        nameLength = buffer[offset + 5];
        name = System.Text.Encoding.ASCII.GetString(buffer, offset + 6, (int)nameLength);
    }
}
