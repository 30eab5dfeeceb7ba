/*
 * Unpacks one 24-byte big-endian record into seven public fields; bytes 8 and 9 are not read.
 */
using System;

namespace CameraStreaming
{
    public class PacketIndexEntry
    {
        public int Timestamp;
        public byte Flags;
        public int DataSize;
        public int SampleCount;
        public int Offset;
        public int Length;
        public int Duration;

        /// <summary>
        /// Needs 24 bytes from offset. Flags is the single byte at offset+4. Offset, Length and
        /// Duration are 32-bit words at +12, +16 and +20, so bytes 00 00 00 28 at +16 give Length
        /// 40.
        /// </summary>
        public PacketIndexEntry(byte[] buffer, int offset)
        {
            Timestamp = (buffer[offset] << 24) | (buffer[offset + 1] << 16) | (buffer[offset + 2] << 8) | (buffer[offset + 3]);
            Flags = buffer[offset + 4];
            DataSize = (buffer[offset + 5] << 16) | (buffer[offset + 6] << 8) | (buffer[offset + 7]);
            SampleCount = (buffer[offset + 10] << 8) | (buffer[offset + 11]);
            Offset = (buffer[offset + 12] << 24) | (buffer[offset + 13] << 16) | (buffer[offset + 14] << 8) | (buffer[offset + 15]);
            Length = (buffer[offset + 16] << 24) | (buffer[offset + 17] << 16) | (buffer[offset + 18] << 8) | (buffer[offset + 19]);
            Duration = (buffer[offset + 20] << 24) | (buffer[offset + 21] << 16) | (buffer[offset + 22] << 8) | (buffer[offset + 23]);
        } }
}
