using System;

[Obsolete("Давно устарело, оставлено для соместимости")]
public class BlockBuffer
{
	private int blockSize;

	private byte[] remainder;

	private int remainderLength;

	public BlockBuffer()
	{
		remainder = null;
		remainderLength = 0;
	}

	public BlockBuffer(int size)
	{
		remainder = null;
		remainderLength = 0;
		BlockSize = size;
	}

	/// <summary>
	/// Returns only whole blocks, or null while fewer than blockSize bytes are held.
	/// </summary>
	public byte[] AppendBlocks(byte[] data)
	{
		return AppendBlocks(data, 0, data.Length);
	}

	public byte[] AppendBlocks(byte[] data, int offset, int count)
	{
		// Example with blockSize 4, 3 held and 6 new: num = 9 / 4 = 2, so 8 bytes return and 1
		// byte stays held.
		int num = (remainderLength + count) / blockSize;
		if (num == 0) {
			Buffer.BlockCopy(data, offset, remainder, remainderLength, count);
			remainderLength += count;
			return null;
		}

		int num2 = num * blockSize;
		byte[] array = new byte[num2];
		if (remainderLength != 0) {
			Buffer.BlockCopy(remainder, 0, array, 0, remainderLength);
		}

		Buffer.BlockCopy(data, offset, array, remainderLength, num2 - remainderLength);
		int num3 = count - num2 + remainderLength;
		Buffer.BlockCopy(data, offset + num2 - remainderLength, remainder, 0, num3);
		remainderLength = num3;
		return array;
	}

	public void Reset()
	{
		remainderLength = 0;
	}

	/// <summary>
	/// A new size reallocates the remainder and copies over as many held bytes as fit.
	/// </summary>
	public int BlockSize {
		get { return blockSize; }
		set {
			if (blockSize != value) {
				blockSize = value;
				byte[] array = new byte[blockSize];
				if (remainder != null) {
					Array.Copy(remainder, array, Math.Min(blockSize, remainderLength));
					remainderLength = Math.Min(blockSize, remainderLength);
				}

				remainder = array;
			}
		}
	}
}
