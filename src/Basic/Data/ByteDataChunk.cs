/*
 * Specializes the buffer fragment for bytes and adds joining of two fragments into a new buffer.
 */
using System;

namespace Basic.Data
{
    /// <summary>
    /// Фрагмент байтового буфера
    /// </summary>
    public class ByteDataChunk : DataChunk<byte>
    {
        public ByteDataChunk() : base()
        {
        }

        /// <summary>
        /// A null array throws here when its Length is read.
        /// </summary>
        public ByteDataChunk(byte[] bytes) : base(bytes, 0, bytes.Length)
        {
        }

        public ByteDataChunk(byte[] chunkBuffer, int beginOffset, int length) : base(chunkBuffer, beginOffset, length)
        {
        }

        public ByteDataChunk Concat(ByteDataChunk otherByteDataChunk)
        {
            // Example: a 3-byte chunk joined with a 2-byte chunk yields a fresh 5-byte array; the
            // first copy fills 0..2 and the second starts at offset 3, leaving both sources
            // unchanged.
            var concatenatedByteDataChunk = new ByteDataChunk(new byte[Length + otherByteDataChunk.Length]);
            System.Buffer.BlockCopy(Buffer, BeginOffset, concatenatedByteDataChunk.Buffer, concatenatedByteDataChunk.BeginOffset, Length);            
            System.Buffer.BlockCopy(otherByteDataChunk.Buffer, otherByteDataChunk.BeginOffset, 
                concatenatedByteDataChunk.Buffer, Length, otherByteDataChunk.Length);
            return concatenatedByteDataChunk;
        }
    }
}
