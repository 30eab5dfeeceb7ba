/*
 * Reads the length and timestamp fields of a chunk header from a byte buffer.
 */
using System;

namespace MideDor.DevCon.Trendnet.Basic.VideoStream
{
    public class ChunkHeader2
    {
        public static readonly Int32 HeaderSize = 40; // Количество байт, занимаемое заголовком.
        public static readonly Int32 FrameType = 0x1F5; // Метка id (для I-JPEG-фрейма, заключён в поле tag)

        public readonly Int32 DataLength;
        public readonly Int32 Timestamp;

        public ChunkHeader2(Byte[] data, Int32 startIndex, Int32 dataLength)
        {
            // DataLength is big-endian in bytes 0–3 from startIndex; for example, 00 00 01 00
            // gives 256. The caller must supply at least 12 bytes after startIndex.
            DataLength = data[startIndex + 3] | (data[startIndex + 2] << 8) | (data[startIndex + 1] << 16) | (data[startIndex] << 24);
            // Timestamp is little-endian in bytes 8–11; for example, 10 00 00 00 gives 16. A top
            // byte of 0x80 or more gives a negative value.
            Timestamp = data[startIndex + 8] | (data[startIndex + 9] << 8) | (data[startIndex + 10] << 16) | (data[startIndex + 11] << 24);
        }
    }
}
