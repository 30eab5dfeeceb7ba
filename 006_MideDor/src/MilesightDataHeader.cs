/*
 * Parses the fixed 88-byte header in front of each media chunk: payload length at offset 52, codec
 * type at 56 and timestamp at 80, all read through PayloadLengthReader. MinRecievedBytes reports
 * the full header size and Signature the marker bytes. _Initialize fills the base lengths, picks
 * the codec object and stores the timestamp that the playback stream reads.
 */
using System;
using Basic.Parsing.TransportLevel.Custom;
using NalUnitValidator = H264VideoCodec;
using FrameBuffer6 = JpegVideoCodec;
using HevcVideoDecoder = HevcVideoCodec;

internal class MilesightDataHeader : CustomHeaderBase
{
    private const int HeaderLengthSize = 88;
    private const int PayloadLengthOffset = 52;
    private const int TransportSessionOffset = 56;
    private const int TimestampOffset = 80;

    private readonly PayloadLengthReader _masks = new PayloadLengthReader();

    private VideoCodec2 _codec;
    private uint _timestamp;

    private readonly byte[] _signature = {0x33, 0x22, 0x11, 0x00};
    public override int MinRecievedBytes => HeaderLengthSize;
    public override byte[] Signature => _signature;

    public override bool IsCorrect()
    {
        return true;
    }

    public VideoCodec2 Codec
    {
        get => _codec;
        private set => _codec = value;
    }

    public uint Timestamp
    {
        get => _timestamp;
        private set => _timestamp = value;
    }

    protected override void _Initialize(byte[] dataBuffer, int startIndex)
    {
        HeaderLength = HeaderLengthSize;
        PayloadLength = _masks.ReadInt32(dataBuffer, startIndex + PayloadLengthOffset);
        // For example, a payload of 1000 bytes gives a packet length of 1088.
        PacketLength = PayloadLength + HeaderLength;
        var transportType = _masks.ReadInt32(dataBuffer, startIndex + TransportSessionOffset);
        SetTransportSession(transportType);
        Timestamp = _masks.ReadUInt32(dataBuffer, startIndex + TimestampOffset);
    }

    /// <summary>
    /// When the same instance is initialized again with an unchanged type, the existing codec
    /// object is kept; a new one is created only when the type changes.
    /// </summary>
    private void SetTransportSession(int transportType)
    {
        switch (transportType)
        {
            case 0:
                if (Codec is NalUnitValidator)
                    return;
                Codec = new NalUnitValidator(false);
                break;
            case 1:
                if (Codec is FrameBuffer6)
                    return;
                Codec = new FrameBuffer6();
                break;
            case 3:
                if (Codec is HevcVideoDecoder)
                    return;
                Codec = new HevcVideoDecoder();
                break;
            // Any type other than 0, 1 or 3, including 2, throws NotSupportedException.
            default:
                throw new NotSupportedException($"Unknown video codec type in Milesight data: {transportType}");
        }
    }
}
