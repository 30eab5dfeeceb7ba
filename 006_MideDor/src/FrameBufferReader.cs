/*
 * Reads a stream into one growable byte buffer, appending each read after the data it already
 * holds. ReadBytes first makes room for the requested count after WriteOffset, reads into that
 * space, advances WriteOffset by the bytes actually read and recomputes BytesAvailable as the span
 * from ReadOffset to WriteOffset. GetFrameData is virtual and returns null here.
 */
using System.IO;

public class FrameBufferReader
{
    protected Stream SourceStream;
    protected byte[] Buffer;
    protected const int MaxFrameBufferBytes = 20971520;
    protected int LastFrameSize;
    protected const int MaxGrowthChunk = 102400;
    protected int WriteOffset;
    protected int BytesAvailable;
    protected int ReadOffset;
    protected int BufferCapacity = 262144;

    public FrameBufferReader(Stream stream)
    {
        SourceStream = stream;
        Buffer = new byte[BufferCapacity];
        ReadOffset = 0;
        WriteOffset = 0;
        BytesAvailable = 0;
    }

    public int ReadBytes(int count)
    {
        EnsureCapacity(count);
        int num = SourceStream.Read(Buffer, WriteOffset, count);
        WriteOffset += num;
        BytesAvailable = WriteOffset - ReadOffset;
        return num;
    }

    public void EnsureCapacity(int count)
    {
        // Each pass grows the buffer by count bytes. For example, capacity 262144, WriteOffset
        // 262000 and count 1000 give one resize to 263144. The limit check throws only once
        // capacity already exceeds 20971520.
        while (BufferCapacity - WriteOffset < count)
        {
            if (BufferCapacity > MaxFrameBufferBytes)
            {
                throw new IOException("Буффер кадров достиг " + BufferCapacity + " б (камера шлёт неверные данные)");
            }
            System.Array.Resize<byte>(ref Buffer, BufferCapacity + count);
            BufferCapacity += count;
        }
    }

    public void EnsureCapacity(byte[] buffer, int capacity, int offset, int count)
    {
        while (capacity - offset < count)
        {
            if (capacity > MaxFrameBufferBytes)
            {
                throw new IOException("Буффер кадров достиг " + capacity + " б (камера шлёт неверные данные)");
            }
            System.Array.Resize<byte>(ref buffer, capacity + count);
            capacity += count;
        }
    }

    public virtual byte[] GetFrameData()
    {
        return null;
    }
}
