/*
 * Adapts an FFmpegFrameDecoder to the ExtendableDecoderBase contract: the constructor accepts only
 * three RGB/BGR pixel formats and builds the decoder, and every member then forwards to it. Both
 * frame overloads go to the same decoder.TryDecodeFrame call, TryDecode fetches a decoded frame as
 * Bgr24, Reset calls Release, and Dispose disposes the decoder.
 */
using System;
using Gardalor;
using Gardalor.PlatformInvoke.FFmpeg;

internal class Mpeg4DecoderWrapper : ExtendableDecoderBase, IDisposable
{
    /// <summary>
    /// Created once in the constructor and disposed by this wrapper's Dispose.
    /// </summary>
    private readonly FFmpegFrameDecoder decoder;

    public override byte[] SpecInitData =>
            decoder.SpecInitData;

    public override bool IsAvailable =>
            decoder.IsInitialized;

    public Mpeg4DecoderWrapper(
            McPixelFormats pixelFormat,
            IppScaleQuality scaleQuality,
            FrameSize targetSize)
    {
        // Any other format throws before the decoder is created, so a constructed wrapper always
        // has one of these three.
        if (pixelFormat != McPixelFormats.Rgb24 && pixelFormat != McPixelFormats.Rgb32
                                        && pixelFormat != McPixelFormats.Bgr24)
        {
            throw new ArgumentException(
                    $"use pixel formats: {McPixelFormats.Rgb24} or {McPixelFormats.Rgb32} or {McPixelFormats.Bgr24}");
        }

        decoder =
            new FFmpegFrameDecoder(FFmpegCodecId.H264, pixelFormat, scaleQuality, targetSize);
    }

    public override int Initialize(byte[] data) =>
            decoder.Initialize(data);


    public override bool TryDecodeFrame(
            IReferencedBytes data,
            ref VideoRequiredTypes requiredTypes,
            ref DecodedFrame2 frame,
            ref EncodedPacket packet,
            FrameSize targetSize) =>
            decoder.TryDecodeFrame(
                    data,
                    ref requiredTypes,
                    ref frame,
                    ref packet,
                    targetSize);

    public override bool TryDecodeFrameRaw(
            IReferencedBytes data,
            ref VideoRequiredTypes requiredTypes,
            ref DecodedFrame2 frame,
            ref EncodedPacket packet,
            FrameSize targetSize) =>
            decoder.TryDecodeFrame(
                    data,
                    ref requiredTypes,
                    ref frame,
                    ref packet,
                    targetSize);

    /// <summary>
    /// Asks for Bgr24 whatever pixelFormat the constructor received, and passes buffer and length
    /// through by reference.
    /// </summary>
    public override bool TryDecode(
            ref byte[] buffer,
            ref int length,
            FrameSize targetSize) =>
            decoder.TryGetDecodedFrame(
                    ref buffer,
                    ref length,
                    targetSize,
                    McPixelFormats.Bgr24);

    public override void Reset() => decoder.Release();

    public void Dispose() => decoder.Dispose();
}
