/// <summary>
/// Reads a header at fixed offsets from a byte buffer: two little-endian 32-bit words, a big-endian
/// 24-bit size, two single bytes, and a limit of size plus 70.
/// </summary>
public class FrameHeader
{
	public static readonly int DerivedOffset = 70;
	public static readonly int MaxCode = 0x1ff;

	public readonly int LeadingWord;
	public readonly int TrailingWord;
	public readonly int PayloadSize;
	public readonly byte FrameFlags;
	public readonly int DerivedLimit;
	public readonly byte TypeByte;
	public static readonly byte[] SignaturePrefix = new byte[] { 0x00ff, 0x1, 0, 0 };

	/// <summary>
	/// The buffer must hold at least offset + 51 bytes or indexing throws.
	/// </summary>
	public FrameHeader(byte[] buffer, int offset, int count)
	{
		this.LeadingWord = buffer[offset + 0] | buffer[offset + 1] << 8 | buffer[offset + 2] << 16 | buffer[offset + 3] << 24;
		this.TrailingWord = buffer[offset + 4] | buffer[offset + 5] << 8 | buffer[offset + 6] << 16 | buffer[offset + 7] << 24;
		// Bytes 01 00 02 give 0x010002.
		this.PayloadSize = buffer[offset + 48] << 16 | buffer[offset + 49] << 8 | buffer[offset + 50];
		this.FrameFlags = buffer[offset + 44];
		this.DerivedLimit = this.PayloadSize + DerivedOffset;
		this.TypeByte = buffer[offset + 40];
	}

}
