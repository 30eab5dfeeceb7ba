/// <summary>
/// Parses a fixed header at offset. Code and the single TypeBytes entry both take byte 0.
/// DataLength is the little-endian 16-bit value at bytes 1–2 plus 23. Flags is byte 3. Sequence is
/// the little-endian 16-bit value at bytes 5–6.
/// </summary>
public class PacketHeader
{
	public static readonly int HeaderSize = 23;

	public static readonly int Version = 1;

	public static readonly byte[] ExpectedPrefix = new byte[] { 1 };

	public readonly int Code;

	public readonly byte[] TypeBytes;

	public readonly int DataLength;

	public readonly byte Flags;

	public readonly int Sequence;

	public PacketHeader(byte[] buffer, int offset, int streamLength)
	{
		this.Code = buffer[offset];
		this.TypeBytes = new byte[1];
		this.TypeBytes[0] = buffer[offset];
		this.DataLength = (buffer[offset + 1] | buffer[offset + 2] << 8) + HeaderSize;
		this.Flags = buffer[offset + 3];
		this.Sequence = buffer[offset + 5] | buffer[offset + 6] << 8;
	}
}
