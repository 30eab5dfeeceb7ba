/*
 * Turns the fixed-size bytes in front of a frame payload into fields. AudioFrameHeader2 reads two
 * flag bytes and a 16-bit length, FrameLengthHeader reads only a length, and Mpeg4IFrame reads a
 * 12-byte header with size, packed timestamp and length. Multi-byte values go through the given
 * PayloadLengthReader.
 */
using System;
//
using Basic.Exceptions;

public class AudioFrameHeader2
{
    public const Int32 HeaderSize = 4;

    public Byte Mask1;
    public Byte Flags;
    public Int32 PayloadLength;

    public AudioFrameHeader2(Byte[] dataBytes, PayloadLengthReader conv)
    {
        Mask1 = dataBytes[0];
        Flags = dataBytes[1];
        PayloadLength = conv.ReadUInt16(dataBytes, 2);
    }
}

public class FrameLengthHeader
{
    public const Int32 HeaderSize = 4;

    public Int32 PayloadLength;

    public FrameLengthHeader(Byte[] dataBytes, PayloadLengthReader conv)
    {
        PayloadLength = conv.ReadLength(dataBytes, 0);
    }
}


public class Mpeg4IFrame
{
    public const Int32 HeaderSize = 12;

    public Byte Mask1;
    public Byte Flags;
    // Разрешение
    public Int32 Width;
    public Int32 Height;
    // Время
    public DateTime Timestamp;
    // Размер 
    public Int32 PayloadLength;

    public Mpeg4IFrame(Byte[] dataBytes, PayloadLengthReader conv)
    {
        Mask1 = dataBytes[0];
        Flags = dataBytes[1];
        // Size is stored in units of 8 pixels, so a byte of 90 gives 720.
        Width = dataBytes[2] * 8;
        Height = dataBytes[3] * 8;
        Timestamp = ReadTimestamp(dataBytes, 4, conv);
        PayloadLength = conv.ReadLength(dataBytes, 8);
    }

    public static DateTime ReadTimestamp(Byte[] data, Int32 offset, PayloadLengthReader conv)
    {
        Int32 value = conv.ReadLength(data, offset);
        // Bit fields from the low end: seconds 0–5, minutes 6–11, hours 12–16, day 17–21, month
        // 22–25, and a year offset 26–31 added to 2000. The year mask is unsigned, so that step
        // runs in 64 bits and gives 0–63 even for a negative value.
        Int32 second = (value & 0x3F);
        Int32 minute = (value & 0xFC0) >> 6;
        Int32 hour = (value & 0x1F000) >> 12;
        Int32 day = (value & 0x3E0000) >> 17;
        Int32 month = (value & 0x3C00000) >> 22;
        Int64 year = ((value & 0xFC000000) >> 26) + 2000;
        try
        {
            return new DateTime((Int32)year, month, day, hour, minute, second, DateTimeKind.Local);
        }
        catch (Exception ex)
        {
            // A field mix that is no valid date, such as day 0, is logged and gives
            // DateTime.MinValue instead of throwing.
            ErrorLogger.LogError(ex, "Временная метка кадра некорректна");
            return DateTime.MinValue;
        }
    }
}
