/*
 * Parses the fixed 32-byte header of a custom video transport packet and, when the packet opens a
 * frame, the extra frame header that follows it. _Initialize reads the payload length, rejects a
 * value that would overflow the packet length, and checks for the first-packet signature.
 * InitializeFirstPacketInFrame then moves the extra header from payload to header and records the
 * frame type, index and length. The index is kept in a field, so a packet without the signature
 * reports the index of the last first packet parsed by this instance.
 */
using Basic.Parsing;
using Basic.Parsing.TransportLevel.Custom;
using MideDor.DevCon.KENO.Models.KenoAlt.Video;

public class VideoFrameHeader: CustomHeaderBase
{
    public override int MinRecievedBytes
    {
        get { return 32; }
    }

    public override byte[] Signature
    {
        get { return new byte[] { 0xBC, 0x00, 0x00, 0x00 }; }
    }

    public KenoAltFrameType m_PrimFrameType;
    private uint m_FrameIndex;
    private bool m_IsCorrect = true;

    public override bool IsCorrect()
    {
        return m_IsCorrect;
    }

    private readonly BigEndianReader m_ByteOrderAdapter = new PayloadLengthReader();
    private readonly byte[] FirstPacketSignature = new byte[] { 0x5A, 0x4C, 0x41, 0x56 };

    private const int CommonHeaderLength = 32;
    private const int I_FrameHeaderAdditionalLength = 24;
    private const int P_FrameHeaderAdditionalLength = 32;

    protected override void _Initialize(byte[] buffer, int offset)
    {
        var localIndex = offset;
        m_IsCorrect = true;

        HeaderLength = CommonHeaderLength;
        PayloadLength = m_ByteOrderAdapter.ReadUInt32_B(buffer, localIndex + 4);

        // Rejects lengths that would wrap a uint when the 32-byte header is added; for example,
        // 0xFFFFFFF0 fails, while 0xFFFFFFDF plus 32 reaches exactly uint.MaxValue.
        if (PayloadLength > uint.MaxValue - CommonHeaderLength)
        {
            m_IsCorrect = false;
            return;
        }

        PacketLength = PayloadLength + CommonHeaderLength;

        localIndex += CommonHeaderLength;

        IsFirstPacketInFrame = ByteSearch.RangeEquals(buffer, localIndex, FirstPacketSignature.Length, FirstPacketSignature, 0, FirstPacketSignature.Length);

        if (IsFirstPacketInFrame)
        {
            InitializeFirstPacketInFrame(buffer, localIndex);
        }

        FrameIndex = m_FrameIndex;
    }

    private void InitializeFirstPacketInFrame(byte[] buffer, int offset)
    {
        m_PrimFrameType = (KenoAltFrameType)buffer[offset + 4];

        // The frame type byte selects an extension of either 32 or 24 bytes.
        var additionalHeaderLength = m_PrimFrameType == KenoAltFrameType.FrameTypeI ? P_FrameHeaderAdditionalLength : I_FrameHeaderAdditionalLength;

        var frameLength = m_ByteOrderAdapter.ReadUInt32_B(buffer, offset + 12);

        // Both lengths must cover the extension, or the subtractions below would wrap.
        if (PayloadLength < (uint)additionalHeaderLength || frameLength < (uint)additionalHeaderLength)
        {
            m_IsCorrect = false;
            return;
        }

        // For example, PayloadLength 1000 with a 24-byte extension gives HeaderLength 56 and
        // PayloadLength 976.
        HeaderLength += additionalHeaderLength;
        PayloadLength -= (uint)additionalHeaderLength;

        m_FrameIndex = m_ByteOrderAdapter.ReadUInt32_L(buffer, offset + 8);
        FrameLength = frameLength - (uint)additionalHeaderLength;
   }
}
