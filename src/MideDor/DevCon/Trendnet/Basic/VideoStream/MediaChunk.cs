/*
 * Extracts one frame's data from a packet. It reads an offset and a length from the header at
 * startIndex, checks both against the buffer and copies that span out.
 */
using System;

namespace MideDor.DevCon.Trendnet.Basic.VideoStream
{
    public class MediaChunk
    {
        public static readonly Byte[] StartMarker = new Byte[] { 0x00, 0x00, 0x01, 0xF5 };

        public readonly Int32 Sequence;   // Указатель (относительно начала пакета), с которого начинаются данные IJPEG-фрейма.
        public readonly Int32 PayloadLength;   // Длина данных IJPEG-фрейма.
        public readonly Byte[] Payload;  // Данные IJPEG-фрейма.

        public MediaChunk(Byte[] data, Int32 startIndex, Int32 tagStart)
        {
            // Both fields are little-endian, in bytes 4–7 and 8–11 from startIndex. Sequence is
            // then used as an index into data itself, not as an offset from startIndex.
            Sequence = data[startIndex + 4] | (data[startIndex + 5] << 8) | (data[startIndex + 6] << 16) | (data[startIndex + 7] << 24);
            PayloadLength = data[startIndex + 8] | (data[startIndex + 9] << 8) | (data[startIndex + 10] << 16) | (data[startIndex + 11] << 24);
            // Comparing PayloadLength with data.Length minus Sequence avoids the overflow that
            // adding them could cause. For example, with 112 bytes and Sequence 12, a length of
            // 100 passes and a length of 101 throws.
            if (Sequence < 0 || PayloadLength < 0 || Sequence > data.Length || PayloadLength > data.Length - Sequence)
            {
                throw new ArgumentOutOfRangeException("data", "Смещение или длина данных IJPEG-фрейма выходят за границы пакета.");
            }
            Payload = new Byte[PayloadLength];
            // Payload is a separate copy, so it stays valid even if data is later reused.
            Buffer.BlockCopy(data, Sequence, Payload, 0, PayloadLength);
        }
    }
}
