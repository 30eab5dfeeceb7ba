/*
 * Adapts an FFmpegFrameDecoder fixed to H.264 to the VideoDecoderBase contract, and every member
 * forwards to that one frame decoder. TryDecodeFrame and TryDecodeFrameRaw with a caller frame
 * pass identical arguments. The two overloads without a frame decode into the private
 * _resampledFrame with FrameSize.Empty. TryDecode always asks for r08g08b08_0 pixels, whatever
 * format the constructor was given.
 */
using System;
using Gardalor;
using Gardalor.PlatformInvoke.FFmpeg;
using PixelFormat = Gardalor.McPixelFormats;

class FFmpegVideoDecoder : VideoDecoderBase, IDisposable
{
    private readonly FFmpegFrameDecoder _frameDecoder;
    /// <summary>
    /// Passed by ref to the frame decoder by the overloads without a caller frame, so their output
    /// lands in this field and is kept across calls instead of being returned.
    /// </summary>
    private DecodedFrame2 _resampledFrame =
        default(DecodedFrame2);


    public FFmpegVideoDecoder(
        PixelFormat resultPixelFormat,
        IppScaleQuality scaleQuality,
        FrameSize destColor
        )
    {
        // The codec id is fixed; the caller sets only the output pixel format, scale quality and
        // size.
        _frameDecoder = new FFmpegFrameDecoder(
            FFmpegCodecId.FF_CODEC_ID_H264,
            resultPixelFormat,
            scaleQuality,
            destColor
            );
    }


    public override Byte[] SpecInitData
    {
        get { return _frameDecoder.SpecInitData; }
    }


    public override Boolean IsAvailable
    {
        // Availability is the frame decoder's initialized state, so it depends on a successful
        // Initialize call.
        get { return _frameDecoder.IsInitialized; }
    }


    public override Int32 Initialize(Byte[] client)
    {
        return _frameDecoder.Initialize(client);
    }


    public override Boolean TryDecodeFrame(
        IReferencedBytes referencedBytes,
        ref VideoRequiredTypes requiredTypes,
        ref DecodedFrame2 frame,
        ref EncodedPacket viewOptions,
        FrameSize destColor
        )
    {
        return _frameDecoder.TryDecodeFrame(
            referencedBytes,
            ref requiredTypes,
            ref frame,
            ref viewOptions,
            destColor
            );
    }


    /// <summary>
    /// This passes the same arguments to the same call as the TryDecodeFrame overload above, so
    /// both give the same results.
    /// </summary>
    public override Boolean TryDecodeFrameRaw(
        IReferencedBytes referencedBytes,
        ref VideoRequiredTypes requiredTypes,
        ref DecodedFrame2 frame,
        ref EncodedPacket viewOptions,
        FrameSize destColor
        )
    {
        return _frameDecoder.TryDecodeFrame(
            referencedBytes,
            ref requiredTypes,
            ref frame,
            ref viewOptions,
            destColor
            );
    }


    public override Boolean TryDecodeFrame(
        IReferencedBytes referencedBytes,
        ref VideoRequiredTypes requiredTypes,
        ref EncodedPacket viewOptions
        )
    {
        // FrameSize.Empty is passed in place of a caller size.
        return _frameDecoder.TryDecodeFrame(
            referencedBytes,
            ref requiredTypes,
            ref _resampledFrame,
            ref viewOptions,
            FrameSize.Empty
            );
    }


    /// <summary>
    /// This is the same call as the three-argument TryDecodeFrame, writing into the same shared
    /// field.
    /// </summary>
    public override Boolean TryDecodeFrameInto(
        IReferencedBytes referencedBytes,
        ref VideoRequiredTypes requiredTypes,
        ref EncodedPacket viewOptions
        )
    {
        return _frameDecoder.TryDecodeFrame(
            referencedBytes,
            ref requiredTypes,
            ref _resampledFrame,
            ref viewOptions,
            FrameSize.Empty
            );
    }


    public override Boolean TryDecode(
        ref Byte[] compressedBytes,
        ref Int32 realDataLength,
        FrameSize destColor
        )
    {
        // The pixel format is fixed here rather than taken from the constructor's
        // resultPixelFormat.
        return _frameDecoder.TryGetDecodedFrame(
            ref compressedBytes,
            ref realDataLength,
            destColor,
            PixelFormat.r08g08b08_0
            );
    }


    public override void Reset()
    {
        // Reset maps to Release on the frame decoder, while Dispose calls the frame decoder's
        // Dispose.
        _frameDecoder.Release();
    }


    public void Dispose()
    {
        _frameDecoder.Dispose();
    }
}
