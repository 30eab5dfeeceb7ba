using System;
using System.IO;

/// <summary>
/// Keeps incoming stream bytes in one growing array. The frame data lies between FrameOffset and
/// WritePosition.
/// </summary>
public class StreamFrameReader
{
	protected Stream InputStream;
	protected byte[] FrameBuffer;
	protected const int MaxFrameSize = 20971520;

	protected int PendingLength;
	protected const int GrowthChunkSize = 102400;
	protected int WritePosition;
	protected int BytesAvailable;
	protected int FrameOffset;
	protected int BufferCapacity = 262144;

	public StreamFrameReader(Stream actual)
	{
		InputStream = actual;
		FrameBuffer = new byte[BufferCapacity];
		FrameOffset = 0;
		WritePosition = 0;
		BytesAvailable = 0;
	}

	public int ReadFromStream(int amount)
	{
		EnsureCapacity (amount);

		// The read may return fewer bytes than asked for. BytesAvailable counts from FrameOffset,
		// not from zero.
		var readAmount = InputStream.Read (FrameBuffer, WritePosition, amount);

		WritePosition = WritePosition + readAmount;

		this.BytesAvailable = WritePosition - this.FrameOffset;

		return readAmount;
	}

	//Make sure our buffer has enough space to fit the next chunk of data.
	//Otherwise call Array.Resize.
	public void EnsureCapacity(int amount)
	{
		while ((BufferCapacity - WritePosition) < amount)
		{
		    // The check runs before growing, so the buffer can go past MaxFrameSize by one step
		    // before this throws.
		    if (BufferCapacity > MaxFrameSize)
		    {
		        throw new IOException("Буффер кадров достиг " + BufferCapacity + " б (камера шлёт неверные данные)");
		    }
		    // Growth is by the requested amount, not doubling. For example, 262144 bytes with 1000
		    // bytes free and a request of 2000 becomes 264144.
		    Array.Resize (ref FrameBuffer, BufferCapacity + amount);
		    BufferCapacity += amount;
		}
	}

	//Make sure our buffer has enough space to fit the next chunk of data.
	//Otherwise call Array.Resize.
	public void EnsureCapacity(byte[] Data, ref int ReadPosition, int WriteDataPosition, int amount)
	{
		while ((ReadPosition - WriteDataPosition) < amount)
		{
			if (ReadPosition > MaxFrameSize)
			{
				throw new IOException("Буффер кадров достиг " + ReadPosition + " б (камера шлёт неверные данные)");
			}
			// Data is a by-value parameter, so the resized array is not seen by the caller; only
			// ReadPosition changes for them.
			Array.Resize(ref Data, ReadPosition + amount);
			ReadPosition = ReadPosition + amount;
		}
	}

	/// <summary>
	/// The base class returns no frame. Subclasses provide the framing.
	/// </summary>
	public virtual byte[] ReadFrame()
	{
		return null;
	}
}
