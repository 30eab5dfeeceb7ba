/*
 * Declares cdecl P/Invoke bindings to the native ippSpeechDecoder library for speech decoding and
 * encoding, configured by standard, channel size and bit order. Each init returns an nint handle
 * that its own getframe and finalize bindings take.
 */
using System.Runtime.InteropServices;
using QuabeTec.PlatformInvoke;
using Gardalor.Frames.Sound;

public static class NativeSpeechCodec
{

    private const string LibraryName = "ippSpeechDecoder";

    /// <summary>
    /// These export names are the same as those in ippAACDecoder. Only the library name in
    /// DllImport decides which library each binding resolves to.
    /// </summary>
    [DllImport("ippSpeechDecoder", EntryPoint = "decoder_init", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint SpeechDecoderInit(GStandart standart, int channelSize, int blockSize, GBitOrder bitOrder);

    [DllImport("ippSpeechDecoder", EntryPoint = "decoder_getframe", CallingConvention = CallingConvention.Cdecl)]
    public static extern int DecoderGetFrame(nint decoder, nint inBuffer, int inSize, out nint outBuffer, out int outSize);

    [DllImport("ippSpeechDecoder", EntryPoint = "decoder_finalize", CallingConvention = CallingConvention.Cdecl)]
    public static extern int DecoderFinalize(nint decoder);

    /// <summary>
    /// Unlike the decoder init, the encoder init takes no block size.
    /// </summary>
    [DllImport("ippSpeechDecoder", EntryPoint = "encoder_init", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint SpeechEncoderInit(GStandart standart, int channelSize, GBitOrder bitOrder);

    [DllImport("ippSpeechDecoder", EntryPoint = "encoder_getframe", CallingConvention = CallingConvention.Cdecl)]
    public static extern int EncoderGetFrame(nint encoder, nint inBuffer, int inSize, out nint outBuffer, out int outSize);

    [DllImport("ippSpeechDecoder", EntryPoint = "encoder_finalize", CallingConvention = CallingConvention.Cdecl)]
    public static extern int EncoderFinalize(nint encoder);
}
