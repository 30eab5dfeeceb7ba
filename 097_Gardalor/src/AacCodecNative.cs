/*
 * Cdecl bindings into the native ippAACDecoder library for AAC decoding and encoding. Each init
 * function returns an IntPtr, which is the type the matching getframe and finalize functions take
 * as their first argument. Results are returned as Int32 values, and output pointers and sizes
 * come back through out parameters.
 */
using System;
using System.Runtime.InteropServices;

using Gardalor.Sound;

public static class AacCodecNative
{
    private const string LibraryName = "ippAACDecoder";

    [DllImport("ippAACDecoder", EntryPoint = "decoder_init", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr decoder_init(AACFormat format);

    [DllImport("ippAACDecoder", EntryPoint = "decoder_config_to_format", CallingConvention = CallingConvention.Cdecl)]
    public static extern void decoder_config_to_format(AACFormat format, Int32 configData);

    [DllImport("ippAACDecoder", EntryPoint = "decoder_parse_rtp", CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 decoder_parse_rtp(IntPtr inBuffer, Int32 inSize, out Int32 outOffset, out Int32 outSize, AACSDPFields aacSdp);

    [DllImport("ippAACDecoder", EntryPoint = "decoder_getframe", CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 DecoderGetFrame(IntPtr p0, IntPtr p1, Int32 p2, out IntPtr p3, out Int32 p4);

    [DllImport("ippAACDecoder", EntryPoint = "decoder_finalize", CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 DecoderFinalize(IntPtr p0);

    [DllImport("ippAACDecoder", EntryPoint = "encoder_init", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr encoder_init(AACFormat format, out Int32 inFramesize);

    [DllImport("ippAACDecoder", EntryPoint = "encoder_getframe", CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 EncoderGetFrame(IntPtr p0, IntPtr p1, out IntPtr p2, out Int32 p3);

    [DllImport("ippAACDecoder", EntryPoint = "encoder_finalize", CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 EncoderFinalize(IntPtr p0);
}
