/*
 * Describes a raw byte range in shared memory and pins a shared lock by adding a reference when
 * built and releasing it on the first Dispose. Copies and sub-ranges take their own reference, so
 * each one must be disposed separately.
 */
using Gardalor;
using Gardalor.Util;
using System;
using System.Collections.Concurrent;

class RefCountedByteView : IDisposable, IReferencedData, IUnsafeBytes
{
    private readonly IntPtr _ptr;
    private readonly int _length;
    private readonly SharedMemoryLock _writeHandleLock;
    private bool _disposed;

    public IntPtr Ptr
    {
        get
        {
            return _ptr;
        }
    }

    public int Length
    {
        get
        {
            return _length;
        }
    }

    public RefCountedByteView(IntPtr source, int size, SharedMemoryLock writeHandleLock)
    {
        _ptr = source;
        _length = size;
        _writeHandleLock = writeHandleLock;
        _writeHandleLock.AddRef();
    }
    /// <summary>
    /// Offset must lie within 0..Length: offset 4 on a 100-byte view gives 96 bytes starting at
    /// Ptr+4.
    /// </summary>
    public IUnsafeBytes CreateSubBytes(int offset)
    {
        return new RefCountedByteView(Ptr + offset, Length - offset, _writeHandleLock);
    }

    public void Dispose()
    {
        lock (this)
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            _writeHandleLock.Release();
        }
    }

    public IReferencedData CreateReferencedCopy()
    {
        return new RefCountedByteView(Ptr, Length, _writeHandleLock);
    }
}
