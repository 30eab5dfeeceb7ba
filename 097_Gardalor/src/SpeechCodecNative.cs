/*
 * Cdecl bindings into the native ippSpeechDecoder library, with separate decoder and encoder sets.
 * Each init function returns an IntPtr that its getframe and finalize functions take first. The
 * getframe functions for both directions share one signature.
 */
using System;
using System.Runtime.InteropServices;

using QuabeTec.PlatformInvoke;
using Gardalor.Frames.Sound;

public static class SpeechCodecNative
{
    private const string LibraryName = "ippSpeechDecoder";

    /// <summary>
    /// The decoder takes two Int32 settings between the GStandart and GBitOrder enums, while
    /// EncoderInit takes only one.
    /// </summary>
    [DllImport("ippSpeechDecoder", EntryPoint = "decoder_init", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr DecoderInit(GStandart p0, Int32 p1, Int32 p2, GBitOrder p3);

    /// <summary>
    /// p3 receives a native address, so the caller copies p4 bytes out of it with Marshal.Copy or
    /// unsafe code.
    /// </summary>
    [DllImport("ippSpeechDecoder", EntryPoint = "decoder_getframe", CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 DecoderGetFrame(IntPtr p0, IntPtr p1, Int32 p2, out IntPtr p3, out Int32 p4);

    [DllImport("ippSpeechDecoder", EntryPoint = "decoder_finalize", CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 DecoderFinalize(IntPtr p0);

    [DllImport("ippSpeechDecoder", EntryPoint = "encoder_init", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr EncoderInit(GStandart p0, Int32 p1, GBitOrder p2);

    [DllImport("ippSpeechDecoder", EntryPoint = "encoder_getframe", CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 EncoderGetFrame(IntPtr p0, IntPtr p1, Int32 p2, out IntPtr p3, out Int32 p4);

    [DllImport("ippSpeechDecoder", EntryPoint = "encoder_finalize", CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 EncoderFinalize(IntPtr p0);
}
