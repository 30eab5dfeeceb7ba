/*
 * Adapts an MJPEG-configured FFmpegFrameDecoder to the FrameDecoderAdapter interface by forwarding
 * every call to that inner decoder. The constructor creates and initializes it. TryDecodeFrame
 * feeds it a frame, TryDecode then pulls the decoded picture out, Reset releases it and Dispose
 * disposes it.
 */
using System;

class DecoderWrapper : FrameDecoderAdapter, IDisposable
{
    private readonly FFmpegFrameDecoder m_JpegIpp;

    public override bool IsBusy
    {
        get
        {
            return true;
        }
    }

    public DecoderWrapper(Gardalor.McPixelFormats pixelFormat, Gardalor.IppScaleQuality scaleQuality, FrameSize frameSize)
    {
        m_JpegIpp = new FFmpegFrameDecoder(Gardalor.PlatformInvoke.FFmpeg.FFmpegCodecId.FF_CODEC_ID_MJPEG, pixelFormat, scaleQuality, frameSize);
        // Initialization runs inside the constructor with a fixed three-byte array, so the wrapper
        // is ready for TryDecodeFrame as soon as it is constructed.
        m_JpegIpp.Initialize(EmptyInitData);
    }

    public bool TryDecodeFrame(Gardalor.IReferencedBytes MainFrame, ref Gardalor.VideoRequiredTypes RequiredVideo, ref DecodedFrame2 DecodedFrame,
        ref EncodedPacket Packet, FrameSize frameSize)
    {
        return m_JpegIpp.TryDecodeFrame(MainFrame, ref RequiredVideo, ref DecodedFrame, ref Packet, frameSize);
    }

    public override bool TryDecode(ref byte[] OutBuffer, ref int DecodedSize, FrameSize frameSize)
    {
        // The picture is always requested as BGR24, whatever pixel format was given to the
        // constructor.
        return m_JpegIpp.TryGetDecodedFrame(ref OutBuffer, ref DecodedSize, frameSize, (Gardalor.McPixelFormats)McPixelFormat.McPixelFormatBGR24);
    }

    public override void Reset()
    {
        m_JpegIpp.Release();
    }

    public void Dispose()
    {
        m_JpegIpp.Dispose();
    }

    private static readonly byte[] EmptyInitData = new byte[3];
}
