/*
 * Parses a record laid out as a 4-byte big-endian Length, a Kind byte, a NameLength byte, then
 * that many UTF-8 name bytes from offset 6.
 */
using System.Text;

public class PrefixedNameRecord
{
    public int Length;

    public byte Kind;

    public byte NameLength;

    public string Name;

    public PrefixedNameRecord(byte[] buffer, int offset)
    {
        Length = ((int)buffer[offset] << 24 | (int)buffer[offset + 1] << 16 | (int)buffer[offset + 2] << 8 | (int)buffer[offset + 3]);
        Kind = buffer[offset + 4];
        NameLength = buffer[offset + 5];
        Name = Encoding.UTF8.GetString(buffer, offset + 6, (int)NameLength);
    }
}
