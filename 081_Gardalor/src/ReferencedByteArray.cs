/*
 * Presents a window of Count bytes starting at Offset in a byte array, readable and writable by
 * index and enumerable in order; the constructors that take an array keep that array itself rather
 * than a copy.
 */
using System;
using System.Collections;
using System.Collections.Generic;

internal class ReferencedByteArray : IEnumerable, IEnumerable<byte>
{
    private byte[] _buffer;
    private int _offset;
    private int _count;

    /// <summary>
    /// Length (byte count) of the referenced bytes (Where the bytes really start from <see cref="Offset"/>).
    /// </summary>
    public int Count
    {
        get
        {
            return _count;
        }
        // Derived types can move the window through these setters; the constructors' range checks
        // do not run again here.
        protected set
        {
            _count = value;
        }
    }

    /// <summary>
    /// Offset from where the referenced <see cref="Buffer"/> really start.
    /// </summary>
    public int Offset
    {
        get
        {
            return _offset;
        }
        protected set
        {
            _offset = value;
        }
    }

    /// <summary>
    /// Gets or sets the buffer where to find the bytes.
    /// </summary>
    /// <value>The buffer where to find the bytes.</value>
    public byte[] Buffer
    {
        get
        {
            return _buffer;
        }
        protected set
        {
            _buffer = value;
        }
    }

    /// <summary>
    /// Whole-array view; a null array throws.
    /// </summary>
    public ReferencedByteArray(byte[] reference)
    {
        if (reference == null)
            throw new ArgumentNullException("reference");

        _buffer = reference;
        _count = _buffer.Length;
    }

    /// <summary>
    /// Count becomes the bytes left after offset. An offset equal to the array length gives an
    /// empty view, and a larger one throws. Example: 10-byte array with offset 4 gives Count 6.
    /// </summary>
    public ReferencedByteArray(byte[] reference, int offset)
        : this(reference)
    {
        _offset = offset;
        if (_offset > _count)
            throw new ArgumentOutOfRangeException("offset");
        _count -= _offset;
    }

    /// <summary>
    /// Overwrites the remaining count with length after the base checks; offset + length past the
    /// array end throws, so offset 4 and length 3 on 10 bytes covers indices 4 to 6.
    /// </summary>
    public ReferencedByteArray(byte[] reference, int offset, int length)
        : this(reference, offset)
    {
        _count = length;
        if (_offset + _count > _buffer.Length)
            throw new ArgumentOutOfRangeException("length");
    }

    /// <summary>
    /// Allocates a new zero-filled array for this view; a negative size throws.
    /// </summary>
    public ReferencedByteArray(int size)
    {
        if (size < 0)
            throw new ArgumentException("size");

        _buffer = new byte[size];
        _offset = 0;
        _count = size;
    }

    #region IEnumerable<byte> Members
    /// <summary>
    /// Yields Count bytes from Offset onward, reading the buffer at each step, so writes made
    /// during enumeration are seen.
    /// </summary>
    IEnumerator<byte> IEnumerable<byte>.GetEnumerator()
    {
        for (int i = 0; i < _count; i++)
            yield return _buffer[_offset + i];
    }
    #endregion
    #region IEnumerable Members
    IEnumerator IEnumerable.GetEnumerator()
    {
        return ((IEnumerable<byte>)this).GetEnumerator();
    }
    #endregion
    #region Indexer
    /// <summary>
    /// Index 0 maps to Buffer[Offset]; writes go straight into the referenced array.
    /// </summary>
    public byte this[int index]
    {
        get
        {
            return _buffer[_offset + index];
        }
        set
        {
            _buffer[_offset + index] = value;
        }
    }
    #endregion
}
