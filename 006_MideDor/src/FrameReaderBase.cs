/*
 * Keeps a growable byte buffer filled from a stream, where bytes from FrameStart to BufferEnd are
 * unconsumed and AvailableBytes holds their count. ReadMore grows the buffer through
 * EnsureCapacity before each read, and subclasses override ReadSegment, which here returns null.
 */
using System;
using System.IO;

public class FrameReaderBase
{
	protected Stream SourceStream;

	protected byte[] Buffer;

	protected const int MaxBufferSize = 20971520;

	protected int HeaderProbeLength;

	protected const int ReadChunkSize = 102400;

	protected int BufferEnd;

	protected int AvailableBytes;

	protected int FrameStart;

	protected int BufferCapacity = 262144;

	public FrameReaderBase(Stream stream)
	{
		SourceStream = stream;
		Buffer = new byte[BufferCapacity];
		FrameStart = 0;
		BufferEnd = 0;
		AvailableBytes = 0;
	}

	public int ReadMore(int count)
	{
		EnsureCapacity(count);
		// Stream.Read may return fewer than count bytes, and returns 0 at end of stream.
		int read = SourceStream.Read(Buffer, BufferEnd, count);
		BufferEnd += read;
		AvailableBytes = BufferEnd - FrameStart;
		return read;
	}

	public void EnsureCapacity(int count)
	{
		// Each pass grows by count: capacity 262144, end 200000 and count 102400 give 364544. The
		// limit is checked before resizing, so capacity can pass 20971520 once before the next
		// pass throws.
		while (BufferCapacity - BufferEnd < count)
		{
			if (BufferCapacity > MaxBufferSize)
			{
				throw new IOException("Буффер кадров достиг " + BufferCapacity + " б (камера шлёт неверные данные)");
			}
			Array.Resize(ref Buffer, BufferCapacity + count);
			BufferCapacity += count;
		}
	}

	public void EnsureCapacity(byte[] buffer, int capacity, int end, int count)
	{
		while (capacity - end < count)
		{
			if (capacity > MaxBufferSize)
			{
				throw new IOException("Буффер кадров достиг " + capacity + " б (камера шлёт неверные данные)");
			}
			Array.Resize(ref buffer, capacity + count);
			capacity += count;
		}
	}

	public virtual byte[] ReadSegment()
	{
		return null;
	}
}
