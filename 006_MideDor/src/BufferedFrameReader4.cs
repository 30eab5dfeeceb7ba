/*
 * Keeps a growable byte buffer filled from a stream for frame readers that subclass it. Bytes in
 * [0, BufferLength) have been read, unconsumed data starts at FrameStart, and AvailableBytes is
 * kept equal to BufferLength minus FrameStart. The base ReadFrame returns null.
 */
using System;
using System.IO;

public class BufferedFrameReader4
{
    protected Stream BaseStream;
    protected byte[] Buffer;
    protected const int MaxBufferSize = 20971520; //  20 Мб
    protected int MinHeaderScanLength;
    protected const int ReadChunkSize = 102400; //  100 Кб
    protected int BufferLength;
    protected int AvailableBytes;
    protected int FrameStart;
    protected int BufferCapacity = 1024 * 256;

    public BufferedFrameReader4(Stream stream)
    {
        BaseStream = stream;
        Buffer = new byte[BufferCapacity];
        FrameStart = 0;
        BufferLength = 0;
        AvailableBytes = 0;
    }

    /// <summary>
    /// Makes room, appends up to count bytes at BufferLength and returns the number read, which is
    /// zero at end of stream.
    /// </summary>
    public int FillBuffer(int count)
    {
        EnsureCapacity(count);
        int lengthRead;
        lengthRead = BaseStream.Read(Buffer, BufferLength, count);
        BufferLength += lengthRead;
        AvailableBytes = BufferLength - FrameStart;

        return (lengthRead);
    }

    public void EnsureCapacity(int count)
    {
        // Grows by count per step. For example, capacity 262144, length 200000 and count 102400
        // leave 62144 bytes free, so one step raises the capacity to 364544.
        while (BufferCapacity - BufferLength < count)
        {
            // The limit is checked before each growth, so an IOException comes on the first step
            // taken after the capacity has passed 20971520.
            if (BufferCapacity > MaxBufferSize)
            {
                throw new IOException("Буффер кадров достиг " + BufferCapacity.ToString() + " б (камера шлёт неверные данные)");
            }
            Array.Resize(ref Buffer, BufferCapacity + count);
            BufferCapacity += count;
        }
    }

    public void EnsureCapacity(byte[] buffer, int capacity, int length, int count)
    {
        for (; capacity - length < count; capacity += count)
        {
            if (capacity > MaxBufferSize)
            {
                throw new IOException("Буффер кадров достиг " + capacity.ToString() + " б (камера шлёт неверные данные)");
            }
            Array.Resize(ref buffer, capacity + count);
        }
    }

    public virtual byte[] ReadFrame()
    {
        return (null);
    }
}
