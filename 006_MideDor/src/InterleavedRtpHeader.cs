/*
 * Describes a fixed 4-byte packet header with signature bytes 0, 16, whose payload length comes
 * from its last two bytes.
 */
using Basic.Parsing.TransportLevel.Custom;

public class InterleavedRtpHeader : CustomHeaderBase
{
    public const int HeaderSize = 4;

    public override int MinRecievedBytes
    {
        get
        {
            return HeaderSize;
        }
    }

    public override byte[] Signature
    {
        get
        {
            return new byte[] { 0, 16 };
        }
    }

    public override bool IsCorrect()
    {
        return true;
    }

    protected override void _Initialize(byte[] buffer, int offset)
    {
        // Bytes 0x01, 0x08 give (1 << 5) | (8 >> 3) = 33 payload bytes and a 37-byte packet.
        this.PayloadLength = (buffer[offset + 2] << 5) | (buffer[offset + 3] >> 3);
        this.PacketLength = HeaderSize + PayloadLength;
        this.HeaderLength = HeaderSize;
    }
}
