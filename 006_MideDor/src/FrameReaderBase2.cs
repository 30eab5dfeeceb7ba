/*
 * Holds the growable byte buffer and read cursor that the frame readers share. FillBuffer appends
 * stream data after BytesBuffered, and subclasses consume it from ReadOffset while keeping
 * BytesAvailable equal to BytesBuffered minus ReadOffset. ReadFrame here returns null and is
 * overridden by the readers.
 */
using System;
using System.IO;
 
public class FrameReaderBase2
{
    protected Stream Source;
    protected byte[] FrameBuffer;
    /// <summary>
    /// Upper bound of 20 MiB; once BufferCapacity exceeds it, any further growth throws.
    /// </summary>
    protected const int MaxFrameSize = 20971520;
    protected int HeaderProbeSize;
    protected const int ReadChunkSize = 102400;
    protected int BytesBuffered;
    protected int BytesAvailable;
    protected int ReadOffset;
    /// <summary>
    /// Must match FrameBuffer.Length; EnsureCapacity updates both together.
    /// </summary>
    protected int BufferCapacity = 262144;
 
    public FrameReaderBase2( Stream source )
    {
        Source = source;
        FrameBuffer = new byte[ BufferCapacity ];
        ReadOffset = 0;
        BytesBuffered = 0;
        BytesAvailable = 0;
    }
 
    public int FillBuffer( int count )
    {
        EnsureCapacity( count );
        // Returns the number of bytes actually read, which may be less than count; 0 means the
        // stream has ended.
        int read = Source.Read( FrameBuffer, BytesBuffered, count );
        BytesBuffered = ( BytesBuffered + read );
        BytesAvailable = ( BytesBuffered - ReadOffset );
        return read;
    }
 
    public void EnsureCapacity( int required )
    {
        // Grows the buffer by required bytes per step until that much free space exists. For
        // example, a capacity of 262144 with 200000 bytes buffered and 102400 required takes one
        // step, to 364544.
        while ( ( BufferCapacity - BytesBuffered )
                < required )
        {
            if ( BufferCapacity > MaxFrameSize )
            {
                throw new IOException( ( "Буффер кадров достиг "
                                + ( BufferCapacity + " б (камера шлёт неверные данные)" ) ) );
            }
            Array.Resize<byte>( ref FrameBuffer, ( BufferCapacity + required ) );
            BufferCapacity += required;
        }
    }
 
    public void EnsureCapacity( byte[] buffer, int capacity, int used, int required )
    {
        for (; ( capacity - used ) < required; capacity += required )
        {
            if ( capacity > MaxFrameSize )
            {
                throw new IOException( ( "Буффер кадров достиг "
                                + ( capacity + " б (камера шлёт неверные данные)" ) ) );
            }
            Array.Resize<byte>( ref buffer, ( capacity + required ) );
        }
    }
 
    public virtual byte[] ReadFrame()
    {
        return null;
    }
}
