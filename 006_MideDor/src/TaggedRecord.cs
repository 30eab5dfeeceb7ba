/*
 * Parses a record that starts with a 4-byte big-endian size counting the bytes after it. A
 * 4-character ASCII tag follows, then a flags nibble in byte 8 and an extension count in byte 19;
 * the payload comes after 4 bytes per extension.
 */
using System;
using System.Text;

public class TaggedRecord
{
    public readonly uint Size;
    public readonly string Tag;
    public readonly byte Flags;
    public readonly byte ExtraCount;
    public readonly byte[] Payload;

    public TaggedRecord(byte[] buf, int start, int len)
    {
        if (buf == null)
            throw new ArgumentNullException("buf");
        if (start < 0 || len < 20 || len > buf.Length - start)
            throw new ArgumentException("Record does not fit into the buffer");

        Size = (uint)buf[start] << 24 | ((uint)buf[start + 1]) << 16 | ((uint)buf[start + 2]) << 8 | ((uint)buf[start + 3]);
        Tag = Encoding.ASCII.GetString(buf, start + 4, 4);

        Flags = (byte)((buf[start + 8] >> 4) & 0x0f);
        ExtraCount = (byte)buf[start + 19];

        // Size 116 with 2 extensions yields a 92-byte payload running from offset 28 to 120, which
        // is Size + 4. The sums use long so that a huge Size cannot wrap.
        if ((long)Size < 16L + 4L * ExtraCount || (long)Size + 4L > len)
            throw new ArgumentException("Invalid record size");

        Payload = new byte[(Size - 16) - 4 * ExtraCount];
        // Skip entensions (extras)
        Buffer.BlockCopy(buf, start + 20 + 4 * ExtraCount, Payload, 0, Payload.Length);
    }
}
