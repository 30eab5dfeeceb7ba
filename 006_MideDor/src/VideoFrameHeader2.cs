/*
 * Parses a stream packet header marked by a fixed four-byte signature, reading four big-endian
 * 16-bit fields after the fields the base class reads.
 */
using System;

using Basic.Utils;
using Basic.Data;

internal class VideoFrameHeader2 : StreamPacketHeader
{
    private static readonly byte[] EventHeader = new byte[] { 0, 0, 1, 245 };

    public override byte[] Signature
    {
        get
        {
            return EventHeader;
        }
    }

    public UInt16 IFrameFlag { get; private set; }

    public UInt16 FrameRate { get; private set; }

    public UInt16 Height { get; private set; }

    public UInt16 Bitrate { get; private set; }

    public VideoFrameHeader2()
    {
    }

    protected override void _Initialize(byte[] data, int offset)
    {
        base._Initialize(data, offset);

        // The fields sit at bytes 28–29, 30–31, 32–33 and 34–35 after offset, so the buffer needs
        // at least offset plus 36 bytes.
        int shift = offset + 28;
        IFrameFlag = ((BigEndianReader)FieldReader).ReadUInt16(data, shift);
        shift += 2;
        FrameRate = ((BigEndianReader)FieldReader).ReadUInt16(data, shift);
        shift += 2;
        Height = ((BigEndianReader)FieldReader).ReadUInt16(data, shift);
        shift += 2;
        Bitrate = ((BigEndianReader)FieldReader).ReadUInt16(data, shift);
    }  
}
