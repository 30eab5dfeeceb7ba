/// <summary>
/// Decodes one 24-byte sample record at offset, with all fields big-endian: a 32-bit Timestamp, a
/// flags byte, a 24-bit SampleSize, and a 16-bit SampleIndex at bytes 10–11. Then come the 32-bit
/// SampleOffset, SampleDuration and SampleSequence. Bytes 8 and 9 are not read, and the caller must
/// ensure offset + 24 fits within the array.
/// </summary>
public class SampleEntry2
{
    public int Timestamp;
    public byte SampleFlags;
    public int SampleSize;
    public int SampleDuration;
    public int SampleOffset;
    public int SampleIndex;
    public int SampleSequence;

    public SampleEntry2(byte[] copyFrom, int offset)
    {
        Timestamp = copyFrom[offset] << 24 | copyFrom[offset + 1] << 16 | copyFrom[offset + 2] << 8 | copyFrom[offset + 3];
        SampleFlags = copyFrom[offset + 4];
        SampleSize = copyFrom[offset + 5] << 16 | copyFrom[offset + 6] << 8 | copyFrom[offset + 7];
        SampleIndex = copyFrom[offset + 10] << 8 | copyFrom[offset + 11];
        SampleOffset = copyFrom[offset + 12] << 24 | copyFrom[offset + 13] << 16 | copyFrom[offset + 14] << 8 | copyFrom[offset + 15];
        SampleDuration = copyFrom[offset + 16] << 24 | copyFrom[offset + 17] << 16 | copyFrom[offset + 18] << 8 | copyFrom[offset + 19];
        SampleSequence = copyFrom[offset + 20] << 24 | copyFrom[offset + 21] << 16 | copyFrom[offset + 22] << 8 | copyFrom[offset + 23];
    }
}
