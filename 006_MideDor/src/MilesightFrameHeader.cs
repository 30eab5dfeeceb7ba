/*
 * Reads a fixed 88-byte packet header located by its four-byte signature. Payload length, codec
 * identifier and camera timestamp are read at fixed offsets from the header start. The codec
 * identifier selects the codec object the header exposes.
 */
using System;
using Basic.Parsing.TransportLevel.Custom;

class MilesightFrameHeader : CustomHeaderBase
{
    public override int MinRecievedBytes
    {
        get { return _minBytes; }
    }

    public override byte[] Signature
    {
        get { return _pattern; }
    }

    public override Boolean IsCorrect() => true;

    public EncoderSettings Codec { get; private set; }

    public uint Timestamp { get; private set; }

    const int _minBytes = 88;

    readonly IByteReader _byteReader = new ByteReader();

    const int _payloadOffset = 52;
    const int _VideoCodec = 56;
    const int _timestampOffset = 80;

    readonly byte[] _pattern = { 0x33, 0x22, 0x11, 0x00 };

    void HandleVideoCodecInfo(int videoCodecInfo)
    {
        switch (videoCodecInfo)
        {
            case 0:
                // An unchanged codec identifier keeps the existing codec instance, so consecutive
                // packets share one object; identifiers other than 0, 1 and 3 throw
                // NotSupportedException.
                if (Codec is NalUnitValidator) return;
                Codec = new NalUnitValidator(false);
                break;

            case 1:
                if (Codec is ChunkForwarder) return;
                Codec = new ChunkForwarder();
                break;

            case 3:
                if (Codec is ProprietaryVideoCodec) return;
                Codec = new ProprietaryVideoCodec();
                break;

            default:
                throw new NotSupportedException(
                    $"Unknown video codec type in Milesight data: {videoCodecInfo}");
        }
    }

    protected override void _Initialize(Byte[] data, Int32 offset)
    {
        HeaderLength = _minBytes;
        PayloadLength = _byteReader.ReadInt32(data, offset + _payloadOffset);
        // Example: a payload of 1000 gives a packet length of 1088, header included.
        PacketLength = PayloadLength + HeaderLength;

        int videoCodecInfo = _byteReader.ReadInt32(data, offset + _VideoCodec);
        HandleVideoCodecInfo(videoCodecInfo);

        Timestamp = _byteReader.ReadUInt32(data, offset + _timestampOffset);
    }
}
