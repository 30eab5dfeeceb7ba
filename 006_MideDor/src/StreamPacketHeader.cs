/*
 * Parses the fixed header at the start of a custom stream packet: the signature bytes, then two
 * length fields read with ReadLength, then three 32-bit values read little-endian. PacketLength is
 * the header length plus the payload length.
 */
using Basic.Parsing.TransportLevel.Custom;

internal abstract class StreamPacketHeader : CustomHeaderBase
{
    protected const int HeaderMinLength = 40;
    protected const int ExtendedHeaderLength = 28;

    public uint StreamType { get; private set; }

    public uint SequenceNumber { get; private set; }

    public uint SourceId { get; private set; }

    protected PayloadLengthReader FieldReader = new PayloadLengthReader();

    public override int MinRecievedBytes
    {
        get
        {
            return HeaderMinLength;
        }
    }

    public override bool IsCorrect()
    {
        // No validation is done, so every header is accepted.
        return true;
    }

    protected override void _Initialize(byte[] bytes, int offset)
    {

        // The HeaderId buffer is reused across packets and is reallocated only when its size
        // differs from the signature's.
        if (HeaderId == null ||
            HeaderId.Length != Signature.Length)
        {
            HeaderId = new byte[Signature.Length];
        }

        System.Buffer.BlockCopy(bytes, offset, HeaderId, 0, HeaderId.Length);

        // Fields follow the signature in 4-byte steps: with a 4-byte signature they sit 4, 8, 12,
        // 16 and 20 bytes past offset.
        var offsettedOffset = offset + Signature.Length;

        HeaderLength = ((BigEndianReader)FieldReader).ReadLength(bytes, offsettedOffset);

        offsettedOffset += 0x04;

        PayloadLength = ((BigEndianReader)FieldReader).ReadLength(bytes, offsettedOffset);

        PacketLength = PayloadLength + HeaderLength;

        offsettedOffset += 0x04;

        StreamType = ((BigEndianReader)FieldReader).GetLittleEndianUInt32(bytes, offsettedOffset);

        offsettedOffset += 0x04;

        SequenceNumber = ((BigEndianReader)FieldReader).GetLittleEndianUInt32(bytes, offsettedOffset);

        offsettedOffset += 0x04;

        SourceId = ((BigEndianReader)FieldReader).GetLittleEndianUInt32(bytes, offsettedOffset);

    }
}
