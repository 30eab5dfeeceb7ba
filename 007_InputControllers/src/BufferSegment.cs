/*
 * Wraps a byte array with a start offset and a length so that a window of it can be indexed as if
 * it began at zero. The indexer adds Offset to each index before it touches the array.
 */
using System;

public class SerialBufferSegment
{
    private int _offset;
    private int _count;
    private byte[] _buffer;

    public int Offset
    {
        get { return _offset; }
        set { _offset = value; }
    }

    public int Count
    {
        get { return _count; }
        set { _count = value; }
    }

    public byte[] Buffer
    {
        get { return _buffer; }
        set { _buffer = value; }
    }

    public SerialBufferSegment(byte[] buff)
    {
        this.Buffer = buff;
        this.Offset = 0;
        // The one-argument form covers the whole array, so Count equals its length, and a null
        // array throws here.
        this.Count = buff.Length;
    }

    public SerialBufferSegment(byte[] buf, int offset, int count)
    {
        this.Buffer = buf;
        this.Offset = offset;
        this.Count = count;
    }

    public byte this[int index]
    {
        get
        {
            // With Offset 10 and Count 4, index 3 reads Buffer[13], while index 4 throws.
            if (index >= Count)
            {                    
                throw new IndexOutOfRangeException("innerOffset");
            }

            return Buffer[Offset + index];
        }
        set { Buffer[Offset + index] = value; }
    }
}
