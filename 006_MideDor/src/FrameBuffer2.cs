/*
 * Keeps bytes read from a stream in one growable array, with ReadOffset marking the first unread
 * byte, WriteOffset the end of stored data and AvailableBytes the count between them. FillBuffer
 * grows the array if needed and appends one read; ReadFrame returns null here and is overridden by
 * frame readers.
 */
using System;
using System.IO;

public class FrameBuffer2
{
    protected Stream BaseStream;
    protected byte[] Buffer;
    protected const int MaxBufferSize = 20971520;
    protected int MinHeaderBytes;
    protected const int ReadChunkSize = 102400;
    protected int WriteOffset;
    protected int AvailableBytes;
    protected int ReadOffset;
    protected int BufferCapacity = 1024 * 256;

    public FrameBuffer2(Stream stream)
    {
        BaseStream = stream;
        Buffer = new byte[BufferCapacity];
        ReadOffset = 0;
        WriteOffset = 0;
        AvailableBytes = 0;
    }

    public int FillBuffer(int count)
    {
        EnsureCapacity(count);
        // Stream.Read returns 0 at end of stream, which callers treat as end of input.
        int nretvalue = BaseStream.Read(Buffer, WriteOffset, count);
        WriteOffset += nretvalue;
        AvailableBytes = WriteOffset - ReadOffset;
        return nretvalue;
    }

    public void EnsureCapacity(int count)
    {
        // Each pass adds count bytes: capacity 262144, WriteOffset 200000 and count 102400 leave
        // 62144 free, so one pass gives 364544. An IOException stops growth once capacity has
        // passed 20 MiB and more room is still needed.
        while (BufferCapacity - WriteOffset < count)
        {
            if (BufferCapacity > MaxBufferSize)
                throw new IOException("Буффер кадров достиг " + BufferCapacity + " б (камера шлёт неверные данные)");

            Array.Resize(ref Buffer, BufferCapacity + count);
            BufferCapacity += count;
        }
    }

    public void EnsureCapacity(byte[] buffer, int capacity, int offset, int count)
    {
        while (capacity - offset < count)
        {
            if (capacity > MaxBufferSize)
            {
                throw new IOException("Буффер кадров достиг " + capacity + " б (камера шлёт неверные данные)");
            }
            Array.Resize(ref buffer, capacity + count);
            capacity += count;
        }
    }

    public virtual byte[] ReadFrame()
    {
        return null;
    }
}
