/// <summary>
/// Decodes a fixed 20-byte frame header at a given offset and passes the bytes after it to
/// MotionRegionSet. With null data or fewer than 20 bytes past offset, the numeric fields stay 0
/// and the bit arrays stay all zero. Regions is still built in that case, so no field is ever null.
/// </summary>
public class BasicFrameHeader
{
    public readonly int Timestamp;
    public readonly byte Version;
    public readonly byte[] StatusBits;

    public readonly byte[] ControlBits;
    public readonly byte[] FlagBits;
    public readonly int Ticks;
    public readonly int Length;
    public readonly byte ItemCount;
    public readonly MotionRegionSet Regions;

    public BasicFrameHeader(byte[] data, int offset, int length)
    {
        if (!HasBytes(data, offset, HeaderSize))
        {
            StatusBits = new byte[4];
            ControlBits = new byte[2];
            FlagBits = new byte[2];
            Regions = new MotionRegionSet(data, offset + HeaderSize, 0);
            return;
        }

        // Bytes 4 to 7 form a little-endian int, so 10 00 00 00 gives 16. A byte 7 of 0x80 or more
        // yields a negative value.
        Timestamp = (data[offset + 4] & 0xFF) | ((data[offset + 5] & 0xFF) << 8) | ((data[offset + 6] & 0xFF) << 16) | ((data[offset + 7] & 0xFF) << 24);
        Version = (byte)(data[offset + 8] >> 4);

        StatusBits = new byte[4];
        StatusBits[0] = (byte)((data[offset + 8] >> 3) & 0x01);
        StatusBits[1] = (byte)((data[offset + 8] >> 2) & 0x01);
        StatusBits[2] = (byte)((data[offset + 8] >> 1) & 0x01);
        StatusBits[3] = (byte)((data[offset + 8]) & 0x01);

        ControlBits = new byte[2];
        ControlBits[0] = (byte)((data[offset + 10] >> 6) & 0x01);
        ControlBits[1] = (byte)((data[offset + 10] >> 7) & 0x01);

        FlagBits = new byte[2];
        FlagBits[0] = (byte)((data[offset + 10] >> 2) & 0x01);
        FlagBits[1] = (byte)((data[offset + 10] >> 3) & 0x01);

        Ticks = (data[offset + 13] & 0xFF) | ((data[offset + 14] & 0xFF) << 8) | ((data[offset + 15] & 0xFF) << 16) | ((data[offset + 16] & 0xFF) << 24);
        // Length is big-endian, unlike Timestamp and Ticks: bytes 17 and 18 of 01 2C give 300.
        Length = ((data[offset + 17] << 8) & 0xFF00) | (data[offset + 18] & 0xFF);
        ItemCount = data[offset + 19];
        Regions = new MotionRegionSet(data, offset + 20, (ItemCount * 4));
    }

    public static readonly int HeaderSize = 20;

    private static bool HasBytes(byte[] data, int offset, int count)
    {
        // Comparing offset with data.Length minus count avoids overflowing offset plus count. With
        // 25 bytes, offset 5 and count 20 pass exactly.
        return data != null && offset >= 0 && count >= 0 && offset <= data.Length - count;
    }
}
