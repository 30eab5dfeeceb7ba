/*
 * Keeps a growable byte array fed from a stream. FillBuffer grows the array through
 * EnsureCapacity, reads at WriteOffset and recomputes AvailableBytes as WriteOffset minus
 * ReadOffset. Subclasses consume bytes by moving ReadOffset and supply ReadFrame. The two
 * overloads that work on Buffer raise an IOException instead of growing once capacity is past
 * MaxBufferSize.
 */
using System;
using System.IO;

public class FrameBufferReader2
{
	protected Stream Source;
	protected byte[] Buffer;
	protected const int MaxBufferSize = 20971520;
	protected int MinHeaderLength;
	protected const int ReadChunkSize = 102400;
	protected int WriteOffset;
	protected int AvailableBytes;
	protected int ReadOffset;
	protected int BufferCapacity = 262144;
	public FrameBufferReader2(Stream source)
	{
		Source = source;
		Buffer = new byte[BufferCapacity];
		ReadOffset = 0;
		WriteOffset = 0;
		AvailableBytes = 0;
	}
	public int FillBuffer(int count)
	{
		EnsureCapacity(count);
		// Read may return fewer than count bytes; zero means end of stream, and
		// MultipartFrameReader3 stops on that.
		int read = Source.Read(Buffer, WriteOffset, count);
		WriteOffset += read;
		AvailableBytes = WriteOffset - ReadOffset;
		return read;
	}

	public bool EnsureCapacity(int size, int offset)
	{
		while (BufferCapacity - WriteOffset < size)
		{
			// The limit is checked before resizing, so the array can end up one growth step above
			// MaxBufferSize.
			if (BufferCapacity > MaxBufferSize)
			{
				throw new IOException("Буффер кадров достиг " + BufferCapacity.ToString() + " б (камера шлёт неверные данные)");
			}
			Array.Resize<byte>(ref Buffer, BufferCapacity + size);
			BufferCapacity += size;
			return true;
		}
		return false;
	}

	public void EnsureCapacity(int size)
	{
		while (BufferCapacity - WriteOffset < size)
		{
			if (BufferCapacity > MaxBufferSize)
			{
				throw new IOException("Буффер кадров достиг " + BufferCapacity.ToString() + " б (камера шлёт неверные данные)");
			}
			// Example: capacity 262144, WriteOffset 200000 and size 102400 leave 62144 free, so
			// one pass grows the array to 364544.
			Array.Resize<byte>(ref Buffer, BufferCapacity + size);
			BufferCapacity += size;
		}
	}

	public void EnsureCapacity(byte[] buffer, int capacity, int offset, int size)
	{
		for (; capacity - offset < size; capacity += size)
		{
			if (capacity > MaxBufferSize)
			{
				throw new IOException("Буффер кадров достиг " + capacity.ToString() + " б (камера шлёт неверные данные)");
			}
			Array.Resize<byte>(ref buffer, capacity + size);
		}
	}

	public virtual object ReadFrame()
	{
		return null;
	}
}
