using System;
using System.Threading;

namespace Gardalor
{
    /// <summary>
    /// A stretch of bytes (Buffer from Offset, Length long) handed from a memory manager; disposing it gives
    /// the stretch back. A sub-stretch shares the bytes and keeps them alive until it too is disposed.
    /// </summary>
    public interface IReferencedBytes : IDisposable
    {
        byte[] Buffer { get; }

        int Offset { get; }

        int Length { get; }

        byte this[int index] { get; set; }

        IReferencedBytes CreateSubReferencedBytes(int offset, int length);

        /// <summary>A stretch of its own holding a copy of these bytes.</summary>
        IReferencedBytes CreateReferencedBytesCopy();
    }

    /// <summary>Hands out stretches of bytes.</summary>
    public interface IBytesMemoryManager : IDisposable
    {
        IReferencedBytes CreateReferencedBytes(int length);

        IReferencedBytes CreateReferencedBytesFrom(byte[] source);

        IReferencedBytes CreateReferencedBytesFrom(byte[] source, int offset, int length);
    }

    /// <summary>
    /// A memory manager that gives each stretch an array of its own, up to a total of maxSize bytes in use
    /// at once; a request beyond that throws OutOfMemoryException.
    /// </summary>
    public sealed class BytesMemoryManager : IBytesMemoryManager
    {
        private readonly long _maxSize;
        private long _inUse;

        public BytesMemoryManager(long maxSize, int blockSize)
        {
            if (maxSize <= 0 || blockSize <= 0)
                throw new ArgumentOutOfRangeException(maxSize <= 0 ? nameof(maxSize) : nameof(blockSize));
            _maxSize = maxSize;
        }

        /// <summary>Bytes handed out and not yet given back.</summary>
        public long BytesInUse => Interlocked.Read(ref _inUse);

        public IReferencedBytes CreateReferencedBytes(int length)
        {
            if (length < 0)
                throw new ArgumentOutOfRangeException(nameof(length));
            if (Interlocked.Add(ref _inUse, length) > _maxSize)
            {
                Interlocked.Add(ref _inUse, -length);
                ProcessingCounters.CountRefused();
                throw new OutOfMemoryException("The memory manager has no room for " + length + " bytes.");
            }
            ProcessingCounters.CountAllocated();
            return new Block(this, new byte[length]).CreateSubReferencedBytes(0, length);
        }

        public IReferencedBytes CreateReferencedBytesFrom(byte[] source)
        {
            return CreateReferencedBytesFrom(source, 0, source.Length);
        }

        public IReferencedBytes CreateReferencedBytesFrom(byte[] source, int offset, int length)
        {
            IReferencedBytes bytes = CreateReferencedBytes(length);
            System.Buffer.BlockCopy(source, offset, bytes.Buffer, bytes.Offset, length);
            return bytes;
        }

        public void Dispose()
        {
        }

        /// <summary>One array, given back to the manager when its last stretch is disposed.</summary>
        private sealed class Block
        {
            private readonly BytesMemoryManager _owner;
            private int _references;

            public Block(BytesMemoryManager owner, byte[] buffer)
            {
                _owner = owner;
                Buffer = buffer;
            }

            public byte[] Buffer { get; }

            public IReferencedBytes CreateSubReferencedBytes(int offset, int length)
            {
                if (offset < 0 || length < 0 || offset + length > Buffer.Length)
                    throw new ArgumentOutOfRangeException(nameof(length));
                Interlocked.Increment(ref _references);
                return new Stretch(this, offset, length);
            }

            public void Release()
            {
                if (Interlocked.Decrement(ref _references) == 0)
                {
                    Interlocked.Add(ref _owner._inUse, -Buffer.Length);
                    ProcessingCounters.CountReleased();
                }
            }

            public BytesMemoryManager Owner => _owner;
        }

        /// <summary>
        /// A stretch of a block; it gives the block back on its first Dispose (the references AddRef counts are the
        /// holders' own: FrameRef gives a frame's bytes back once, when its last holder has).
        /// </summary>
        private sealed class Stretch : ByteArrayReference, IReferencedData
        {
            private Block _block;

            public Stretch(Block block, int offset, int length)
                : base(block.Buffer, offset, length)
            {
                _block = block;
            }

            public override IReferencedBytes CreateSubReferencedBytes(int offset, int length)
            {
                if (offset < 0 || length < 0 || offset + length > Length)
                    throw new ArgumentOutOfRangeException(nameof(length));
                return Alive().CreateSubReferencedBytes(Offset + offset, length);
            }

            public override IReferencedBytes CreateReferencedBytesCopy()
            {
                return Alive().Owner.CreateReferencedBytesFrom(Buffer, Offset, Length);
            }

            /// <summary>Another reference to the same bytes (as the multicast packet groups keep them).</summary>
            public IReferencedData CreateReferencedCopy()
            {
                return (IReferencedData)CreateSubReferencedBytes(0, Length);
            }

            public override void Dispose()
            {
                base.Dispose();
                Interlocked.Exchange(ref _block, null)?.Release();
            }

            private Block Alive()
            {
                return _block ?? throw new ObjectDisposedException(nameof(IReferencedBytes));
            }
        }
    }
}
