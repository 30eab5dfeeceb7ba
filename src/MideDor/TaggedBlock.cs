/*
 * Parses a tagged block at an offset: a 20-byte fixed header, EntryCount 4-byte entries, then the
 * remaining bytes as Data. The header holds a big-endian 32-bit BlockLength, a 4-character ASCII
 * tag, a flag byte, a timestamp and a count, and all lengths are checked before anything past the
 * header is read. With mode 2, up to three motion records are decoded from the bit-packed entry
 * bytes.
 */
using System;
using MideDor.DevCon.DLink.Models.DLink_3420_66xxCam;
using MideDor.DevCon.DLink.Models.DLink_3420_66xxCam.Video;
namespace MideDor
{
    /// <summary>
    /// RTCP SLICE
    /// </summary>
    public class TaggedBlock
    {
        public readonly uint BlockLength;
        public readonly string BlockTag;

        public readonly byte UpperNibble;
        public readonly byte[] FlagBits;
        public readonly uint TimeStamp;
        public readonly uint Reserved;
        public readonly byte EntryCount;
        public readonly MotionBlock[] MotionBlocks;

        public readonly byte[] Data;

        /// <summary>
        /// Stays 1 unless a motion record is decoded, in which case it holds the bit that follows
        /// the last decoded record.
        /// </summary>
        public readonly byte TrailingFlag = 1;

