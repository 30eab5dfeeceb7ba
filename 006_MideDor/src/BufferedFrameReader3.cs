/*
 * Gathers bytes from a stream into one growable buffer. ReadBytes first calls EnsureCapacity so
 * there is room for the requested count after BufferEnd, then appends whatever Stream.Read
 * delivers. Each growth step adds the requested count to the capacity, and an IOException is
 * thrown once the capacity is already above MaxFrameBufferSize.
 */
using System;
using System.IO;

public class BufferedFrameReader3
{
    protected Stream BaseStream;
    protected byte[] buffer;
    protected const int MaxFrameBufferSize = 20971520; // 20MB do not be over this when growing
    protected int PendingBytes;
    protected const int ReadChunkSize = 102400;

    protected int BufferEnd;
    protected int LastReadCount;
    protected int FrameStart;
    protected int BufferCapacity = 262144;
    public BufferedFrameReader3(Stream stream)
    {
        BaseStream = stream;
        buffer = new byte[BufferCapacity];
        FrameStart = 0;
        BufferEnd = 0;
        LastReadCount = 0;
    }
    public int ReadBytes(int count)
    {
        EnsureCapacity(count);
        // Read may deliver fewer than count bytes, or 0 at the end of the stream, and only the
        // returned amount advances BufferEnd.
        int read = BaseStream.Read(buffer, BufferEnd, count);
        BufferEnd += read;
        // This is every byte held since FrameStart, not only this call's read.
        LastReadCount = BufferEnd - FrameStart;
        return read;
    }
    public void EnsureCapacity(int count)
    {
        while (BufferCapacity - BufferEnd < count)
        {
            if (BufferCapacity > MaxFrameBufferSize)
            {
                throw new IOException("Буффер кадров достиг " + BufferCapacity.ToString() + " б (камера шлёт неверные данные)");
            }
            // One step always suffices, since it adds count to the free space. With capacity
            // 262144, BufferEnd 200000 and count 102400, the free 62144 bytes are too few, so the
            // capacity becomes 364544.
            Array.Resize<byte>(ref buffer, BufferCapacity + count);
            BufferCapacity += count;
        }
    }
    /// <summary>
    /// The resized array and its new capacity are handed back to the caller.
    /// </summary>
    public void EnsureArrayCapacity(ref byte[] array, ref int capacity, int used, int count)
    {
        // This uses the same growth rule as EnsureCapacity, applied to a caller's array, where
        // used is the number of bytes already filled.
        while (capacity - used < count)
        {
            if (capacity > MaxFrameBufferSize)
            {
                throw new IOException("Буффер кадров достиг " + capacity.ToString() + " б (камера шлёт неверные данные)");
            }
            Array.Resize<byte>(ref array, capacity + count);
            capacity += count;
        }
    }
    public virtual byte[] ReadNextFrame()
    {
        return null;
    }
}
