/*
 * Cuts an incoming byte stream into fixed blocks of SplitSize bytes. A tail shorter than a block
 * is held in _buffer until later input completes it. Add returns one chunk covering all complete
 * blocks at once, copied into the reused _bufferAdd. AddMulti returns one chunk per block: only a
 * block that merges held bytes is copied, and the rest point straight into the caller's array.
 * Both return null while fewer than SplitSize bytes are held, and chunks backed by _bufferAdd or
 * the shared _byteDataChunk are overwritten by later calls.
 */
using System;
using Gardalor;
using Basic.Data;

public class ChunkSplitter  {
    private int    _splitSize;
    private byte[] _buffer;
    private byte[] _bufferAdd;

    private int _dataAdded;

    private readonly ByteDataChunk _byteDataChunk = new ByteDataChunk();

    public ChunkSplitter(int splitSize) {
        // _buffer starts null so the SplitSize setter allocates it without trying to copy held
        // bytes.
        _buffer     = null;
        _dataAdded  = 0;
        SplitSize = splitSize;
    }

    public ByteDataChunk Add(byte[] bytes)
    {
      return Add(bytes, 0, bytes.Length);
    }

    public ByteDataChunk Add(IReferencedBytes bytes)
    {
        return Add(bytes.Buffer, bytes.Offset, bytes.Length);
    }

    public ByteDataChunk Add(byte[] bytes, int offset, int length) {
        // Example: SplitSize 100, 30 bytes held, 250 added gives 280 / 100 = 2 complete blocks;
        // zero blocks means the input only tops up the held tail.
        int totalDataBlocks = (_dataAdded + length) / SplitSize;
        if (totalDataBlocks == 0) {
            Buffer.BlockCopy(bytes, offset, _buffer, _dataAdded, length);
            _dataAdded += length;
            return null;
        }

        int blockLength = totalDataBlocks * SplitSize;
        if (_bufferAdd == null || _bufferAdd.Length < blockLength) {
            _bufferAdd = new byte[blockLength];
        }

        if (_dataAdded != 0)
        {
            Buffer.BlockCopy(_buffer, 0, _bufferAdd, 0, _dataAdded);
        }

        // Continuing the example: blockLength is 200, so 170 input bytes follow the 30 held ones.
        // bytesLeft = 250 - 200 + 30 = 80, and those are copied to the start of _buffer.
        Buffer.BlockCopy(bytes, offset, _bufferAdd, _dataAdded, blockLength - _dataAdded);
        int bytesLeft = length - blockLength + _dataAdded;
        if (bytesLeft != 0) {
            Buffer.BlockCopy(bytes, offset + blockLength - _dataAdded, _buffer, 0, bytesLeft);
        }
        _dataAdded = bytesLeft;

        _byteDataChunk.Buffer       = _bufferAdd;
        _byteDataChunk.BeginOffset  = 0;
        _byteDataChunk.Length       = blockLength;
        return _byteDataChunk;
    }

    public ByteDataChunk[] AddMulti(byte[] bytes) {
       return AddMulti(bytes, 0, bytes.Length);
    }

    public ByteDataChunk[] AddMulti(IReferencedBytes bytes)
    {
        return AddMulti(bytes.Buffer, bytes.Offset, bytes.Length);
    }

    public ByteDataChunk[] AddMulti(byte[] bytes, int offset, int length) {
        int dataBlocks = (_dataAdded + length) / SplitSize;
        if (dataBlocks == 0) {
            Buffer.BlockCopy(bytes, offset, _buffer, _dataAdded, length);
            _dataAdded += length;
            return null;
        }

        ByteDataChunk[] frameBuffers  = new ByteDataChunk[dataBlocks];
        // This is the end index of the input, not a count; bytesLeft below is that end minus the
        // offset consumed by the loop.
        int        bytesCopied = offset + length;
        for (int f = 0; f < dataBlocks; f++) {
            // Only the first iteration can see held bytes, since _dataAdded is zeroed after
            // merging; every later block references the caller's array without a copy.
            if (_dataAdded != 0) {
                if (_bufferAdd == null || _bufferAdd.Length < SplitSize) {
                    _bufferAdd = new byte[SplitSize];
                }
                Buffer.BlockCopy(_buffer, 0, _bufferAdd, 0, _dataAdded);
                int lengthCopied = SplitSize - _dataAdded;
                Buffer.BlockCopy(bytes, offset, _bufferAdd, _dataAdded, lengthCopied);
                _dataAdded  = 0;
                offset     += lengthCopied;

                frameBuffers[f] = new ByteDataChunk(_bufferAdd, 0, SplitSize);
            } else {
                frameBuffers[f] = new ByteDataChunk(bytes, offset, SplitSize);
                offset         += SplitSize;
            }
        }

        int bytesLeft = bytesCopied - offset;
        if (bytesLeft != 0) {
            Buffer.BlockCopy(bytes, offset, _buffer, 0, bytesLeft);
        }
        _dataAdded = bytesLeft;
        return frameBuffers;
    }

    public void Clear() {
        _dataAdded = 0;
    }

    public int SplitSize {
        get {
            return _splitSize;
        }

        set {
            if (_splitSize == value) {
                return;
            }

            _splitSize = value;

            // A new array is allocated on each size change; held bytes up to the new SplitSize are
            // kept and any excess is dropped.
            var newBuffer = new byte[_splitSize];
            if (_buffer != null) {
                Buffer.BlockCopy(_buffer, 0, newBuffer, 0, Math.Min(_splitSize, _dataAdded));
            }

            _buffer = newBuffer;
            _dataAdded = Math.Min(_splitSize, _dataAdded);
        }
    }
}
