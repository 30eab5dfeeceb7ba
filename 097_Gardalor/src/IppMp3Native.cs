/*
 * Binds three Cdecl entry points of the native ippMP3Decoder library: decoder_init returns a
 * decoder handle, decoder_getframe decodes input through that handle, and decoder_finalize
 * releases it.
 */
using Gardalor;
using Gardalor.Proxies.PlatformInvoke.FFmpeg;
using System;

public static class IppMp3Native
{
    private const string DllName = "ippMP3Decoder";

    [System.Runtime.InteropServices.DllImport(DllName, EntryPoint = "decoder_init", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public static extern IntPtr decoder_init();

    /// <summary>
    /// Besides its Int32 status, returns through out parameters a native pointer to the output, its
    /// length, and the stream's frequency, channel count and bitrate.
    /// </summary>
    [System.Runtime.InteropServices.DllImport(DllName, EntryPoint = "decoder_getframe", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public static extern Int32 decoder_getframe(IntPtr decoder, IntPtr input, Int32 inputLength, out IntPtr output, out Int32 outputLength, out Int32 frequency, out Int32 channels, out Int32 bitrate);

    [System.Runtime.InteropServices.DllImport(DllName, EntryPoint = "decoder_finalize", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public static extern int decoder_finalize(IntPtr decoder);
}
