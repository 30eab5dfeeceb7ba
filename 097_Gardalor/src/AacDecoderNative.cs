/*
 * Declares Cdecl P/Invoke entry points into the native ippAACDecoder library for AAC decoding and
 * encoding. Each side has init, getframe and finalize calls, and init returns an opaque IntPtr
 * handle.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.Sound;

public static class AacDecoderNative
{
    private const string LibraryName = "ippAACDecoder";

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr decoder_init(AACFormat format);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern void decoder_config_to_format(AACFormat format, int configData);

    /// <summary>
    /// Takes an unmanaged input pointer and its size, and reports an offset and a size through out
    /// parameters next to the int result; it takes no decoder handle.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int decoder_parse_rtp(IntPtr inBuffer, int inSize, out int outOffset, out int outSize, AACSDPFields aacSdp);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int decoder_getframe(IntPtr decoderIn, IntPtr frameIn, int frameInSize, out IntPtr data, out int size);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int decoder_finalize(IntPtr decoderIn);

    /// <summary>
    /// Reports inFramesize through an out parameter next to the handle; encoder_getframe, unlike
    /// decoder_getframe, takes no input size argument.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr encoder_init(AACFormat format, out int inFramesize);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int encoder_getframe(IntPtr encoderIn, IntPtr frameIn, out IntPtr data, out int size);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int encoder_finalize(IntPtr encoderIn);
}
