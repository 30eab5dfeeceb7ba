/*
 * Accumulates appended bytes from arrays, chunks or unmanaged memory into one growable buffer that
 * starts at 64 KiB. Every Append overload goes through AllocateBuffer and then copies at the
 * current length. The buffer grows to page-rounded sizes but never beyond the configured cap.
 * GetChunk hands out a single reused chunk over that buffer and resets the length, so the chunk's
 * bytes are overwritten by the next Append.
 */
using System;
using System.Runtime.InteropServices;
using Basic.Data;
using Basic.Exceptions;

public class ByteStreamBuffer {
    private readonly long _maxSizeByte;

    private int _length;

    private readonly ByteDataChunk _byteDataChunk;
    private byte[]                 _buffer = new byte[65536];

    public ByteStreamBuffer(int maxSizeMByte = 10) {
        // The cap is given in mebibytes; the default 10 gives 10485760 bytes.
        _maxSizeByte  = maxSizeMByte * 1024 * 1024;
        _byteDataChunk = new ByteDataChunk(_buffer, 0, 0);
    }

    public void Clear() {
        _length = 0;
    }

    public int Length {
        get {
            return _length;
        }
    }

    public void Append(ByteDataChunk byteDataChunk) {
        if (byteDataChunk == null)
        {
            throw new ArgumentNullException("byteDataChunk");
        }

        Append(byteDataChunk.Buffer, byteDataChunk.BeginOffset, byteDataChunk.Length);
    }

    public void Append(byte[] bytes) {
        if (bytes == null)
        {
            throw new ArgumentNullException("bytes");
        }

        Append(bytes, 0, bytes.Length);
    }

    public void Append(byte[] bytes, int offset, int length) {
        if (bytes == null)
        {
            throw new ArgumentNullException("bytes");
        }

        int totalLength = AllocateBuffer(length);
        Buffer.BlockCopy(bytes, offset, _buffer, _length, length);

        _length = totalLength;
    }

    private int AllocateBuffer(int length) {
        int totalLength = _length + length;
        if (_buffer.Length < totalLength) {
            int newSize = BufferSizes.RoundUpToPageSize(totalLength);
            if (newSize > _maxSizeByte)
            {
                throw new DataSizeOutOfRangeException("Размер кадра вышел за максимальный допустимый размер.");
            }

            Array.Resize(ref _buffer, newSize);
            // Array.Resize replaces the array, so the shared chunk must be pointed at the new one
            // or GetChunk would expose stale data.
            _byteDataChunk.Buffer = _buffer;
        }
        return totalLength;
    }


    public void Append(IntPtr bytes, int length)
    {

        int totalLength = AllocateBuffer(length);
        Marshal.Copy(bytes, _buffer, _length, length);

        _length = totalLength;
    }

    public ByteDataChunk GetChunk() {
        _byteDataChunk.BeginOffset = 0;
        _byteDataChunk.Length      = _length;
        // Resetting here means the next Append writes from offset zero, over the bytes the
        // returned chunk describes.
        _length                    = 0;
        return _byteDataChunk;
    }
}
