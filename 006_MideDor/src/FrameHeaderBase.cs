/*
 * Base for custom frame headers that reads a fixed prefix from a byte buffer: the signature bytes,
 * then header length, payload length, channel id, sequence number and timestamp as 4-byte values
 * through one ByteReader. MinRecievedBytes reports 40 as the smallest header.
 */
using Basic.Parsing.TransportLevel.Custom;
using System;

internal abstract class FrameHeaderBase : CustomHeaderBase
{
    protected const Int32 MinimumHeaderSize = 40;
    protected const Int32 ExtendedHeaderSize = 28;
    private UInt32 _channelId;
    private UInt32 _sequenceNumber;
    private UInt32 _timestamp;    

    public UInt32 ChannelId
    {
        get { return _channelId; }
        private set { _channelId = value; }
    }
    public UInt32 SequenceNumber
    {
        get { return _sequenceNumber; }
        private set { _sequenceNumber = value; }
    }
    public UInt32 Timestamp
    {
        get { return _timestamp; }
        private set { _timestamp = value; }
    }

    public override int MinRecievedBytes
    {
        get
        {
            return MinimumHeaderSize;
        }
    }

    public override bool IsCorrect()
    {
        return true;
    }

    protected override void _Initialize(Byte[] buffer, int offset)
    {
        // HeaderId is reused when it already has the signature's length, otherwise reallocated,
        // before the signature bytes at offset are copied in.
        if (HeaderId == null || HeaderId.Length != Signature.Length)
        {
            HeaderId = new Byte[Signature.Length];
        }
        Buffer.BlockCopy(buffer, offset, HeaderId, 0, HeaderId.Length);
        var position = offset + Signature.Length;


        HeaderLength = ((IByteReader)_byteReader).ReadInt32(buffer, position);
        position += 4;
        PayloadLength = ((IByteReader)_byteReader).ReadInt32(buffer, position);
        // Packet size is header plus payload, e.g. 40 + 1000 = 1040.
        PacketLength = PayloadLength + HeaderLength;
        position += 4;

        ChannelId = ((IByteReader)_byteReader).ReadUInt32(buffer, position);
        position += 4;
        SequenceNumber = ((IByteReader)_byteReader).ReadUInt32(buffer, position);
        position += 4;
        Timestamp = ((IByteReader)_byteReader).ReadUInt32(buffer, position);
    }

    protected ByteReader
        _byteReader = new ByteReader();
}
