using System;
using System.Text;

/// <summary>
/// Conversions the MP4 boxes share: four-character codes, big-endian integers and MP4 times
/// (seconds since 1904-01-01 00:00 UTC).
/// </summary>
public static class ByteConverter
{
    private static readonly DateTime Mp4Epoch = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static uint ToFourCC(char a, char b, char c, char d)
    {
        return ((uint)(byte)a << 24) | ((uint)(byte)b << 16) | ((uint)(byte)c << 8) | (byte)d;
    }

    public static uint CharsToUInt32(char a, char b, char c, char d)
    {
        return ToFourCC(a, b, c, d);
    }

    public static string ToFourCC(uint type)
    {
        return Encoding.ASCII.GetString(new[] { (byte)(type >> 24), (byte)(type >> 16), (byte)(type >> 8), (byte)type });
    }

    public static uint BytesToUInt32(byte[] bytes, int offset)
    {
        return ((uint)bytes[offset] << 24) | ((uint)bytes[offset + 1] << 16) | ((uint)bytes[offset + 2] << 8) | bytes[offset + 3];
    }

    public static ulong ToMp4Timestamp(DateTime time)
    {
        return (ulong)Math.Max(0L, (long)(time.ToUniversalTime() - Mp4Epoch).TotalSeconds);
    }

    public static ulong DateTimeToMp4Time(DateTime time)
    {
        return ToMp4Timestamp(time);
    }

    public static ulong DateTimeToUInt64(DateTime time)
    {
        return ToMp4Timestamp(time);
    }

    /// <summary>
    /// Rescales a time from one timescale to another, e.g. 90000 at 90000 to 1000 gives 1000. A
    /// zero source timescale gives 0.
    /// </summary>
    public static ulong ScaleTime(ulong time, uint fromTimescale, uint toTimescale)
    {
        if (fromTimescale == 0)
            return 0;
        return (ulong)((decimal)time * toTimescale / fromTimescale);
    }
}
