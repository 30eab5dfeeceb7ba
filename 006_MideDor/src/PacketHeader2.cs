/// <summary>
/// Reads a header from a byte buffer at pos: a type byte, a little-endian 16-bit payload length
/// with the 23-byte Length added, a channel byte and a little-endian 16-bit sequence.
/// </summary>
public class PacketHeader13
{
    public readonly int MessageType;
    public readonly byte[] _TypeBts;
    public readonly int PayloadLength;
    public readonly byte Channel;
    public readonly int Sequence;

    public PacketHeader13(byte[] b, int pos, int len)
    {
        MessageType = b[pos];                                      
        _TypeBts = new[] { b[pos] };
        // For example, bytes 0x10 and 0x02 give 0x0210 = 528, and 528 + 23 = 551.
        PayloadLength = ((b[pos + 1] | b[pos + 2] << 8) + Length);
        Channel = b[pos + 3];
        Sequence = b[pos + 5] | b[pos + 6] << 8;
    }

    public static readonly int Length = 23;
    public static readonly int ProtocolVersion = 1;
    public static readonly byte[] ProtocolVersionBytes = new byte[] { 0x01 };
}
