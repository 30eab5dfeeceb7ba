/*
 * Declares cdecl P/Invoke bindings to two native sound libraries, one for MP3 decoding and one for
 * speech decoding and encoding. Each follows the handle pattern: an init call returns an IntPtr
 * that the getframe calls use and that finalize takes at the end. The exported names repeat across
 * the libraries, and EntryPoint lets each class expose them under its own method names.
 */
using System;
using System.Runtime.InteropServices;
using QuabeTec.PlatformInvoke;
using Gardalor.Frames.Sound;

public static class IppMp3Native
{
    private const string Module = "ippMP3Decoder";

    [DllImport(Module, EntryPoint = "decoder_init", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr DecoderInit();

    /// <summary>
    /// MP3 init takes no format arguments, and this getframe call reports sample rate, channel
    /// count and bits per sample on every call.
    /// </summary>
    [DllImport(Module, EntryPoint = "decoder_getframe", CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 DecoderGetFrame(IntPtr handle, IntPtr inBuffer, Int32 inBufferSize, out IntPtr outBuffer, out Int32 outBufferSize, out Int32 sampleRate, out Int32 channels, out Int32 bitsPerSample);

    [DllImport(Module, EntryPoint = "decoder_finalize", CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 DecoderFinalize(IntPtr handle);
}

public static class IppSpeechNative
{
    private const string Module = "ippSpeechDecoder";

    /// <summary>
    /// The speech decoder fixes its standard, rate, frame size and bit order at init, while
    /// EncoderInit takes no frame size.
    /// </summary>
    [DllImport(Module, EntryPoint = "decoder_init", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr DecoderInit(GStandart standart, Int32 rate, Int32 frameSize, GBitOrder bitOrder);

    [DllImport(Module, EntryPoint = "decoder_getframe", CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 DecoderGetFrame(IntPtr handle, IntPtr inBuffer, Int32 inBufferSize, out IntPtr outBuffer, out Int32 outBufferSize);

    [DllImport(Module, EntryPoint = "decoder_finalize", CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 DecoderFinalize(IntPtr handle);

    [DllImport(Module, EntryPoint = "encoder_init", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr EncoderInit(GStandart standart, Int32 rate, GBitOrder bitOrder);

    [DllImport(Module, EntryPoint = "encoder_getframe", CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 EncoderGetFrame(IntPtr handle, IntPtr inBuffer, Int32 inBufferSize, out IntPtr outBuffer, out Int32 outBufferSize);

    [DllImport(Module, EntryPoint = "encoder_finalize", CallingConvention = CallingConvention.Cdecl)]
    public static extern Int32 EncoderFinalize(IntPtr handle);
}
