/*
 * Describes the frame header MessageClient also uses: a fixed four-byte signature and 12 header
 * bytes, with the big-endian payload length at offset 8.
 */
using Basic.Parsing.TransportLevel.Custom;

internal class KenoMessageHeader : CustomHeaderBase
{
    private readonly static byte[] signature = new byte[] { 0x00, 0x00, 0x01, 0xC7 };
    private const int c_KenoHeaderLenth = 12;
    private const int c_metaLenth = 8;

    public override int MinRecievedBytes { get { return c_KenoHeaderLenth; } }
    public override byte[] Signature { get { return signature; } }

    private readonly PayloadLengthReader m_lengthReader = new PayloadLengthReader();

    /// <summary>
    /// Accepts every header; nothing beyond what the base class checks is validated.
    /// </summary>
    public override bool IsCorrect()
    {
        return true;
    }

    protected override void _Initialize(byte[] buffer, int offset)
    {
        base.HeaderLength = c_KenoHeaderLenth;
        base.PayloadLength = ((BigEndianReader) m_lengthReader).ReadLength(buffer, offset + c_metaLenth);
        // Example: a length field of 105 gives PacketLength 117.
        base.PacketLength = base.HeaderLength + base.PayloadLength;
    }
}
