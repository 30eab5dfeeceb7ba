/*
 * Keeps a growable byte buffer fed from a Stream. FillBuffer reads at BytesFilled after
 * EnsureCapacity has made room, and subclasses consume the bytes between ReadPosition and
 * BytesFilled, with AvailableBytes holding their difference. The buffer starts at 256 KiB, and
 * growth stops with an IOException once it passes 20 MiB.
 */
using System;
using System.IO;

public class StreamFrameBuffer
{
    protected Stream Source;
    protected byte[] FrameBuffer;
    protected const int MaxBufferSize = 0x1400000;
    protected int MinHeaderBytes;
    protected const int ReadChunkSize = 0x19000;
    protected int BytesFilled;
    protected int AvailableBytes;
    protected int ReadPosition;
    protected int Capacity = 0x40000;

    public StreamFrameBuffer(Stream b)
    {
        this.Source = b;
        this.FrameBuffer = new byte[this.Capacity];
        this.ReadPosition = 0;
        this.BytesFilled = 0;
        this.AvailableBytes = 0;
    }

    public int FillBuffer(int b)
    {
        this.EnsureCapacity(b);
        // Returns the count from Stream.Read, which can be less than b and is 0 only at end of
        // stream.
        int num = this.Source.Read(this.FrameBuffer, this.BytesFilled, b);
        this.BytesFilled += num;
        this.AvailableBytes = this.BytesFilled - this.ReadPosition;
        return num;
    }

    public void EnsureCapacity(int b)
    {
        // One round is enough because growing by b leaves at least b bytes free. For example, a
        // capacity of 262144 with 200000 filled and b of 102400 grows to 364544. The limit is
        // checked before growing, so the buffer can end somewhat above 20 MiB.
        while ((this.Capacity - this.BytesFilled) < b)
        {
            if (this.Capacity > MaxBufferSize)
            {
                throw new IOException("Буффер кадров достиг " + this.Capacity.ToString() + " б (камера шлёт неверные данные)");
            }
            Array.Resize<byte>(ref this.FrameBuffer, this.Capacity + b);
            this.Capacity += b;
        }
    }

    public void EnsureCapacity(byte[] b, int c, int e, int f)
    {
        while ((c - e) < f)
        {
            if (c > MaxBufferSize)
            {
                throw new IOException("Буффер кадров достиг " + c.ToString() + " б (камера шлёт неверные данные)");
            }
            Array.Resize<byte>(ref b, c + f);
            c += f;
        }
    }

    /// <summary>
    /// The base version yields no frame; subclasses such as ContentLengthFrameBuffer supply the
    /// framing.
    /// </summary>
    public virtual byte[] ReadFrame()
    {
        return null;
    }
}