        public TaggedBlock(byte[] buffer, int offset, int length, byte mode)
        {
            long available = buffer.Length - (long)offset;

            if (offset < 0 || available < 20)
                throw new ArgumentOutOfRangeException("offset");
            // BlockLength counts the bytes after its own 4-byte field, since the block ends at
            // offset + BlockLength + 4.
            BlockLength = ((uint)(buffer[offset] << 24) & 0xFF000000) | ((uint)(buffer[offset + 1] << 16) & 0x00FF0000) | ((uint)(buffer[offset + 2] << 8) & 0x0000FF00) | (buffer[offset + 3]);

            BlockTag = System.Text.Encoding.ASCII.GetString(buffer, offset + 4, 4);

            // Byte 8 holds the upper nibble and four flags, with FlagBits[0] taken from bit 3 down
            // to FlagBits[3] from bit 0.
            UpperNibble = (byte)((buffer[offset + 8] >> 4) & 15);

            FlagBits = new byte[4];

            FlagBits[0] = (byte)((buffer[offset + 8] >> 3) & 1);
            FlagBits[1] = (byte)((buffer[offset + 8] >> 2) & 1);
            FlagBits[2] = (byte)((buffer[offset + 8] >> 1) & 1);
            FlagBits[3] = (byte)((buffer[offset + 8]) & 1);

            // TimeStamp comes from bytes 13 to 16, and Reserved from bytes 17 and 18.
            TimeStamp = (((uint)(buffer[offset + 13] << 24) & 0xFF000000) | ((uint)(buffer[offset + 14] << 16) & 0x00FF0000) | ((uint)(buffer[offset + 15] << 8) & 0x0000FF00) | (buffer[offset + 16]));
            Reserved = ((uint)(buffer[offset + 17] << 8) & 0x0000FF00) | (buffer[offset + 18]);
            EntryCount = buffer[offset + 19];

            long entriesLength = 4L * EntryCount;

            // These checks keep later reads in bounds: the entries must fit after the 20-byte
            // header, BlockLength must cover 16 bytes plus the entries so Data's length isn't
            // negative, and the block's end at offset+BlockLength+4 must lie inside the buffer.
            if (20 + entriesLength > available || BlockLength < 16 + entriesLength || BlockLength + 4L > available)
                throw new ArgumentException("Invalid block length", "buffer");

            // Entries hold 32 bits each and the record count divides by 50, rounding down: 2
            // entries give 64/50 = 1, 4 give 128/50 = 2, and 5 give 160/50 = 3; for each count,
            // the bytes decoded below lie inside the validated entry region.
            int rtcpSliceDataCount = EntryCount * 8 * 4 / 50;

            if (mode == 2)
            {

              MotionBlocks = new MotionBlock[rtcpSliceDataCount];

              if (rtcpSliceDataCount > 0)
              {
                // Records are read MSB first as 49-bit groups of 1, 1, 7, 10, 10, 10 and 10 bits,
                // passed in that order to MotionBlock; the first starts at bit 7 of entry byte 0.
                MotionBlocks[0] = new MotionBlock((byte)(buffer[offset + 20] >> 7),
                    (byte)((buffer[offset + 20] & 0x40) >> 6),
                    (byte)(((buffer[offset + 20] & 0x3F) << 1) | (buffer[offset + 20 + 1] >> 7)),
                    (UInt16)(((buffer[offset + 20 + 1] & 0x7F) << 3) | (buffer[offset + 20 + 2] >> 5)),
                    (UInt16)(((buffer[offset + 20 + 2] & 0x1F) << 5) | (buffer[offset + 20 + 3] >> 3)),
                    (UInt16)(((buffer[offset + 20 + 3] & 0x7) << 7) | (buffer[offset + 20 + 4] >> 1)),
                    (UInt16)(((buffer[offset + 20 + 4] & 0x1) << 9) | (buffer[offset + 20 + 5] << 1) | (buffer[offset + 20 + 6] >> 7)));

                TrailingFlag = (byte)((buffer[offset + 20 + 6] & 0x40) >> 6);

                }

                if (rtcpSliceDataCount > 1)
                {
                    // The second record starts on the bit just after the first (bit 6 of entry
                    // byte 6), which is also the bit last stored in TrailingFlag.
                    MotionBlocks[1] = new MotionBlock((byte)((buffer[offset + 20 + 6] & 0x40) >> 6),
                    (byte)((buffer[offset + 20 + 6] & 0x20) >> 5),
                    (byte)(((buffer[offset + 20 + 6] & 0x1F) << 2) | (buffer[offset + 20 + 7] >> 6)),
                    (UInt16)(((buffer[offset + 20 + 7] & 0x3F) << 4) | (buffer[offset + 20 + 8] >> 4)),
                    (UInt16)(((buffer[offset + 20 + 8] & 0x0F) << 6) | (buffer[offset + 20 + 9] >> 2)),
                    (UInt16)(((buffer[offset + 20 + 9] & 0x03) << 8) | (buffer[offset + 20 + 10])),
                    (UInt16)((buffer[offset + 20 + 11] << 2) | (buffer[offset + 20 + 12] >> 6)));

                    TrailingFlag = (byte)((buffer[offset + 20 + 12] & 0x20) >> 5);

                }

                if (rtcpSliceDataCount > 2)
                {
                    // The third record begins at bit 5 of entry byte 12, again the bit last taken
                    // as TrailingFlag.
                    MotionBlocks[2] = new MotionBlock((byte)((buffer[offset + 20 + 12] & 0x20) >> 5),
                    (byte)((buffer[offset + 20 + 12] & 0x10) >> 4),
                    (byte)(((buffer[offset + 20 + 12] & 0x0F) << 3) | (buffer[offset + 20 + 13] >> 5)),
                    (UInt16)(((buffer[offset + 20 + 13] & 0x1F) << 5) | (buffer[offset + 20 + 14] >> 3)),
                    (UInt16)(((buffer[offset + 20 + 14] & 0x07) << 7) | (buffer[offset + 20 + 15] >> 1)),
                    (UInt16)(((buffer[offset + 20 + 15] & 0x01) << 9) | (buffer[offset + 20 + 16] << 1) | (buffer[offset + 20 + 17] >> 7)),
                    (UInt16)(((buffer[offset + 20 + 17] & 0x7F) << 3) | (buffer[offset + 20 + 18] >> 5)));

                    TrailingFlag = (byte)((buffer[offset + 20 + 18] & 0x10) >> 4);

                }
            }
            // Data is what remains after the 16 bytes following BlockLength and the entries:
            // BlockLength 40 with 2 entries gives 40-16-8 = 16 bytes copied from offset+28, ending
            // exactly at offset+44 = offset+BlockLength+4.
            Data = new byte[BlockLength - 4 - 12  - 4 * EntryCount];
            Buffer.BlockCopy(buffer, offset + 20 + 4 * EntryCount, Data, 0, Data.Length);
        }
    }
}
