/*
 * Reads the capture time embedded 19 bytes into a raw chunk. The 8 bytes hold a 16-bit block of
 * time-zone flags, then 32-bit Unix seconds and 16-bit milliseconds. The result is UTC, shifted by
 * the zone offset only when both the zone flag and the valid bit are set, and back one more hour
 * when the daylight flag is also set.
 */
using System;
using Basic.Data;

internal static class VivotekChunkTimeParser
{
    private const int TimestampOffset = 19;
    private const int TimestampLength = 8;

    public static DateTime ParseTimestamp(ByteDataChunk chunk)
    {
        var bitSource = new IdentityBitSource();
        var reader = new BitReader(chunk.Buffer, chunk.BeginOffset + TimestampOffset, TimestampLength, (BitSource)bitSource);
        reader.ReadBits(3);
        int timeZoneFlag = reader.ReadBits(1);
        int daylightFlag = reader.ReadBits(1);
        int timeZoneIndex = reader.ReadBits(7);
        reader.ReadBits(1);
        int timeZoneValid = reader.ReadBits(1);
        reader.ReadBits(2);
        // Bits are read in order after the flags; the 32-bit seconds value is read as
        // unsigned.
        long seconds = (uint)reader.ReadBits(32);
        int milliseconds = reader.ReadBits(16);

        DateTime utcTime = UnixTimeConverter.FromUnixSeconds((long)seconds, DateTimeKind.Utc).AddMilliseconds(milliseconds);
        if (timeZoneFlag == 0 || timeZoneValid == 0)
        {
            return utcTime;
        }

        int offsetMinutes = GetTimeZoneOffsetMinutes(timeZoneIndex);
        DateTime shiftedTime = utcTime.AddMinutes(-offsetMinutes);
        if (daylightFlag == 0)
        {
            return shiftedTime;
        }

        DateTime daylightTime = shiftedTime.AddHours(-1);
        return daylightTime;
    }

    private static int GetTimeZoneOffsetMinutes(int timeZoneIndex)
    {
        // Index 48 gives 0, and index 68 gives 300 minutes, moving a time back five hours. The
        // 7-bit range 0 to 127 covers -720 to 1185.
        int offsetMinutes = timeZoneIndex * 15 - 720;
        return offsetMinutes;
    }
}
