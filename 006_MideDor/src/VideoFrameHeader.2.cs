/*
 * Parses the 12-byte video frame header. It holds signature and stream type bytes, then bitrate
 * and frame rate bytes each multiplied by 8. A packed timestamp sits at offset 4 and a 32-bit
 * payload length at offset 8, and both are read by the supplied reader.
 */
using System;
using Basic.Exceptions;
using Basic.Compatiblity.Stream;

using Basic.Disposing;
using Basic.Utils.Structure;
using Basic.Net;
using Basic.Data;
using Basic.Terms;

public class VideoFrameHeader
{
    public const int HeaderSize = 12;
    public byte Signature;
    public byte StreamType;
    public int Bitrate;
    public int FrameRate;
    /// <summary>
    /// Дата события
    /// месяц от 1 до 12, 
    /// день от 1 до 31, 
    /// год от 2000 до 2063, 
    /// секунда от 0 до 63 , 
    /// минута от 0 до 63, 
    /// час от 0 до 31
    /// </summary>
    public DateTime Timestamp;
    public int PayloadLength;

    public VideoFrameHeader(byte[] b, IHeaderReader c)
    {
        var d = b;
        var e = 0;
        Signature = d[e++];
        StreamType = d[e++];
        Bitrate = d[e++] * 8;
        FrameRate = d[e++] * 8;
        var g = 4;
        {
            var v = ParseTimestamp(b, g, c);
            Timestamp = v;
        };
        PayloadLength = ((IHeaderReaderImpl)c).ReadInt32(d, 8);
    }

    /// <summary>
    /// Bit layout: seconds in bits 0 to 5, minutes 6 to 11, hours 12 to 16, day 17 to 21, month 22
    /// to 25, and years after 2000 in 26 to 31.
    /// </summary>
    public static DateTime ParseTimestamp(byte[] b, int c, IHeaderReader e)
    {
        var g = ((IHeaderReaderImpl)e).ReadInt32(b, c);
        var seconds = g & 0x3F;
        var minutes = (g & 0xFC0) >> 6;
        // HeaderSize is 12 here, so this shift takes hours from bits 12 to 16.
        var hours = (g & 0x1F000) >> HeaderSize;
        var day = (g & 0x3E0000) >> 17;
        var month = (g & 0x3C00000) >> 22;
        var year = ((g & (uint)0xFC000000) >> 26) + 2000;

        try
        {
            var dt = new DateTime((int)year, month, day, hours, minutes, seconds, DateTimeKind.Local);
            return dt;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Временная метка кадра некорректна");
            return DateTime.MinValue;
        }
    }
}
