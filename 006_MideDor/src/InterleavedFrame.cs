/// <summary>
/// Wraps a non-empty payload in a 4-byte header: 0x24, channel 1, then the payload length
/// big-endian; empty input is returned unchanged.
/// </summary>
public class InterleavedFrame
{
	private const int CHANNEL_SEGMENT_ID = 0x24;

	public static byte[] FrameData(byte[] data)
	{
		if (data.Length < 1)
		{
			return data;
		}

		var buffer = new byte[data.Length + 4];
		buffer[0] = CHANNEL_SEGMENT_ID;
		buffer[1] = 0x01;
		buffer[2] = (byte) (data.Length >> 8);
		buffer[3] = (byte) data.Length;
		System.Buffer.BlockCopy(data, 0, buffer, 4, data.Length);
		return buffer;
	}
}
