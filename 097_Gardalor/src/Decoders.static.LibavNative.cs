/*
 * Declares cdecl bindings to a native video decoding library. The decoder handle lives in a
 * caller-owned IntPtr that CreateEX receives by ref and can set, and nearly every later call also
 * takes it by ref, so passing the same variable from CreateEX through FreeDecoder keeps any change
 * the native side makes to it. Decoded output is read either from the decoder's back buffer as
 * plane pointers and strides, or copied into a caller buffer by FillOutBuffer.
 */
using System;
using System.Runtime.InteropServices;

using Gardalor.PlatformInvoke.FFmpeg;

internal static class LibavNative
{
	private const string LibraryName = "McLibav";

	[DllImport(LibraryName, EntryPoint = "CreateEX", CallingConvention = CallingConvention.Cdecl)]
	public static extern int CreateEX(ref IntPtr decoder, FFmpegCodecId codecId);

	[DllImport(LibraryName, EntryPoint = "SetOutFrameFormat", CallingConvention = CallingConvention.Cdecl)]
	public static extern int SetOutFrameFormat(ref IntPtr decoder, SwsFlags flags, FFmpegPixelFormat pixelFormat, int width, int height);

	[DllImport(LibraryName, EntryPoint = "Init", CallingConvention = CallingConvention.Cdecl)]
	public static extern int Init(ref IntPtr decoder);

	[DllImport(LibraryName, EntryPoint = "GetWidth", CallingConvention = CallingConvention.Cdecl)]
	public static extern int GetWidth(ref IntPtr decoder);

	[DllImport(LibraryName, EntryPoint = "GetHeight", CallingConvention = CallingConvention.Cdecl)]
	public static extern int GetHeight(ref IntPtr decoder);

	/// <summary>
	/// The planes and strides arrays are allocated and sized by the caller and handed over as
	/// pointers; pixelFormat, width and height are ref, so the native side can change the values
	/// the caller sees after the call.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "GetDecoderBackBufferUnsafe", CallingConvention = CallingConvention.Cdecl)]
	public static extern int GetDecoderBackBufferUnsafe(ref IntPtr decoder, IntPtr[] planes, int[] strides, ref FFmpegPixelFormat pixelFormat, ref int width, ref int height);

	/// <summary>
	/// This and CalculatePlaneOffsetsAndStrides take no decoder handle and work from pixel format
	/// and dimensions alone, the second one over a buffer the caller passes in.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "CalculateBufferSize", CallingConvention = CallingConvention.Cdecl)]
	public static extern int CalculateBufferSize(FFmpegPixelFormat pixelFormat, int width, int height);

	[DllImport(LibraryName, EntryPoint = "CalculatePlaneOffsetsAndStrides", CallingConvention = CallingConvention.Cdecl)]
	public static extern int CalculatePlaneOffsetsAndStrides(IntPtr buffer, FFmpegPixelFormat pixelFormat, int width, int height, IntPtr[] planes, int[] strides);

	[DllImport(LibraryName, EntryPoint = "GetOutPixelFormat", CallingConvention = CallingConvention.Cdecl)]
	public static extern FFmpegPixelFormat GetOutPixelFormat(ref IntPtr decoder);

	[DllImport(LibraryName, EntryPoint = "SetInputBuffer", CallingConvention = CallingConvention.Cdecl)]
	public static extern int SetInputBuffer(ref IntPtr decoder, IntPtr buffer, uint size);

	[DllImport(LibraryName, EntryPoint = "SetExtradataBuffer", CallingConvention = CallingConvention.Cdecl)]
	public static extern int SetExtradataBuffer(ref IntPtr decoder, IntPtr buffer, uint size);

	/// <summary>
	/// Decode takes no data argument, so it works on input handed over earlier on the same handle;
	/// ReceiveFrame likewise has no buffer, unlike SendPacket.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "Decode", CallingConvention = CallingConvention.Cdecl)]
	public static extern int Decode(ref IntPtr decoder);

	[DllImport(LibraryName, EntryPoint = "SendPacket", CallingConvention = CallingConvention.Cdecl)]
	public static extern int SendPacket(ref IntPtr decoder, IntPtr buffer, uint size);

	[DllImport(LibraryName, EntryPoint = "ReceiveFrame", CallingConvention = CallingConvention.Cdecl)]
	public static extern int ReceiveFrame(ref IntPtr decoder);

	[DllImport(LibraryName, EntryPoint = "GetOutBufferSize", CallingConvention = CallingConvention.Cdecl)]
	public static extern int GetOutBufferSize(ref IntPtr decoder);

	/// <summary>
	/// Writes into a caller buffer whose size is passed as uint, while GetOutBufferSize returns an
	/// int.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "FillOutBuffer", CallingConvention = CallingConvention.Cdecl)]
	public static extern int FillOutBuffer(ref IntPtr decoder, IntPtr buffer, uint size);

	[DllImport(LibraryName, EntryPoint = "FreeDecoder", CallingConvention = CallingConvention.Cdecl)]
	public static extern int FreeDecoder(ref IntPtr decoder);

	/// <summary>
	/// The only decoder call that takes the handle by value; its bool result uses the default
	/// four-byte Win32 BOOL marshaling.
	/// </summary>
	[DllImport(LibraryName, EntryPoint = "GetPicInfo", CallingConvention = CallingConvention.Cdecl)]
	public static extern bool GetPicInfo(IntPtr decoder);

	[DllImport(LibraryName, EntryPoint = "GetOriginalWidth", CallingConvention = CallingConvention.Cdecl)]
	public static extern int GetOriginalWidth(ref IntPtr decoder);

	[DllImport(LibraryName, EntryPoint = "GetOriginalHeight", CallingConvention = CallingConvention.Cdecl)]
	public static extern int GetOriginalHeight(ref IntPtr decoder);
}
