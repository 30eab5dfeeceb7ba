/// <summary>
/// Reading numbers out of byte buffers (the H.264 track's profile-level-id from its SPS).
/// </summary>
internal static partial class ByteHelper
{
	/// <summary>
	/// The 32-bit integer of the four bytes at offset, most significant byte first unless littleEndian.
	/// </summary>
	public static int ReadInteger(byte[] buffer, int offset, bool littleEndian)
	{
		if (littleEndian)
			return buffer[offset] | buffer[offset + 1] << 8 | buffer[offset + 2] << 16 | buffer[offset + 3] << 24;
		return buffer[offset] << 24 | buffer[offset + 1] << 16 | buffer[offset + 2] << 8 | buffer[offset + 3];
	}
}
