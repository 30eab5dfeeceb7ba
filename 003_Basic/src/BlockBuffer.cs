/*
 * Regroups an incoming byte stream into whole blocks of BlockSize bytes, keeping leftover bytes in
 * remainder between calls. AppendBlocks returns null until at least one full block is available,
 * then returns all complete blocks at once. Reset discards the held bytes. Setting BlockSize
 * reallocates the holding array and keeps as many held bytes as still fit.
 */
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

	public byte[] AppendBlocks(byte[] data)
	{
		return AppendBlocks(data, 0, data.Length);
	}

	public byte[] AppendBlocks(byte[] data, int offset, int count)
	{
		// Example with blockSize 4, 3 held and 6 new: blockCount = 9 / 4 = 2, so 8 bytes return
		// and 1 byte stays held.
		int blockCount = (remainderLength + count) / blockSize;
		// Fewer than blockSize bytes in total, so they all fit in remainder, which is sized to
		// exactly blockSize.
		if (blockCount == 0) {
			Buffer.BlockCopy(data, offset, remainder, remainderLength, count);
			remainderLength += count;
			return null;
		}

		int outputLength = blockCount * blockSize;
		byte[] output = new byte[outputLength];
		if (remainderLength != 0) {
			Buffer.BlockCopy(remainder, 0, output, 0, remainderLength);
		}

		Buffer.BlockCopy(data, offset, output, remainderLength, outputLength - remainderLength);
		// In the example above, 6 - (8 - 3) = 1 byte is carried over to the next call.
		int newRemainderLength = count - outputLength + remainderLength;
		Buffer.BlockCopy(data, offset + outputLength - remainderLength, remainder, 0, newRemainderLength);
		remainderLength = newRemainderLength;
		return output;
	}

	public void Reset()
	{
		// The array is kept and only the count is cleared, so later bytes overwrite the old ones.
		remainderLength = 0;
	}

	public int BlockSize {
		get { return blockSize; }
		set {
			// Setting the same size again leaves the held bytes untouched.
			if (blockSize != value) {
				blockSize = value;
				byte[] newRemainder = new byte[blockSize];
				if (remainder != null) {
					Array.Copy(remainder, newRemainder, Math.Min(blockSize, remainderLength));
					remainderLength = Math.Min(blockSize, remainderLength);
				}

				remainder = newRemainder;
			}
		}
	}
}
