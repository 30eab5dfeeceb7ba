/*
 * Parses a header at offset: a 4-byte big-endian Size, a Kind byte, a NameLength byte, then
 * NameLength bytes decoded as ASCII into Name, so the header spans 6 + NameLength bytes.
 */
using System.Text;
public class NamedDataHeader
{
    public int Size;
    public byte Kind;
    public byte NameLength;
    public string Name;
    public NamedDataHeader(byte[] buffer, int offset)
    {
    	Size = buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3];
    	Kind = buffer[offset + 4];
    	NameLength = buffer[offset + 5];
    	Name = Encoding.ASCII.GetString(buffer, offset + 6, NameLength);
    }
}
