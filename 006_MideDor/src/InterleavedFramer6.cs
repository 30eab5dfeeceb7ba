/// <summary>
/// Prefixes a non-empty payload with a four-byte header (36, 1, then the payload length as a
/// big-endian 16-bit value) and returns an empty payload unchanged.
/// </summary>
public class InterleavedFramer6 {
    public static byte[] WrapInterleaved(byte[] payload) {
        if (payload.Length < 1) {
            return payload;
        }
        byte[] framed = new byte[payload.Length + 4];
        framed[0] = 36;
        framed[1] = 1;
        framed[2] = (byte)((int)payload.Length >> 8);
        framed[3] = (byte)payload.Length;
        System.Buffer.BlockCopy(payload, 0, framed, 4, payload.Length);
        return framed;
    }
}
