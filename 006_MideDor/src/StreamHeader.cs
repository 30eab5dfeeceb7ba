/*
 * Reads a fixed-layout header from a byte array at offset c: two little-endian 32-bit words, a
 * big-endian 24-bit payload length and two flag bytes.
 */
using System;

public class StreamHeader
{
    public static readonly int OffsetBias = 0x46;
    public static readonly int MaskBits = 0x1ff;
    public static readonly byte[] DefaultPrefix = new byte[] { 0xff, 0x1, 0x0, 0x0 };

    public readonly int LeadingWord = 0;
    public readonly int TrailingWord = 0;
    public readonly int PayloadLength = 0;
    public readonly byte TrailerFlags = 0;
    public readonly int TotalLength = 0;
    public readonly byte HeaderFlags = 0;
    /// <summary>
    /// b must hold at least c + 51 bytes, or the reads throw IndexOutOfRangeException.
    /// </summary>
    public StreamHeader(Byte[] b, int c, int e)
    {
        LeadingWord =
            ((int)b[c]) + ((int)b[c + 1] << 8) + ((int)b[c + 2] << 16) + ((int)b[c + 3] << 24);
        TrailingWord =
            ((int)b[c + 4]) + ((int)b[c + 5] << 8) + ((int)b[c + 6] << 16) + ((int)b[c + 7] << 24);
        PayloadLength = ((int)b[c + 48] << 16) + ((int)b[c + 49] << 8) + ((int)b[c + 50]);
        TrailerFlags = b[c + 44];
        // OffsetBias is 0x46, which is 70, so payload bytes 00 00 0A give 10 + 70 = 80.
        TotalLength = PayloadLength + OffsetBias;
        HeaderFlags = b[c + 40];
    }
}
