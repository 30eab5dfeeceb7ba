/*
 * Describes a window into a shared array: a start offset and a length over a buffer that is stored
 * by reference, not copied. Indexing adds the offset, so subclasses can pass out slices of one
 * large buffer without copying.
 */
using System;

namespace Basic.Data
{
    /// <summary>
    /// Фрагмент буфера данных
    /// </summary>
    public abstract class DataChunk<T>
    {
        /// <summary>
        /// Исходный буфер
        /// </summary>
        public T[] Buffer { get; set; }

        /// <summary>
        /// Смещение начала фрагмента в буфере
        /// </summary>
        public int BeginOffset { get; set; }

        /// <summary>
        /// Длинна фрагмента
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// Данные фрагмента
        /// </summary>
        public T this[int innerOffset]
        {
            get
            {
                // Example: with BeginOffset 10 and Length 4, this[2] reads Buffer[12] and this[4]
                // throws.
                if (innerOffset >= Length)
                    throw new IndexOutOfRangeException("innerOffset");
                return Buffer[BeginOffset + innerOffset];
            }
            set { Buffer[BeginOffset + innerOffset] = value; }
        }

        protected DataChunk()
        {
        }

        protected DataChunk(T[] chunkBuffer)
        {
            // The caller's array is kept as is, so writes through either reference are seen by
            // both.
            this.Buffer = chunkBuffer;
            this.BeginOffset = 0;
            this.Length = chunkBuffer.Length;
        }

        protected DataChunk(T[] chunkBuffer, int beginOffset, int length)
        {
            this.Buffer = chunkBuffer;
            this.BeginOffset = beginOffset;
            this.Length = length;
        }
    }
}
