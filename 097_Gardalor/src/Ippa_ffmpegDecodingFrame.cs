/*
 * Defines the decoder base classes. DecoderBase gives each decode entry point a default that
 * reports no result, so a subclass overrides only the kind it supports. BufferedFrameDecoderBase
 * adds init-data setup, primary and secondary decode steps and a shared copy routine. That routine
 * moves a decoded payload into a frame buffer sized from fields that subclasses fill in.
 */
using System;
using Gardalor.PlatformInvoke.FFmpeg;
using Gardalor;
using Gardalor.Diagnostics;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.GraphicsMath;
using Gardalor.Log;
using Gardalor.Concurrency;

public abstract class DecoderBase : DecodingComponent
{
    /// <summary>
    /// The default reports no decoded frame and leaves buffer and stride as they were.
    /// </summary>
    public virtual bool TryGetDecodedFrame(ref byte[] buffer, ref int stride, FrameSize requiredSize)
    {
        return false;
    }

    /// <summary>
    /// A still-image (JPEG) decoder's whole decoding: the picture, its reduced copy and their sizes. Default returns
    /// false: a decoder of another kind decodes no such frame.
    /// </summary>
    public virtual bool DecodeFrame(IReferencedBytes frame, ref byte[] picture, ref byte[] scaledPicture, ref Ipp_JPEG_SAMPLING sampling, ref int channels, ref int scaledWidth, ref int scaledHeight, ref int width, ref int height, ref int reserved)
    {
        return false;
    }

    /// <summary>
    /// A still-image decoder's reduced picture alone. Default returns false, as DecodeFrame.
    /// </summary>
    public virtual bool TryDecodeFrame(IReferencedBytes frame, ref byte[] data, ref Ipp_JPEG_SAMPLING sampling, ref int channels, ref int width, ref int height)
    {
        return false;
    }
}

public abstract class SoftwareDecoderBase : DecoderBase
{
}

/// <summary>
/// Subclasses must set bufferWidth, bufferHeight, sourceWidth, rowPadding and, if not Bgr24,
/// pixelFormat before calling CopyOutputFrame, which reads all of them.
/// </summary>
public abstract class BufferedFrameDecoderBase : DecoderBase
{
    protected Int32 bufferWidth;
    protected Int32 bufferHeight;
    protected Int32 sourceWidth;
    protected Int32 rowPadding;

    public abstract byte[] SpecInitData { get; }
    public abstract bool HasPendingOutput { get; }

    private DecoderOptions options;
    public DecoderOptions Options
    {
        get => options;
        set => options = value;
    }

    public abstract Int32 Initialize(byte[] specInitData);
    public abstract bool TryDecodePrimary(IReferencedBytes data, ref VideoRequiredTypes requiredTypes, ref QuabeTec.DecodingServer.EncodedPacket packet, ref QuabeTec.DecodingServer.FrameBuffer frame, FrameSize requiredSize);
    public abstract bool TryDecodeSecondary(IReferencedBytes data, ref VideoRequiredTypes requiredTypes, ref QuabeTec.DecodingServer.EncodedPacket packet, ref QuabeTec.DecodingServer.FrameBuffer frame, FrameSize requiredSize);

    /// <summary>
    /// Fixed to true for every buffered decoder; a subclass can still override it.
    /// </summary>
    public override bool SupportsDirectOutput
    {
        get => true;
    }

    /// <summary>
    /// Sizes frame.data for bufferWidth by bufferHeight pixels at pixelFormat's bytes per pixel. It
    /// then copies packet.payload into frame.data, taking the source stride from sourceWidth and
    /// the destination stride from EnsureCapacity.
    /// </summary>
    protected void CopyOutputFrame(QuabeTec.DecodingServer.EncodedPacket packet, ref QuabeTec.DecodingServer.FrameBuffer frame)
    {
        int bytesPerPixel = PixelFormatInfo.GetBytesPerPixel(pixelFormat);
        BufferRange range = BufferMath.EnsureCapacity(frame.data, bufferWidth, bufferHeight, bytesPerPixel);
        // frame.data is replaced by the buffer EnsureCapacity returns, so the caller's frame holds
        // the buffer that was actually sized.
        frame.data = range.Buffer;
        int stride = range.Stride;

        ImageCopier.CopyFrame
            (
            packet.payload,
            frame.data,
            0,
            sourceWidth,
            rowPadding,
            BufferMath.GetStride(sourceWidth, bytesPerPixel),
            bufferWidth,
            bufferHeight,
            stride);
    }

    protected McPixelFormats pixelFormat = McPixelFormats.Bgr24;
}
