/*
 * Cdecl P/Invoke bindings into the native ippSpeechDecoder library, with matching decoder and
 * encoder init, getframe and finalize calls over opaque IntPtr handles.
 */
using System;
using System.Runtime.InteropServices;
using QuabeTec.PlatformInvoke;

public static class SpeechDecoderNative
{
    private const string LibraryName = "ippSpeechDecoder";

    /// <summary>
    /// The decoder is set up with a standard, a frame size, a bitrate and a bit order, whereas
    /// encoder_init takes no frame size.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr decoder_init(GStandart standard, int frameSize, int bitrate, Gardalor.Frames.Sound.GBitOrder bitOrder);

    /// <summary>
    /// Both getframe calls take an input pointer and size and return a native pointer and a size
    /// through out parameters.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int decoder_getframe(IntPtr decoderIn, IntPtr frameIn, int frameInSize, out IntPtr data, out int size);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int decoder_finalize(IntPtr decoderIn);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr encoder_init(GStandart standard, int bitrate, Gardalor.Frames.Sound.GBitOrder bitOrder);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int encoder_getframe(IntPtr encoderIn, IntPtr frameIn, int frameInSize, out IntPtr data, out int size);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int encoder_finalize(IntPtr encoderIn);
}
