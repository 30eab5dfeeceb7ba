using System;
using System.Threading;

namespace Gardalor
{
    /// <summary>
    /// Referenced bytes over a plain array (or a stretch of one): the frames built from arrays hold them, and a memory
    /// manager's stretches are of this class too (BytesMemoryManager; RawFrameSerializer takes a reference on the bytes
    /// it reads). Each holder that takes a reference (AddRef) lets go of it by Dispose.
    /// </summary>
    public class ByteArrayReference : IReferencedBytes
    {
        private int _references = 1;

        public ByteArrayReference(byte[] data)
            : this(data, 0, data.Length)
        {
        }

        public ByteArrayReference(ReusableArray<byte> array)
            : this(array.Data, array.Offset, array.Length)
        {
        }

        protected ByteArrayReference(byte[] data, int offset, int length)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            if (offset < 0 || length < 0 || offset + length > data.Length)
                throw new ArgumentOutOfRangeException(nameof(length));
            Buffer = data;
            Offset = offset;
            Length = length;
        }

        public byte[] Buffer { get; }

        public int Offset { get; }

        public int Length { get; }

        public byte this[int index]
        {
            get { return Buffer[Offset + CheckIndex(index)]; }
            set { Buffer[Offset + CheckIndex(index)] = value; }
        }

        public void AddRef(int count)
        {
            Interlocked.Add(ref _references, count);
        }

        /// <summary>
        /// The bytes as an array: the array itself when they fill it, else a copy of the stretch.
        /// </summary>
        public byte[] ReferencedArray()
        {
            if (Offset == 0 && Length == Buffer.Length)
                return Buffer;
            var bytes = new byte[Length];
            System.Buffer.BlockCopy(Buffer, Offset, bytes, 0, Length);
            return bytes;
        }

        public virtual IReferencedBytes CreateSubReferencedBytes(int offset, int length)
        {
            if (offset < 0 || length < 0 || offset + length > Length)
                throw new ArgumentOutOfRangeException(nameof(length));
            return new ByteArrayReference(Buffer, Offset + offset, length);
        }

        public virtual IReferencedBytes CreateReferencedBytesCopy()
        {
            var bytes = new byte[Length];
            System.Buffer.BlockCopy(Buffer, Offset, bytes, 0, Length);
            return new ByteArrayReference(bytes);
        }

        public virtual void Dispose()
        {
            Interlocked.Decrement(ref _references);
        }

        private int CheckIndex(int index)
        {
            if ((uint)index >= (uint)Length)
                throw new IndexOutOfRangeException();
            return index;
        }
    }

    public static class ByteArrayReferenceExtensions
    {
        /// <summary>
        /// The array as referenced bytes, without copying it.
        /// </summary>
        public static IReferencedBytes ToReferencedBytes(this byte[] bytes)
        {
            return new ByteArrayReference(bytes);
        }
    }
}
