/// <summary>
/// Prepends a four-byte header (the fixed bytes 36 and 1, then the payload length as a big-endian
/// 16-bit value) to data. An empty array is returned unchanged.
/// </summary>
public class InterleavedFramer2 {
	public static byte[] WrapInterleaved(byte[] data) {
		if (data.Length < 1) {
			return data;
		}
		byte[] framed = new byte[data.Length + 4];
		framed[0] = 36;
		framed[1] = 1;
		framed[2] = (byte)(data.Length >> 8);
		framed[3] = (byte)data.Length;
		System.Buffer.BlockCopy(data, 0, framed, 4, data.Length);
		return framed;
	}
}
