/*
 * Parses a 5-byte header at an offset: a big-endian 16-bit total length, a 16-bit marker and one
 * byte split into two nibbles, then copies the rest of the packet into Payload.
 */
using System;

namespace MideDor
{
    /// <summary>
    /// Заголовок RTSP_RTP_Frame
    /// </summary>
    public class PacketHeader
    {

        public static readonly int HeaderSize = 5;

        public readonly Int32 TotalLength;
        public readonly Int32 Marker;
        public readonly byte UpperNibble;
        public readonly byte LowerNibble;

        public readonly byte[] Payload;

        public PacketHeader(byte[] buffer, int offset, int length)
        {
            long available = buffer.Length - (long)offset;

            if (offset < 0 || available < HeaderSize)
                throw new ArgumentOutOfRangeException("offset");

            TotalLength = ((buffer[offset] << 8) & 0xFF00) | (buffer[offset + 1] & 0xFF);
            Marker = ((buffer[offset + 2] << 8) & 0xFF00) | (buffer[offset + 3] & 0xFF);
            UpperNibble = (byte)((buffer[offset+4] >> 4) & 15);
            LowerNibble = (byte)(buffer[offset+4] & 15);

            // TotalLength includes the 5 header bytes and must fit in the buffer from offset; a
            // length of 10 gives a 5-byte Payload read from offset+5.
            if (TotalLength < HeaderSize || TotalLength > available)
                throw new ArgumentException("Invalid packet length", "buffer");

            Payload = new byte[TotalLength - HeaderSize];

            Buffer.BlockCopy(buffer, offset + HeaderSize, Payload, 0, Payload.Length);
        }
    }
}
