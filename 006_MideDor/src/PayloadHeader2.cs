/*
 * Holds a payload length read as a 32-bit value at offset 0 through the given header reader.
 */
using Basic.Compatiblity.Stream;

public class PayloadHeader2
{
    public const int HeaderSize = 4;
    public int PayloadLength;

    public PayloadHeader2(byte[] b, IHeaderReader c)
    {
        var d = b;
        {
            var v = 0;
            PayloadLength = ((IHeaderReaderImpl)c).ReadInt32(d, v);
        }
    }
}
