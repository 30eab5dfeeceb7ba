/*
 * Parses a fixed 28-byte header that precedes a variable-length payload. It reads a 32-bit payload
 * length at byte 24, derives the total packet length from it, and records whether byte 4 holds one
 * particular value.
 */
#region Using Directives


using Basic;
using Basic.Parsing.TransportLevel;
using Basic.Parsing.TransportLevel.Custom;

#endregion

internal class PacketHeader
    :
    CustomHeaderBase
{
    #region Fields

    private const int PayloadLengthOffset = 24;

    private static readonly byte[] SignatureBytes = new byte[] { 0x67, 0x45, 0x00, 0x00 };

    private bool _isFlagEnabled;

    #endregion

    #region Properties

    public bool IsFlagEnabled
    {
        get
        {
            return _isFlagEnabled;
        }
    }

    #endregion

    #region CustomHeaderBase members

    public override int MinRecievedBytes
    {
        get
        {
            return 28;
        }
    }

    public override byte[] Signature
    {
        get
        {
            return SignatureBytes;
        }
    }

    public override bool IsCorrect()
    {
        // Rejects negative lengths and any payload so large that adding the 28-byte header would
        // pass int.MaxValue; e.g. a payload of int.MaxValue - 27 fails.
        return PayloadLength >= 0 && PayloadLength <= int.MaxValue - HeaderLength;
    }

    #endregion

    #region CustomHeaderBase members

    protected override void _Initialize(byte[] buf, int offset)
    {
        HeaderLength = MinRecievedBytes;
        // The 4-byte length field occupies bytes 24 to 27, so it ends exactly at the 28-byte
        // minimum.
        PayloadLength = _byteReader.ReadInt32(buf, offset + PayloadLengthOffset);
        PacketLength = HeaderLength + PayloadLength;
        _isFlagEnabled = buf[offset + 4] == 0x66;
    }

    #endregion

    #region Private members

    private readonly IByteReader _byteReader = new ByteReader();

    #endregion
}
