/*
 * Declares cdecl P/Invoke entry points into the ippMP3Decoder native library. decoder_init returns
 * a handle, which decoder_getframe and decoder_finalize then take as their first argument.
 */
using System;
using System.Runtime.InteropServices;

public static class Mp3NativeMethods
{
    private const string LibraryName = "ippMP3Decoder";

    // Методы
    [DllImport("ippMP3Decoder", EntryPoint = "decoder_init", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr decoder_init();

    /// <summary>
    /// Decodes from an input pointer and length; the decoded output pointer, its size, the sample
    /// rate, the channel count and the bit rate come back through out parameters.
    /// </summary>
    [DllImport("ippMP3Decoder", EntryPoint = "decoder_getframe", CallingConvention = CallingConvention.Cdecl)]
    public static extern int decoder_getframe(IntPtr decoder, IntPtr input, int inputLength, out IntPtr output, out int outputSize, out int sampleRate, out int channelCount, out int bitRate);

    [DllImport("ippMP3Decoder", EntryPoint = "decoder_finalize", CallingConvention = CallingConvention.Cdecl)]
    public static extern int decoder_finalize(IntPtr decoder);
}
