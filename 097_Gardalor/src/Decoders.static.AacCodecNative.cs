/*
 * Binds a native AAC library's decoder and encoder entry points with cdecl calls. Each init call
 * returns an IntPtr handle that the matching getframe and finalize calls take back, so a handle
 * from decoder_init belongs to the decoder calls and one from encoder_init to the encoder calls.
 * Frame output arrives as a native pointer plus a byte count through out parameters, and
 * decoder_parse_rtp reports an offset and a size the same way.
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
	public static extern void decoder_config_to_format(AACFormat format, int configData);

	[DllImport("ippAACDecoder", EntryPoint = "decoder_parse_rtp", CallingConvention = CallingConvention.Cdecl)]
	public static extern int decoder_parse_rtp(IntPtr inBuffer, int inSize, out int outOffset, out int outSize, AACSDPFields aacSdp);

	[DllImport("ippAACDecoder", EntryPoint = "decoder_getframe", CallingConvention = CallingConvention.Cdecl)]
	public static extern int DecoderGetFrame(IntPtr handle, IntPtr input, int inputSize, out IntPtr output, out int outputSize);

	[DllImport("ippAACDecoder", EntryPoint = "decoder_finalize", CallingConvention = CallingConvention.Cdecl)]
	public static extern int DecoderFinalize(IntPtr handle);

	/// <summary>
	/// Unlike the decoder side, EncoderGetFrame takes no input length; inFramesize reported here is
	/// the only input size the encoder side exposes.
	/// </summary>
	[DllImport("ippAACDecoder", EntryPoint = "encoder_init", CallingConvention = CallingConvention.Cdecl)]
	public static extern IntPtr encoder_init(AACFormat format, out int inFramesize);

	[DllImport("ippAACDecoder", EntryPoint = "encoder_getframe", CallingConvention = CallingConvention.Cdecl)]
	public static extern int EncoderGetFrame(IntPtr handle, IntPtr input, out IntPtr output, out int outputSize);

	[DllImport("ippAACDecoder", EntryPoint = "encoder_finalize", CallingConvention = CallingConvention.Cdecl)]
	public static extern int EncoderFinalize(IntPtr handle);
}
