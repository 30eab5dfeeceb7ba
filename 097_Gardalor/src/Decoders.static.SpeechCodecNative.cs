/*
 * Binds a native speech codec library's decoder and encoder with cdecl calls. Init selects a
 * GStandart codec, a bit rate and a bit order, and returns an IntPtr handle that the getframe and
 * finalize calls take back. Both getframe calls take an input length and return their output as a
 * native pointer and a byte count.
 */
using System;
using System.Runtime.InteropServices;

using QuabeTec.PlatformInvoke;
using Gardalor.Frames.Sound;

public static class SpeechCodecNative
{
	private const string LibraryName = "ippSpeechDecoder";

	/// <summary>
	/// Only the decoder init takes a mode argument; EncoderInit has the same parameters without it.
	/// </summary>
	[DllImport("ippSpeechDecoder", EntryPoint = "decoder_init", CallingConvention = CallingConvention.Cdecl)]
	public static extern IntPtr DecoderInit(GStandart standard, int bitRate, int mode, GBitOrder bitOrder);

	[DllImport("ippSpeechDecoder", EntryPoint = "decoder_getframe", CallingConvention = CallingConvention.Cdecl)]
	public static extern int DecoderGetFrame(IntPtr handle, IntPtr input, int inputSize, out IntPtr output, out int outputSize);

	[DllImport("ippSpeechDecoder", EntryPoint = "decoder_finalize", CallingConvention = CallingConvention.Cdecl)]
	public static extern int DecoderFinalize(IntPtr handle);

	[DllImport("ippSpeechDecoder", EntryPoint = "encoder_init", CallingConvention = CallingConvention.Cdecl)]
	public static extern IntPtr EncoderInit(GStandart standard, int bitRate, GBitOrder bitOrder);

	[DllImport("ippSpeechDecoder", EntryPoint = "encoder_getframe", CallingConvention = CallingConvention.Cdecl)]
	public static extern int EncoderGetFrame(IntPtr handle, IntPtr input, int inputSize, out IntPtr output, out int outputSize);

	[DllImport("ippSpeechDecoder", EntryPoint = "encoder_finalize", CallingConvention = CallingConvention.Cdecl)]
	public static extern int EncoderFinalize(IntPtr handle);
}
