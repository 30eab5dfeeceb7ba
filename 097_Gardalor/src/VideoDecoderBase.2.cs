/*
 * Adds two abstract decode methods that take no target frame or size to ScaledFrameDecoder;
 * FFmpegVideoDecoder implements both the same way, decoding into its own stored frame.
 */
using System;
using Gardalor;

abstract class VideoDecoderBase : ScaledFrameDecoder
{
    public abstract Boolean TryDecodeFrame(
        IReferencedBytes referencedBytes,
        ref VideoRequiredTypes requiredTypes,
        ref EncodedPacket viewOptions
        );


    public abstract Boolean TryDecodeFrameInto(
        IReferencedBytes referencedBytes,
        ref VideoRequiredTypes requiredTypes,
        ref EncodedPacket viewOptions
        );
}
