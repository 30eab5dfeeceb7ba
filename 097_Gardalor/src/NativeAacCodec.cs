/*
 * Declares cdecl P/Invoke bindings to the native ippAACDecoder library for AAC decoding, RTP
 * payload parsing and encoding. Each init function returns an nint handle, which the matching
 * getframe and finalize bindings then take. Decoder handles and encoder handles have separate sets
 * of calls.
 */
using System.Runtime.InteropServices;
using Gardalor.Sound;

public static class NativeAacCodec
{
    private const string LibraryName = "ippAACDecoder";

    /// <summary>
    /// Without an EntryPoint, the C# method name itself is the exported symbol that is looked up.
    /// </summary>
    [DllImport("ippAACDecoder", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint decoder_init(AACFormat format);

    [DllImport("ippAACDecoder", CallingConvention = CallingConvention.Cdecl)]
    public static extern void decoder_config_to_format(AACFormat format, int configData);

    [DllImport("ippAACDecoder", CallingConvention = CallingConvention.Cdecl)]
    public static extern int decoder_parse_rtp(nint inBuffer, int inSize, out int outOffset, out int outSize, AACSDPFields aacSdp);

    [DllImport("ippAACDecoder", EntryPoint = "decoder_getframe", CallingConvention = CallingConvention.Cdecl)]
    public static extern int DecoderGetFrame(nint decoder, nint inBuffer, int inSize, out nint outBuffer, out int outSize);

    [DllImport("ippAACDecoder", EntryPoint = "decoder_finalize", CallingConvention = CallingConvention.Cdecl)]
    public static extern int DecoderFinalize(nint decoder);

    [DllImport("ippAACDecoder", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint encoder_init(AACFormat format, out int inFramesize);

    /// <summary>
    /// Unlike DecoderGetFrame, this call passes no input size. encoder_init is the only binding
    /// here that hands back a frame size, through inFramesize.
    /// </summary>
    [DllImport("ippAACDecoder", EntryPoint = "encoder_getframe", CallingConvention = CallingConvention.Cdecl)]
    public static extern int EncoderGetFrame(nint encoder, nint inBuffer, out nint outBuffer, out int outSize);

    [DllImport("ippAACDecoder", EntryPoint = "encoder_finalize", CallingConvention = CallingConvention.Cdecl)]
    public static extern int EncoderFinalize(nint encoder);

}
