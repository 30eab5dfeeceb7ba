/*
 * Holds two NVR pieces: an archive provider whose only change from its base is that it opens a
 * LiveStreamConnection for streaming, and a parser for the custom header that precedes each
 * packet. The parser reads an 8-byte prefix whose four bytes at offset 4 give the length of the
 * rest of the packet. It then walks optional blocks: a 28-byte pack block, then either a 76-byte
 * frame block, which supplies frame length, channel and payload type, or an alarm block. Whatever
 * follows the last recognised block counts as payload.
 */
using System;


using System.Net.Sockets;

using Gardalor.RealTimeFrameProviding;

using Basic.Parsing.TransportLevel.Custom;

using MideDor.DevCon.CALLEVEL.NVR.NVR_3253.Video;

internal class ArchiveStreamProvider : ArchiveProviderBase2
{
    public ArchiveStreamProvider(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams) :
        base(conParams, archiveSubParams)
    {

    }
    protected override PsiaChannelClient CreateStreamConnection()
    {
        return new LiveStreamConnection(conParams, null);
    }
}

internal class NVR_3253_RTP_Custom_Header : CustomHeaderBase {

    public const int NoChannel = -1;
    private const int headerPart = 8;

    private const int CPackLength = 28;
    private const int Csignature1Length = 76;
    private const int CsignatureLiveLength = 112;

    private const int PacketTotalLength = 4;

    private const int MeasureFrameLenght = 24;
    private const int MeasureChannelIndex = 40;
    private const int MeasurePlayloadType = 20;

    private NVR_E_Series_PayloadType payloadType;

    /// <summary>
    /// 112 is 8 + 28 + 76, the prefix plus the pack block plus the frame block, so the longest
    /// header this parser can walk is already present before _Initialize reads it.
    /// </summary>
    public override Int32 MinRecievedBytes => CsignatureLiveLength;

    public override Byte[] Signature => signature;
    private static readonly Byte[] signature = new Byte[] { 0x31, 0x31, 0x31, 0x31 };

    private static readonly Byte[] PackHeader = new Byte[] { 0x50, 0x41, 0x43, 0x4B };
    private static readonly Byte[] FrameHeader = new Byte[] { 0x01, 0x00, 0x00, 0x0A };
    private static readonly Byte[] AlarmHeader = new Byte[] { 0x02, 0x00, 0x00, 0x09 };

    public override bool IsCorrect() {
        return true;
    }

    public NVR_E_Series_PayloadType PayloadType { get => payloadType; private set => payloadType = value; }

    /// <summary>
    /// Every field is reset first because the same instance may be initialised again. Defaults
    /// describe a bare packet: no channel, not a frame start, Unknown payload.
    /// </summary>
    protected override void _Initialize(Byte[] buffer, Int32 beginOffset) {
        PayloadType = NVR_E_Series_PayloadType.Unknown;

        HeaderLength = headerPart;

        int rawPacketLength = bytesUtilities.ConvertFourBytesToInt(buffer, beginOffset + 4);
        // The length field counts only bytes after the 8-byte prefix, so a raw value of 1000 gives
        // PacketLength 1008.
        PacketLength = rawPacketLength + HeaderLength;

        IsFirstPacketInFrame = false;

        ChannelIndex = NoChannel;

        // The pack block is looked for right after the prefix. When it matches, HeaderLength
        // becomes 36, so the frame and alarm checks below look past it.
        if (RtspResponseParser.CompareByteArrays(PackHeader, 0, PackHeader.Length,
                                                 buffer, beginOffset + HeaderLength, PackHeader.Length)) {

            HeaderLength += CPackLength;

        }

        if (RtspResponseParser.CompareByteArrays(FrameHeader,
                                0, FrameHeader.Length,
                                buffer, beginOffset + HeaderLength, FrameHeader.Length)) {

            IsFirstPacketInFrame = true;
            // The frame length, payload type and channel are read at offsets 24, 20 and 40 from
            // the start of the frame block. These offsets depend on HeaderLength not yet including
            // the 76 bytes added below.
            FrameLength = bytesUtilities.ConvertFourBytesToInt(buffer, beginOffset + HeaderLength + MeasureFrameLenght);
            ChannelIndex = buffer[beginOffset + HeaderLength + MeasureChannelIndex];

            // Any byte other than the Video or Audio codes leaves the payload as Unknown, even
            // though a frame block was found.
            switch (buffer[beginOffset + HeaderLength + MeasurePlayloadType]) {
                case (Byte)NVR_E_Series_PayloadType.Video:
                    payloadType = NVR_E_Series_PayloadType.Video;
                    break;
                case (Byte)NVR_E_Series_PayloadType.Audio:
                    payloadType = NVR_E_Series_PayloadType.Audio;
                    break;
                default:
                    payloadType = NVR_E_Series_PayloadType.Unknown;
                    break;
            }

            // After this step the header is 84 bytes without a pack block, or 112 with one.
            HeaderLength += Csignature1Length;

        } else if (RtspResponseParser.CompareByteArrays(AlarmHeader,
                                0, AlarmHeader.Length,
                                buffer, beginOffset + HeaderLength, AlarmHeader.Length) ) {

            // An alarm block does not grow HeaderLength and leaves ChannelIndex at NoChannel, so
            // the alarm block itself is counted in the payload.
            PayloadType = NVR_E_Series_PayloadType.Detection;
        }

        // For example, a raw length of 1000 with both pack and frame blocks gives 1008 - 112 = 896
        // payload bytes.
        PayloadLength = PacketLength - HeaderLength;
    }

    private readonly IByteReader bytesUtilities = new ByteReader();

}
