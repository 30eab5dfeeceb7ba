/// <summary>
/// Prefixes a non-empty payload with four bytes (36, 1, then its length as two big-endian bytes);
/// empty input comes back unchanged.
/// </summary>
public class InterleavedFramer5
{
    public static byte[] WrapInterleaved(byte[] b)
    {
        if (b.Length < 1)
        {
            return b;
        }
        byte[] c = new byte[b.Length + 4];
        c[0] = 36;
        c[1] = 1;
        c[2] = (byte)(b.Length >> 8);
        c[3] = (byte)b.Length;
        System.Buffer.BlockCopy(b, 0, c, 4, b.Length);
        return c;
    }
}
