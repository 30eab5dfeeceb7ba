/*
 * Cdecl bindings into the native ippMP3Decoder library. DecoderInit takes no arguments and returns
 * an IntPtr, which DecoderGetFrame and DecoderFinalize take first. DecoderGetFrame returns a
 * native pointer and four Int32 values through out parameters.
 */
using System;
using System.Runtime.InteropServices;

public static class Mp3DecoderNative
{
    private const string LibraryName = "ippMP3Decoder";

    [DllImport("ippMP3Decoder", EntryPoint = "decoder_init", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr DecoderInit();

    [DllImport("ippMP3Decoder", EntryPoint = "decoder_getframe", CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 DecoderGetFrame(IntPtr p0, IntPtr p1, Int32 p2, out IntPtr p3, out Int32 p4, out Int32 p5, out Int32 p6, out Int32 p7);

    [DllImport("ippMP3Decoder", EntryPoint = "decoder_finalize", CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 DecoderFinalize(IntPtr p0);
}
