/*
 * Holds an array reference with an offset, count, capacity and flag byte, all stored by the
 * constructor without range checks and then exposed only through read-only properties.
 */
using System;

public class BufferSegment
{
    private byte[] _data;
    private int _offset;
    private int _count;
    private int _capacity;
    private byte _flags;

    public BufferSegment(byte[] data, int offset, int count, int capacity, byte flags)
    {
        _data = data;
        _offset = offset;
        _count = count;
        _capacity = capacity;
        _flags = flags;
    }

    public byte[] Data { get { return _data; } }
    public int Offset { get { return _offset; } }
    public int Count { get { return _count; } }
    public int Capacity { get { return _capacity; } }
    public byte Flags { get { return _flags; } }
}
