/*
 * Describes two packet headers for a parser built on CustomHeaderBase, each with a four-byte
 * signature and each deriving header, payload and packet lengths from the bytes at the header
 * start. MdPacketHeader frames the 12-byte-header packets that Keno_AlarmSubStream parses from its
 * alarm data stream. VideoFrameHeader reads a 32-byte header and, when the bytes after it begin
 * with a fixed label, also a frame header that enlarges HeaderLength and shrinks PayloadLength.
 * The frame index read from such a packet is kept in a field and reported for later packets too.
 */
using Basic.Parsing.TransportLevel.Custom;
using MideDor.DevCon.KENO.Models.KenoAlt.Video;

class MdPacketHeader : CustomHeaderBase
{
    private const int _headerLengthWithoutTagPacket = 12;
    private const int _payloadLengthOffset = 8;

    private readonly ByteOrderConverter _byteConverter = new ByteOrderConverter();

    public override int MinRecievedBytes
    {
        get { return _headerLengthWithoutTagPacket; }
    }

    public override byte[] Signature { get { return _signature; } }

    /// <summary>
    /// Accepts every header; no lengths or fields are checked here.
    /// </summary>
    public override bool IsCorrect()
    {
        return true; 
    }

    protected override void _Initialize(byte[] buffer, int headerStart)
    {
        this.HeaderLength = _headerLengthWithoutTagPacket;

        // For example, a payload length of 500 read at offset 8 gives PacketLength 512.
        this.PayloadLength = ((IByteConverter)this._byteConverter).GetIntFromByteArray(buffer, headerStart + _payloadLengthOffset);

        this.PacketLength = this.HeaderLength + this.PayloadLength;
    }

    private static readonly byte[] _signature = new byte[]
    {
        0x00,
        0x00,
        0x01,
        0xc7
    };
}


public class VideoFrameHeader : CustomHeaderBase
{
    private const int _headerLengthWithoutTagPacket = 32;
    private const int _frameHeaderLength = 24;
    private const int _iFrameHeaderLength = 32;

    public KenoAltFrameType FrameType;

    private uint _frameIndex;

    private readonly ByteOrderConverter _byteConverter = new ByteOrderConverter();

    private readonly byte[] _firstPacketLabel = new byte[] { 0x5A, 0x4C, 0x41, 0x56 };

    public override int MinRecievedBytes
    {
        get { return VideoFrameHeader._headerLengthWithoutTagPacket; }
    }

    public override byte[] Signature
    {
        get
        {
            return VideoFrameHeader._signature;
        }
    }

    public override bool IsCorrect()
    {
        return true;
    }

    protected override void _Initialize(byte[] buffer, int headerPosition)
    {
        int headerBegin = headerPosition;

        this.HeaderLength = VideoFrameHeader._headerLengthWithoutTagPacket;

        // The payload length sits at offset 4 here, and PacketLength is fixed from it before any
        // frame header is taken into account.
        this.PayloadLength = ((IByteConverter)this._byteConverter).GetIntFromByteArray(buffer, headerBegin + 4);
        this.PacketLength = this.PayloadLength + VideoFrameHeader._headerLengthWithoutTagPacket;
        
        //смещение всего от начала
        headerBegin += this.HeaderLength;

        this.IsFirstPacketInFrame = ByteSearch.AreEqual(buffer, headerBegin, this._firstPacketLabel.Length, this._firstPacketLabel, 0, this._firstPacketLabel.Length);

        // как будто-то бы, любой первый пакет в кадре - является пакетом, содержащим указание к началу фрейма, с указанием на то, какой тип, какой длины фрейм и имеющий ли он каким образом разделения (флаги)
        if (this.IsFirstPacketInFrame)
        {
            this.InitializeFrameHeader(buffer, headerBegin);
        }
        
        // Packets that do not start a frame keep the index of the last frame-starting packet
        // parsed by this instance.
        this.FrameIndex = this._frameIndex;

    }

    private void InitializeFrameHeader(byte[] buffer, int headerBegin)
    {
        this.FrameType = (KenoAltFrameType)buffer[headerBegin + 4];
        
        var headerSize = this.FrameType == KenoAltFrameType.FrameTypeI ? _iFrameHeaderLength : VideoFrameHeader._frameHeaderLength;
        this.HeaderLength += headerSize;
        this.PayloadLength -= headerSize;

        this._frameIndex = ((IByteConverter)this._byteConverter).GetUIntFromByteArray(buffer, headerBegin + 8);
        this.FrameLength = ((IByteConverter)this._byteConverter).GetIntFromByteArray(buffer, headerBegin + 12) - headerSize;
    }

    private static readonly byte[] _signature = new byte[]
    {
        0xBC,
        0x00,
        0x00,
        0x00
    };
}
