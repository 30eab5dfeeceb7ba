/*
 * Provides an abstract base for video decoders and the cdecl bindings to a native libav-based
 * library. Subclasses supply configuration and per-frame decoding. They also set the frame
 * geometry and pixel format that the shared CopyFrameOut routine uses to copy a decoded frame into
 * a packet. Every native binding except GetPicInfo takes the decoder context by ref, so the native
 * side can both read and replace the handle.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor;
using Gardalor.PlatformInvoke.FFmpeg;

public abstract class DecoderBase2 : DecodeContext
{
    /// <summary>
    /// Output size in pixels, passed both to the allocator that sizes the destination and to the
    /// pixel copy.
    /// </summary>
    protected int FrameWidth;
    protected int FrameHeight;
    /// <summary>
    /// Describe the source row layout and go to CopyPixels unchanged; GetRowLength also derives the
    /// copied row length from Stride.
    /// </summary>
    protected int Stride;
    protected int RowOffset;
    private DecodedFrameBase _context;

    #region Public members

    public abstract byte[] HeaderBytes { get; }

    public abstract bool IsConfigured { get; }

    public abstract int Configure(byte[] extra_data);

    public abstract bool TryDecodeFrame(IReferencedBytes inputBuf, ref VideoRequiredTypes expectedData, ref FrameBuffer output, ref PacketBuffer packet, FrameSize frameSize);

    public abstract bool TryProcessFrame(IReferencedBytes inputBuf, ref VideoRequiredTypes expectedData, ref FrameBuffer output, ref PacketBuffer packet, FrameSize frameSize);

    public DecodedFrameBase Context { get { return _context; } set { _context = value; } }

    public override bool HasFrameOutput { get { return true; } }

    /// <summary>
    /// The default leaves header and headerLength untouched and returns false, so only overriding
    /// subclasses parse headers.
    /// </summary>
    public virtual bool TryParseHeader(ref byte[] header, ref int headerLength, FrameSize frameSize)
    { return false; }

    #endregion

    #region Common inplementation

    /// <summary>
    /// Copies into whatever buffer EnsureBuffer returns for the current size and format, using that
    /// slice's stride for the destination.
    /// </summary>
    protected void CopyFrameOut(FrameBuffer source, ref PacketBuffer packet)
    {
        int bytesPerPixel = PixelFormatHelper.GetBytesPerPixel(PixelFormat);
        BufferSlice slice = FrameBufferAllocator.EnsureBuffer(packet.Data, FrameWidth, FrameHeight, bytesPerPixel);
        // The new buffer is stored in the by-ref packet before copying, so the caller keeps the
        // array that actually receives the pixels.
        packet.Data = slice.Buffer;
        int destinationStride = slice.Stride;

        // The source uses Stride and RowOffset, while the destination uses the allocator's stride,
        // and the two need not be equal.
        ImageConverter.CopyPixels(source.Pixels, packet.Data, 0, Stride, RowOffset, FrameBufferAllocator.GetRowLength(Stride, bytesPerPixel), FrameWidth, FrameHeight, destinationStride);
    }

    #endregion

    /// <summary>
    /// Defaults to GRAY, so for a subclass that never sets this, CopyFrameOut sizes buffers by
    /// GRAY's bytes per pixel.
    /// </summary>
    protected McPixelFormats PixelFormat = McPixelFormats.GRAY;

    protected DecoderBase2()
    { }
}

static class McLibavNative
{
    private const string Module = "McLibav";

    #region Native methods

    [DllImport(Module, CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 CreateEX(ref IntPtr avContext, FFmpegCodecId codec);

    [DllImport(Module, CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 SetOutFrameFormat(ref IntPtr avContext, SwsFlags swsFlags, FFmpegPixelFormat pixelFormat, Int32 outWidth, Int32 outHeight);

    [DllImport(Module, CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 Init(ref IntPtr avContext);

    [DllImport(Module, CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 GetWidth(ref IntPtr avContext);

    [DllImport(Module, CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 GetHeight(ref IntPtr avContext);

    [DllImport(Module, CallingConvention = CallingConvention.Cdecl)]
    public static extern FFmpegPixelFormat GetOutPixelFormat(ref IntPtr avContext);

    [DllImport(Module, CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 SetInputBuffer(ref IntPtr avContext, IntPtr inBuffer, UInt32 inBufferSize);

    [DllImport(Module, CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 SetExtradataBuffer(ref IntPtr avContext, IntPtr inBuffer, UInt32 inBufferSize);

    [DllImport(Module, CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 Decode(ref IntPtr avContext);

    [DllImport(Module, CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 GetOutBufferSize(ref IntPtr avContext);

    /// <summary>
    /// Size query and fill are separate calls, so a caller can allocate a buffer of
    /// GetOutBufferSize bytes before it is filled.
    /// </summary>
    [DllImport(Module, CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 FillOutBuffer(ref IntPtr avContext, IntPtr outBuffer, UInt32 outBufferSize);

    [DllImport(Module, CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 FreeDecoder(ref IntPtr avContext);

    /// <summary>
    /// GetPicInfo takes a raw pointer instead of the context, and its bool return uses the default
    /// four-byte marshalling.
    /// </summary>
    [DllImport(Module, CallingConvention = CallingConvention.Cdecl)]
    public static extern bool GetPicInfo(IntPtr ppicinfo);

    [DllImport(Module, CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 GetOriginalWidth(ref IntPtr avContext);

    [DllImport(Module, CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 GetOriginalHeight(ref IntPtr avContext);

    #endregion
}
