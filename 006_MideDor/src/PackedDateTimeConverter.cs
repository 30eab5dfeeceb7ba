/*
 * Converts archive timestamps to and from two byte layouts: a 7-byte form with a 16-bit year and
 * one byte for each other field, and a packed 32-bit form written big-endian. In the packed form
 * the top six bits hold the year minus 2000, followed by four bits of month, five of day, five of
 * hour, six of minute and six of second. In the packed form, DateTime.MinValue and the all-zero
 * value map to each other in both directions.
 */
using System;
using Gardalor;

/// <summary>
/// Работчик времени кадров архива.
/// </summary>
internal class PackedDateTimeConverter
{
    public static byte[] SerializeDateTime(DateTime time)
    {
        using (var memoryStream = new System.IO.MemoryStream(7))
        {
            using (var writer = new EndianBinaryWriter((BigEndianReader)BigEndianReader.Instance(), memoryStream))
            {
                writer.Write((Int16)time.Year);
                writer.Write((Byte)(time.Month));
                writer.Write((Byte)(time.Day));
                writer.Write((Byte)(time.Hour));
                writer.Write((Byte)(time.Minute));
                writer.Write((Byte)(time.Second));
            }

            return memoryStream.ToArray();
        }
    }

    public static DateTime DeserializeDateTime(byte[] bytes, int offset)
    {
        var dat = ((BigEndianReader)BigEndianReader.Instance())
            .ReadInt32(bytes, offset);

        // Zero is what both encoders write for DateTime.MinValue.
        if (dat == 0)
            return DateTime.MinValue;

        int year = (dat >> 26) + 2000;
        int month = (dat >> 22) & 0x0f;
        int day = (dat >> 17) & 0x1f;
        int hour = (dat >> 12) & 0x1f;
        int min = (dat >> 6) & 0x3F;
        int second = dat & 0x3F;

        return new DateTime(year, month, day, hour, min, second);
    }

    public static byte[] EncodeDateTime(DateTime time)
    {
        if (time == DateTime.MinValue)
            return new byte[4];

        // E.g. 2021-03-15 10:30:45 packs to (21<<26)|(3<<22)|(15<<17)|(10<<12)|(30<<6)|45 =
        // 1423878061.
        int date = ((time.Year - 2000) << 26)
                   | (time.Month << 22)
                   | (time.Day << 17)
                   | (time.Hour << 12)
                   | (time.Minute << 6)
                   | time.Second;

        return ((BigEndianReader)BigEndianReader.Instance()).GetLengthBytes(date);
    }

    public static IReferencedBytes EncodeDateTimeToBuffer(DateTime time, IBytesMemoryManager manager)
    {
        if (time == DateTime.MinValue)
        {
            // The four zero bytes are written one by one instead of relying on the new buffer's
            // contents.
            var bytes = manager.CreateReferencedBytes(4);
            for (int i = 0 ; i < 4 ; i++)
            {
                bytes[i] = (byte)0;
            }
            return bytes;
        }
        int date = ((time.Year - 2000) << 26)
                   | (time.Month << 22)
                   | (time.Day << 17)
                   | (time.Hour << 12)
                   | (time.Minute << 6)
                   | time.Second;

        return ((BigEndianReader)BigEndianReader.Instance()).ToReferencedBytes(date, manager);
    }
}
