/*
 * Collects bytes from a stream, or from a SignatureScanner, into one growable byte array. Each
 * ReadFromStream call first runs EnsureCapacity and then appends at WriteOffset and advances it,
 * so data already read stays in place. The scanner overload reads from the scanner and never
 * touches SourceStream. Growth stops with an IOException once the buffer is already past
 * MaxBufferBytes. ReadFully fills an array the caller supplies and leaves the shared buffer state
 * unchanged.
 */
using System;
using Basic; using System.Linq; using System.Net; using System.Xml.Linq; using System.IO; using System.Collections; using System.Xml; using System.Xml.XPath; using System.Runtime.Serialization.Json; using System.Text; using System.Collections.Generic; using System.Threading;

public class FrameBuffer
{
    protected System.IO.Stream SourceStream;
    protected byte[] Buffer;
    protected const int MaxBufferBytes = 20 * 1024 * 1024;
    protected int ReservedBytes;
    protected const int MaxRetries = 100;
    protected int WriteOffset;
    protected int LastReadCount;
    protected int BaseOffset;
    /// <summary>
    /// Starting size of Buffer. EnsureCapacity keeps it equal to Buffer.Length, so its free-space
    /// test stays exact.
    /// </summary>
    protected int BufferCapacity = 256;
    public FrameBuffer(System.IO.Stream stream) {
        this.SourceStream = stream;
        this.Buffer = new byte[this.BufferCapacity];
        this.BaseOffset = 0;
        this.WriteOffset = 0;
        this.LastReadCount = 0;
    }
    public int ReadFromStream(int count) {
        this.EnsureCapacity(count);
        // Stream.Read may return fewer bytes than asked. At end of stream it returns 0, which
        // leaves the offsets unchanged.
        int read = this.SourceStream.Read(this.Buffer, this.WriteOffset, count);
        this.WriteOffset += read;
        // BaseOffset is never moved here, so this is all the bytes held so far. With BaseOffset 0,
        // reads of 100 and then 50 bytes give 150.
        this.LastReadCount = this.WriteOffset - this.BaseOffset;
        return read;
    }
    public int ReadFromStream(SignatureScanner scanner, int count) {
        this.EnsureCapacity(count);
        int read = scanner.Read(this.Buffer, this.WriteOffset, count);
        this.WriteOffset += read;
        this.LastReadCount = this.WriteOffset - this.BaseOffset;
        return read;
    }
    /// <summary>
    /// Keeps reading, each read placed after the last, until at least minimum bytes arrive. If the stream ends
    /// first, it returns 0 rather than the partial count.
    /// </summary>
    public int ReadFully(byte[] buffer, int offset, int count, int minimum) {
        int total = 0;
        do
        {
            // Each pass asks only for the room left after earlier reads, so later data never
            // overwrites earlier data.
            int read = this.SourceStream.Read(buffer, offset + total, count - total);
            if (read == 0)
            {
                if (total >= minimum)
                {
                    return total;
                }

                return read;
            }

            total += read;
        }
        while (total < minimum);
        return total;
    }
    public void EnsureCapacity(int count) {
        // Each round grows the buffer by exactly count bytes. With capacity 256, WriteOffset 200
        // and count 100, only 56 bytes are free, so the buffer is resized to 356.
        while (this.BufferCapacity - this.WriteOffset < count)
        {
            // The limit is checked before growing, so the last allowed growth can take the buffer
            // somewhat past 20 MiB.
            if (this.BufferCapacity > MaxBufferBytes)
                throw new System.IO.IOException("Буффер кадров достиг " + this.BufferCapacity.ToString() + " б (камера шлёт неверные данные)");
            System.Array.Resize(ref this.Buffer, this.BufferCapacity + count);
            this.BufferCapacity += count;
        }
    }
    public void EnsureCapacity(byte[] buffer, int capacity, int offset, int count) {
        while (capacity - offset < count)
        {
            if (capacity > MaxBufferBytes)
                throw new System.IO.IOException("Буффер кадров достиг " + capacity.ToString() + " б (камера шлёт неверные данные)");
            System.Array.Resize(ref buffer, capacity + count);
            capacity += count;
        }
    }
    public virtual byte[] GetPendingFrame() {
        return null;
    }
}
