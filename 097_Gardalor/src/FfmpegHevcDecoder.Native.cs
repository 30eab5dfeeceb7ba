using System;
using Gardalor;
using QuabeTec.Decoders.Video.Common;
using Gardalor.PlatformInvoke.FFmpeg;

/// <summary>
/// The H.265 decoder the decoder factory gives the H.265 frames (FullBFrameData): FFmpeg's HEVC decoder, set up from
/// the stream's header the key frame carries, as the H.264 frames' FFmpeg decoder is.
/// </summary>
internal class FfmpegHevcDecoder : FullBFrameData, IDisposable
{
    private readonly NativeVideoDecoder _decoder;

    public override byte[] SpecInitData => _decoder.SpecInitData;

    public override bool IsInitialized => _decoder.IsInitialized;

    public FfmpegHevcDecoder(McPixelFormats pixelFormat, IppScaleQuality scaleQuality, Int32Size bufferSize)
    {
        _decoder = new NativeVideoDecoder(FFmpegCodecId.HEVC, pixelFormat, scaleQuality, bufferSize);
    }

    public override int Initialize(byte[] data)
    {
        return _decoder.Initialize(data);
    }

    public override DecodeStatus Decode(VideoPacket packet, VideoFormatInfo formatInfo, ref FrameTransferData frameData)
    {
        return _decoder.Decode(packet, formatInfo, ref frameData);
    }

    public override DecodeStatus DecodeFrame(VideoPacket packet, VideoFormatInfo formatInfo, ref FrameTransferData frameData)
    {
        return _decoder.Decode(packet, formatInfo, ref frameData);
    }

    public override DecodeStatus DecodeAndFlush(VideoPacket packet, VideoFormatInfo formatInfo, ref FrameTransferData frameData)
    {
        return _decoder.Decode(packet, formatInfo, ref frameData);
    }

    public override bool TryDecodeFrame(ref byte[] buffer, ref int length, Int32Size size)
    {
        return _decoder.TryCopyFrame(ref buffer, ref length, size, McPixelFormats.Format32bppPArgb);
    }

    public override void ReleaseDecoder()
    {
        _decoder.ReleaseDecoder();
    }

    public void Dispose()
    {
        _decoder.Dispose();
    }
}
