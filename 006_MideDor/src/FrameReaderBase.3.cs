/*
 * Holds the growable byte buffer and source stream shared by frame readers. Bytes are appended at
 * BufferEnd, readers consume from ReadPosition, and Available counts the bytes between the two.
 */
using System;
using System.IO;

public class FrameReaderBase
{
    /// <summary>
    /// 20 MiB; once capacity passes this, EnsureCapacity throws an IOException reporting the size
    /// as bad camera data.
    /// </summary>
    protected const int MaxFrameSize = 20 * 1024 * 1024;

    protected Stream SourceStream;
    protected byte[] Buffer;

    protected int MinHeaderLength;
    protected const int ReadChunkSize = 102400;
    protected int BufferEnd;
    protected int Available;
    protected int ReadPosition;
    protected int BufferCapacity = 1024 * 256;


    public FrameReaderBase(Stream stream)
    {
        SourceStream = stream;
        Buffer = new byte[BufferCapacity];
        ReadPosition = 0;
        BufferEnd = 0;
        Available = 0;
    }

    public int ReadFromStream(int iCountToAdd)
    {
        EnsureCapacity(iCountToAdd);

        // Stream.Read may return fewer bytes than requested, or 0 at end of stream, which callers
        // treat as the end of input.
        int iResult = SourceStream.Read(Buffer, BufferEnd, iCountToAdd);
        BufferEnd += iResult;

        Available = BufferEnd - ReadPosition;
        return iResult;
    }

    public void EnsureCapacity(int iCountToAdd)
    {
        // Each pass enlarges the array by iCountToAdd, which already leaves enough room while
        // BufferEnd is within capacity. For example, 262144 + 102400 = 364544 bytes.
        while (BufferCapacity - BufferEnd < iCountToAdd)
        {
            if (BufferCapacity > MaxFrameSize)
                throw new IOException("Буффер кадров достиг " + BufferCapacity.ToString() + " б (камера шлёт неверные данные)");
            Array.Resize(ref Buffer, BufferCapacity + iCountToAdd);
            BufferCapacity += iCountToAdd;
        }
    }

    public void EnsureCapacity(byte[] barr, int pos, int start, int len)
    {
        while (pos - start < len)
        {
            if (pos > MaxFrameSize)
                throw new IOException("Буффер кадров достиг " + pos.ToString() + " б (камера шлёт неверные данные)");
            Array.Resize(ref barr, pos + len);
            pos += len;
        }

    }

    /// <summary>
    /// The base version returns null; derived readers override it to cut frames from Buffer.
    /// </summary>
    public virtual byte[] ReadFrame()
    {
        return null;
    }

}
