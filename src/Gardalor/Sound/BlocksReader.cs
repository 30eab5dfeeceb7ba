using System;
using System.Collections.Generic;

namespace Gardalor.Sound
{
    /// <summary>
    /// Cuts a stream of bytes that comes in pieces of any size into whole blocks of one size; the bytes short of a
    /// whole block wait for the next piece.
    /// </summary>
    public class BlocksReader
    {
        private readonly int _blockSize;
        private byte[] _pending = new byte[0];

        public BlocksReader(int blockSize)
        {
            if (blockSize <= 0)
                throw new ArgumentOutOfRangeException(nameof(blockSize));
            _blockSize = blockSize;
        }

        /// <summary>
        /// All the whole blocks there now are, in one array, or null if not one block is complete.
        /// </summary>
        public byte[] ProcessData(byte[] data)
        {
            return ProcessData(data, 0, data.Length);
        }

        public byte[] ProcessData(byte[] data, int offset, int length)
        {
            Append(data, offset, length);
            var wholeLength = _pending.Length - _pending.Length % _blockSize;
            return wholeLength == 0 ? null : Take(wholeLength);
        }

        /// <summary>
        /// The whole blocks there now are, one array each, or null if not one block is complete.
        /// </summary>
        public byte[][] ProcessDataBlockByBlock(byte[] data)
        {
            Append(data, 0, data.Length);
            var blocks = new List<byte[]>();
            while (_pending.Length >= _blockSize)
                blocks.Add(Take(_blockSize));
            return blocks.Count == 0 ? null : blocks.ToArray();
        }

        private void Append(byte[] data, int offset, int length)
        {
            var joined = new byte[_pending.Length + length];
            Buffer.BlockCopy(_pending, 0, joined, 0, _pending.Length);
            Buffer.BlockCopy(data, offset, joined, _pending.Length, length);
            _pending = joined;
        }

        private byte[] Take(int length)
        {
            var taken = new byte[length];
            Buffer.BlockCopy(_pending, 0, taken, 0, length);
            var rest = new byte[_pending.Length - length];
            Buffer.BlockCopy(_pending, length, rest, 0, rest.Length);
            _pending = rest;
            return taken;
        }
    }
}
