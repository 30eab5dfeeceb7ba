/*
 * Decodes a fixed-layout frame header from a byte array at a given start index, and holds stream
 * settings alongside it. FrameHeader reads all of its fields in its constructor; StreamDescriptor
 * is a plain mutable holder.
 */
using System;
using System.Windows;
using MideDor.DevCon;

namespace MideDor.DevCon.GarvoLix.Video {
    public class FrameHeader {

        public readonly int
            Id,

            Length,

            Offset;
        public readonly byte
            Flags;
        public readonly int
            EndOffset;
        public readonly byte
            Type;
        public static readonly int
            HeaderSize = 70;
        public static readonly int
            LowBitMask = 511;

        public static readonly byte[]
            DefaultBytes = { 255, 1, 0, 0 };

        /// <summary>
        /// The array must hold at least c + 51 bytes, or the indexing throws.
        /// </summary>
        public
            FrameHeader( byte[] b, int c, int e ) {
            this.Id = (int)b[ c + 0 ] | b[ c + 1 ] << 8    | b[ c + 2 ] << 16 | b[ c + 3 ] << 24;
            this.Length = (int)b[ c + 4 ] | b[ c + 5 ] << 8    | b[ c + 6 ] << 16 | b[ c + 7 ] << 24;
            // Id and Length are little-endian, but Offset is three big-endian bytes, so bytes 0,
            // 1, 2 give 258.
            this.Offset = (int)b[ c +48 ] << 16| b[ c +49 ] << 8 | b[ c +50 ];
            this.Flags =  (byte)     b[ c +44 ];
            // EndOffset is Offset plus HeaderSize, so an Offset of 258 gives 328.
            this.EndOffset = Offset + HeaderSize - 0;
            this.Type = (byte) (int) b[ c +40 ];
        }
    }

    public class StreamDescriptor {
        public GarvoLixStreamType
            StreamType;
        public AudioCodecType
            AudioCodec;
        public byte[] ProfileBytes = { 1, 2 };
        public byte[] PayloadBuffer = new byte[1];
        public
            StreamDescriptor() {
        }
    }
}
