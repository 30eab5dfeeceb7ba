/*
 * Cdecl P/Invoke bindings into the native ippMP3Decoder library: a parameterless init that returns
 * a handle, a frame call and a finalize call.
 */
using System.Runtime.InteropServices;

public static class Mp3DecoderNative
{
    private const string LibraryName = "ippMP3Decoder";

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern System.IntPtr decoder_init();
    

    /// <summary>
    /// Besides the output pointer and size, it reports the channel count, frequency and bits per
    /// channel through out parameters.
    /// </summary>
    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int decoder_getframe(System.IntPtr decoderIn, System.IntPtr frameIn, int frameInSize, out System.IntPtr data, out int size, out int channels, out int frequency, out int bitsPerChanel);

    [DllImport(LibraryName, CallingConvention = CallingConvention.Cdecl)]
    public static extern int decoder_finalize(System.IntPtr decoderIn);
}
