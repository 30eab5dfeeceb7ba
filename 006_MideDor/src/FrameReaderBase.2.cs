/*
 * Holds the growable buffer and the read and write offsets that frame readers share, fills it from
 * the source stream, and leaves ReadFrame for subclasses.
 */
#pragma warning disable 0108
using System;
using System.IO;

public class FrameReaderBase
{
	protected Stream Source;
	protected byte[] Buffer;
	/// <summary>
	/// 0x1400000 is 20 MiB, and since the check comes before each resize, capacity can exceed it by
	/// one growth step.
	/// </summary>
	protected const int MaxFrameBufferSize = 0x1400000;
	protected int MarkerLength;
	protected const int ReadChunkSize = 0x19000;
	protected int WriteOffset;
	protected int AvailableBytes;
	protected int ReadOffset;

	protected int BufferCapacity = 0x40000;

	public FrameReaderBase(Stream source)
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
		int bytesRead = Source.Read(Buffer, WriteOffset, count);
		
		WriteOffset += bytesRead;
		AvailableBytes = WriteOffset - ReadOffset;
		return bytesRead;
	}

	public void EnsureCapacity(int count)
	{
		// Grows by exactly count per step, e.g. 0x40000 to 0x59000 for a ReadChunkSize request,
		// until count bytes fit after WriteOffset.
		while (BufferCapacity - WriteOffset < count)
		{
			if (BufferCapacity > MaxFrameBufferSize)
				throw new IOException("Буффер кадров достиг " + BufferCapacity.ToString() + " б (камера шлёт неверные данные)");
			Array.Resize<byte>(ref Buffer, BufferCapacity + count);
			BufferCapacity += count;
		}
	}

	public void EnsureCapacity(byte[] buffer, int capacity, int offset, int count)
	{
		for (; capacity - offset < count; capacity += count)
		{
			if (capacity > MaxFrameBufferSize)
				throw new IOException("Буффер кадров достиг " + capacity.ToString() + " б (камера шлёт неверные данные)");
			Array.Resize<byte>(ref buffer, capacity + count);
		}
	}

	public virtual byte[] ReadFrame()
	{
		return null;
	}
}
