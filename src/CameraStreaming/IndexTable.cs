/*
 * Decodes a 0xC9 control packet into a version word plus ChunkIndexEntry records, packed 24 bytes
 * each after an 8-byte prefix. It can also encode a 32-byte request with the same code. ItemCount
 * is taken from the ControlPacketBase constructor, which runs before the version is read.
 */
using System;

namespace CameraStreaming
{
    public class IndexTable : ControlPacketBase
    {
        public int Version;
        public ChunkIndexEntry[] Entries;
        /// <summary>
        /// Sets PacketType on parsed packets and is written as byte 1 of BuildRequest output.
        /// </summary>
        public static byte RequestCode = 0xC9;

        public IndexTable(byte[] buffer, int offset, int length)
            : base(buffer, offset, length)
        {
            PacketType = RequestCode;
            Version = (buffer[offset + 4] << 24) | (buffer[offset + 5] << 16) | (buffer[offset + 6] << 8) | (buffer[offset + 7]);
            // Rejects a negative count, or one whose entries would run past the end of the buffer;
            // the long casts keep count times 24 from overflowing int. A 100-byte buffer at offset
            // 20 leaves 72 bytes, enough for 3 entries, so ItemCount 4 throws ArgumentException.
            if (ItemCount < 0 || (long)ItemCount * 24 > (long)buffer.Length - offset - 8)
                throw new ArgumentException("Item count exceeds packet data.", nameof(buffer));
            Entries = new ChunkIndexEntry[ItemCount];
            // Entries start right after the 4-byte header word and the 4-byte version.
            var n = offset + 8;
            for (var i = 0; i < ItemCount; i++)
            {
                Entries[i] = new ChunkIndexEntry(buffer, n);
                n += 24;
            }
        }

        /// <summary>
        /// Lays out a 4-byte header and big-endian 32-bit fields, 32 bytes in all. The first byte
        /// is (2 &lt;&lt; 6) | 1 = 0x81, and the length field is 7 because 7 * 4 + 4 = 32. Only the
        /// low 24 bits of packetsLost are stored, after the single fractionLost byte at index 12.
        /// </summary>
        public static byte[] BuildRequest(uint senderSsrc, uint sourceSsrc, byte fractionLost, int packetsLost, uint highestSequence, uint jitter, uint lastReport, uint delaySinceLastReport)
        {
            var version = (byte)2;
            var padding = (byte)0;
            var payloadType = (byte)1;
            var subLength = 7;

            var payload = new byte[subLength * 4 + 4];

            payload[0] = (byte)((version << 6) | (padding << 5) | (payloadType & 0b11111));
            payload[1] = RequestCode;
            payload[2] = (byte)((subLength & 0xFF00) >> 8);
            payload[3] = (byte)(subLength & 0xFF);
            payload[4] = (byte)(senderSsrc >> 24);
            payload[5] = (byte)((senderSsrc & 0x00FF0000) >> 16);
            payload[6] = (byte)((senderSsrc & 0x0000FF00) >> 8);
            payload[7] = (byte)(senderSsrc & 0x000000FF);
            payload[8] = (byte)(sourceSsrc >> 24);
            payload[9] = (byte)((sourceSsrc & 0x00FF0000) >> 16);
            payload[10] = (byte)((sourceSsrc & 0x0000FF00) >> 8);
            payload[11] = (byte)(sourceSsrc & 0x000000FF);
            payload[12] = fractionLost;
            payload[13] = (byte)((packetsLost & 0x00FF0000) >> 16);
            payload[14] = (byte)((packetsLost & 0x0000FF00) >> 8);
            payload[15] = (byte)(packetsLost & 0x000000FF);
            payload[16] = (byte)(highestSequence >> 24);
            payload[17] = (byte)((highestSequence & 0x00FF0000) >> 16);
            payload[18] = (byte)((highestSequence & 0x0000FF00) >> 8);
            payload[19] = (byte)(highestSequence & 0x000000FF);
            payload[20] = (byte)(jitter >> 24);
            payload[21] = (byte)((jitter & 0x00FF0000) >> 16);
            payload[22] = (byte)((jitter & 0x0000FF00) >> 8);
            payload[23] = (byte)(jitter & 0x000000FF);
            payload[24] = (byte)(lastReport >> 24);
            payload[25] = (byte)((lastReport & 0x00FF0000) >> 16);
            payload[26] = (byte)((lastReport & 0x0000FF00) >> 8);
            payload[27] = (byte)(lastReport & 0x000000FF);
            payload[28] = (byte)(delaySinceLastReport >> 24);
            payload[29] = (byte)((delaySinceLastReport & 0x00FF0000) >> 16);
            payload[30] = (byte)((delaySinceLastReport & 0x0000FF00) >> 8);
            payload[31] = (byte)(delaySinceLastReport & 0x000000FF);

            return payload;
        }
    }
}
