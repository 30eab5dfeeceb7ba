/*
 * Decodes MPEG-4 Simple video by forwarding every call to a NativeVideoDecoder created for
 * FFmpegCodecId.MPEG4_SIMPLE. The constructor initializes it with defaults, so it can decode
 * without stream init data.
 */
using System;
using Gardalor;
using QuabeTec.Decoders.Video.Common;
using Gardalor.PlatformInvoke.FFmpeg;

internal class FfmpegSimpleDecoder : ExtendedDecoderBase, IDisposable
{
    private readonly NativeVideoDecoder _decoder;

    public override bool IsSupported => true;

    public FfmpegSimpleDecoder(McPixelFormats pixelFormat, IppScaleQuality scaleQuality, Int32Size bufferSize)
    {
        _decoder = new NativeVideoDecoder(FFmpegCodecId.MPEG4_SIMPLE, pixelFormat, scaleQuality, bufferSize);
        _decoder.InitializeDefault();
    }

    public DecodeStatus Decode(VideoPacket packet, VideoFormatInfo formatInfo, ref FrameTransferData frameData)
    {
        return _decoder.Decode(packet, formatInfo, ref frameData);
    }

    public override bool TryDecodeFrame(ref byte[] buffer, ref int length, Int32Size size)
    {
        // The copy always asks for 32-bit premultiplied ARGB, whatever pixel format the
        // constructor received.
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
