/*
 * Views part of a byte array through an offset and a count. The indexer and the enumerator both
 * work relative to the offset. Writes through the indexer change the array the segment was built
 * on.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Участок массива байт, заданный смещением и длиной.
/// </summary>
class ByteSegment : IEnumerable<byte>
{
    #region Fields

    byte[] _buffer;
    int _offset;
    int _count;

    #endregion

    #region Properties

    public int Count
    {
        get { return _count; }
        protected set { _count = value; }
    }

    public int Offset
    {
        get { return _offset; }
        protected set { _offset = value; }
    }

    public byte[] Buffer
    {
        get { return _buffer; }
        protected set { _buffer = value; }
    }

    public byte this[int index]
    {
        // The index is relative to Offset; only the array's own bounds are checked, not Count.
        get { return _buffer[_offset + index]; }
        set { _buffer[_offset + index] = value; }
    }

    #endregion

    #region Constructors

    public ByteSegment(byte[] reference)
    {
        if (reference == null)
            throw new ArgumentNullException("reference");

        _buffer = reference;
        // Starts as a view of the whole array.
        _count = _buffer.Length;
    }

    public ByteSegment(byte[] reference, int offset)
        : this(reference)
    {
        _offset = offset;

        // An offset equal to the array length is allowed; Count still covers the whole array until
        // the three-argument constructor sets it.
        if (_offset > _count)
            throw new ArgumentOutOfRangeException("offset");
    }

    public ByteSegment(byte[] reference, int offset, int length)
        : this(reference, offset)
    {
        _count = length;

        // Example: a 10-byte array with offset 4 accepts lengths up to 6.
        if (_offset + _count > _buffer.Length)
            throw new ArgumentOutOfRangeException("length");
    }

    public ByteSegment(int size)
    {
        if (size < 0)
            throw new ArgumentException("size");

        _buffer = new byte[size];
        _offset = 0;
        _count = size;
    }

    #endregion

    #region IEnumerable

    IEnumerator<byte> IEnumerable<byte>.GetEnumerator()
    {
        for (int i = 0; i < _count; i++)
            yield return _buffer[_offset + i];
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return ((IEnumerable<byte>)this).GetEnumerator();
    }

    #endregion
}
