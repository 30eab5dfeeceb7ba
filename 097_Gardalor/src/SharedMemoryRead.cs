/*
 * Wraps a raw pointer and length as unsafe bytes with no lock or reference count. Dispose does
 * nothing, and copies or sub-ranges are just new pointer/length pairs.
 */
using Gardalor;
using Gardalor.Util;
using System;
using System.Collections.Concurrent;

class SharedMemoryRead : IDisposable, IReferencedData, IUnsafeBytes
{
    private readonly IntPtr _ptr;
    private readonly int _length;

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

    /// <summary>
    /// Offset 8 on 64 bytes yields 56 bytes starting at Ptr+8.
    /// </summary>
    public IUnsafeBytes CreateSubBytes(int offset)
    {
        return new SharedMemoryRead(Ptr + offset, Length - offset);
    }

    public SharedMemoryRead(IntPtr source, int size)
    {
        _ptr = source;
        _length = size;
    }
    public void Dispose()
    {

    }

    public IReferencedData CreateReferencedCopy()
    {
        return new SharedMemoryRead(Ptr, Length);
    }
}
