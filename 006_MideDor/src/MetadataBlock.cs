/*
 * Reads one metadata entry from a byte array at offset: a big-endian 32-bit KeepAlive, a Kind
 * byte, a name-length byte, then the UTF-8 name.
 */
using System;
using System.Text;

public class MetadataBlock
{
    public int KeepAlive;
    public byte Kind;
    public byte NameLength;
    public string Name;

    public MetadataBlock(byte[] copyFrom, int offset)
    {
        KeepAlive = copyFrom[offset] << 24 | copyFrom[offset + 1] << 16 | copyFrom[offset + 2] << 8 | copyFrom[offset + 3];
        Kind = copyFrom[offset + 4];
        NameLength = copyFrom[offset + 5];

        // The name is clamped to the bytes left. For example, NameLength 10 with 4 bytes after the
        // 6-byte prefix reads 4.
        int nameBytes = Math.Max(0, Math.Min((int)NameLength, copyFrom.Length - offset - 6));
        Name = Encoding.UTF8.GetString(copyFrom, offset + 6, nameBytes);
    }
}
