using QuabeTec.Decoders.Video.Common;

/// <summary>
/// The entry points of the H.264 decoders' contract (BFrameData) the IPP decoder's file does not hold: as the FFmpeg
/// H.264 decoder does, each runs the one native decode.
/// </summary>
internal partial class AlternativeH264IppDecoder
{
    public override DecodeStatus Decode(VideoPacket packet, VideoFormatInfo formatInfo, ref FrameTransferData frameData)
    {
        return DecodeFrame(packet, formatInfo, ref frameData);
    }

    public override DecodeStatus DecodeAndFlush(VideoPacket packet, VideoFormatInfo formatInfo, ref FrameTransferData frameData)
    {
        return DecodeFrame(packet, formatInfo, ref frameData);
    }
}
